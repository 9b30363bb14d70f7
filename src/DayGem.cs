/*
 * Animates the alpha of a gem's images with LeanTween. Init sets the lit state at once, LightGem
 * fades GemLight in over one second while Glow plays a punch ease, UnlightGem fades GemLight out,
 * and RestartLightGem fades out then lights again.
 */
using UnityEngine;
using UnityEngine.UI;

public class DayGem : MonoBehaviour
{
    public Image GemLight;
    public Image Glow;

    public void Init(bool light)
    {
        if (light)
        {
            GemLight.color = new Color(1, 1, 1, 1);
        }
        else
        {
            GemLight.color = new Color(1, 1, 1, 0);
        }
        // Glow starts invisible; only LightGem's punch tween shows it.
        Glow.color = new Color(1, 1, 1, 0);
    }

    public void LightGem()
    {
        LeanTween.value(this.gameObject, 0, 1, 1).setOnUpdate((float value) =>
        {
            GemLight.color = new Color(1, 1, 1, value);
        });
        LeanTween.value(this.gameObject, 0, 1, 1).setOnUpdate((float value) =>
        {
            // A punch ease on 0 to 1 spikes the glow and settles it back.
            Glow.color = new Color(1, 1, 1, value);
        }).setEasePunch();
    }

    public void UnlightGem()
    {
        LeanTween.value(this.gameObject, 1, 0, 1).setOnUpdate((float value) =>
        {
            GemLight.color = new Color(1, 1, 1, value);
        });
    }

    public void RestartLightGem()
    {
        LeanTween.value(this.gameObject, 1, 0, 1).setOnUpdate((float value) =>
        {
            GemLight.color = new Color(1, 1, 1, value);
        }).setOnComplete(() =>
        {
            // Chained in the completion callback so the relight starts only after the fade-out
            // ends.
            LightGem();
        });
    }
}
