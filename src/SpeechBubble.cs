/*
 * Animates a speech bubble. Enabling it pops the bubble from zero to full scale over 0.3 seconds.
 * SpeakNewLine shrinks the bubble over 0.2 seconds, swaps the text, then grows it back.
 * OriginalLine is the line ResetLine returns to; SpeakLine sets it, or the first SpeakNewLine
 * takes it from the text already shown.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubble : MonoBehaviour
{
    string OriginalLine;
    string NewLine;
    public GameObject SpeechbubbleObject;
    [SerializeField] protected TextMeshProUGUI SpeechBubbleText;

    public HorizontalLayoutGroup HorizontalLayoutGroup;

    public AudioClipScript AudioClipScript;


    void OnEnable()
    {
        SpeechbubbleObject.transform.localScale = Vector3.zero;
        LeanTween.scale(SpeechbubbleObject, Vector3.one, 0.3f);
    }

    public Transform GetSpeechBubbleTransform()
    {
        return SpeechBubbleText.transform;
    }

    public void SpeakNewLine(string newLine)
    {
        if (OriginalLine == null)
            OriginalLine = SpeechBubbleText.text;
        NewLine = newLine;

        LeanTween.scale(SpeechbubbleObject, Vector3.zero, 0.2f).setOnComplete(() =>
        {
            ChangeLine();
            LeanTween.scale(SpeechbubbleObject, Vector3.one, 0.3f);
        });
    }
    public virtual void SpeakLine(string text)
    {
        // The text is set before the object is activated, so if it was inactive, the OnEnable
        // pop-in already shows the new line.
        AudioClipScript.PlaySound();
        SpeechBubbleText.text = text;
        OriginalLine = text;
        gameObject.SetActive(true);
    }

    public void ResetLine()
    {
        SpeakNewLine(OriginalLine);
    }

    public void ChangeLine()
    {
        SpeechBubbleText.text = NewLine;
        Canvas.ForceUpdateCanvases();

        // Turning the layout group off and on after the forced canvas update makes it lay out
        // again around the new text.
        HorizontalLayoutGroup.enabled = false;
        HorizontalLayoutGroup.enabled = true;
    }
}
