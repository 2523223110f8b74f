// Stand-in for Unity's immediate-mode GUI (GUI records what OnGUI draws each frame) and the legacy GUIElement/GUIText/GUITexture/GUILayer.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        static List<string> drawn = new List<string>();
        static string clickLabel;
        static GUISkin currentSkin, defaultSkin;

        public static GUISkin skin
        {
            get
            {
                if (currentSkin != null) return currentSkin;
                if (defaultSkin == null) defaultSkin = new GUISkin();
                return defaultSkin;
            }
            set { currentSkin = value; }
        }
        public static Color color = Color.white;
        public static Color backgroundColor = Color.white;
        public static int depth;

        // The engine player calls these around the OnGUI pass: a Button whose text is clickLabel returns true this frame.
        internal static void FrameStart(string click) { drawn.Clear(); clickLabel = click; }
        internal static List<string> FrameEnd() { List<string> d = new List<string>(drawn); drawn.Clear(); clickLabel = null; return d; }
        internal static void ResetState()
        {
            drawn.Clear(); clickLabel = null; currentSkin = defaultSkin = null;
            color = backgroundColor = Color.white; depth = 0; GUIUtility.hotControl = 0;
        }

        /// <summary>
        /// The stub records the text in the frame's list and draws nothing, unlike Unity, which
        /// renders the label.
        /// </summary>
        public static void Label(Rect position, string text) { drawn.Add(text); }
        public static void Label(Rect position, string text, GUIStyle style) { drawn.Add(text); }
        public static void Box(Rect position, string text) { drawn.Add(text); }
        /// <summary>
        /// The stub returns true only when the text equals the label the player set for this frame;
        /// Unity returns true when the mouse clicks the button.
        /// </summary>
        public static bool Button(Rect position, string text) { drawn.Add("[" + text + "]"); return clickLabel != null && text == clickLabel; }
        public static void DrawTexture(Rect position, Texture image) { }
        public static void BeginGroup(Rect position) { }
        public static void EndGroup() { }
        public static void FocusControl(string name) { }
        public static void SetNextControlName(string name) { }
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// The stub copies only name, fontSize and alignment; Unity's copy constructor copies every
        /// setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other) { name = other.name; fontSize = other.fontSize; alignment = other.alignment; }

        public string name { get; set; }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

        public GUIStyle button { get { return GetStyle("Button"); } }

        public GUIStyle GetStyle(string styleName)
        {
            GUIStyle s;
            if (!styles.TryGetValue(styleName, out s)) styles[styleName] = s = new GUIStyle { name = styleName };
            return s;
        }
    }

    public class GUIElement : Behaviour
    {
        /// <summary>
        /// The stub's base HitTest always returns false; Unity tests whether the point lies on the
        /// element.
        /// </summary>
        public virtual bool HitTest(Vector3 screenPosition) { return false; }
    }

    public class GUIText : GUIElement
    {
        Material fontMaterial;

        public string text = "";
        public int fontSize;
        public Vector2 pixelOffset;
        public TextAlignment alignment;
        public Material material { get { if (fontMaterial == null) fontMaterial = new Material(); return fontMaterial; } set { fontMaterial = value; } }
    }

    public class GUITexture : GUIElement
    {
        public Texture texture { get; set; }
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Rect pixelInset;

        // Screen rectangle as Unity computed it: the transform's position and scale are in viewport units, pixelInset in pixels.
        public override bool HitTest(Vector3 screenPosition)
        {
            Vector3 p = transform.position, s = transform.localScale;
            float x = p.x * Screen.width + pixelInset.x, y = p.y * Screen.height + pixelInset.y;
            float rw = s.x * Screen.width + pixelInset.width, rh = s.y * Screen.height + pixelInset.height;
            return screenPosition.x >= x && screenPosition.x < x + rw && screenPosition.y >= y && screenPosition.y < y + rh;
        }
    }

    public class GUILayer : Behaviour
    {
        // The topmost (highest z) enabled element on an active object that contains the point.
        public GUIElement HitTest(Vector3 screenPosition)
        {
            GUIElement best = null;
            foreach (Object o in Object.FindObjectsOfType(typeof(GUIElement)))
            {
                GUIElement e = (GUIElement)o;
                if (e.enabled && e.gameObject.activeInHierarchy && e.HitTest(screenPosition) && (best == null || e.transform.position.z > best.transform.position.z)) best = e;
            }
            return best;
        }
    }
}
