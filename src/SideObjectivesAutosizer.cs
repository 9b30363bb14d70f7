/*
 * Keeps a panel's height tracking a target RectTransform's height plus 50 units, capped at
 * MaxHeight when growing. It does this by tweening the panel's sizeDelta.y over 0.5 seconds.
 * FixedUpdate compares the goal against CurrentTargetHeight, the goal of the last tween started,
 * so each change in goal starts at most one tween rather than one per physics step.
 */
using UnityEngine;

public class SideObjectivesAutoSizer : MonoBehaviour
{
    public RectTransform TargetRectTransform;
    public RectTransform RectTransform;
    /// <summary>
    /// This holds the goal of the most recent tween and starts at 0.
    /// </summary>
    float CurrentTargetHeight;

    public float MaxHeight;

    public void FixedUpdate()
    {
        if (CurrentTargetHeight != TargetRectTransform.rect.height + 50)
        {
            // Growing happens only when the panel is shorter than the goal. For example, a target
            // of 300 gives a goal of 350, and with MaxHeight 320 the panel tweens to 320 instead.
            if (RectTransform.rect.height < TargetRectTransform.rect.height + 50)
            {
                // Growth is capped at MaxHeight; once the cap is the current target, the height
                // stays at the cap.
                if (TargetRectTransform.rect.height + 50 > MaxHeight)
                {
                    if (CurrentTargetHeight != MaxHeight)
                        ChangeHeight(MaxHeight);
                    return;
                }
                ChangeHeight(TargetRectTransform.rect.height + 50);
            }
        }
        if (CurrentTargetHeight != TargetRectTransform.rect.height + 50)
        {
            // Shrinking is not capped: when the goal falls below the panel's current height, the
            // panel tweens down to the goal.
            if (RectTransform.rect.height > TargetRectTransform.rect.height + 50)
            {
                ChangeHeight(TargetRectTransform.rect.height + 50);
            }
        }
    }

    public void ChangeHeight(float targetHeight)
    {
        CurrentTargetHeight = targetHeight;
        // Any running tween on this object is cancelled so that two tweens never write sizeDelta
        // at once.
        LeanTween.cancel(gameObject);
        LeanTween.value(gameObject, RectTransform.rect.height, targetHeight, 0.5f).setOnUpdate((value) =>
        {
            RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, value);
        });
    }
}
