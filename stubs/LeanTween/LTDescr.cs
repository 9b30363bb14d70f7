// Stand-in for dentedpixel LeanTween's LTDescr (global namespace): one running tween and the fluent set… calls the scripts chain on it.
using System;
using UnityEngine;

/// <summary>
/// One tween. After its delay it takes its start value (value tweens have theirs given), then
/// each frame sets the eased value between start and end and calls onUpdate; when
/// <see cref="passed"/> reaches <see cref="time"/> it sets the end value, then loops or ends with
/// onComplete. Punch and shake eases swing out and come back to the start value, so that is where
/// they end. A tween whose GameObject was destroyed is dropped without callbacks.
/// </summary>
public class LTDescr
{
    public int uniqueId;
    public float time;
    public float passed;
    public float delay;

    internal GameObject target;
    internal bool hasTarget, isValue, fromSet, started, cancelled, ignoreTimeScale;
    internal Vector3 from, to;
    internal Func<Vector3> getter;
    internal Action<Vector3> setter;

    Func<float, float> ease = t => t;
    bool returnsToStart, curveEase;
    int loopsLeft;          // -1: forever
    bool pingPong, backwards;
    Action<float> onUpdate;
    internal Action onComplete;
    Action onStart;

    /// <summary>Advances by dt seconds; true once the tween has ended (or its target is gone).</summary>
    internal bool Advance(float dt)
    {
        if (hasTarget && target == null) return true;
        if (delay > 0f)
        {
            delay -= dt;
            if (delay > 0f) return false;
            dt = -delay;
            delay = 0f;
        }
        if (!started)
        {
            started = true;
            if (!fromSet && getter != null) from = getter();
            fromSet = true;
            onStart?.Invoke();
            if (cancelled) return true;
        }
        passed += dt;
        bool end = passed >= time;
        float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        if (backwards) ratio = 1f - ratio;
        float eased = ease(ratio);
        if (end && !curveEase) eased = returnsToStart || backwards ? 0f : 1f;
        Vector3 value = from + (to - from) * eased;
        setter?.Invoke(value);
        onUpdate?.Invoke(isValue ? value.x : eased);
        if (!end || cancelled) return cancelled;
        bool again = pingPong ? !backwards || loopsLeft < 0 || --loopsLeft > 0 : loopsLeft != 0;
        if (again)
        {
            if (!pingPong && loopsLeft > 0) loopsLeft--;
            if (pingPong) backwards = !backwards;
            passed = time > 0f ? passed - time : 0f;
            return false;
        }
        onComplete?.Invoke();
        return true;
    }

    #region callbacks and timing

    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnStart(Action onStart) { this.onStart = onStart; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setPassed(float passed) { this.passed = passed; return this; }
    /// <summary>true: advanced by unscaled time, so it runs while Time.timeScale is 0.</summary>
    public LTDescr setIgnoreTimeScale(bool useUnScaledTime) { ignoreTimeScale = useUnScaledTime; return this; }
    /// <summary>Restarts from the start value; the count is the number of runs, -1 forever.</summary>
    public LTDescr setRepeat(int repeat) { loopsLeft = repeat < 0 ? -1 : Math.Max(0, repeat - 1); pingPong = false; return this; }
    /// <summary>Goes to the end value and back; loops counts there-and-back cycles, -1 forever.</summary>
    public LTDescr setLoopPingPong(int loops = -1) { loopsLeft = loops <= 0 ? -1 : loops; pingPong = true; return this; }

    #endregion

    #region eases

    public LTDescr setEase(AnimationCurve curve) { ease = curve.Evaluate; returnsToStart = false; curveEase = true; return this; }
    public LTDescr setEaseInQuad() => Ease(t => t * t);
    public LTDescr setEaseOutQuad() => Ease(t => 1f - (1f - t) * (1f - t));
    public LTDescr setEaseOutCubic() => Ease(t => 1f - Pow(1f - t, 3));
    public LTDescr setEaseInQuint() => Ease(t => Pow(t, 5));
    public LTDescr setEaseOutQuint() => Ease(t => 1f - Pow(1f - t, 5));
    public LTDescr setEaseOutExpo() => Ease(t => t >= 1f ? 1f : 1f - Pow(2f, -10f * t));
    public LTDescr setEaseInBack() => Ease(t => 2.70158f * t * t * t - 1.70158f * t * t);
    public LTDescr setEaseOutBack() => Ease(t => 1f + 2.70158f * Pow(t - 1f, 3) + 1.70158f * Pow(t - 1f, 2));
    public LTDescr setEaseOutBounce() => Ease(Bounce);

    /// <summary>Swings to the end value early, then dies out in smaller swings back to the start.</summary>
    public LTDescr setEasePunch()
    {
        ease = t => t < 0.1f ? t / 0.1f : Mathf.Cos((t - 0.1f) / 0.9f * 3f * Mathf.PI) * (1f - (t - 0.1f) / 0.9f);
        returnsToStart = true;
        curveEase = false;
        return this;
    }

    /// <summary>Shakes to either side of the start value, dying out, and ends at the start.</summary>
    public LTDescr setEaseShake()
    {
        ease = t => Mathf.Sin(t * 4f * Mathf.PI) * (1f - t);
        returnsToStart = true;
        curveEase = false;
        return this;
    }

    LTDescr Ease(Func<float, float> f) { ease = f; returnsToStart = curveEase = false; return this; }

    static float Pow(float x, float p) => (float)Math.Pow(x, p);

    static float Bounce(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }

    #endregion
}
