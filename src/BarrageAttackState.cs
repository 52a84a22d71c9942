/*
 * Pairs a BarrageProfile with a Vector3 center; both are readonly and set only at construction.
 */
using UnityEngine;

namespace Vikings_Archer;

internal sealed class BarrageAttackState
{
    internal readonly BarrageProfile Profile;
    internal readonly Vector3 Center;

    internal BarrageAttackState(BarrageProfile profile, Vector3 center)
    {
        Profile = profile;
        Center = center;
    }
}
