// Stand-in for the LeanTween tweening library (no registry serves it), in the global namespace as
// its callers use it. Each call starts a tween that the engine's frame loop advances to its target
// over its time with its ease: move, rotate and scale of a GameObject, alphaCanvas, move and moveY
// of a RectTransform's anchoredPosition; onComplete, ping-pong loops and cancel.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only eight ease types exist here, while LeanTween's own enum has many more, such as
/// easeOutBounce or easeOutElastic; a caller that uses one of those will not compile against this
/// enum.
/// </summary>
public enum LeanTweenType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeOutCubic, easeInOutSine, easeInBack, easeOutBack }

public class LTDescr
{
    internal GameObject target;
    internal float time, passed;
    internal Action<float> apply;
    LeanTweenType ease;
    Action onComplete;
    bool pingPong;

    public LTDescr setEase(LeanTweenType type) { ease = type; return this; }
    public LTDescr setEaseInQuad() => setEase(LeanTweenType.easeInQuad);
    public LTDescr setEaseOutQuad() => setEase(LeanTweenType.easeOutQuad);
    public LTDescr setEaseInOutQuad() => setEase(LeanTweenType.easeInOutQuad);
    public LTDescr setEaseOutCubic() => setEase(LeanTweenType.easeOutCubic);
    public LTDescr setEaseInOutSine() => setEase(LeanTweenType.easeInOutSine);
    public LTDescr setEaseInBack() => setEase(LeanTweenType.easeInBack);
    public LTDescr setEaseOutBack() => setEase(LeanTweenType.easeOutBack);
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    /// <summary>Back and forth until cancelled.</summary>
    public LTDescr setLoopPingPong() { pingPong = true; return this; }

    /// <summary>Moves the tween on; true once it has reached its end.</summary>
    internal bool Advance(float dt)
    {
        passed += dt;
        float ratio = time > 0f ? passed / time : 1f;
        if (pingPong)
        {
            ratio %= 2f;
            apply(Ease(ratio > 1f ? 2f - ratio : ratio));
            return false;
        }
        apply(Ease(Math.Min(ratio, 1f)));
        if (ratio < 1f - Engine.Tolerance) return false;
        onComplete?.Invoke();
        return true;
    }

    float Ease(float t)
    {
        const float back = 1.70158f;
        return ease switch
        {
            LeanTweenType.easeInQuad => t * t,
            LeanTweenType.easeOutQuad => 1f - (1f - t) * (1f - t),
            LeanTweenType.easeInOutQuad => t < 0.5f ? 2f * t * t : 1f - MathF.Pow(2f - 2f * t, 2f) / 2f,
            LeanTweenType.easeOutCubic => 1f - MathF.Pow(1f - t, 3f),
            LeanTweenType.easeInOutSine => (1f - MathF.Cos(MathF.PI * t)) / 2f,
            LeanTweenType.easeInBack => (back + 1f) * t * t * t - back * t * t,
            LeanTweenType.easeOutBack => 1f + (back + 1f) * MathF.Pow(t - 1f, 3f) + back * MathF.Pow(t - 1f, 2f),
            _ => t,
        };
    }
}

public static class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();

    static LTDescr Add(GameObject target, float time, Action<float> apply)
    {
        var tween = new LTDescr { target = target, time = time, apply = apply };
        tweens.Add(tween);
        return tween;
    }

    static Vector3 Lerp(Vector3 from, Vector3 to, float t) => from + (to - from) * t;

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.position;
        return Add(gameObject, time, t => gameObject.transform.position = Lerp(from, to, t));
    }

    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.rotation.eulerAngles;
        return Add(gameObject, time, t => gameObject.transform.rotation = Quaternion.Euler(Lerp(from, to, t)));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        var from = gameObject.transform.localScale;
        return Add(gameObject, time, t => gameObject.transform.localScale = Lerp(from, to, t));
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = canvasGroup.alpha;
        return Add(canvasGroup.gameObject, time, t => canvasGroup.alpha = from + (to - from) * t);
    }

    public static LTDescr move(RectTransform rectTransform, Vector2 to, float time)
    {
        var from = rectTransform.anchoredPosition;
        return Add(rectTransform.gameObject, time, t =>
            rectTransform.anchoredPosition = new Vector2(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t));
    }

    public static LTDescr moveY(RectTransform rectTransform, float to, float time)
    {
        float from = rectTransform.anchoredPosition.y;
        return Add(rectTransform.gameObject, time, t => rectTransform.anchoredPosition.y = from + (to - from) * t);
    }

    public static void cancel(GameObject gameObject) => tweens.RemoveAll(tween => tween.target == gameObject);

    /// <summary>Called by the engine's frame loop; tweens of destroyed objects end.</summary>
    internal static void Update(float dt)
    {
        foreach (var tween in tweens.ToArray())
            if (tweens.Contains(tween) && (!tween.target || tween.Advance(dt))) tweens.Remove(tween);
    }

    internal static void Clear() => tweens.Clear();
}
