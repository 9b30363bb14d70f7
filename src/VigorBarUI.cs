/*
 * Shows the party's vigor as a fill bar with "current/max" text, and flashes a warning image while
 * vigor is zero or below. CurrentlyFlashing records whether the looping flash tween is running, so
 * the flash starts and stops only when vigor crosses zero.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class VigorBarUI : MonoBehaviour
{
    public Animator Animator;
    public bool CurrentlyFlashing;
    public TextMeshProUGUI VigourText;
    public Image VigourBar;
    public QuestMapManager QuestMapManager;
    public Image ExhaustionIcon;
    public Image FlashingImage;
    public void SetVigor(int vigour, int maxVigour)
    {
        VigourBar.fillAmount = (float)vigour / (float)maxVigour;
        VigourText.text = vigour.ToString() + "/" + maxVigour.ToString();
        // Any positive vigor cancels the flash tween bound to FlashingImage's GameObject and hides
        // the image; repeated calls at zero never start a second tween.
        if (vigour > 0)
        {
            if (CurrentlyFlashing)
            {
                LeanTween.cancel(FlashingImage.gameObject);
                FlashingImage.gameObject.SetActive(false);
                CurrentlyFlashing = false;
            }
        }
        else
        {
            if (!CurrentlyFlashing)
            {
                FlashingImage.gameObject.SetActive(true);
                StartwarningFlash();
                CurrentlyFlashing = true;
            }
        }
    }

    /// <summary>
    /// Shows a full bar with "-/-" text in place of numbers.
    /// </summary>
    public void OnNoCamping()
    {
        VigourBar.fillAmount = 1f;
        VigourText.text = "-/-";
    }


    private void StartwarningFlash()
    {

        // The alpha restarts at 0, then ping-pongs between 0 and 1 at one second per direction
        // until SetVigor cancels it.
        FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, 0);
        LeanTween.value(FlashingImage.gameObject, 0, 1f, 1).setOnUpdate( (float value) => {
            FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
        }).setLoopPingPong();

    }

    public void SetExhaustionActive(bool active)
    {
        ExhaustionIcon.gameObject.SetActive(active);
    }
}
