// Stand-in for the game's Localization (not the real game): words by key; Localize replaces each $token ('$' then
// letters, digits or '_') by its word and leaves a token without a word as it is. Holds the
// game's own English words for the stand-in content's tokens.
using System;
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    public static event Action OnLanguageChange;

    public Dictionary<string, string> m_translations = new Dictionary<string, string>(StringComparer.Ordinal);

    // The game's own English words for the tokens of the stand-in game's content and messages.
    public Localization()
    {
        string[] words =
        {
            "item_bow", "Crude bow", "item_arrow_wood", "Wood arrow", "item_arrow_flint", "Flint arrow", "item_knife_flint", "Flint knife",
            "item_hammer", "Hammer", "item_chest_leather", "Leather tunic", "item_beltstrength", "Megingjord", "ammo_arrows", "arrows",
            "piece_workbench", "Workbench", "piece_chestwood", "Chest", "enemy_greyling", "Greyling", "enemy_deer", "Deer",
            "msg_added", "Added", "msg_outof", "Out of", "msg_noroom", "Not enough room", "msg_wontwork", "It won't work",
            "msg_itsfull", "It's full", "msg_noammo", "No ammo", "inventory_takeall", "Take all", "inventory_stackall", "Place stacks",
            "inventory_upgradetab", "Upgrade",
        };
        for (int i = 0; i < words.Length; i += 2) m_translations[words[i]] = words[i + 1];
    }

    private static string Key(string word) => word != null && word.StartsWith("$") ? word.Substring(1) : word ?? "";

    public void AddWord(string key, string value) => m_translations[Key(key)] = value ?? "";

    private static bool IsTokenChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text ?? "";
        var sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '$' && i + 1 < text.Length && IsTokenChar(text[i + 1]))
            {
                int end = i + 1;
                while (end < text.Length && IsTokenChar(text[end])) end++;
                string word = text.Substring(i + 1, end - i - 1);
                sb.Append(m_translations.TryGetValue(word, out string translated) ? translated : text.Substring(i, end - i));
                i = end;
            }
            else sb.Append(text[i++]);
        }
        return sb.ToString();
    }
}
