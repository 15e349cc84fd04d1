// Replacement of NGUI's Localization: the language assets and the current language's name.
using UnityEngine;

public class Localization : MonoBehaviour
{
    static Localization s_instance = null;

    public static Localization instance
    {
        get { return s_instance; }
    }

    public TextAsset[] languages;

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

    public string currentLanguage { get; set; }
}
