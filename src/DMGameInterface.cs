using System.Collections.Generic;
using UnityEngine;
using ZaldaDor.Framework;
using ZaldaDor.Framework.Misc;

/// <summary>
/// The game's entry points for the framework: the logic root, level hand-off and the song's BPM.
/// </summary>
public class DMGameInterface
{
    private static GameObject s_logicRoot;
    private static int s_curMusicBpm = 120;

    public static void Log(string msg)
    {
        Debug.Log(msg);
    }

    public static void AddRootChild(ILogicBase child)
    {
        GetLogicRoot().m_children.Add(child);
    }

    /// <summary>
    /// Called once the hot update is done.
    /// </summary>
    public static void OnInitEnvironment()
    {
        GetLogicRoot();
    }

    /// <summary>
    /// The section callbacks belong to the objects of the level that went.
    /// </summary>
    public static void OnLevelLoadBefore(string levelName)
    {
        CSceneEffectManager.GetInstance().Clear();
    }

    public static void OnLevelLoadEnd(string levelName, bool loaded)
    {
        Log("Level Loaded: " + levelName + ";" + loaded.ToString());
    }

    public static int GetCurMusicBpm()
    {
        return s_curMusicBpm;
    }

    public static void SetCurMusicBpm(int bpm)
    {
        s_curMusicBpm = bpm;
    }

    private static DMLogicRoot GetLogicRoot()
    {
        if (null == s_logicRoot)
        {
            s_logicRoot = new GameObject("LogicRoot");
            GameObject.DontDestroyOnLoad(s_logicRoot);
            s_logicRoot.AddComponent<DMLogicRoot>();
        }
        return s_logicRoot.GetComponent<DMLogicRoot>();
    }
}

/// <summary>
/// Runs the logic children once a frame.
/// </summary>
public class DMLogicRoot : MonoBehaviour
{
    public List<ILogicBase> m_children = new List<ILogicBase>();

    void Update()
    {
        // By index: a child may add another while it runs.
        for (int i = 0; i < m_children.Count; i++)
        {
            m_children[i].DoUpdate();
        }
    }
}
