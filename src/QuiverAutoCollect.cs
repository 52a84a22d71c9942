/*
 * When auto-collect is on, sends arrows picked up by the local player straight into the equipped
 * quiver. The Pickup prefix adds the item to the quiver's inventory, saves the quiver, destroys
 * the world object, plays the pickup effects and message, and skips the original. If the quiver
 * cannot take the item, the normal pickup runs. A flag set only while Player.AutoPickup runs lets
 * CanAddItem on the player's inventory report true when the quiver could take the item. This keeps
 * auto-pickup working when the main inventory is full.
 */
using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class QuiverAutoCollect
{
	/// <summary>
	/// Set by the AutoPickup prefix and cleared by its finalizer, so it is true only during that
	/// call.
	/// </summary>
	private static bool _autoPickupActive;

	private static QuiverItemData? GetTargetQuiver(Player player, ItemDrop.ItemData item)
	{
		if (!Vikings_ArcherPlugin.CE_QuiverAutoCollect_Enabled.Value)
		{
			return null;
		}
		if (!QuiverItemData.IsArrowByGameRules(item))
		{
			return null;
		}
		ItemDrop.ItemData quiverItem = ArcherCustomSlot.Quiver.GetEquipped(player);
		QuiverItemData quiver = ((quiverItem != null) ? ItemDataManager.ItemExtensions.Data(quiverItem).Get<QuiverItemData>() : null);
		if (quiver == null || !quiver.Inventory.CanAddItem(item))
		{
			return null;
		}
		return quiver;
	}

	private static void EnsureDropPrefab(ItemDrop drop)
	{
		if (drop.m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
		{
			// Fills a missing drop prefab by looking up the game object's prefab name.
			drop.m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(drop.gameObject));
		}
	}

	[HarmonyPatch(typeof(Humanoid), "Pickup")]
	private static class Patch_Humanoid_Pickup
	{
		[HarmonyPriority(Priority.High)]
		private static bool Prefix(Humanoid __instance, GameObject go, bool autoPickupDelay, ref bool __result)
		{
			Player player = __instance as Player;
			// Pickups by other characters, or by players other than the local one, go through the
			// original method.
			if (player == null || player != Player.m_localPlayer)
			{
				return true;
			}
			if (player.IsTeleporting() || go == null)
			{
				return true;
			}
			ItemDrop itemDrop = go.GetComponent<ItemDrop>();
			if (itemDrop == null || itemDrop.m_nview == null || itemDrop.m_nview.GetZDO() == null)
			{
				return true;
			}
			itemDrop.Load();
			EnsureDropPrefab(itemDrop);
			ItemDrop.ItemData item = itemDrop.m_itemData;
			if (item.m_shared.m_questItem)
			{
				return true;
			}
			if (!itemDrop.CanPickup(autoPickupDelay))
			{
				return true;
			}
			QuiverItemData targetQuiver = GetTargetQuiver(player, item);
			if (targetQuiver == null)
			{
				return true;
			}
			// The count is read before AddItem, so the pickup message shows the amount collected.
			int stack = item.m_stack;
			if (!targetQuiver.Inventory.AddItem(item))
			{
				return true;
			}
			targetQuiver.Save();
			player.GetInventory().UpdateTotalWeight();
			ZNetScene.instance.Destroy(go);
			player.m_pickupEffects.Create(player.transform.position, Quaternion.identity, null, 1f, -1, player.GetZDOID());
			player.ShowPickupMessage(item, stack);
			__result = true;
			// Setting __result to true and returning false reports a successful pickup without
			// running the original.
			return false;
		}
	}

	[HarmonyPatch(typeof(Player), "AutoPickup")]
	private static class Patch_Player_AutoPickup
	{
		private static void Prefix()
		{
			_autoPickupActive = true;
		}

		/// <summary>
		/// A finalizer runs even if AutoPickup throws, so the flag cannot stay set.
		/// </summary>
		private static void Finalizer()
		{
			_autoPickupActive = false;
		}
	}

	/// <summary>
	/// Only the overload taking an item and an int is patched.
	/// </summary>
	[HarmonyPatch(typeof(Inventory), "CanAddItem", new System.Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
	private static class Patch_Inventory_CanAddItem
	{
		private static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
		{
			// Can only turn a false result into true, and only for the local player's own
			// inventory during auto-pickup.
			if (!__result && _autoPickupActive && item != null)
			{
				Player localPlayer = Player.m_localPlayer;
				if (localPlayer != null && __instance == localPlayer.GetInventory() && GetTargetQuiver(localPlayer, item) != null)
				{
					__result = true;
				}
			}
		}
	}
}
