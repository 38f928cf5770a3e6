// Stand-in of Unity's engine, not the engine: renderers, cameras, canvases and art. Nothing is drawn;
// art is blank, and `show` prints what a player would see of it.
using System.Globalization;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material ownMaterial;

        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        /// <summary>This renderer's own (blank) material.</summary>
        public Material material
        {
            get
            {
                if (ownMaterial == null) ownMaterial = new Material { name = name };
                return ownMaterial;
            }
        }

        public Material[] materials { get { return new[] { material }; } }

        protected internal override string StandInView()
        {
            return ownMaterial != null && ownMaterial.mainTexture != null ? "material texture \"" + ownMaterial.mainTexture.name + "\"" : null;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }

        protected internal override string StandInView()
        {
            return "sprite " + (sprite == null ? "none" : "\"" + sprite.name + "\"") + " alpha " + color.a.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh { get; set; }
    }

    public class Material : Object
    {
        internal Material() { }

        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;

        /// <summary>
        /// Only "_MainTex" is kept in this stub; Unity stores a texture under any property name the
        /// shader has.
        /// </summary>
        public void SetTexture(string propertyName, Texture texture) { if (propertyName == "_MainTex") mainTexture = texture; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
    }

    public enum TextureFormat { ARGB4444 = 2, RGB24 = 3, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

        /// <summary>Reads the width and height from a PNG or JPEG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            int w, h;
            if (ImageSize(data, out w, out h))
            {
                width = w;
                height = h;
            }
            // True even when the header is neither PNG nor JPEG, unlike Unity, whose LoadImage
            // returns false for data it cannot decode.
            return true;
        }

        static bool ImageSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    int marker = data[i + 1];
                    int size = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + size;
                }
            }
            return false;
        }

        /// <summary>
        /// Does nothing in this stub; in Unity it sets the pixel's colour, which Apply then
        /// uploads.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }

        public void Apply(bool updateMipmaps) { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public void Compress(bool highQuality) { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; }
        public Bounds bounds { get { return new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)); } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = texture == null ? "" : texture.name };
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    /// <summary>No screen: a fixed portrait size of a phone.</summary>
    public static class Screen
    {
        public static int width { get { return 640; } }
        public static int height { get { return 1136; } }
        public static bool fullScreen { get; set; }
    }

    /// <summary>Nothing is projected: screen, viewport and world points pass through unchanged.</summary>
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                // Unity returns the first enabled camera tagged MainCamera, or null; this stub
                // takes whatever camera FindObjectOfType gives, untagged or not.
                var found = Object.FindObjectOfType<Camera>();
                if (found != null) return found;
                return Engine.Find("Main Camera").GetComponent<Camera>();
            }
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }

        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }

        public Vector3 ViewportToWorldPoint(Vector3 position) { return position; }

        public Ray ScreenPointToRay(Vector3 position) { return new Ray(position, Vector3.forward); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
    }

    /// <summary>Plays on awake; each play lasts its duration, one second of game time.</summary>
    public class ParticleSystem : Component
    {
        float stopAt;

        public bool isStopped { get { return Time.time >= stopAt; } }
        public float duration { get { return 1f; } }

        void Awake() { Play(); }

        public void Play() { stopAt = Time.time + duration; }
    }
}

namespace UnityEngine
{
    public class GUIText : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;

        protected internal override string StandInView() { return "\"" + text + "\""; }
    }
}
