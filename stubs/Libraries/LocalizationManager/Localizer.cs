// Stand-in for the LocalizationManager library compiled into the plugin (not the real library): reads the embedded
// translations/English.yml (plain `key: value` lines) into the game's Localization, again whenever its language is set up.
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LocalizationManager
{
    public static class Localizer
    {
        private static readonly Dictionary<string, string> words = new Dictionary<string, string>();
        private static bool subscribed;

        public static void Load()
        {
            words.Clear();
            Assembly assembly = typeof(Localizer).Assembly;
            // Only the English file is read, and only plain `key: value` lines, whereas
            // LocalizationManager also reads the selected language's translations through a full
            // YAML parser.
            string resourceName = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("translations.English.yml", StringComparison.Ordinal));
            if (resourceName != null)
            {
                using Stream stream = assembly.GetManifestResourceStream(resourceName);
                using var reader = new StreamReader(stream);
                foreach (KeyValuePair<string, string> pair in Parse(reader.ReadToEnd())) words[pair.Key] = pair.Value;
            }
            if (!subscribed)
            {
                subscribed = true;
                Localization.OnLanguageChange += Apply;
            }
            Apply();
        }

        private static void Apply()
        {
            Localization localization = Localization.instance;
            if (localization == null) return;
            foreach (KeyValuePair<string, string> pair in words) localization.AddWord(pair.Key, pair.Value);
        }

        // One `key: value` a line; '#' comments and blank lines are skipped; a value may be single- or double-quoted.
        public static IEnumerable<KeyValuePair<string, string>> Parse(string text)
        {
            foreach (string raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                string key = line.Substring(0, colon).Trim().Trim('"', '\'');
                string value = line.Substring(colon + 1).Trim();
                if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    value = Unescape(value.Substring(1, value.Length - 2));
                else if (value.Length >= 2 && value[0] == '\'' && value[value.Length - 1] == '\'')
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                if (key.Length > 0) yield return new KeyValuePair<string, string>(key, value);
            }
        }

        private static string Unescape(string value)
        {
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i + 1 == value.Length) { sb.Append(value[i]); continue; }
                char next = value[++i];
                sb.Append(next == 'n' ? '\n' : next == 't' ? '\t' : next);
            }
            return sb.ToString();
        }
    }
}
