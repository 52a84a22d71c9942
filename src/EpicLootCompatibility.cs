/*
 * When the EpicLoot plugin is loaded, finds its assembly among those already loaded and patches
 * GetMundaneSetTooltip. The prefix gives quivers with no set size an empty tooltip and skips the
 * original. All other items go through the original.
 */
using System;
using System.Reflection;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace Vikings_Archer;

internal static class EpicLootCompatibility
{
	private const string EpicLootGuid = "randyknapp.mods.epicloot";

	private const string EpicLootAssemblyName = "EpicLoot";

	private static bool? _present;

	internal static bool IsPresent
	{
		get
		{
			// The plugin lookup runs on first access only, and the result is cached for later
			// calls.
			return _present ??= Chainloader.PluginInfos.ContainsKey(EpicLootGuid);
		}
	}

	internal static void Apply(Harmony harmony)
	{
		if (!IsPresent)
		{
			return;
		}
		System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
		for (int i = 0; i < assemblies.Length; i++)
		{
			if (!string.Equals(assemblies[i].GetName().Name, EpicLootAssemblyName, System.StringComparison.OrdinalIgnoreCase))
			{
				continue;
			}
			System.Type type = assemblies[i].GetType("EpicLoot.ItemDataExtensions", throwOnError: false);
			if (type == null)
			{
				// Stops at the first matching assembly whether or not the type exists, so only one
				// assembly is ever inspected.
				break;
			}
			MethodInfo methodInfo = AccessTools.DeclaredMethod(type, "GetMundaneSetTooltip", new[] { typeof(ItemDrop.ItemData) });
			// The return type and static checks make sure the prefix's ref string __result fits
			// the target before patching.
			if (methodInfo != null && methodInfo.ReturnType == typeof(string) && methodInfo.IsStatic)
			{
				harmony.Patch(methodInfo, AccessTools.DeclaredMethod(typeof(EpicLootCompatibility), "GetMundaneSetTooltip_Prefix"));
			}
			break;
		}
	}

	/// <summary>
	/// __0 binds to the target's first argument by position, so the target's parameter name does
	/// not matter.
	/// </summary>
	private static bool GetMundaneSetTooltip_Prefix(ItemDrop.ItemData __0, ref string __result)
	{
		if (!QuiverData.IsQuiver(__0) || __0.m_shared.m_setSize > 0)
		{
			return true;
		}
		__result = string.Empty;
		return false;
	}
}
