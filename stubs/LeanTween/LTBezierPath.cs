// Stand-in for dentedpixel LeanTween's LTBezierPath (global namespace): cubic Bezier curves that LeanTween.move can follow.
using UnityEngine;

/// <summary>
/// One or more cubic Bezier curves, four points each, given in LeanTween's documented order:
/// start point, end control, start control, end point. The ratio 0..1 is shared evenly between
/// the curves.
/// </summary>
public class LTBezierPath
{
    public Vector3[] pts;

    public LTBezierPath(Vector3[] pts_)
    {
        pts = pts_;
    }

    /// <summary>The point at ratio (0 = first start point, 1 = last end point).</summary>
    public Vector3 point(float ratio)
    {
        int curves = pts.Length / 4;
        float scaled = Mathf.Clamp01(ratio) * curves;
        int i = Mathf.Min((int)scaled, curves - 1);
        float t = scaled - i;
        Vector3 p0 = pts[4 * i], c1 = pts[4 * i + 2], c2 = pts[4 * i + 1], p3 = pts[4 * i + 3];
        float u = 1f - t;
        return p0 * (u * u * u) + c1 * (3f * u * u * t) + c2 * (3f * u * t * t) + p3 * (t * t * t);
    }
}
