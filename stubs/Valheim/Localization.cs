// Stand-in for the game's Localization (not the real game): words by key; Localize replaces each $token ('$' then
// letters, digits or '_') by its word and leaves a token without a word as it is.
using System;
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    public static event Action OnLanguageChange;

    public Dictionary<string, string> m_translations = new Dictionary<string, string>(StringComparer.Ordinal);

    private static string Key(string word) => word != null && word.StartsWith("$") ? word.Substring(1) : word ?? "";

    public void AddWord(string key, string value) => m_translations[Key(key)] = value ?? "";

    private static bool IsTokenChar(char c) => char.IsLetterOrDigit(c) || c == '_';

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0) return text ?? "";
        var sb = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] == '$' && i + 1 < text.Length && IsTokenChar(text[i + 1]))
            {
                int end = i + 1;
                while (end < text.Length && IsTokenChar(text[end])) end++;
                string word = text.Substring(i + 1, end - i - 1);
                sb.Append(m_translations.TryGetValue(word, out string translated) ? translated : text.Substring(i, end - i));
                i = end;
            }
            else sb.Append(text[i++]);
        }
        return sb.ToString();
    }
}
