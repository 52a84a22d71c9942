/*
 * Hooks every method named Enforce on a utility-exclusivity type found by name at runtime, and
 * does nothing if that type is absent. Around each call, the prefix pushes the item being kept
 * onto a stack and the finalizer pops it. While that stack is non-empty, Player.UnequipItem is
 * refused whenever the item being removed or the innermost kept item belongs to an archer custom
 * slot. The finalizer also runs when Enforce throws, so the stack stays balanced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace Vikings_Archer;

internal static class AzuUtilityExclusivityCompatibility
{
	private const string ExclusivityTypeName = "AzuEPI.Game.Slots.UtilityExclusivity";

	private const string EnforceMethodName = "Enforce";

	private static readonly Stack<ItemDrop.ItemData> KeptItems = new Stack<ItemDrop.ItemData>();

	internal static void Apply(Harmony harmony)
	{
		System.Type type = AccessTools.TypeByName(ExclusivityTypeName);
		if (type == null)
		{
			return;
		}
		// Every overload named Enforce is collected, so each one gets the same prefix and
		// finalizer.
		List<MethodInfo> enforceMethods = AccessTools.GetDeclaredMethods(type).Where((MethodInfo m) => m.Name == EnforceMethodName).ToList();
		if (enforceMethods.Count == 0)
		{
			ArcherLog.Warning("[AzuCompat] AzuEPI.Game.Slots.UtilityExclusivity.Enforce not found; quiver/manual may compete with utility items.");
			return;
		}
		foreach (MethodInfo method in enforceMethods)
		{
			harmony.Patch(method, new HarmonyMethod(typeof(AzuUtilityExclusivityCompatibility), "Enforce_Prefix"), null, null, new HarmonyMethod(typeof(AzuUtilityExclusivityCompatibility), "Enforce_Finalizer"));
		}
	}

	/// <summary>
	/// Harmony binds this parameter by name, so it receives the target's argument called keep.
	/// </summary>
	private static void Enforce_Prefix(ItemDrop.ItemData keep)
	{
		KeptItems.Push(keep);
	}

	private static System.Exception Enforce_Finalizer(System.Exception __exception)
	{
		if (KeptItems.Count > 0)
		{
			KeptItems.Pop();
		}
		// Returning the incoming exception unchanged lets any failure inside Enforce propagate as
		// before.
		return __exception;
	}

	[HarmonyPatch(typeof(Humanoid), "UnequipItem")]
	private static class Patch_Humanoid_UnequipItem
	{
		/// <summary>
		/// Maximum priority makes this prefix run before other prefixes on UnequipItem.
		/// </summary>
		[HarmonyPriority(int.MaxValue)]
		private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
		{
			if (KeptItems.Count == 0 || !(__instance is Player) || item == null)
			{
				return true;
			}
			bool itemIsArcherSlot = ArcherCustomSlot.For(item) != null;
			// Peek reads the innermost active Enforce call when calls are nested.
			bool keptIsArcherSlot = ArcherCustomSlot.For(KeptItems.Peek()) != null;
			return !itemIsArcherSlot && !keptIsArcherSlot;
		}
	}
}
