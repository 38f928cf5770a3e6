// Stand-in of Unity's engine, not the engine: renderers and art. Nothing is drawn; art is blank,
// and `show` prints what a player would see of it.
using System.Globalization;

namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public Color color { get; set; } = Color.white;

        protected internal override string StandInView() { return "alpha " + color.a.ToString("0.00", CultureInfo.InvariantCulture); }
    }

    public class Texture2D : Object
    {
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
