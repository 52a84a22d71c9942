/*
 * A MonoBehaviour that draws a "selected / total" arrow count just right of screen centre. It
 * draws only when the option is on, the HUD is shown, no menu is open, the local player's current
 * weapon is a bow and the equipped quiver has quiver data. Total is the sum of every arrow stack
 * in the quiver. Selected sums the stacks whose prefab name matches the selected ammo. The label
 * is red when the quiver holds no arrows, amber when it holds arrows but none of the selected
 * kind, and white otherwise.
 */
using UnityEngine;

namespace Vikings_Archer;

internal sealed class QuiverAmmoHud : MonoBehaviour
{
	private static readonly Color EmptyColor = new Color(0.95f, 0.2f, 0.15f, 0.9f);

	private static readonly Color NoSelectionColor = new Color(1f, 0.72f, 0.25f, 0.9f);

	/// <summary>
	/// Counts are never negative, so the -1 start forces the text to be built on the first draw.
	/// </summary>
	private int _selected = -1;

	private int _total = -1;

	private GUIStyle? _style;

	private string _text = string.Empty;

	private void OnGUI()
	{
		// OnGUI runs for layout and input events as well, so drawing happens only on Repaint.
		if (Event.current.type != EventType.Repaint)
		{
			return;
		}
		if (!Vikings_ArcherPlugin.CE_QuiverAmmoHud_Enabled.Value || Hud.IsUserHidden())
		{
			return;
		}
		Player localPlayer = Player.m_localPlayer;
		if (localPlayer != null && !IsAnyMenuOpen(localPlayer) && TryGetBowAmmoCounts(localPlayer, out var selected, out var total))
		{
			if (selected != _selected || total != _total)
			{
				_selected = selected;
				_total = total;
				// The string is rebuilt only when a count changes, which avoids a new allocation
				// every frame.
				_text = $"{selected} / {total}";
			}
			GUIStyle style = GetStyle();
			// Scales the label with screen height, e.g. 1440 gives 1.333, while 720 gives 0.667
			// and is clamped up to 0.75.
			float scale = Mathf.Clamp(Screen.height / 1080f, 0.75f, 1.5f);
			float height = 24f * scale;
			Rect rect = new Rect(Screen.width * 0.5f + 26f * scale, Screen.height * 0.5f - height * 0.5f, 80f * scale, height);
			Color color = ((total <= 0) ? EmptyColor : ((selected <= 0) ? NoSelectionColor : Color.white));
			// A black shadow offset by one scaled pixel is drawn first, at 80% of the label's
			// alpha, then the coloured text goes on top.
			GUI.color = new Color(0f, 0f, 0f, color.a * 0.8f);
			GUI.Label(new Rect(rect.x + scale, rect.y + scale, rect.width, rect.height), _text, style);
			GUI.color = color;
			GUI.Label(rect, _text, style);
			// Resets the global GUI colour so later OnGUI drawing is not tinted.
			GUI.color = Color.white;
		}
	}

	private static bool IsAnyMenuOpen(Player player)
	{
		// When the player is not taking input, the screen is treated as having a menu open.
		if (!player.TakeInput())
		{
			return true;
		}
		if (Hud.IsPieceSelectionVisible())
		{
			return true;
		}
		if (Hud.instance != null && Hud.instance.m_radialMenu != null && Hud.instance.m_radialMenu.Active)
		{
			return true;
		}
		return false;
	}

	private GUIStyle GetStyle()
	{
		// The style is built lazily inside OnGUI, where GUI.skin may be read, and then reused.
		return _style ?? (_style = new GUIStyle(GUI.skin.label)
		{
			alignment = TextAnchor.MiddleLeft,
			fontStyle = FontStyle.Bold,
			fontSize = 13,
			padding = new RectOffset(0, 0, 0, 0)
		});
	}

	private static bool TryGetBowAmmoCounts(Player player, out int selected, out int total)
	{
		selected = 0;
		total = 0;
		ItemDrop.ItemData currentWeapon = player.GetCurrentWeapon();
		if (currentWeapon?.m_shared == null || currentWeapon.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Bow)
		{
			return false;
		}
		ItemDrop.ItemData quiverItem = ArcherCustomSlot.Quiver.GetEquipped(player);
		QuiverItemData quiverData = ((quiverItem != null) ? ItemDataManager.ItemExtensions.Data(quiverItem).Get<QuiverItemData>() : null);
		if (quiverData == null)
		{
			return false;
		}
		// The return value is ignored, and an empty prefab name is handled below instead.
		quiverData.TryGetSelectedAmmo(out var selectedAmmo);
		string prefabName = QuiverItemData.GetPrefabName(selectedAmmo);
		System.Collections.Generic.List<ItemDrop.ItemData> allItems = quiverData.Inventory.GetAllItems();
		for (int i = 0; i < allItems.Count; i++)
		{
			ItemDrop.ItemData stack = allItems[i];
			if (stack == null || stack.m_stack <= 0 || !QuiverItemData.IsArrowByGameRules(stack))
			{
				continue;
			}
			total += stack.m_stack;
			// An empty prefab name leaves selected at 0, so a quiver with arrows shows amber.
			if (prefabName.Length > 0)
			{
				if (QuiverItemData.GetPrefabName(stack) == prefabName)
				{
					selected += stack.m_stack;
				}
			}
		}
		return true;
	}
}
