/*
 * Thin pass-through wrappers that forward the loaded check, slot registration and slot removal
 * directly to the extended player inventory API.
 */
using System;

namespace Vikings_Archer;

internal static class AzuEpiApi
{
    internal static bool IsLoaded() => AzuExtendedPlayerInventory.API.IsLoaded();

    internal static bool AddSlot(string name, Func<Player, ItemDrop.ItemData?> getItem, Func<ItemDrop.ItemData, bool> isValid, int index)
        => AzuExtendedPlayerInventory.API.AddSlot(name, getItem, isValid, index);

    internal static bool RemoveSlot(string name)
        => AzuExtendedPlayerInventory.API.RemoveSlot(name);
}
