/*
 * Finds ammo of a given type inside the quiver held in the quiver custom slot. It also drops a
 * character's equipped-ammo reference when that item is in neither the character's inventory nor
 * any quiver.
 */
namespace Vikings_Archer;

internal static class QuiverAmmo
{
	internal static bool TryFindEquippedQuiverAmmo(Humanoid? humanoid, string? ammoType, bool requireUsable, out QuiverItemData? quiver, out ItemDrop.ItemData? ammo)
	{
		quiver = null;
		ammo = null;
		if (humanoid == null)
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(ammoType))
		{
			return false;
		}
		ItemDrop.ItemData quiverItem = ArcherCustomSlot.Quiver.GetEquipped(humanoid);
		if (quiverItem == null)
		{
			return false;
		}
		QuiverItemData quiverData = ItemDataManager.ItemExtensions.Data(quiverItem).Get<QuiverItemData>();
		if (quiverData == null)
		{
			return false;
		}
		// Matching and the usability check are delegated to the quiver data, which fills ammo
		// through the out parameter.
		if (!quiverData.TryFindAmmo(ammoType, requireUsable, out ammo))
		{
			return false;
		}
		quiver = quiverData;
		return true;
	}

	internal static bool ClearInvalidEquippedArrow(Humanoid? character)
	{
		if (character == null)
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
		// An arrow stored inside a quiver counts as valid even though it is absent from the main
		// inventory.
		if (QuiverItemData.TryGetOwnerOfStoredItem(ammoItem, out _))
		{
			return false;
		}
		character.m_ammoItem = null;
		return true;
	}
}
