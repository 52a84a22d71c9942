// Stand-in for the Epic Loot plugin (not the real plugin): its BepInEx plugin and the item-set tooltip helper the
// archer plugin patches by reflection.
using System.Text;
using BepInEx;

namespace EpicLoot
{
    [BepInPlugin(PluginId, DisplayName, Version)]
    public class EpicLootPlugin : BaseUnityPlugin
    {
        public const string PluginId = "randyknapp.mods.epicloot";
        public const string DisplayName = "Epic Loot";
        public const string Version = "1.0.0";
    }

    public static class ItemDataExtensions
    {
        // The set block of a plain (non-magic) item's tooltip: its set name and how many of its pieces are worn.
        public static string GetMundaneSetTooltip(this ItemDrop.ItemData item)
        {
            ItemDrop.ItemData.SharedData shared = item.m_shared;
            string setName = shared.m_setName ?? string.Empty;
            int worn = Player.m_localPlayer != null && setName.Length > 0 ? Player.m_localPlayer.GetSetCount(setName) : 0;
            string name = Localization.instance != null ? Localization.instance.Localize(setName) : setName;
            var text = new StringBuilder();
            text.Append("\n\n<color=#8BD4F5>Set: ").Append(name).Append(" (").Append(worn).Append('/').Append(shared.m_setSize).Append(")</color>");
            return text.ToString();
        }
    }
}
