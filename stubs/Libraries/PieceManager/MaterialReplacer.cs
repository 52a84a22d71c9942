// Stand-in for PieceManager's MaterialReplacer (not the real library): when the game's scene loads, objects registered
// for a shader swap get the game's shader of that kind on their materials, and objects registered for a material swap
// get the game's material wherever theirs is a named placeholder ("_REPLACE_<name>", or "JVLmock_<name>" for mocks).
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
        private static readonly Dictionary<GameObject, bool> materialSwaps = new Dictionary<GameObject, bool>();
        private static bool patched;

        public static void RegisterGameObjectForShaderSwap(GameObject go, ShaderType type)
        {
            EnsurePatched();
            if (go != null) shaderSwaps[go] = type;
        }

        public static void RegisterGameObjectForMatSwap(GameObject go, bool isJotunnMock = false)
        {
            EnsurePatched();
            if (go != null) materialSwaps[go] = isJotunnMock;
        }

        private static void EnsurePatched()
        {
            if (patched) return;
            patched = true;
            new Harmony("org.stand-in.materialreplacer").Patch(AccessTools.DeclaredMethod(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(MaterialReplacer), nameof(ApplySwaps)));
        }

        private static string ShaderName(ShaderType type, Material material) => type switch
        {
            ShaderType.PieceShader => "Custom/Piece",
            ShaderType.VegetationShader => "Custom/Vegetation",
            ShaderType.RockShader => "Custom/StaticRock",
            ShaderType.RugShader => "Custom/Rug",
            ShaderType.GrassShader => "Custom/Grass",
            ShaderType.CustomCreature => "Custom/Creature",
            _ => material.shader != null ? material.shader.name : null
        };

        internal static void ApplySwaps()
        {
            Dictionary<string, Material> gameMaterials = null;
            foreach (KeyValuePair<GameObject, bool> entry in materialSwaps.ToList())
            {
                if (entry.Key == null) continue;
                string prefix = entry.Value ? "JVLmock_" : "_REPLACE_";
                foreach (Renderer renderer in entry.Key.GetComponentsInChildren<Renderer>(true))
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

            foreach (KeyValuePair<GameObject, ShaderType> entry in shaderSwaps.ToList())
            {
                if (entry.Key == null) continue;
                foreach (Renderer renderer in entry.Key.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials ?? Array.Empty<Material>())
                    {
                        if (material == null) continue;
                        string name = ShaderName(entry.Value, material);
                        Shader shader = string.IsNullOrEmpty(name) ? null : Shader.Find(name);
                        if (shader != null) material.shader = shader;
                    }
                }
            }
        }
    }
}
