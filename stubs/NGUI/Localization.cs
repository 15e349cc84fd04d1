// Replacement of NGUI's Localization: the language assets and the current language's asset.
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
    TextAsset m_languageAsset;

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
    /// the name; null when there is none.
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
            m_languageAsset = asset;
        }
    }
}
