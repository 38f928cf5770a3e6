// Replacement of NGUI's TweenAlpha and TweenPosition, written from the game's calls: once played (by
// Play or by being enabled again) a tween moves its value from `from` to `to` over `duration` seconds
// of game time, then disables itself.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    float factor;
    bool forward = true;
    bool playing;
    bool added;

    void OnEnable()
    {
        if (added) playing = true;
        added = true;
    }

    public void Play(bool forward)
    {
        this.forward = forward;
        playing = true;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        factor = 0f;
        Sample(forward ? 0f : 1f);
    }

    void Update()
    {
        if (!playing) return;
        factor += duration > 0f ? Time.deltaTime / duration : 1f;
        if (factor >= 1f)
        {
            factor = 0f;
            Sample(forward ? 1f : 0f);
            playing = false;
            enabled = false;
            return;
        }
        Sample(forward ? factor : 1f - factor);
    }

    protected abstract void Sample(float t);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    float value
    {
        get
        {
            var rect = GetComponent<UIRect>();
            return rect != null ? rect.alpha : 1f;
        }
        set
        {
            var rect = GetComponent<UIRect>();
            if (rect != null) rect.alpha = value;
        }
    }

    public void SetStartToCurrentValue() { from = value; }

    protected override void Sample(float t) { value = Mathf.Lerp(from, to, t); }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float t) { transform.localPosition = from + (to - from) * t; }
}
