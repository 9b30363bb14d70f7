/*
 * Shows one line of text in a speech bubble for a time derived from its reading length, at least
 * two seconds, then hides it. While a line is showing, new ones are blocked until it ends or is
 * reset, and disabling the object resets it.
 */
using System.Collections;
using UnityEngine;

public class GeneralSpeechbubbleScript : MonoBehaviour
{
    public SpeechBubble SpeechBubble;

    private Coroutine CurrentSpeakingCoroutine;

    public void OnDisable()
    {
        ResetSpeechLine();
    }

    public void SpeakLine(string text)
    {
        // A SpeakLine call made while a line is showing is dropped, not queued, and null or empty
        // text is ignored.
        if (CurrentSpeakingCoroutine == null)
            if (!string.IsNullOrEmpty(text))
                CurrentSpeakingCoroutine = StartCoroutine(SpeakLineCoroutine(text));
    }

    public void ResetSpeechLine()
    {
        if (CurrentSpeakingCoroutine != null)
        {
            StopCoroutine(CurrentSpeakingCoroutine);
            CurrentSpeakingCoroutine = null;
        }

        SpeechBubble.gameObject.SetActive(false);
    }

    private IEnumerator SpeakLineCoroutine(string text)
    {
        SpeechBubble.transform.localScale = Vector3.zero;
        float duration = UtilityClass.GetReadDurationForText(text);
        if (duration < 2.0f)
            duration = 2.0f;
        SpeechBubble.SpeakLine(text);
        yield return new WaitForSeconds(duration);
        SpeechBubble.gameObject.SetActive(false);
        CurrentSpeakingCoroutine = null;
    }
}
