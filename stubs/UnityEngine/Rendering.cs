// Stand-in for the Unity engine's rendering side (UnityEngine, UnityEngine.UI, UnityEngine.Rendering):
// cameras project between screen and world, textures hold real pixels, renderers and materials keep
// their settings. Nothing is drawn: a render gives a blank image.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720 and writable here; Unity reports the real window size, read-only.
        /// </summary>
        public static int width = 1280, height = 720;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public RenderTexture targetTexture;

        float Width => targetTexture ? targetTexture.width : Screen.width;
        float Height => targetTexture ? targetTexture.height : Screen.height;
        float HalfHeight => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        // The camera-space point at depth 1 under a screen position
        Vector3 ViewPoint(Vector3 screen) =>
            new Vector3((2f * screen.x / Width - 1f) * HalfHeight * Width / Height, (2f * screen.y / Height - 1f) * HalfHeight, 1f);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(transform.position, transform.rotation * ViewPoint(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * (ViewPoint(position) * position.z);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / local.z / (HalfHeight * Width / Height), y = local.y / local.z / HalfHeight;
            return new Vector3((x + 1f) * 0.5f * Width, (y + 1f) * 0.5f * Height, local.z);
        }

        // The renderer is not simulated: the target stays blank
        public void Render() { }
    }

    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool ownMaterial;

        // Like Unity, the first use of material gives this renderer its own copy
        public Material material
        {
            get
            {
                if (!ownMaterial)
                {
                    sharedMaterial = sharedMaterial ? new Material(sharedMaterial) : new Material(Shader.Find("Standard"));
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Gradient colorGradient;
        public Vector3[] positions = new Vector3[0];

        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new Shader here, even one that does not exist; Unity returns null for
        /// a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public int renderQueue = -1;
        public Dictionary<string, object> values = new Dictionary<string, object>();

        public Material(Shader shader) { this.shader = shader; color = Color.white; }

        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, object>(source.values);
        }

        public Color color { get => (Color)values["_Color"]; set => values["_Color"] = value; }

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetInt(string name, int value) => values[name] = value;
        public void SetOverrideTag(string tag, string value) => values["tag " + tag] = value;
        // Keywords choose a shader variant; nothing here draws
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
            Array.Fill(pixels, Color.white);
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear) : this(width, height) { }

        // Coordinates outside the texture repeat, as with Unity's default wrap mode
        int Index(int x, int y) => ((y % height + height) % height) * width + (x % width + width) % width;

        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => pixels[Index(x, y)];
        public void Apply() { }

        // Reads the active render target, which the renderer stand-in leaves blank
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, new Color(0, 0, 0, 0));
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// Each call makes a new texture and ignores the depth buffer argument; Unity hands out
        /// textures from a pool, and ReleaseTemporary returns them to it rather than destroying
        /// them.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture texture) => Object.Destroy(texture);
    }

    public enum TextAnchor { MiddleCenter = 4 }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1f;
        public int fontSize;
        public TextAnchor anchor;
    }

    public class RectTransform : Component { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public static class LayoutRebuilder
    {
        // Layout is not simulated
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
