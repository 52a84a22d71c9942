// Stand-in for the game's Localization (not the real game): words by key; Localize replaces each $token ('$' then
// letters, digits or '_') by its word and leaves a token without a word as it is. SetupLanguage raises OnLanguageChange.
using System;
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    public static event Action OnLanguageChange;

    public Dictionary<string, string> m_translations = new Dictionary<string, string>(StringComparer.Ordinal);
    private string m_language = "English";

    public string GetSelectedLanguage() => m_language;

    public void SetupLanguage(string language)
    {
        m_language = string.IsNullOrEmpty(language) ? "English" : language;
        OnLanguageChange?.Invoke();
    }

    private static string Key(string word) => word != null && word.StartsWith("$") ? word.Substring(1) : word ?? "";

    public void AddWord(string key, string value) => m_translations[Key(key)] = value ?? "";

    public bool TryTranslate(string word, out string translated) => m_translations.TryGetValue(Key(word), out translated);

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

    // The text localized, with {0}, {1}... replaced by the localized words.
    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        if (words == null) return result;
        for (int i = 0; i < words.Length; i++) result = result.Replace("{" + i + "}", Localize(words[i]));
        return result;
    }
}
