// Stand-in of the Unity engine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour
// and Transform. Messages (Awake, OnEnable, Start, Update, ...) are called by reflection, as the engine
// does; Instantiate copies an object tree with the serialized fields of every component, the engine's
// own included, pointing references inside the tree at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        internal bool m_asset;
        public virtual string name { get; set; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.m_destroyed, bn = ReferenceEquals(b, null) || b.m_destroyed;
            return (an && bn) || ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// In this stub, an object marked as an asset is destroyed like any other; Unity refuses to
        /// destroy assets with DestroyImmediate unless allowDestroyingAssets is true.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (!obj)
                return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (null != go)
            {
                foreach (Transform child in go.transform.Children())
                    DestroyImmediate(child.gameObject);
                foreach (Component c in go.m_components.ToArray())
                    DestroyImmediate(c);
                go.transform.SetParentRaw(null);
                GameObject.s_all.Remove(go);
            }
            else if (null != comp)
            {
                comp.SetLive(false);
                // In this stub, OnDestroy is sent even to a component that was never awoken; Unity
                // calls OnDestroy only on objects that have previously been active.
                comp.Send("OnDestroy", null, false);
                comp.gameObject.m_components.Remove(comp);
            }
            obj.m_destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = (obj is Component) ? ((Component)obj).gameObject : obj as GameObject;
            if (go)
                go.transform.root.gameObject.m_keepOnLoad = true;
        }

        public static Object Instantiate(Object original)
        {
            GameObject go = original as GameObject;
            // In this stub, an original that is not a GameObject comes back as itself, uncopied;
            // Unity returns a new copy, and for a component it copies the component's whole
            // GameObject.
            if (null == go)
                return original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(go, null, map);
            copy.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, map);
            }
            copy.RefreshTree();
            return copy;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name, true);
            dst.m_activeSelf = src.m_activeSelf;
            dst.transform.SetParentRaw(parent);
            dst.transform.localPosition = src.transform.localPosition;
            dst.transform.localRotation = src.transform.localRotation;
            dst.transform.localScale = src.transform.localScale;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform)
                    continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = dst;
                if (c is Behaviour)
                    ((Behaviour)n).m_enabled = ((Behaviour)c).m_enabled;
                dst.m_components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.Children())
                CopyTree(child.gameObject, dst.transform, map);
            return dst;
        }

        // Serialized fields only: public ones and those marked SerializeField; delegates are not serialized.
        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); null != t; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // In this stub, fields are picked only by access and SerializeField, so a
                    // public field marked NonSerialized is still copied; Unity leaves such fields
                    // out of the copy.
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || typeof(Delegate).IsAssignableFrom(f.FieldType))
                        continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object val, Dictionary<Object, Object> map)
        {
            Object o = val as Object;
            Object mapped;
            if (null != o && map.TryGetValue(o, out mapped))
                return mapped;
            Array arr = val as Array;
            if (null != arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                Array res = (Array)arr.Clone();
                for (int i = 0; i < res.Length; i++)
                    res.SetValue(Remap(res.GetValue(i), map), i);
                return res;
            }
            // Serialized lists and [Serializable] classes are copied per clone, as the engine does.
            IList list = val as IList;
            if (null != list && val.GetType().IsGenericType)
            {
                IList res = (IList)Activator.CreateInstance(val.GetType());
                foreach (object item in list)
                    res.Add(Remap(item, map));
                return res;
            }
            if (null != val && !(val is Object) && (val.GetType().Attributes & TypeAttributes.Serializable) != 0 && val.GetType().Assembly != typeof(string).Assembly)
            {
                object res = Activator.CreateInstance(val.GetType(), true);
                CopyFields(val, res, map);
                return res;
            }
            // In this stub, values of any other type, such as a Dictionary, are shared by
            // reference between original and clone; Unity does not serialize them, so its clone
            // keeps what its own initializers set.
            return val;
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> s_all = new List<GameObject>();
        internal List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_keepOnLoad;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool silent)
        {
            this.name = name;
            m_transform = new Transform();
            m_transform.gameObject = this;
            m_components.Add(m_transform);
            s_all.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy
        {
            get { return m_activeSelf && !m_asset && (null == transform.parent || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value)
                return;
            m_activeSelf = value;
            RefreshTree();
        }

        // Sends Awake, OnEnable and OnDisable where an object's active state has changed.
        internal void RefreshTree()
        {
            foreach (Component c in m_components.ToArray())
                c.SetLive(c.IsLive());
            foreach (Transform child in transform.Children())
                child.gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        // The components that the type requires come first, when missing.
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (null == GetComponent(req.m_type))
                    AddComponent(req.m_type);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            m_components.Add(c);
            c.SetLive(c.IsLive());
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type)
        {
            return m_components.Find(c => type.IsInstanceOfType(c));
        }
        public Component GetComponent(string type)
        {
            return m_components.Find(c => c.GetType().Name == type || c.GetType().FullName == type);
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
            {
                foreach (Component c in m_components.ToArray())
                    received |= c.Send(methodName, value, true);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Trim('/').Split('/');
            foreach (GameObject go in s_all.ToArray())
            {
                // In this stub, only root objects are matched against the first name, so a plain
                // name never finds a child; Unity's GameObject.Find with no slash searches active
                // objects at any depth.
                if (null != go.transform.parent || go.name != parts[0] || !go.activeInHierarchy)
                    continue;
                Transform t = parts.Length == 1 ? go.transform : go.transform.Find(path.Trim('/').Substring(parts[0].Length + 1));
                if (null != t && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }
    }

    public class Component : Object
    {
        GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_live;
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public GameObject gameObject { get { return m_gameObject; } internal set { m_gameObject = value; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public T GetComponent<T>() where T : class { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }

        internal virtual bool IsLive() { return m_gameObject.activeInHierarchy; }

        internal void SetLive(bool live)
        {
            if (live && !m_awoken)
            {
                m_awoken = true;
                Send("Awake", null, false);
            }
            if (m_live == live || m_destroyed)
                return;
            m_live = live;
            // In this stub, coroutines are cleared whenever the component stops being live,
            // including when a behaviour is only disabled; Unity stops them when the GameObject is
            // deactivated or the behaviour destroyed, but not when the behaviour is merely
            // disabled.
            if (!live)
                m_coroutines.Clear();
            Send(live ? "OnEnable" : "OnDisable", null, false);
        }

        static Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m))
                return m;
            for (Type t = type; null == m && null != t && t != typeof(Component); t = t.BaseType)
            {
                foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (mi.Name == name && mi.GetParameters().Length <= 1)
                    {
                        m = mi;
                        break;
                    }
                }
            }
            s_methods[key] = m;
            return m;
        }

        // Calls the message method of that name, if this component has one; returns whether it has.
        internal bool Send(string message, object value, bool withValue)
        {
            MethodInfo m = FindMethod(GetType(), message);
            if (null == m)
                return false;
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { withValue ? value : null };
            object ret;
            try
            {
                ret = m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
                return true;
            }
            if (ret is IEnumerator)
                ((MonoBehaviour)this).StartCoroutine((IEnumerator)ret);
            return true;
        }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value)
                    return;
                m_enabled = value;
                SetLive(IsLive());
            }
        }
        internal override bool IsLive() { return m_enabled && base.IsLive(); }
    }

    public class Coroutine : YieldInstruction
    {
        internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal IEnumerator m_root;
        internal string m_name;
        internal bool m_done;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// In this stub, a coroutine starts and runs to its first yield even when the GameObject is
        /// inactive; Unity refuses to start it in that case and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.m_root = routine;
            co.m_stack.Push(routine);
            m_coroutines.Add(co);
            Host.Resume(co);
            return co;
        }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = FindMethod(GetType(), methodName);
            object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
            Coroutine co = StartCoroutine((IEnumerator)m.Invoke(this, args));
            co.m_name = methodName;
            return co;
        }

        public void StopCoroutine(IEnumerator routine) { m_coroutines.RemoveAll(c => c.m_root == routine); }
        public void StopCoroutine(string methodName) { m_coroutines.RemoveAll(c => c.m_name == methodName); }
    }

    public class Transform : Component
    {
        Transform m_parent;
        List<Transform> m_children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal List<Transform> Children() { return new List<Transform>(m_children); }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Transform root { get { return null == m_parent ? this : m_parent.root; } }

        public Transform parent
        {
            get { return m_parent; }
            // The world position, rotation and scale are kept, as the engine does.
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                SetParentRaw(value);
                position = pos;
                rotation = rot;
                Vector3 ps = null == value ? Vector3.one : value.lossyScale;
                localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
                gameObject.RefreshTree();
            }
        }

        internal void SetParentRaw(Transform value)
        {
            if (null != m_parent)
                m_parent.m_children.Remove(this);
            m_parent = value;
            if (null != value)
                value.m_children.Add(this);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return null == m_parent ? local : m_parent.localToWorldMatrix * local;
            }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return null == m_parent ? localPosition : m_parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = null == m_parent ? value : m_parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }
        public Quaternion rotation
        {
            get { return null == m_parent ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = null == m_parent ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            get
            {
                Vector3 ps = null == m_parent ? Vector3.one : m_parent.lossyScale;
                return new Vector3(ps.x * localScale.x, ps.y * localScale.y, ps.z * localScale.z);
            }
        }

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (string part in path.Split('/'))
            {
                cur = cur.m_children.Find(t => t.name == part);
                if (null == cur)
                    return null;
            }
            return cur;
        }
        public Transform FindChild(string path) { return Find(path); }
    }
}
