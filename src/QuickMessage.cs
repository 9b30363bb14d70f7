/*
 * Shows one sliding, fading notice. The manager sets its text with SetMessage and starts it with
 * StartDisplayMessage. When the animation ends, the notice reports back through OnPopupDone so the
 * next one can run.
 */
using UnityEngine;
using TMPro;

public class QuickMessage : MonoBehaviour
{
    [SerializeField] protected TextMeshProUGUI Message;
    [SerializeField] protected RectTransform RectTransform;
    [SerializeField] protected CanvasGroup CanvasGroup;
    QuickMessageManager QuickMessageManager;
    public void SetMessage(string message, Sprite image, QuickMessageManager quickMessageManager)
    {
        QuickMessageManager = quickMessageManager;
        Message.text = message;
    }

    private void OnDestroy()
    {
        // Cancels any tweens still running on this object, so their callbacks do not fire after it
        // is destroyed.
        LeanTween.cancel(gameObject);
    }
    public void StartDisplayMessage()

    {
        CanvasGroup.alpha = 0.0f;
        RectTransform.anchoredPosition = new Vector2(-150, -50);
        gameObject.SetActive(true);
        // The fade-in takes 0.5 s. Alpha goes from 0 to 1 and x slides from -150 to 0. At value
        // 0.5, x is -150 + 75 = -75.
        LeanTween.value(gameObject, 0.0f, 1.0f, 0.5f).setOnUpdate(delegate (float value)
        {
            if (CanvasGroup != null && RectTransform != null)
            {
                CanvasGroup.alpha = value;
                RectTransform.anchoredPosition = new Vector2(-150 + 150 * value, -50);
            }
        }).setOnComplete(delegate ()
        {
            // After a 1 s hold, the fade-out moves x from 0 to 150 over 0.5 s. At value 0.5, x is
            // 75.
            LeanTween.value(gameObject, 1.0f, 0.0f, 0.5f).setOnUpdate(delegate (float value)
            {
                if (CanvasGroup != null && RectTransform != null)
                {
                    CanvasGroup.alpha = value;
                    RectTransform.anchoredPosition = new Vector2(150 - 150 * value, -50);
                }
            }).setDelay(1).setOnComplete(delegate ()
            {
                OnPopupDone();
            });
        });
    }
    public void OnPopupDone()
    {
        // The manager removes this notice from its queue and starts the next one before this
        // object is deactivated.
        QuickMessageManager.OnPopupDone();
        gameObject.SetActive(false);
    }
    public void SetInactive()
    {
        gameObject.SetActive(false);
    }
}
