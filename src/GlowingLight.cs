using LTGUI = LeanTween;
using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// A glowing animation script, which pulses the outer radius of a light2D component.
/// </summary>
public class GlowingLight : MonoBehaviour
{
    #region attributes
    public Light2D Light;
    public float OuterMax;
    public float OuterMin;
    public float CycleLength;

    #endregion
    void Start()
    {

        // The radius swings between OuterMin and OuterMax.
        float difference = OuterMax - OuterMin;

        // The tween runs from -1 to 1 and Abs folds it, so each cycle goes max, min, max. Example:
        // min 2, max 4, value -0.5 gives 3. setRepeat(-1) repeats it forever.
        LTGUI.value(gameObject, -1f, 1f, CycleLength).setOnUpdate(
            (float value) =>
            {
                Light.pointLightOuterRadius = OuterMin + Mathf.Abs(value) * difference;
            }).setRepeat(-1);
    }


}
