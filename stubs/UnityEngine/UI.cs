// Stand-in of Unity's uGUI (UnityEngine.UI), not uGUI: nothing is drawn; `show` prints the texts and
// images, and a host `click` reaches Button.onClick and flips a Toggle.
using System.Globalization;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }

        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }

        protected string AlphaView() { return color.a < 1f ? " alpha " + color.a.ToString("0.##", CultureInfo.InvariantCulture) : ""; }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public float lineSpacing { get; set; } = 1f;
        public int resizeTextMaxSize { get; set; } = 40;

        /// <summary>No font is laid out: a rough width of the text at its size.</summary>
        public float preferredWidth { get { return (text ?? "").Length * fontSize; } }

        public float preferredHeight { get { return (text ?? "").Split('\n').Length * fontSize * lineSpacing; } }

        protected internal override string StandInView() { return enabled ? "\"" + text + "\"" + AlphaView() : null; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public bool preserveAspect { get; set; }

        protected internal override string StandInView()
        {
            if (!enabled || sprite == null) return null;
            return "sprite " + sprite.name + (fillAmount < 1f ? " fill " + fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "") + AlphaView();
        }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable) onClick.Invoke();
        }

        protected internal override string StandInView() { return interactable ? "button" : "button (disabled)"; }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public bool isOn { get; set; }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Toggle also raises onValueChanged and, in a group that forbids none, may
            // refuse to turn off; this stub only flips isOn.
            if (isActiveAndEnabled && interactable) isOn = !isOn;
        }

        protected internal override string StandInView() { return "toggle " + (isOn ? "on" : "off"); }
    }

    public class Slider : Selectable
    {
        /// <summary>
        /// Not clamped here; Unity's Slider keeps value between minValue and maxValue, 0 to 1 by
        /// default.
        /// </summary>
        public float value { get; set; }

        protected internal override string StandInView() { return "slider " + value.ToString("0.##", CultureInfo.InvariantCulture); }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";

        protected internal override string StandInView() { return "input \"" + text + "\""; }
    }

    public class CanvasScaler : MonoBehaviour
    {
        public float matchWidthOrHeight { get; set; }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content { get; set; }
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }
}
