// Stand-in for Unity's rendering components: Camera (real perspective projection), Renderer, Material, Light, ParticleSystem, TextMesh, Gizmos, Graphics, GL.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && c.enabled) return c;
                }
                return null;
            }
        }

        int PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        float Focal { get { return 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f); } }
        float Aspect { get { return (float)PixelWidth / PixelHeight; } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((v.x * Focal / Aspect / v.z + 1f) / 2f, (v.y * Focal / v.z + 1f) / 2f, v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * PixelWidth, vp.y * PixelHeight, vp.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float nx = 2f * position.x / PixelWidth - 1f, ny = 2f * position.y / PixelHeight - 1f;
            Vector3 v = new Vector3(nx * Aspect / Focal * position.z, ny / Focal * position.z, position.z);
            return transform.position + transform.rotation * v;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        /// <summary>
        /// The stub draws nothing, unlike Unity, which renders the camera's view.
        /// </summary>
        public void Render() { }
    }

    public class Renderer : Component
    {
        bool enabledValue = true;
        Material shared;
        [System.NonSerialized] bool owned;

        public bool enabled { get { return enabledValue; } set { enabledValue = value; } }
        public Material sharedMaterial { get { return shared; } set { shared = value; owned = false; } }
        public Material material
        {
            get
            {
                if (!owned) { shared = shared != null ? new Material(shared) : new Material(); owned = true; }
                return shared;
            }
            set { shared = value; owned = true; }
        }

        /// <summary>
        /// The stub ignores the block; Unity applies its values to this renderer.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }

    public class LineRenderer : Renderer { }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Texture mainTexture { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color color) { colors[propertyName] = color; }
        public Color GetColor(string propertyName) { Color c; return colors.TryGetValue(propertyName, out c) ? c : Color.white; }
    }

    public class MaterialPropertyBlock
    {
        /// <summary>
        /// The stub stores nothing.
        /// </summary>
        public void SetColor(string name, Color value) { }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool enableEmission = true;
        /// <summary>
        /// The stub emits no particles, unlike Unity, which emits count particles at once.
        /// </summary>
        public void Emit(int count) { }
    }

    public class TextMesh : Component
    {
        public string text = "";
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        /// <summary>
        /// The stub draws nothing; Unity draws the line in the scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// The stub draws nothing; Unity draws the texture on the screen.
        /// </summary>
        public static void DrawTexture(Rect screenRect, Texture texture) { }
    }

    public static class GL
    {
        public static void PushMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void PopMatrix() { }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextAlignment { Left, Center, Right }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
}
