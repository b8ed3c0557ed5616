// Stand-in for the Unity engine (not Unity): the Android device, WWW loads, asset bundles and the Java bridge.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    public static class Application
    {
        internal static bool s_Quit;

        // The installed package (a folder holding assets/) and the SD card folder, both set by the host.
        public static string dataPath { get; set; }
        public static string persistentDataPath { get; set; }
        /// <summary>
        /// Always Android in this stub; Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool isWebPlayer => false;

        /// <summary>
        /// Here Quit only sets a flag and prints a line; Unity's Quit shuts the player down.
        /// </summary>
        public static void Quit()
        {
            s_Quit = true;
            Console.Out.WriteLine("[Application] Quit");
        }

        /// <summary>
        /// Only prints the link here; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("[Application] OpenURL " + url);
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 640;
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// These are fixed strings here, where Unity reports the running device's own values.
        /// </summary>
        public static string deviceUniqueIdentifier => "standin-device";
        public static string deviceModel => "StandIn";
        public static string operatingSystem => "Android OS (stand-in)";
    }

    public enum KeyCode
    {
        A = 97,
        D = 100,
        G = 103,
    }

    public static class Input
    {
        public static int touchCount { get; internal set; }

        public static bool GetKey(KeyCode key) => StandIn.s_Keys.Contains(key);
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only "UI" is known here, as 5; Unity resolves every layer set up in the project and
        /// gives -1 for unknown names.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "UI" ? 5 : -1;
    }

    public static class Random
    {
    }

    // Loads in the background: http(s) through HttpClient, file:// and jar:file://<dataPath>!/assets/ from disk.
    public class WWW : IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient(new HttpClientHandler { UseProxy = false });
        readonly Task m_Task;
        byte[] m_Bytes = new byte[0];
        string m_Error;
        AssetBundle m_Bundle;

        public WWW(string url)
        {
            this.url = url;
            m_Task = Task.Run(Load);
        }

        public string url { get; private set; }
        public bool isDone => m_Task.IsCompleted;
        public string error => isDone ? m_Error : null;
        /// <summary>
        /// Jumps straight from 0 to 1 here; Unity reports fractional progress while the load runs.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
        public byte[] bytes => isDone ? m_Bytes : new byte[0];
        public string text => Encoding.UTF8.GetString(bytes);

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && isDone && m_Error == null && url.Split('?')[0].EndsWith(".assetbundle"))
                    m_Bundle = new AssetBundle(text);
                return m_Bundle;
            }
        }

        async Task Load()
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    using (var response = await s_Http.GetAsync(url))
                    {
                        m_Bytes = await response.Content.ReadAsByteArrayAsync();
                        if ((int)response.StatusCode >= 400)
                            m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
                else
                {
                    var path = url.Split('?')[0];
                    if (path.StartsWith("jar:file://"))
                        path = path.Substring(11).Replace("!/assets/", "/assets/");
                    else if (path.StartsWith("file://"))
                        path = "/" + path.Substring(7).TrimStart('/');
                    m_Bytes = File.ReadAllBytes(path);
                }
            }
            catch (Exception e)
            {
                m_Error = e.Message;
            }
        }

        public void Dispose()
        {
        }
    }

    // Stand-in bundle format: UTF-8 text, one object a line: "Prefab/child/grandchild [Component ...] [inactive]".
    public class AssetBundle : Object
    {
        readonly string[] m_Lines;

        internal AssetBundle(string text)
        {
            m_Lines = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public Object mainAsset => m_Lines.Length == 0 ? null : LoadAsset(m_Lines[0].Split(' ', '/')[0]);

        public Object LoadAsset(string name)
        {
            GameObject root = null;
            foreach (var line in m_Lines)
            {
                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var path = words[0].Split('/');
                if (path[0] != name)
                    continue;
                if (root == null)
                    root = new GameObject(name, false);
                var t = root.transform;
                for (int i = 1; i < path.Length; i++)
                {
                    var child = t.Find(path[i]);
                    if (child == null)
                    {
                        child = new GameObject(path[i], false).transform;
                        child.SetParent(t, false);
                    }
                    t = child;
                }
                for (int i = 1; i < words.Length; i++)
                {
                    if (words[i] == "inactive")
                        t.gameObject.SetActive(false);
                    else
                        t.gameObject.AddComponent(Array.Find(typeof(Object).Assembly.GetTypes(), type => type.Name == words[i] && typeof(Component).IsAssignableFrom(type)));
                }
            }
            return root;
        }

        /// <summary>
        /// Empty here; Unity frees the bundle and, when the argument is true, also the objects
        /// loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message)
        {
        }
    }

    // The bridge: a Java class is the C# class of the same full name (stubs/UnityEngine/Android).
    public class AndroidJavaObject
    {
        readonly Type m_Class;
        readonly object m_Object;

        internal AndroidJavaObject(Type type, object obj)
        {
            m_Class = type;
            m_Object = obj;
        }

        public void Call(string methodName, params object[] args) => Invoke(methodName, m_Object, args);
        public T Call<T>(string methodName, params object[] args) => Wrap<T>(Invoke(methodName, m_Object, args));
        public T CallStatic<T>(string methodName, params object[] args) => Wrap<T>(Invoke(methodName, null, args));
        public T GetStatic<T>(string fieldName) => Wrap<T>(Field(fieldName).GetValue(null));
        public void SetStatic<T>(string fieldName, T val) => Field(fieldName).SetValue(null, val);

        FieldInfo Field(string name)
        {
            return m_Class.GetField(name) ?? throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
        }

        object Invoke(string name, object target, object[] args)
        {
            var method = m_Class.GetMethod(name) ?? throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
            return method.Invoke(target, args);
        }

        static T Wrap<T>(object value)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(value.GetType(), value);
            return (T)value;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className), null)
        {
        }

        static Type FindClass(string className)
        {
            return typeof(AndroidJavaClass).Assembly.GetType(className) ?? throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    public static class SceneManager
    {
        /// <summary>
        /// Only prints the name here and ignores the mode; Unity loads the scene and, with Single,
        /// closes the ones already open.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Console.Out.WriteLine("[SceneManager] LoadScene " + sceneName);
        }
    }
}
