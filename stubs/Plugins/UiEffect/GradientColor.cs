// Stand-in of UiEffect's GradientColor, not the effect: it keeps the colours the scripts set and
// shows the ones it last applied (on enable or Refresh), as the drawn gradient would.
using System.Globalization;
using UnityEngine;

namespace UiEffect
{
    public class GradientColor : MonoBehaviour
    {
        public Color colorTop = Color.white;
        public Color colorBottom = Color.white;
        public Color colorLeft = Color.white;
        public Color colorRight = Color.white;

        Color[] applied;

        void OnEnable()
        {
            Refresh();
        }

        public void Refresh()
        {
            applied = new Color[] { colorTop, colorBottom, colorLeft, colorRight };
        }

        protected override string StandInView()
        {
            if (applied == null) return null;
            return "gradient top " + Hex(applied[0]) + " bottom " + Hex(applied[1]) + " left " + Hex(applied[2]) + " right " + Hex(applied[3]);
        }

        static string Hex(Color c)
        {
            return "#" + ((int)(Mathf.Clamp01(c.r) * 255)).ToString("X2", CultureInfo.InvariantCulture) + ((int)(Mathf.Clamp01(c.g) * 255)).ToString("X2", CultureInfo.InvariantCulture) + ((int)(Mathf.Clamp01(c.b) * 255)).ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
