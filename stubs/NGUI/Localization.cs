// Replacement of NGUI's Localization: the language assets and the current language's "key = value" texts.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
    static Localization s_instance = null;

    public static Localization instance
    {
        get { return s_instance; }
    }

    public TextAsset[] languages;

    string m_language;
    Dictionary<string, string> m_texts = new Dictionary<string, string>();

    void Awake()
    {
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }

    /// <summary>
    /// Setting it loads that language: the asset of that name in languages, else Resources.Load of
    /// the name. A language without an asset has no texts.
    /// </summary>
    public string currentLanguage
    {
        get
        {
            return m_language;
        }
        set
        {
            m_language = value;
            m_texts.Clear();

            TextAsset asset = null;
            if (languages != null)
            {
                for (int i = 0; i < languages.Length; ++i)
                {
                    if (languages[i] != null && languages[i].name == value)
                    {
                        asset = languages[i];
                        break;
                    }
                }
            }
            if (asset == null && !string.IsNullOrEmpty(value))
            {
                asset = Resources.Load(value) as TextAsset;
            }
            if (asset != null)
            {
                _Parse(asset.text);
            }
        }
    }

    void _Parse(string text)
    {
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; ++i)
        {
            int eq = lines[i].IndexOf('=');
            if (eq <= 0)
            {
                continue;
            }
            string key = lines[i].Substring(0, eq).Trim();
            if (key.Length > 0)
            {
                m_texts[key] = lines[i].Substring(eq + 1).Trim();
            }
        }
    }
}
