// Stand-in for the Unity engine's UI: canvases, images and texts keep their values;
// CrossFadeAlpha fades the graphic's render alpha over time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchoredPosition;
    }

    public class CanvasRenderer : Component
    {
        internal float alpha = 1;
        public float GetAlpha() => alpha;
        public void SetAlpha(float a) => alpha = a;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        RectTransform rect;
        readonly CanvasRenderer renderer = new CanvasRenderer();
        float fadeFrom, fadeTo, fadeTime, fadeElapsed;
        bool fadeUnscaled;
        static readonly List<Graphic> fading = new List<Graphic>();
        static bool hooked;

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

    public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

    public class Image : Graphic
    {
        public Sprite sprite, overrideSprite;
        public float fillAmount = 1;
        public bool preserveAspect, fillClockwise = true;
        public FillMethod fillMethod;
        public Type type;
        public enum Type { Simple, Sliced, Tiled, Filled }
    }

    public class RawImage : Graphic { public Texture texture; }

    public class Text : Graphic
    {
        public string text = "";
        public int fontSize = 14;
        public TextAnchor alignment;
    }

    public class Outline : Behaviour { public Color effectColor = Color.black; }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}
