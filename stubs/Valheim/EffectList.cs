// Stand-in for the game's EffectList (not the real game): a list of effect prefabs (sounds, particles, camera shakes)
// that Create instantiates at a point.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID ownerZDOID = default)
    {
        var created = new List<GameObject>();
        if (m_effectPrefabs == null) return created.ToArray();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            created.Add(UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot));
        }
        return created.ToArray();
    }
}
