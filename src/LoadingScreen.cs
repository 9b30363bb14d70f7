/*
 * Drives a loading overlay. Callers push a percentage and optional detail text, and Update redraws
 * the text and progress bar from those stored values once per second until loading is marked done.
 * LoadingDone then swaps the text for a press-button prompt, chosen by whether a controller is
 * connected, and pulses its alpha. OnEnable resets all of this, so the same object can be shown
 * again for another load.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public class LoadingScreen : MonoBehaviour
{
    public LocalizedString PressbuttonGameTextKey;
    public GameText.GameTextStruct PressbuttonGameText;
    public LocalizedString ControllerPressbuttonGameTextKey;
    public GlobalSceneManager GlobalSceneManager;

    public Image ProgressBar;
    public Image LoadingImage;
    public TextMeshProUGUI LoadingText;
    
    private bool LoadingFinished = false;
    private float timer = 0.0f;
    private int counter = 0;
    public const string LOADING_LOOP = "LoadingScreenLoadingText";
    public const string LOADING_DONE = "LoadingScreenLoadingDone";

    UtilityClass.Languages Language;

    private int CurrentProgress = 0;
    private string ProgressText;

    public RectTransform RectTransform;

    private void OnEnable()
    {
        float ratio = 1920f / 1080f;

        // Only screens at least as wide as 16:9 shrink the panel. At 2560x1080 the aspect 2.37
        // divided by 1.78 gives 1.33, so 800x450 is scaled by 0.75 to 600x337.5. Narrower screens
        // keep whatever size is already set.
        if (((float)Screen.width / (float)Screen.height)/ratio>=1.0f)
        {
            float scale = 1f / ((float)Screen.width / (float)Screen.height / ratio);
            RectTransform.sizeDelta = new Vector2(800, 450) * scale;
        }
        LoadingImage.color = new Color(1, 1, 1, 1);

        

        Language = UtilityClass.Languages.ENGLISH;
        counter = 0;
        timer = 0.0f;
        ProgressText = "";
        CurrentProgress = 0;
        LoadingFinished = false;

        ProgressBar.fillAmount = 0;
        // Stops the looping alpha tween that LoadingDone attaches to this text object, so a reused
        // screen starts fully visible.
        LeanTween.cancel(LoadingText.gameObject);
        LoadingText.alpha = 1;
        LoadingText.text = CurrentProgress.ToString() + "%";

        
    }

    private void Update()
    {
        if (!LoadingFinished)
        {
            // Redraws only after a full second of accumulated frame time, so values from
            // UpdateProgress can take up to a second to appear; counter cycles through 0 to 3 on
            // each tick.
            if (timer >= 1.0f)
            {
                timer = 0f;
                counter += 1;
                if (counter == 4)
                {
                    counter = 0;
                }

                LoadingText.text = CurrentProgress.ToString() + "%";


                if (!string.IsNullOrEmpty(ProgressText))
                {
                    LoadingText.text += UtilityClass.GetLocalizedLeftParenthese() + ProgressText + UtilityClass.GetLocalizedRightParenthese();
                }
                
                ProgressBar.fillAmount = CurrentProgress / 100f;
            }
            else
            {
                timer += Time.deltaTime;
            }
        }
        
    }

    /// <summary>
    /// Only stores the values; Update shows them on its next one-second tick.
    /// </summary>
    public void UpdateProgress(int progress, string progressText)
    {
        ProgressText = progressText;
        CurrentProgress = progress;
    }

    /// <summary>
    /// Redraws right away with the stored percentage, e.g. 50 fills the bar to 0.5.
    /// </summary>
    public void UpdateProgressTextImmediately(string progressText)
    {
        ProgressText = progressText;
        LoadingText.text = CurrentProgress.ToString() + "%";

        if(!string.IsNullOrEmpty(ProgressText))
        {
            LoadingText.text += UtilityClass.GetLocalizedLeftParenthese() + ProgressText + UtilityClass.GetLocalizedRightParenthese();
        }

        ProgressBar.fillAmount = CurrentProgress / 100f;
    }

    public void LoadingDone()
    {
        ProgressBar.fillAmount = 1;
        
        // Setting this flag stops Update from overwriting the prompt set below.
        LoadingFinished = true;

        if (GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            LoadingText.text = ControllerPressbuttonGameTextKey.GetLocalizedString();
        }
        else
        {
            LoadingText.text = UtilityClass.GetLocalizedStringTextWithVariables(PressbuttonGameTextKey, PressbuttonGameText);
        }
        
        // Tweens from -1 to 1 over 2 seconds and sets alpha to 1 minus the absolute value, so each
        // pass fades the prompt in and out. Ping-pong repeats this until OnEnable cancels tweens
        // on this object.
        LeanTween.value(LoadingText.gameObject, -1, 1, 2).setOnUpdate(
            (value) =>
            {
                LoadingText.alpha = 1 - Mathf.Abs(value);
            }).setLoopPingPong();
    }

    public void LoadingDoneNoTextChange()
    {
        ProgressBar.fillAmount = 1;

        LoadingText.text = "100%";

        LoadingFinished = true;
    }

    /// <summary>
    /// Resets only the stored percentage; LoadingFinished and the displayed text stay unchanged.
    /// </summary>
    public void ResetLoadingScreen()
    {
        CurrentProgress = 0;
    }
}
