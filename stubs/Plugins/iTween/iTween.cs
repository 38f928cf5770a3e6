// Replacement of iTween, written from the game's calls: a tween is a component on its target that
// moves, scales or counts a value over game time (linear; the ease type is not followed), sending
// "onupdate" with each value.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType { easeInCubic, easeInQuint, linear }

    public enum LoopType { none, loop }

    enum Kind { Move, Scale, Value }

    Kind kind;
    Hashtable args;
    float time;
    float delay;
    bool isLocal;
    LoopType loopType = LoopType.none;
    float elapsed;
    bool started;
    object from;
    object to;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, Hash("position", position, "time", time));
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, args);
    }

    public static void ScaleTo(GameObject target, Vector3 scale, float time)
    {
        ScaleTo(target, Hash("scale", scale, "time", time));
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Scale, args);
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Value, args);
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null) return;
        foreach (var running in target.GetComponents<iTween>())
        {
            if (running.kind == kind && (kind != Kind.Value || Equals(running.args["onupdate"], args["onupdate"]))) Destroy(running);
        }
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween.delay = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
        if (args.Contains("looptype")) tween.loopType = (LoopType)args["looptype"];
    }

    void Update()
    {
        if (delay > 0f)
        {
            delay -= Time.deltaTime;
            return;
        }
        if (!started)
        {
            started = true;
            Begin();
        }
        elapsed += Time.deltaTime;
        float t = time > 0f ? Mathf.Clamp01(elapsed / time) : 1f;
        Apply(t);
        if (elapsed < time) return;
        if (loopType == LoopType.loop)
        {
            elapsed = 0f;
            return;
        }
        Destroy(this);
    }

    void Begin()
    {
        if (kind == Kind.Value)
        {
            from = args["from"];
            to = args["to"];
            return;
        }
        Vector3 current = kind == Kind.Scale ? transform.localScale : isLocal ? transform.localPosition : transform.position;
        Vector3 end = current;
        var key = kind == Kind.Scale ? "scale" : "position";
        if (args.Contains(key)) end = (Vector3)args[key];
        if (args.Contains("x")) end.x = Convert.ToSingle(args["x"]);
        if (args.Contains("y")) end.y = Convert.ToSingle(args["y"]);
        if (args.Contains("z")) end.z = Convert.ToSingle(args["z"]);
        from = current;
        to = end;
    }

    void Apply(float t)
    {
        object value;
        if (from is Vector3) value = Vector3.Lerp((Vector3)from, (Vector3)to, t);
        else if (from is Vector2) value = (Vector2)Vector3.Lerp((Vector2)from, (Vector2)to, t);
        else value = Mathf.Lerp(Convert.ToSingle(from), Convert.ToSingle(to), t);

        if (kind == Kind.Move && isLocal) transform.localPosition = (Vector3)value;
        else if (kind == Kind.Move) transform.position = (Vector3)value;
        else if (kind == Kind.Scale) transform.localScale = (Vector3)value;

        if (args.Contains("onupdate")) gameObject.SendMessage((string)args["onupdate"], value, SendMessageOptions.DontRequireReceiver);
    }
}
