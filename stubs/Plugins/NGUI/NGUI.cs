// Stand-in of the NGUI widgets, not NGUI: what the scripts set, kept and shown by `show`. A tap
// reaches a widget's scripts as NGUI's OnPress and OnClick messages.
using System.Globalization;
using UnityEngine;

public class UIRect : MonoBehaviour
{
    public virtual float alpha { get; set; } = 1f;

    public virtual void SetRect(float x, float y, float width, float height) { }
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public int depth;
    public int width { get; set; } = 100;
    public int height { get; set; } = 100;

    public override float alpha { get { return color.a; } set { color.a = value; } }

    public override void SetRect(float x, float y, float width, float height)
    {
        this.width = Mathf.RoundToInt(width);
        this.height = Mathf.RoundToInt(height);
    }

    protected string AlphaView() { return color.a < 1f ? " alpha " + color.a.ToString("0.##", CultureInfo.InvariantCulture) : ""; }
}

public class UILabel : UIWidget
{
    public string text { get; set; } = "";
    public Color gradientTop = Color.white;
    public Color gradientBottom = Color.white;
    public Color effectColor = Color.black;

    protected override string StandInView() { return "\"" + text + "\"" + AlphaView(); }
}

public class UISpriteData
{
    public int width;
    public int height;
}

public class UISprite : UIWidget
{
    public string spriteName { get; set; } = "";
    public float fillAmount { get; set; } = 1f;

    public UISpriteData GetAtlasSprite()
    {
        return new UISpriteData { width = width, height = height };
    }

    protected override string StandInView()
    {
        if (string.IsNullOrEmpty(spriteName)) return null;
        return "sprite " + spriteName + (fillAmount < 1f ? " fill " + fillAmount.ToString("0.##", CultureInfo.InvariantCulture) : "") + AlphaView();
    }
}

public class UI2DSprite : UIWidget
{
    public Sprite sprite2D { get; set; }

    protected override string StandInView() { return sprite2D != null ? "sprite " + sprite2D.name + AlphaView() : null; }
}

public class UITexture : UIWidget
{
    public Texture mainTexture { get; set; }

    protected override string StandInView() { return mainTexture != null ? "texture " + mainTexture.name + AlphaView() : null; }
}

public class UIPanel : UIRect
{
    public int startingRenderQueue = 3000;
}

public class UIProgressBar : MonoBehaviour
{
    public float value { get; set; }

    protected override string StandInView() { return "progress " + (value * 100).ToString("0", CultureInfo.InvariantCulture) + "%"; }
}

public class UIInput : MonoBehaviour
{
    public string value { get; set; } = "";

    protected override string StandInView() { return "input \"" + value + "\""; }
}

public class UIRoot : MonoBehaviour
{
    public bool fitHeight;
}

public static class NGUITools
{
    public static void AddWidgetCollider(GameObject go) { }

    public static void UpdateWidgetCollider(GameObject go) { }
}
