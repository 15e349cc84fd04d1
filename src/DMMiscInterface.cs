/*
 * Bridges resource and script calls: it clones an asset loaded from Resources by path, builds the
 * path of a level's page prefab, and adds a component whose type the module manager finds by name.
 */
using System;
using UnityEngine;
using ZaldaDor.Framework;

public class DMMiscInterface
{
    /// <summary>
    /// Null when the resource is missing.
    /// </summary>
    public static System.Object Instantiate(string resPath)
    {
        UnityEngine.Object res = Resources.Load(resPath);
        if (null == res)
        {
            return null;
        }
        return UnityEngine.Object.Instantiate(res);
    }

    /// <summary>
    /// Level "L1" and page "Main" give "Pages/L1/Main".
    /// </summary>
    public static string GetPagePrefabName(string levelName, string pageName)
    {
        return "Pages/" + levelName + "/" + pageName;
    }

    public static void InvokMonoScript(Transform target, string scriptName)
    {
        Type scriptType = CModuleManager.GetInstance().GetScriptType(scriptName);
        // An unknown script name is logged, and no component is added.
        if (null == scriptType)
        {
            DMGameInterface.Log("[Error] Invok Script:" + scriptName);
            return;
        }
        target.gameObject.AddComponent(scriptType);
    }
}
