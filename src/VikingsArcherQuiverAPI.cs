/*
 * Public static entry points for other mods: quiver and arrow checks, a registry of named ammo
 * validators, and lookups of ammo in the equipped quiver. Validators are keyed by source with
 * ordinal, case-sensitive comparison. CanUseArrow needs an item that is an arrow by game rules and
 * that every registered validator accepts. TryFindQuiverAmmo and TryFindEquippedQuiverAmmo behave
 * the same and ask for usable ammo, while the Raw variant skips that requirement.
 */
using System;
using System.Collections.Generic;

namespace Vikings_Archer;

public static class VikingsArcherQuiverAPI
{
	private static readonly Dictionary<string, Func<ItemDrop.ItemData, bool>> AmmoValidators = new Dictionary<string, Func<ItemDrop.ItemData, bool>>(StringComparer.Ordinal);

	public static bool IsLoaded()
	{
		return true;
	}

	public static bool IsQuiver(ItemDrop.ItemData item)
	{
		return QuiverData.IsQuiver(item);
	}

	public static bool IsArrow(ItemDrop.ItemData item)
	{
		return QuiverItemData.IsArrowByGameRules(item);
	}

	public static bool RegisterAmmoValidator(string? source, Func<ItemDrop.ItemData, bool>? validator)
	{
		if (string.IsNullOrWhiteSpace(source))
		{
			return false;
		}
		if (validator == null)
		{
			return false;
		}
		// The indexer replaces any validator already registered under the same source instead of
		// failing.
		AmmoValidators[source] = validator;
		return true;
	}

	public static bool UnregisterAmmoValidator(string? source)
	{
		if (string.IsNullOrWhiteSpace(source))
		{
			return false;
		}
		return AmmoValidators.Remove(source);
	}

	public static bool HasAmmoValidator(string? source)
	{
		if (string.IsNullOrWhiteSpace(source))
		{
			return false;
		}
		return AmmoValidators.ContainsKey(source);
	}

	public static bool CanUseArrow(ItemDrop.ItemData? ammo)
	{
		if (ammo == null)
		{
			return false;
		}
		if (!QuiverItemData.IsArrowByGameRules(ammo))
		{
			return false;
		}
		// With no validators registered, any arrow by game rules is accepted.
		foreach (Func<ItemDrop.ItemData, bool> validator in AmmoValidators.Values)
		{
			try
			{
				if (!validator(ammo))
				{
					return false;
				}
			}
			catch (Exception ex)
			{
				// A validator that throws is logged only once under a shared key, and the arrow is
				// rejected.
				ArcherLog.ExceptionOnce("QuiverAPI.AmmoValidator", ex);
				return false;
			}
		}
		return true;
	}

	public static bool TryFindQuiverAmmo(Humanoid? character, string? ammoType, out ItemDrop.ItemData? ammo)
	{
		ammo = null;
		if (character == null)
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(ammoType))
		{
			return false;
		}
		return QuiverAmmo.TryFindEquippedQuiverAmmo(character, ammoType, requireUsable: true, out _, out ammo);
	}

	public static bool TryFindEquippedQuiverAmmo(Humanoid? character, string? ammoType, out ItemDrop.ItemData? ammo)
	{
		ammo = null;
		if (character == null)
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(ammoType))
		{
			return false;
		}
		return QuiverAmmo.TryFindEquippedQuiverAmmo(character, ammoType, requireUsable: true, out _, out ammo);
	}

	public static bool TryFindRawEquippedQuiverAmmo(Humanoid? character, string? ammoType, out ItemDrop.ItemData? ammo)
	{
		ammo = null;
		if (character == null)
		{
			return false;
		}
		if (string.IsNullOrWhiteSpace(ammoType))
		{
			return false;
		}
		// Passing requireUsable false returns matching ammo even when it would fail the usability
		// check.
		return QuiverAmmo.TryFindEquippedQuiverAmmo(character, ammoType, requireUsable: false, out _, out ammo);
	}

	public static bool HasQuiverAmmo(Humanoid character, string ammoType)
	{
		// Goes through the usable-ammo lookup, so it agrees with TryFindQuiverAmmo.
		return TryFindQuiverAmmo(character, ammoType, out _);
	}

	public static bool ClearInvalidEquippedArrow(Humanoid? character)
	{
		return QuiverAmmo.ClearInvalidEquippedArrow(character);
	}
}
