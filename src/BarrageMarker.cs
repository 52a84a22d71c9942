/*
 * Keeps one marker per player that shows the barrage area as a circle whose radius is the
 * profile's AreaRadius. During a draw the marker follows the aim. Promoting it removes it from the
 * dictionary and leaves it to destroy itself after StartDelay plus Duration, so a new draw makes a
 * fresh marker while the old one still marks the running barrage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Vikings_Archer;

internal static class BarrageMarker
{
    private const string MarkerPrefab = "ALROLIA_barrage_marker";
    private static readonly Dictionary<Player, Preview> Previews = new Dictionary<Player, Preview>();

    internal static bool TryGetPreviewPoint(Player player, out Vector3 point)
    {
        point = Vector3.zero;
        // A destroyed Unity object compares equal to null, so a marker destroyed elsewhere counts
        // as missing.
        if (!Previews.TryGetValue(player, out Preview preview) || preview.Marker == null)
            return false;
        point = preview.Center;
        return true;
    }

    internal static void UpdatePreviewMarker(Player player, BarrageProfile profile, Vector3 center)
    {
        // A missing or destroyed marker is created again; if creation fails, nothing is shown.
        if (!Previews.TryGetValue(player, out Preview preview) || preview.Marker == null)
        {
            if (!TryCreate(out preview))
                return;
            Previews[player] = preview;
        }

        Place(preview, center, profile.AreaRadius);
    }

    internal static void DestroyPreviewMarker(Player player)
    {
        if (!Previews.TryGetValue(player, out Preview preview))
            return;
        if (preview.Marker != null)
            Object.Destroy(preview.Marker);
        Previews.Remove(player);
    }

    internal static void PromotePreviewMarker(Player player, BarrageProfile profile, Vector3 center)
    {
        // TryGetValue leaves preview null when there is no entry, and a missing marker is then
        // created. This way a barrage started without a draw still shows its area.
        if (Previews.TryGetValue(player, out Preview preview))
            Previews.Remove(player);
        if ((preview == null || preview.Marker == null) && !TryCreate(out preview))
            return;

        Place(preview, center, profile.AreaRadius);
        Object.Destroy(preview.Marker, BarrageAbility.Duration + BarrageAbility.StartDelay);
    }

    /// <summary>
    /// Fails when the prefab cannot be found. It also fails when the prefab has no CircleProjector,
    /// and the new instance is then destroyed.
    /// </summary>
    private static bool TryCreate(out Preview preview)
    {
        preview = null;
        GameObject prefab = ArcherAssets.GetPrefab(MarkerPrefab);
        if (prefab == null)
            return false;
        GameObject marker = Object.Instantiate(prefab);
        CircleProjector projector = marker.GetComponent<CircleProjector>();
        if (projector == null)
        {
            Object.Destroy(marker);
            return false;
        }
        preview = new Preview { Marker = marker, Projector = projector };
        return true;
    }

    private static void Place(Preview preview, Vector3 center, float radius)
    {
        preview.Center = center;
        preview.Marker.transform.position = center;
        preview.Projector.m_radius = radius;
    }

    private sealed class Preview
    {
        internal Vector3 Center;
        internal GameObject Marker;
        internal CircleProjector Projector;
    }
}
