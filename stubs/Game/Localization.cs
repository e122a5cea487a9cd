// Stand-in for the game's own classes, written from this plug-in's calls.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Localization
{
    private static Localization m_instance;

    public Dictionary<string, string> m_translations = new Dictionary<string, string>();

    private string m_language = "English";

    public static Localization instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new Localization();
                m_instance.SetupLanguage("English");
            }
            return m_instance;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool SetupLanguage(string language)
    {
        m_language = language;
        return LoadCSV(language);
    }

    /// <summary>
    /// Loads nothing in this stub and always reports success, so translations exist only where
    /// AddWord put them; the game reads each language's words from its translation file here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public bool LoadCSV(string language)
    {
        return true;
    }

    public string GetSelectedLanguage()
    {
        return m_language;
    }

    public void AddWord(string key, string text)
    {
        m_translations.Remove(key);
        m_translations.Add(key, text);
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }
        StringBuilder result = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            if (text[i] != '$')
            {
                result.Append(text[i]);
                i++;
                continue;
            }
            int end = i + 1;
            while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
            {
                end++;
            }
            string key = text.Substring(i + 1, end - i - 1);
            string word;
            if (key.Length > 0 && m_translations.TryGetValue(key, out word))
            {
                result.Append(word);
            }
            else
            {
                result.Append('$').Append(key);
            }
            i = end;
        }
        return result.ToString();
    }
}
