// Stand-in of the NGUI widgets, not NGUI: what the scripts set, kept and shown by `show`. A tap
// reaches a widget's scripts as NGUI's OnPress and OnClick messages.
using System.Globalization;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public float value { get; set; }

    protected override string StandInView() { return "progress " + (value * 100).ToString("0", CultureInfo.InvariantCulture) + "%"; }
}

public class UILabel : MonoBehaviour
{
    public string text { get; set; } = "";

    protected override string StandInView() { return "\"" + text + "\""; }
}
