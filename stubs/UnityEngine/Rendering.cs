// Stand-in of Unity's engine, not the engine: renderers and art. Nothing is drawn; art is blank,
// and `show` prints what a player would see of it.
using System.Globalization;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }

        protected internal override string StandInView()
        {
            if (!enabled) return null;
            return "sprite " + (sprite == null ? "none" : "\"" + sprite.name + "\"") + " alpha " + color.a.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }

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
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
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
