/*
 * Layer masks for ability physics queries. Ground adds vehicle to get Solid, and Aim adds
 * piece_nonsolid to Solid for camera aiming, while Characters covers the three character layers.
 */
using UnityEngine;

namespace Vikings_Archer;

internal static class AbilityLayers
{
    internal static readonly int Characters =
        LayerMask.GetMask("character", "character_net", "character_noenv");
    internal static readonly int Solid =
        LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
    internal static readonly int Ground =
        LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain");
    internal static readonly int Aim =
        LayerMask.GetMask("Default", "static_solid", "Default_small",
            "piece", "piece_nonsolid", "terrain", "vehicle");
}
