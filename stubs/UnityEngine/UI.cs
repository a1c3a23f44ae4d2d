// Stand-in for the Unity engine's UI: canvases, images and texts keep their values;
// CrossFadeAlpha fades the graphic's render alpha over time.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class RectTransform : Transform { }

    public class CanvasRenderer : Component
    {
        internal float alpha = 1;
        public float GetAlpha() => alpha;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        RectTransform rect;
        readonly CanvasRenderer renderer = new CanvasRenderer();
        float fadeFrom, fadeTo, fadeTime, fadeElapsed;
        bool fadeUnscaled;
        static readonly List<Graphic> fading = new List<Graphic>();
        static bool hooked;

        /// <summary>
        /// Each Graphic here creates its own RectTransform, separate from the object's transform;
        /// in Unity this returns the object's own RectTransform.
        /// </summary>
        public RectTransform rectTransform => rect ?? (rect = new RectTransform { gameObject = gameObject });
        public CanvasRenderer canvasRenderer => renderer;

        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            if (!hooked) { hooked = true; EngineHost.tick += Tick; }
            fadeFrom = renderer.alpha; fadeTo = alpha; fadeTime = duration; fadeElapsed = 0; fadeUnscaled = ignoreTimeScale;
            if (duration <= 0) { renderer.alpha = alpha; fading.Remove(this); return; }
            if (!fading.Contains(this)) fading.Add(this);
        }

        static void Tick()
        {
            foreach (Graphic g in fading.ToArray())
            {
                if (g == null) { fading.Remove(g); continue; }
                g.fadeElapsed += g.fadeUnscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(g.fadeElapsed / g.fadeTime);
                g.renderer.alpha = Mathf.Lerp(g.fadeFrom, g.fadeTo, t);
                if (t >= 1) fading.Remove(g);
            }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

}
