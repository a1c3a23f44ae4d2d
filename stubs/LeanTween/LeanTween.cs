// Replacement for the LeanTween tweening library: alpha and color fade the object's colour
// (sprite, mesh material, text mesh or UI graphic) over the given time, frame by frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unlike LeanTween's LTDescr, this offers no setters such as easing or callbacks, so every tween
/// here is linear.
/// </summary>
public class LTDescr
{
    internal GameObject target;
    internal Color from, to;
    internal bool alphaOnly;
    internal float time, elapsed;
}

public static class LeanTween
{
    static readonly List<LTDescr> running = new List<LTDescr>();
    static bool hooked;

    public static LTDescr alpha(GameObject go, float to, float time) => Start(go, new Color(0, 0, 0, to), true, time);
    public static LTDescr alpha(RectTransform rt, float to, float time) => Start(rt.gameObject, new Color(0, 0, 0, to), true, time);
    public static LTDescr color(GameObject go, Color to, float time) => Start(go, to, false, time);

    static LTDescr Start(GameObject go, Color to, bool alphaOnly, float time)
    {
        if (!hooked) { hooked = true; EngineHost.tick += Tick; }
        // Starting a tween cancels any tween already running on the object, whereas LeanTween lets
        // them run together until cancelled.
        running.RemoveAll(d => d.target == go);
        var d = new LTDescr { target = go, from = Get(go), to = to, alphaOnly = alphaOnly, time = time };
        running.Add(d);
        return d;
    }

    static void Tick()
    {
        if (running.Count == 0) return;
        foreach (LTDescr d in running.ToArray())
        {
            if (d.target == null) { running.Remove(d); continue; }
            d.elapsed += Time.deltaTime;
            float t = d.time <= 0 ? 1 : Mathf.Clamp01(d.elapsed / d.time);
            Color c = Color.Lerp(d.from, d.to, t);
            if (d.alphaOnly) { c = Get(d.target); c.a = Mathf.Lerp(d.from.a, d.to.a, t); }
            Set(d.target, c);
            if (t >= 1) running.Remove(d);
        }
    }

    static Color Get(GameObject go)
    {
        if (go.GetComponent<SpriteRenderer>() is SpriteRenderer sr) return sr.color;
        if (go.GetComponent<Graphic>() is Graphic g) return g.color;
        if (go.GetComponent<TextMesh>() is TextMesh tm) return tm.color;
        if (go.GetComponent<Renderer>() is Renderer r && r.sharedMaterial != null) return r.sharedMaterial.color;
        return Color.white;
    }

    static void Set(GameObject go, Color c)
    {
        foreach (SpriteRenderer sr in go.GetComponents<SpriteRenderer>()) sr.color = c;
        foreach (Graphic g in go.GetComponents<Graphic>()) g.color = c;
        foreach (TextMesh tm in go.GetComponents<TextMesh>()) tm.color = c;
        foreach (Renderer r in go.GetComponents<Renderer>()) if (!(r is SpriteRenderer) && r.sharedMaterial != null) r.material.color = c;
    }
}
