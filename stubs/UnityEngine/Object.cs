// Stand-in for the Unity engine (not Unity): objects, components and their lifecycle; StandIn steps the frames.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_Destroyed;
        }

        public static Object Instantiate(Object original)
        {
            // Only a GameObject can be cloned here, and any other Object throws on the cast;
            // Unity's Instantiate also copies components and other objects.
            var clone = ((GameObject)original).CloneTree(null);
            clone.name = original.name + "(Clone)";
            clone.Refresh();
            return clone;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
                StandIn.s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal readonly bool m_InScene;
        bool m_ActiveSelf = true;

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            m_InScene = inScene;
            // Every object gets a RectTransform here; Unity gives a plain Transform unless a
            // RectTransform is asked for.
            transform = new RectTransform();
            transform.m_GameObject = this;
            m_Components.Add(transform);
            if (inScene)
                StandIn.s_Objects.Add(this);
        }

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf)
                return;
            m_ActiveSelf = value;
            Refresh();
        }

        // Brings Awake/OnEnable/OnDisable of the tree in line with activeInHierarchy.
        internal void Refresh()
        {
            if (!m_InScene || m_Destroyed)
                return;
            foreach (var c in m_Components.ToArray())
                c.Refresh();
            foreach (var child in transform.m_Children.ToArray())
                child.gameObject.Refresh();
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            c.Refresh();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (var c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    list.Add(t);
            foreach (var child in transform.m_Children)
                child.gameObject.Collect(list, includeInactive);
        }

        // A name, or a path "a/b/c" from a root object; active objects only.
        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in StandIn.s_Objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (parts.Length == 1 && go.name == name)
                    return go;
                if (parts.Length == 2 && go.transform.parent == null && go.name == parts[0])
                {
                    var t = go.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy)
                        return t.gameObject;
                }
            }
            return null;
        }

        public void SendMessage(string methodName, object value)
        {
            foreach (var c in m_Components.ToArray())
                if (!StandIn.Send(c, methodName, value))
                    StandIn.Send(c, methodName);
        }

        internal GameObject CloneTree(Transform parent)
        {
            var go = new GameObject(name, true);
            go.m_ActiveSelf = m_ActiveSelf;
            go.layer = layer;
            go.tag = tag;
            ((RectTransform)go.transform).CopyFrom((RectTransform)transform);
            go.transform.m_Parent = parent;
            if (parent != null)
                parent.m_Children.Add(go.transform);
            foreach (var c in m_Components)
            {
                if (c is Transform)
                    continue;
                var copy = c.Clone();
                copy.m_GameObject = go;
                copy.m_Awoken = copy.m_Started = copy.m_EnableSent = false;
                go.m_Components.Add(copy);
            }
            foreach (var child in transform.m_Children)
                child.gameObject.CloneTree(go.transform);
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken, m_Started, m_EnableSent;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual bool IsEnabled => true;

        internal void Refresh()
        {
            if (m_Destroyed || !m_GameObject.m_InScene)
                return;
            if (!m_Awoken && m_GameObject.activeInHierarchy)
            {
                m_Awoken = true;
                StandIn.Send(this, "Awake");
            }
            var on = m_Awoken && !m_Destroyed && IsEnabled && m_GameObject.activeInHierarchy;
            if (this is Behaviour && on != m_EnableSent)
            {
                m_EnableSent = on;
                StandIn.Send(this, on ? "OnEnable" : "OnDisable");
            }
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                Refresh();
            }
        }

        internal override bool IsEnabled => m_Enabled;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // There is no activity check here; Unity refuses to start a coroutine on an inactive
            // object and logs an error.
            var co = new Coroutine(this, routine);
            co.Step();
            if (!co.m_Done)
                StandIn.s_Coroutines.Add(co);
            return co;
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        readonly IEnumerator m_Routine;
        object m_Wait;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }

        // null, a number or anything else waits a frame; a WWW waits until it is done.
        internal bool Ready => !(m_Wait is WWW www) || www.isDone;

        internal void Step()
        {
            try
            {
                if (m_Routine.MoveNext())
                    m_Wait = m_Routine.Current;
                else
                    m_Done = true;
            }
            catch (Exception e)
            {
                m_Done = true;
                Debug.LogError(e.ToString());
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }
}
