// Stand-in for dentedpixel LeanTween (global namespace): the static LeanTween entry points the scripts call; tweens run on the frame step.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts, finds and cancels tweens. Tweens are advanced by a hidden GameObject
/// (DontDestroyOnLoad) whose behaviour steps them each frame; it is made on first use and made
/// again, empty, if a world reset removed it. Nothing is drawn.
/// </summary>
public static class LeanTween
{
    static LeanTweenRunner runner;
    static int lastId;

    static LeanTweenRunner Runner
    {
        get
        {
            if (runner == null)
            {
                var go = new GameObject("~LeanTween");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<LeanTweenRunner>();
            }
            return runner;
        }
    }

    static LTDescr Add(LTDescr d, float time)
    {
        d.uniqueId = ++lastId;
        d.time = time;
        // The tween list here grows without limit, unlike LeanTween, which keeps a fixed pool of
        // tweens (400 by default) and logs an error when that pool is full.
        Runner.Tweens.Add(d);
        return d;
    }

    static LTDescr Vector(GameObject go, float time, Vector3 to, Func<Vector3> get, Action<Vector3> set)
        => Add(new LTDescr { target = go, hasTarget = true, to = to, getter = get, setter = set }, time);

    static LTDescr Axis(GameObject go, float time, float to, Func<float> get, Action<float> set)
        => Add(new LTDescr { target = go, hasTarget = true, to = new Vector3(to, 0, 0),
            getter = () => new Vector3(get(), 0, 0), setter = v => set(v.x) }, time);

    #region values

    public static LTDescr value(float from, float to, float time)
        => Add(new LTDescr { from = new Vector3(from, 0, 0), to = new Vector3(to, 0, 0), fromSet = true, isValue = true }, time);

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
        => Add(new LTDescr { target = gameObject, hasTarget = true, from = new Vector3(from, 0, 0), to = new Vector3(to, 0, 0), fromSet = true, isValue = true }, time);

    public static LTDescr delayedCall(float delayTime, Action callback)
        => Add(new LTDescr(), delayTime).setOnComplete(callback);

    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
        => Add(new LTDescr { target = gameObject, hasTarget = true }, delayTime).setOnComplete(callback);

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
        => Axis(canvasGroup.gameObject, time, to, () => canvasGroup.alpha, a => canvasGroup.alpha = a);

    #endregion

    #region transforms

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, to, () => t.position, p => t.position = p);
    }

    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
        => Vector(rectTransform.gameObject, time, to, () => rectTransform.anchoredPosition3D, p => rectTransform.anchoredPosition3D = p);

    /// <summary>Moves along the path: the eased ratio is mapped onto the path's point().</summary>
    public static LTDescr move(GameObject gameObject, LTBezierPath path, float time)
    {
        Transform t = gameObject.transform;
        return Add(new LTDescr { target = gameObject, hasTarget = true, to = new Vector3(1, 0, 0), fromSet = true,
            setter = v => t.position = path.point(v.x) }, time);
    }

    public static LTDescr moveX(RectTransform rectTransform, float to, float time)
        => Axis(rectTransform.gameObject, time, to, () => rectTransform.anchoredPosition3D.x,
            x => { Vector3 p = rectTransform.anchoredPosition3D; p.x = x; rectTransform.anchoredPosition3D = p; });

    public static LTDescr moveY(RectTransform rectTransform, float to, float time)
        => Axis(rectTransform.gameObject, time, to, () => rectTransform.anchoredPosition3D.y,
            y => { Vector3 p = rectTransform.anchoredPosition3D; p.y = y; rectTransform.anchoredPosition3D = p; });

    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, to, () => t.localPosition, p => t.localPosition = p);
    }

    public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Axis(gameObject, time, to, () => t.localPosition.x, x => { Vector3 p = t.localPosition; p.x = x; t.localPosition = p; });
    }

    public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Axis(gameObject, time, to, () => t.localPosition.y, y => { Vector3 p = t.localPosition; p.y = y; t.localPosition = p; });
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform t = gameObject.transform;
        return Vector(gameObject, time, to, () => t.localScale, s => t.localScale = s);
    }

    public static LTDescr scaleY(GameObject gameObject, float to, float time)
    {
        Transform t = gameObject.transform;
        return Axis(gameObject, time, to, () => t.localScale.y, y => { Vector3 s = t.localScale; s.y = y; t.localScale = s; });
    }

    #endregion

    #region cancel

    /// <summary>Drops every tween on the object, without calling onComplete.</summary>
    public static void cancel(GameObject gameObject) => cancel(gameObject, false);

    /// <summary>Drops every tween on the object; with callOnComplete, calls each one's onComplete.</summary>
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (runner == null || (object)gameObject == null) return;
        List<LTDescr> dropped = runner.Tweens.FindAll(d => d.hasTarget && ReferenceEquals(d.target, gameObject));
        foreach (LTDescr d in dropped) d.cancelled = true;
        runner.Tweens.RemoveAll(d => d.cancelled);
        if (callOnComplete)
            foreach (LTDescr d in dropped) d.onComplete?.Invoke();
    }

    public static void cancel(RectTransform rectTransform) => cancel(rectTransform.gameObject);

    /// <summary>Drops the tween with this uniqueId, if it is still running.</summary>
    public static void cancel(int uniqueId)
    {
        if (runner == null) return;
        foreach (LTDescr d in runner.Tweens)
            if (d.uniqueId == uniqueId) d.cancelled = true;
        runner.Tweens.RemoveAll(d => d.cancelled);
    }

    public static void cancelAll()
    {
        if (runner == null) return;
        foreach (LTDescr d in runner.Tweens) d.cancelled = true;
        runner.Tweens.Clear();
    }

    #endregion
}

/// <summary>The hidden behaviour that advances the running tweens each frame.</summary>
internal class LeanTweenRunner : MonoBehaviour
{
    internal readonly List<LTDescr> Tweens = new List<LTDescr>();

    void Update()
    {
        // Callbacks may start or cancel tweens: work on a copy, new tweens start next frame.
        foreach (LTDescr d in Tweens.ToArray())
        {
            if (d.cancelled) continue;
            bool done;
            try
            {
                done = d.Advance(d.ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                done = true;
            }
            if (done)
            {
                d.cancelled = true;
                Tweens.Remove(d);
            }
        }
    }
}
