// Stand-in for the Unity engine (not Unity): uGUI and IMGUI. Text changes and OnGUI buttons are printed by StandIn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceCamera = 1,
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; }
    }

    public static class GUILayout
    {
        /// <summary>
        /// The options are ignored, and the button is true only for a label given to
        /// StandIn.PressGui, unlike Unity, where it is true when the user clicks it.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => StandIn.GuiButton(text);
        /// <summary>
        /// Space and the Begin and End calls do nothing here, while Unity uses them to place the
        /// controls that follow.
        /// </summary>
        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        /// <summary>
        /// Width and Height drop the size they are given, unlike Unity, whose option carries it.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> m_Calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => m_Calls.Add(call);

        public void RemoveAllListeners() => m_Calls.Clear();

        public void Invoke()
        {
            foreach (var call in m_Calls.ToArray())
                call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class StandaloneInputModule : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        static readonly Material s_DefaultMaterial = new Material(new Shader { name = "UI/Default" });
        Material m_Material;

        public RectTransform rectTransform => (RectTransform)transform;

        public Material material
        {
            get { return m_Material ?? s_DefaultMaterial; }
            set { m_Material = value; }
        }

        public Material materialForRendering => material;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public int fontSize { get; set; } = 14;

        // The stand-in's screen: each change of a shown Text is printed with the object's path.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value)
                    return;
                m_Text = value;
                if (gameObject != null && gameObject.m_InScene)
                    Console.Out.WriteLine("[UI] " + StandIn.PathOf(transform) + ": " + value);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; private set; } = new UnityEvent();

        /// <summary>
        /// The copy's onClick starts empty, while Unity's Instantiate keeps the persistent
        /// listeners set in the Inspector.
        /// </summary>
        internal override Component Clone()
        {
            var b = (Button)base.Clone();
            b.onClick = new UnityEvent();
            return b;
        }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode
        {
            ScaleWithScreenSize = 1,
        }

        public enum ScreenMatchMode
        {
            Expand = 1,
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public ScreenMatchMode screenMatchMode { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    // StandIn calls the four layout methods of every enabled LayoutGroup each frame.
    public abstract class LayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        protected RectTransform rectTransform => (RectTransform)transform;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public abstract void CalculateLayoutInputVertical();
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();
    }

    public static class LayoutUtility
    {
        // For a Text: width = the rect's width, height = number of lines x fontSize.
        public static float GetPreferredSize(RectTransform rect, int axis)
        {
            var text = rect.GetComponent<Text>();
            if (text == null)
                return 0;
            if (axis == 0)
                return rect.sizeDelta.x;
            return (text.text.Length == 0 ? 0 : text.text.Split('\n').Length) * text.fontSize;
        }
    }
}
