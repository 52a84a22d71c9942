// Stand-in for PieceManager's MaterialReplacer (not the real library): when the game's scene loads, objects registered
// for a shader swap get the game's shader of that kind on their materials, and objects registered for a material swap
// get the game's material wherever theirs is a named placeholder ("_REPLACE_<name>").
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace PieceManager
{
    public static class MaterialReplacer
    {
        public enum ShaderType { PieceShader, VegetationShader, RockShader, RugShader, GrassShader, CustomCreature, UseUnityShader }

        private static readonly Dictionary<GameObject, ShaderType> shaderSwaps = new Dictionary<GameObject, ShaderType>();
        private static readonly HashSet<GameObject> materialSwaps = new HashSet<GameObject>();
        private static bool patched;

        public static void RegisterGameObjectForShaderSwap(GameObject go, ShaderType type)
        {
            EnsurePatched();
            if (go != null) shaderSwaps[go] = type;
        }

        public static void RegisterGameObjectForMatSwap(GameObject go)
        {
            EnsurePatched();
            if (go != null) materialSwaps.Add(go);
        }

        private static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            new Harmony("org.stand-in.materialreplacer").Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(MaterialReplacer), nameof(ApplySwaps)));
        }

        internal static void ApplySwaps()
        {
            Dictionary<string, Material> gameMaterials = null;
            const string prefix = "_REPLACE_";
            foreach (GameObject go in materialSwaps.ToList())
            {
                if (go == null) continue;
                foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
                {
                    Material[] materials = renderer.sharedMaterials;
                    if (materials == null) continue;
                    bool changed = false;
                    for (int i = 0; i < materials.Length; i++)
                    {
                        Material material = materials[i];
                        if (material == null || material.name == null || !material.name.StartsWith(prefix, StringComparison.Ordinal)) continue;
                        gameMaterials ??= Resources.FindObjectsOfTypeAll<Material>().Where(m => m != null && m.name != null)
                            .GroupBy(m => m.name).ToDictionary(g => g.Key, g => g.First());
                        if (gameMaterials.TryGetValue(material.name.Substring(prefix.Length), out Material replacement))
                        {
                            materials[i] = replacement;
                            changed = true;
                        }
                    }
                    if (changed) renderer.sharedMaterials = materials;
                }
            }

            // In this stub every ShaderType other than UseUnityShader leaves the materials as they
            // are. The real MaterialReplacer swaps such materials to the game's matching shader,
            // for example its piece or vegetation shader.
            foreach (KeyValuePair<GameObject, ShaderType> entry in shaderSwaps.ToList())
            {
                if (entry.Key == null) continue;
                foreach (Renderer renderer in entry.Key.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials ?? Array.Empty<Material>())
                    {
                        // The plugin asks for UseUnityShader only: the game's shader of the material's own shader name.
                        if (material == null || entry.Value != ShaderType.UseUnityShader) continue;
                        string name = material.shader != null ? material.shader.name : null;
                        Shader shader = string.IsNullOrEmpty(name) ? null : Shader.Find(name);
                        if (shader != null) material.shader = shader;
                    }
                }
            }
        }
    }
}
