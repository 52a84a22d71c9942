using HarmonyLib;
using UnityEngine;

namespace Vikings_Archer;

internal static class QuiverAutoCollect
{
	/// <summary>
	/// True only while Player.AutoPickup runs; the finalizer resets it even if that call throws.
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
		ItemDrop.ItemData itemData = ArcherCustomSlot.Quiver.GetEquipped(player);
		QuiverItemData quiverItemData = ((itemData != null) ? ItemDataManager.ItemExtensions.Data(itemData).Get<QuiverItemData>() : null);
		if (quiverItemData == null || !quiverItemData.Inventory.CanAddItem(item))
		{
			return null;
		}
		return quiverItemData;
	}

	/// <summary>
	/// Fills a missing drop prefab from the world object's prefab name before the item is moved
	/// into the quiver.
	/// </summary>
	private static void EnsureDropPrefab(ItemDrop drop)
	{
		if (!((Object)(object)drop.m_itemData.m_dropPrefab != (Object)null) && !((Object)(object)ObjectDB.instance == (Object)null))
		{
			drop.m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(((Component)drop).gameObject));
		}
	}

	[HarmonyPatch(typeof(Humanoid), "Pickup")]
	private static class Patch_Humanoid_Pickup
	{
		[HarmonyPriority(600)]
		private static bool Prefix(Humanoid __instance, GameObject go, bool autoPickupDelay, ref bool __result)
		{
			Player player = __instance as Player;
			// Only the local player is redirected; anyone else goes through the game's own pickup.
			if (player == null || (Object)(object)player != (Object)(object)Player.m_localPlayer)
			{
				return true;
			}
			if (player.IsTeleporting() || (Object)(object)go == (Object)null)
			{
				return true;
			}
			ItemDrop component = go.GetComponent<ItemDrop>();
			if ((Object)(object)component == (Object)null || (Object)(object)component.m_nview == (Object)null || component.m_nview.GetZDO() == null)
			{
				return true;
			}
			// Load reads the item state from the ZDO, which is why a valid ZDO is required above.
			component.Load();
			EnsureDropPrefab(component);
			ItemDrop.ItemData itemData = component.m_itemData;
			if (itemData.m_shared.m_questItem)
			{
				return true;
			}
			if (!component.CanPickup(autoPickupDelay))
			{
				return true;
			}
			QuiverItemData targetQuiver = GetTargetQuiver(player, itemData);
			if (targetQuiver == null)
			{
				return true;
			}
			// Taken before AddItem, so the pickup message shows the amount that was on the ground.
			int stack = itemData.m_stack;
			// If the quiver refuses the item, the normal pickup handles it.
			if (!targetQuiver.Inventory.AddItem(itemData))
			{
				return true;
			}
			// Saves the quiver first, then refreshes weight, and only then destroys the world
			// object.
			targetQuiver.Save();
			player.GetInventory().UpdateTotalWeight();
			ZNetScene.instance.Destroy(go);
			player.m_pickupEffects.Create(((Component)player).transform.position, Quaternion.identity, null, 1f, -1, player.GetZDOID());
			((Character)player).ShowPickupMessage(itemData, stack);
			__result = true;
			// Skipping the original keeps the item from also landing in the main inventory.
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

		private static void Finalizer()
		{
			_autoPickupActive = false;
		}
	}

	[HarmonyPatch(typeof(Inventory), "CanAddItem", new System.Type[] { typeof(ItemDrop.ItemData), typeof(int) })]
	private static class Patch_Inventory_CanAddItem
	{
		private static void Postfix(Inventory __instance, ItemDrop.ItemData item, ref bool __result)
		{
			// During auto pickup a full main inventory would otherwise stop arrows being pulled
			// in; room is reported when the quiver could take them.
			if (!__result && _autoPickupActive && item != null)
			{
				Player localPlayer = Player.m_localPlayer;
				if (!((Object)(object)localPlayer == (Object)null) && __instance == localPlayer.GetInventory() && GetTargetQuiver(localPlayer, item) != null)
				{
					__result = true;
				}
			}
		}
	}
}
