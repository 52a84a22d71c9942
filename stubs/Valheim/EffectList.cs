// Stand-in for the game's EffectList (not the real game): a list of effect prefabs (sounds, particles, camera shakes)
// that Create instantiates at a point, optionally attached to and scaled with a parent.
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
        public int m_variant = -1;
        public bool m_attach;
        public bool m_inheritParentRotation;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public bool HasEffects()
    {
        if (m_effectPrefabs == null) return false;
        foreach (EffectData effect in m_effectPrefabs)
            if (effect != null && effect.m_enabled && effect.m_prefab != null) return true;
        return false;
    }

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID ownerZDOID = default)
    {
        var created = new List<GameObject>();
        if (m_effectPrefabs == null) return created.ToArray();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            if (effect.m_variant >= 0 && variant >= 0 && effect.m_variant != variant) continue;
            Transform parent = baseParent;
            if (parent != null && !string.IsNullOrEmpty(effect.m_childTransform))
            {
                Transform child = Utils.FindChild(parent, effect.m_childTransform);
                if (child != null) parent = child;
            }
            Vector3 pos = parent != null && parent != baseParent ? parent.position : basePos;
            Quaternion rot = effect.m_inheritParentRotation && parent != null ? parent.rotation : baseRot;
            if (effect.m_randomRotation) rot = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * rot;
            GameObject go = UnityEngine.Object.Instantiate(effect.m_prefab, pos, rot);
            if (effect.m_attach && parent != null) go.transform.SetParent(parent, true);
            if (effect.m_scale) go.transform.localScale = effect.m_prefab.transform.localScale * scale;
            created.Add(go);
        }
        return created.ToArray();
    }
}
