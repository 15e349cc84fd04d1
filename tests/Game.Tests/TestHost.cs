using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Helpers shared by the tests: a fresh engine and game state, the frame loop, and the update-server
// stand-in (stubs/cdn/server.py) started on 127.0.0.1.
static class TestHost
{
    public static string RepoRoot
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "cdn", "server.py")))
                dir = Path.GetDirectoryName(dir);
            return dir;
        }
    }

    // Empties the scene, gives the game a new user folder, and sets the game's static state back as
    // at a new start.
    public static string Fresh()
    {
        Host.Reset();
        Host.SetScreen(960, 640);
        Host.Platform = RuntimePlatform.Android;
        Host.PersistentDataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Host.StreamingAssetsPath = Path.Combine(Host.PersistentDataPath, "..", "no-streaming");
        bool first = null == s_initial;
        s_initial = s_initial ?? new System.Collections.Generic.Dictionary<FieldInfo, object>();
        foreach (Type type in typeof(CDebugInv).Assembly.GetTypes())
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (f.IsLiteral || f.Name.Contains("<") || type.IsGenericTypeDefinition)
                    continue;
                object value = f.GetValue(null);
                if (first)
                    s_initial[f] = value;
                if (value is IList)
                    ((IList)value).Clear();
                else if (value is IDictionary)
                    ((IDictionary)value).Clear();
                else if (!f.IsInitOnly)
                    f.SetValue(null, s_initial[f]);
            }
        }
        return Host.PersistentDataPath;
    }

    // The game's static fields as they were before the first test ran.
    static System.Collections.Generic.Dictionary<FieldInfo, object> s_initial;

    public static void Frames(int count, float dt = 1.0f / 30)
    {
        for (int i = 0; i < count; i++)
            Host.Step(dt);
    }

    // Steps frames until the condition holds; false after the time runs out.
    public static bool Until(Func<bool> done, double seconds = 20)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                return false;
            Host.Step(1.0f / 30);
            System.Threading.Thread.Sleep(2);
        }
        return true;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}

// The update-server stand-in, started once for the tests that need it.
public sealed class CdnServer : IDisposable
{
    Process m_process;
    public string Url { get; private set; }

    public CdnServer()
    {
        ProcessStartInfo info = new ProcessStartInfo("python3");
        info.ArgumentList.Add(Path.Combine(TestHost.RepoRoot, "stubs", "cdn", "server.py"));
        info.ArgumentList.Add("--port");
        info.ArgumentList.Add("0");
        info.ArgumentList.Add("--code");
        info.ArgumentList.Add(typeof(CDebugInv).Assembly.Location);
        info.RedirectStandardOutput = true;
        m_process = Process.Start(info);
        string line = m_process.StandardOutput.ReadLine();
        Url = line.Substring(line.IndexOf("http://")).Trim();
    }

    public void Dispose()
    {
        // SIGTERM, so the server removes its folder.
        Process.Start("kill", m_process.Id.ToString()).WaitForExit();
        m_process.WaitForExit();
    }
}
