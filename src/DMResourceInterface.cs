using System.Collections.Generic;
using System.IO;
using UnityEngine;
using ZaldaDor.Framework;

public class DMResourceInterface
{
    /// <summary>
    /// Files of the downloaded UI package: path below its folder without extension -> full file.
    /// </summary>
    private static Dictionary<string, string> s_pkgFiles = new Dictionary<string, string>();

    /// <summary>
    /// "&lt;language&gt;/&lt;path&gt;", or path itself when no language is set.
    /// </summary>
    public static string GetLocalizePath(string path)
    {
        if (null == Localization.instance || string.IsNullOrEmpty(Localization.instance.currentLanguage))
            return path;

        return Localization.instance.currentLanguage + "/" + path;
    }

    /// <summary>
    /// From the downloaded UI package first (images as Texture2D, anything else as TextAsset),
    /// else from Resources; null when neither has it.
    /// </summary>
    public static Object CreateResource(string path)
    {
        string fullPath;
        if (!s_pkgFiles.TryGetValue(path, out fullPath))
            return Resources.Load(path);

        byte[] bytes = File.ReadAllBytes(fullPath);
        string ext = Path.GetExtension(fullPath).ToLower();
        if (".png" == ext || ".jpg" == ext)
        {
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(bytes);
            return tex;
        }
        return new TextAsset(System.Text.Encoding.UTF8.GetString(bytes));
    }

    /// <summary>
    /// Indexes the UI package again, after a new one is unpacked.
    /// </summary>
    public static void OnInitDynamicPkgResource()
    {
        s_pkgFiles.Clear();
        string root = CModuleManager.GetBelterioResPath() + "/UI";
        if (!Directory.Exists(root))
            return;

        foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
        {
            string relPath = Path.GetRelativePath(root, file).Replace('\\', '/');
            string key = Path.ChangeExtension(relPath, null);
            s_pkgFiles[key] = file;
        }
        DMGameInterface.Log("UI package files: " + s_pkgFiles.Count.ToString());
    }
}
