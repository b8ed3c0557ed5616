// Stand-in for the Unity engine (not Unity): the host's side. It steps frames, delivers messages, takes input
// and shows the screen as printed lines.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class StandIn
    {
        public sealed class Gizmo
        {
            public readonly string Shape;
            public readonly Color Color;
            public readonly Vector3 A, B; // centre and size, or the line's ends

            public Gizmo(string shape, Color color, Vector3 a, Vector3 b)
            {
                Shape = shape;
                Color = color;
                A = a;
                B = b;
            }
        }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
        internal static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
        static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static HashSet<string> s_GuiPresses = new HashSet<string>(), s_GuiPressing = new HashSet<string>();
        static List<string> s_GuiLabels = new List<string>(), s_LastGuiLabels = new List<string>();

        // The Gizmos drawn in the last frame.
        public static readonly List<Gizmo> Gizmos = new List<Gizmo>();

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            while (s_Posted.TryDequeue(out var action))
                action();
            foreach (var b in Live())
            {
                if (!b.m_Started && IsLive(b))
                {
                    b.m_Started = true;
                    Send(b, "Start");
                }
            }
            // FixedUpdate is sent once per Step with the step's deltaTime, unlike Unity, which
            // runs it on its own fixed timestep, so it can fire several times or not at all in one
            // frame.
            SendAll("FixedUpdate");
            SendAll("Update");
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Owner.m_Destroyed || !co.m_Owner.gameObject.activeInHierarchy)
                    co.m_Done = true;
                else if (co.Ready)
                    co.Step();
                if (co.m_Done)
                    s_Coroutines.Remove(co);
            }
            SendAll("LateUpdate");
            s_GuiPressing = s_GuiPresses;
            s_GuiPresses = new HashSet<string>();
            s_GuiLabels = new List<string>();
            // OnGUI is sent once per Step here, unlike Unity, which calls it once for each GUI
            // event in a frame, such as layout and repaint.
            SendAll("OnGUI");
            if (!s_GuiLabels.SequenceEqual(s_LastGuiLabels))
                Console.Out.WriteLine("[GUI] " + string.Join(" | ", s_GuiLabels));
            s_LastGuiLabels = s_GuiLabels;
            Gizmos.Clear();
            SendAll("OnDrawGizmos");
            // Every layout group is rebuilt on every Step here, changed or not, unlike uGUI, which
            // rebuilds only layouts marked dirty.
            foreach (var layout in Live().OfType<LayoutGroup>())
            {
                layout.CalculateLayoutInputHorizontal();
                layout.CalculateLayoutInputVertical();
                layout.SetLayoutHorizontal();
                layout.SetLayoutVertical();
            }
            foreach (var d in s_Destroys.Where(d => d.Value <= Time.time).ToArray())
            {
                s_Destroys.Remove(d);
                DestroyNow(d.Key);
            }
        }

        // Steps frames in real time until Application.Quit().
        public static void Run(int fps)
        {
            var clock = Stopwatch.StartNew();
            for (long frame = 1; !Application.s_Quit; frame++)
            {
                Step(1f / fps);
                var wait = frame * 1000 / fps - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
        }

        // Empties the scene and the input between tests.
        public static void Reset()
        {
            s_Objects.Clear();
            s_Coroutines.Clear();
            s_Destroys.Clear();
            s_Keys.Clear();
            while (s_Posted.TryDequeue(out _))
            {
            }
            s_GuiPresses.Clear();
            s_LastGuiLabels.Clear();
            Gizmos.Clear();
            Time.time = 0;
            Input.touchCount = 0;
            Application.s_Quit = false;
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }

        // Runs the action on the main thread at the start of the next frame; any thread may call it.
        public static void Post(Action action)
        {
            s_Posted.Enqueue(action);
        }

        // Clicks the Button of the active object at that path.
        public static bool Click(string path)
        {
            var button = GameObject.Find(path)?.GetComponent<Button>();
            if (button == null)
            {
                Console.Out.WriteLine("[Input] no active Button at " + path);
                return false;
            }
            button.onClick.Invoke();
            return true;
        }

        // The OnGUI button with that label returns true once, on the next OnGUI.
        public static void PressGui(string label)
        {
            s_GuiPresses.Add(label);
        }

        public static void HoldKeys(params KeyCode[] keys)
        {
            s_Keys.Clear();
            s_Keys.UnionWith(keys);
        }

        public static void SetTouchCount(int count)
        {
            Input.touchCount = count;
        }

        internal static bool GuiButton(string label)
        {
            s_GuiLabels.Add(label);
            return s_GuiPressing.Remove(label);
        }

        internal static string PathOf(Transform t)
        {
            return t.parent == null ? t.gameObject.name : PathOf(t.parent) + "/" + t.gameObject.name;
        }

        static bool IsLive(Behaviour b)
        {
            return !b.m_Destroyed && b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy;
        }

        static List<MonoBehaviour> Live()
        {
            return s_Objects.Where(go => go.activeInHierarchy).SelectMany(go => go.m_Components.OfType<MonoBehaviour>()).Where(IsLive).ToList();
        }

        static void SendAll(string message)
        {
            foreach (var b in Live())
                if (IsLive(b))
                    Send(b, message);
        }

        // Calls the message's method, found by name on the script's class and its bases, any visibility.
        internal static bool Send(Component c, string message, object arg = null)
        {
            var argc = arg == null ? 0 : 1;
            var key = (c.GetType(), message, argc);
            if (!s_Methods.TryGetValue(key, out var method))
            {
                for (var t = c.GetType(); method == null && t != null && t.Assembly != typeof(StandIn).Assembly; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == argc);
                s_Methods[key] = method;
            }
            if (method == null)
                return false;
            try
            {
                method.Invoke(c, argc == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
            return true;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed)
                return;
            var go = obj as GameObject;
            if (go == null && !(obj is Component))
            {
                obj.m_Destroyed = true;
                return;
            }
            var components = go != null ? go.GetComponentsInChildren<Component>(true) : new[] { (Component)obj };
            foreach (var c in components)
            {
                if (c.m_EnableSent)
                {
                    c.m_EnableSent = false;
                    Send(c, "OnDisable");
                }
            }
            foreach (var c in components)
            {
                if (c.m_Awoken)
                    Send(c, "OnDestroy");
            }
            foreach (var c in components)
            {
                c.m_Destroyed = true;
                if (go == null)
                    c.m_GameObject.m_Components.Remove(c);
                else if (c is Transform)
                {
                    c.m_GameObject.m_Destroyed = true;
                    s_Objects.Remove(c.m_GameObject);
                }
            }
            go?.transform.m_Parent?.m_Children.Remove(go.transform);
        }
    }
}
