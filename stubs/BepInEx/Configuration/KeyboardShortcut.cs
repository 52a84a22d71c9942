// Stand-in for BepInEx's KeyboardShortcut (not the real loader): a main key plus modifiers; text form "E + LeftAlt".
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut : IEquatable<KeyboardShortcut>
    {
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut();
        private readonly KeyCode[] _allKeys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            var keys = new List<KeyCode> { mainKey };
            if (mainKey != KeyCode.None && modifiers != null)
                keys.AddRange(modifiers.Where(k => k != KeyCode.None && k != mainKey).Distinct());
            _allKeys = keys.ToArray();
        }

        private KeyCode[] AllKeys => _allKeys ?? new[] { KeyCode.None };
        public KeyCode MainKey => AllKeys[0];
        public IEnumerable<KeyCode> Modifiers => AllKeys.Skip(1);

        public string Serialize() => string.Join(" + ", AllKeys.Select(k => k.ToString()));

        public static KeyboardShortcut Deserialize(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) return Empty;
            var keys = new List<KeyCode>();
            foreach (var part in str.Split(new[] { ' ', '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // An unknown key name throws here, so the setting keeps its value; BepInEx logs an
                // error and gives Empty.
                if (!Enum.TryParse(part, true, out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key))
                    throw new FormatException($"\"{part}\" is not a KeyCode (in the shortcut \"{str}\")");
                keys.Add(key);
            }
            return keys.Count == 0 ? Empty : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }

        public override string ToString() => MainKey == KeyCode.None ? "Not set" : Serialize();
        public bool Equals(KeyboardShortcut other) => MainKey == other.MainKey && new HashSet<KeyCode>(Modifiers).SetEquals(other.Modifiers);
        public override bool Equals(object obj) => obj is KeyboardShortcut k && Equals(k);
        public override int GetHashCode() => Modifiers.Aggregate((int)MainKey * 397, (h, k) => h ^ (int)k);
    }
}
