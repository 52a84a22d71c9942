using UnityEngine;

namespace Vikings_Archer;

internal static class QuiverAmmo
{
	/// <summary>
	/// Both outputs stay null on failure; quiver is set only when matching ammo was found.
	/// </summary>
	internal static bool TryFindEquippedQuiverAmmo(Humanoid? humanoid, string? ammoType, bool requireUsable, out QuiverItemData? quiver, out ItemDrop.ItemData? ammo)
	{
		quiver = null;
		ammo = null;
		if ((Object)(object)humanoid == (Object)null)
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(ammoType))
		{
			return false;
		}
		ItemDrop.ItemData itemData = ArcherCustomSlot.Quiver.GetEquipped(humanoid);
		if (itemData == null)
		{
			return false;
		}
		QuiverItemData quiverItemData = ItemDataManager.ItemExtensions.Data(itemData).Get<QuiverItemData>();
		if (quiverItemData == null)
		{
			return false;
		}
		if (!quiverItemData.TryFindAmmo(ammoType, requireUsable, out ammo))
		{
			return false;
		}
		quiver = quiverItemData;
		return true;
	}

	/// <summary>
	/// Clears the equipped ammo only when it is in neither the character's inventory nor any
	/// quiver. Returns true only when it cleared something.
	/// </summary>
	internal static bool ClearInvalidEquippedArrow(Humanoid? character)
	{
		if ((Object)(object)character == (Object)null)
		{
			return false;
		}
		ItemDrop.ItemData ammoItem = character.m_ammoItem;
		if (ammoItem == null)
		{
			return false;
		}
		if (character.GetInventory().ContainsItem(ammoItem))
		{
			return false;
		}
		if (QuiverItemData.TryGetOwnerOfStoredItem(ammoItem, out var _))
		{
			return false;
		}
		character.m_ammoItem = null;
		return true;
	}
}
