// Stand-in of the Unity engine's assets and components that hold them: textures, text assets, shaders,
// materials, renderers, meshes, animation and particles. Nothing is drawn: they hold the values that
// the game's scripts set and read.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Reads the size from a PNG header; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            // Only PNG is accepted here; Unity's LoadImage also accepts JPG, which this stub
            // rejects with false.
            if (null == data || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class TextAsset : Object
    {
        byte[] m_bytes;
        public TextAsset(string text) { m_bytes = Encoding.UTF8.GetBytes(text); }
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return Encoding.UTF8.GetString(m_bytes); } }
    }

    public class Shader : Object
    {
        /// <summary>
        /// This stub always gives a new shader of that name, never null; Unity's Shader.Find
        /// returns null when no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = null == shader ? string.Empty : shader.name; }
        public Material(Material source) { shader = source.shader; name = source.name; m_props = new Dictionary<string, object>(source.m_props); }

        T Get<T>(string key) { object v; return m_props.TryGetValue(key, out v) ? (T)v : default(T); }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetFloat(string name, float value) { m_props[name] = value; }
        public float GetFloat(string name) { return Get<float>(name); }
        public void SetColor(string name, Color value) { m_props[name] = value; }
        public Color GetColor(string name) { return Get<Color>(name); }
        public void SetTexture(string name, Texture value) { m_props[name] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public void SetTextureOffset(string name, Vector2 value) { m_props[name + "_ST"] = value; }
        public Vector2 GetTextureOffset(string name) { return Get<Vector2>(name + "_ST"); }
    }

    public class Renderer : Component
    {
        Material m_instance;
        [field: SerializeField] public bool enabled { get; set; } = true;
        [field: SerializeField] public Material sharedMaterial { get; set; }

        // Reading it gives the renderer its own copy of the shared material, as the engine does.
        public Material material
        {
            get
            {
                if (null == m_instance || m_instance != sharedMaterial)
                {
                    // The copy keeps the shared material's name; Unity appends " (Instance)" to
                    // the name of such a copy.
                    m_instance = null == sharedMaterial ? null : new Material(sharedMaterial);
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set { m_instance = value; sharedMaterial = value; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public void MarkDynamic() { }
        public void Clear()
        {
            vertices = new Vector3[0];
            colors = new Color[0];
            uv = new Vector2[0];
            triangles = new int[0];
        }
    }

    public class MeshFilter : Component
    {
        [field: SerializeField] public Mesh mesh { get; set; }
    }

    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public class ParticleSystem : Component
    {
        [field: SerializeField] public int particleCount { get; set; }
        [field: SerializeField] public float emissionRate { get; set; }
        [field: SerializeField] public bool enableEmission { get; set; } = true;
    }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public enum WrapMode { Once = 1, Loop = 2 }

    [Serializable]
    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float time;
        public float speed = 1f;
        public WrapMode wrapMode;
    }

    // Plays clips by name; the clock advances each frame while the component is enabled.
    public class Animation : Behaviour
    {
        [SerializeField] List<AnimationState> m_states = new List<AnimationState>();
        AnimationState m_playing;

        public AnimationState this[string name] { get { return m_states.Find(s => s.name == name); } }
        public bool isPlaying { get { return null != m_playing; } }
        public bool IsPlaying(string name) { return null != m_playing && m_playing.name == name; }

        public void AddClip(AnimationClip clip, string newName)
        {
            m_states.RemoveAll(s => s.name == newName);
            m_states.Add(new AnimationState { clip = clip, name = newName });
        }

        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (null == s)
                return false;
            s.time = 0;
            m_playing = s;
            return true;
        }
        // Nothing is blended: the new clip takes over at once.
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Stop() { m_playing = null; }
        /// <summary>
        /// Does nothing here; Unity's Sample applies the current animation states to the object at
        /// once.
        /// </summary>
        public void Sample() { }

        void Update()
        {
            if (null == m_playing)
                return;
            m_playing.time += Time.deltaTime * m_playing.speed;
            if (m_playing.wrapMode != WrapMode.Loop && m_playing.time >= m_playing.clip.length)
                m_playing = null;
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    // Calls the static methods of the C# class that stands in for the Java class of the same full
    // name (see stubs/Android); a missing class throws, as on a device without the plug-in.
    public class AndroidJavaClass
    {
        Type m_type;

        public AndroidJavaClass(string className)
        {
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                m_type = asm.GetType(className);
                if (null != m_type)
                    return;
            }
            throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }

        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Convert.ChangeType(Call(methodName, args), typeof(T)); }

        object Call(string methodName, object[] args)
        {
            foreach (System.Reflection.MethodInfo m in m_type.GetMethods())
            {
                // Methods are matched by name and argument count only; a JNI call picks the Java
                // method by its signature, so overloads with the same count are told apart there
                // but not here.
                if (m.IsStatic && m.Name == methodName && m.GetParameters().Length == args.Length)
                    return m.Invoke(null, args);
            }
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
        }
    }
}
