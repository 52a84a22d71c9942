// Stand-in for the game's utility types (assembly_utils / assembly_valheim; not the real game): Vector2i, the stable
// string hash extension, and Utils helpers for prefab names and child lookup.
using System;
using UnityEngine;

[Serializable]
public partial struct Vector2i : IEquatable<Vector2i>
{
    public int x;
    public int y;

    public Vector2i(int x, int y) { this.x = x; this.y = y; }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;
    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
    public bool Equals(Vector2i other) => this == other;
    public override bool Equals(object obj) => obj is Vector2i other && this == other;
    public override int GetHashCode() => unchecked(x * 73856093 ^ y * 19349663);
    public override string ToString() => "(" + x + ", " + y + ")";
}

public static partial class StringExtensionMethods
{
    // Deterministic across runs and machines (FNV-1a over the UTF-16 code units), unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            if (str != null)
                foreach (char c in str) { hash ^= c; hash *= 16777619; }
            return (int)hash;
        }
    }
}

public static partial class Utils
{
    public static string GetPrefabName(GameObject gameObject) => gameObject == null ? "" : GetPrefabName(gameObject.name);

    // "Arrow(Clone)" and "Arrow (2)" both give "Arrow".
    public static string GetPrefabName(string name)
    {
        if (string.IsNullOrEmpty(name)) return name ?? "";
        string result = name.Replace("(Clone)", "").TrimEnd();
        if (result.EndsWith(")"))
        {
            int open = result.LastIndexOf(" (", StringComparison.Ordinal);
            if (open > 0 && int.TryParse(result.Substring(open + 2, result.Length - open - 3), out _))
                result = result.Substring(0, open);
        }
        return result.Trim();
    }

    // Depth-first search below aParent (aParent itself excluded).
    public static Transform FindChild(Transform aParent, string aName)
    {
        if (aParent == null) return null;
        for (int i = 0; i < aParent.childCount; i++)
        {
            Transform child = aParent.GetChild(i);
            if (child.name == aName) return child;
            Transform found = FindChild(child, aName);
            if (found != null) return found;
        }
        return null;
    }
}
