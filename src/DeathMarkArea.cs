/*
 * Update sizes the projector from the ZDO radius on every machine. Only on the owner does it go on
 * to resolve the target and owner player from the ZDO written by SpawnArea. It then scans for
 * characters at a fixed interval and marks them with the time the area has left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Vikings_Archer;

/// <summary>
/// Ground area of Death Mark: follows its target, and on the owner machine marks valid characters
/// inside its radius via the mark RPC and destroys itself at the synced expiry.
/// </summary>
[DisallowMultipleComponent]
internal sealed class DeathMarkArea : MonoBehaviour
{
    private const float ScanInterval = 0.25f; // seconds between scans
    /// <summary>
    /// One static buffer shared by all areas; OverlapSphereNonAlloc fills at most 128 colliders per
    /// scan, and any further ones are not seen.
    /// </summary>
    private static readonly Collider[] Hits = new Collider[128];

    private ZNetView? _view;
    private CircleProjector? _projector;
    /// <summary>
    /// Stays false until a positive radius arrives, so the projector sizing is retried every frame
    /// until then.
    /// </summary>
    private bool _radiusApplied;

    private Character? _target;
    /// <summary>
    /// Characters that already received a mark; the set is never cleared, so each character is
    /// marked at most once by this area.
    /// </summary>
    private readonly HashSet<Character> _marked = new();
    private Player? _owner;
    private float _nextScan;

    private void Awake()
    {
        _view = GetComponent<ZNetView>();
        _projector = GetComponent<CircleProjector>();
    }

    private void Update()
    {
        if (_view == null || !_view.IsValid())
            return;

        ZDO zdo = _view.GetZDO();
        if (!_radiusApplied)
            ApplyRadius(zdo);

        if (!_view.IsOwner() || ZNet.instance == null || ZNetScene.instance == null)
            return;

        double now = ZNet.instance.GetTimeSeconds();
        // Converts the stored milliseconds back to seconds to compare with network time.
        double expire = zdo.GetLong(DeathMarkAbility.KeyExpire) / 1000.0;
        if (_target == null)
        {
            // The target is resolved lazily and cached once found.
            GameObject? targetObject = ZNetScene.instance.FindInstance(zdo.GetZDOID(DeathMarkAbility.KeyTarget));
            _target = targetObject != null ? targetObject.GetComponent<Character>() : null;
        }

        // The area is removed when its target is gone or dead, or when the expiry is unset or has
        // passed.
        if (_target == null || _target.IsDead() || expire <= 0.0 || now >= expire)
        {
            ZNetScene.instance.Destroy(gameObject);
            return;
        }

        transform.position = _target.transform.position;

        if (Time.time < _nextScan)
            return;
        _nextScan = Time.time + ScanInterval;

        if (_owner == null)
            _owner = FindOwner(zdo.GetLong(DeathMarkAbility.KeyOwner));
        if (_owner == null)
            return;

        // Radius and tier fall back to 4 and 1. The mark lasts as long as the area remains, so
        // with expiry at 108 s and now at 105.5 s it gets 2.5 s.
        MarkInside(_owner, zdo.GetFloat(DeathMarkAbility.KeyRadius, 4f), zdo.GetInt(DeathMarkAbility.KeyTier, 1), (float)(expire - now));
    }

    /// <summary>Sizes the projector to the synced radius once it is known.</summary>
    private void ApplyRadius(ZDO zdo)
    {
        float radius = zdo.GetFloat(DeathMarkAbility.KeyRadius);
        if (radius <= 0f)
            return;

        if (_projector != null)
            _projector.m_radius = radius;

        _radiusApplied = true;
    }

    private static Player? FindOwner(long playerId)
    {
        foreach (Player player in Player.GetAllPlayers())
        {
            if (player != null && player.GetPlayerID() == playerId)
                return player;
        }

        return null;
    }

    private void MarkInside(Player owner, float radius, int tier, float remaining)
    {
        int count = Physics.OverlapSphereNonAlloc(transform.position, radius, Hits, AbilityLayers.Characters, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider? collider = Hits[i];
            if (collider == null)
                continue;

            Character? candidate = collider.GetComponentInParent<Character>();
            // Skips characters already marked and characters in the AnimalsVeg faction before
            // running the owner's target check.
            if (candidate == null || _marked.Contains(candidate) || candidate.GetFaction() == Character.Faction.AnimalsVeg)
                continue;
            if (!AbilityTargets.IsValidTarget(owner, candidate))
                continue;

            _marked.Add(candidate);
            DeathMarkAbility.SendMark(candidate, tier, remaining);
        }
    }
}
