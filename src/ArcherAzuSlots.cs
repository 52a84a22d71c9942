/*
 * When the extended inventory API is loaded, registers the manual and quiver slots, each only if
 * its config toggle is on, passing each slot's cached getter and prefix matcher.
 */
namespace Vikings_Archer;

internal static class ArcherAzuSlots
{
    internal static void Initialize()
    {
        if (!AzuEpiApi.IsLoaded())
            return;

        if (Vikings_ArcherPlugin.CE_ManualSlot_Enabled.Value)
            Register(ArcherCustomSlot.Manual);
        if (Vikings_ArcherPlugin.CE_QuiverSlot_Enabled.Value)
            Register(ArcherCustomSlot.Quiver);
    }

    private static void Register(ArcherCustomSlot slot)
    {
        AzuEpiApi.AddSlot(slot.SlotName, player => slot.GetEquipped(player), slot.Matches, -1);
    }
}
