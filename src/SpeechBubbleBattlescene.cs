/*
 * Places, orients and sizes a speech bubble for one battle character, which Init must supply
 * before SpeakLine is called. SpeakLine moves the bubble to the character's bubble anchor if one
 * exists, mirrors it when the character faces left, and matches the audio volume to the effect
 * volume. It then hands the text to the base bubble and forces the layout to rebuild.
 * moveToPositionAsync is a coroutine that slides the bubble to a point.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpeechBubbleBattlescene : SpeechBubble
{

    public AudioSource AudioSource;

    private BattleCharacter BattleCharacter;

    public void Init(BattleCharacter battleCharacter)
    {
        BattleCharacter = battleCharacter;
    }

    public override void SpeakLine(string line)
    {
        if (BattleCharacter.SpeechbubblePosition != null)
        {
            transform.position = BattleCharacter.SpeechbubblePosition.position;
        }
        // Facing left mirrors the bubble by 180 degrees around Y, and the text is turned as
        // well; any other direction resets both rotations to zero.
        if (BattleCharacter.GetCurrentDirection() == BattleCharacter.Directions.LEFT)
        {
            SpeechBubbleText.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            transform.localEulerAngles = new Vector3(0, 180f, 0f);
        }
        else
        {
            SpeechBubbleText.transform.localEulerAngles = new Vector3(0, 0, 0f);
            transform.localEulerAngles = new Vector3(0, 0, 0f);
        }
        AudioSource.volume = BattleCharacter.GlobalSoundManager.EffectVolume;
        base.SpeakLine(line);
        // The canvas update and the disable/enable toggle of the layout group make the layout be
        // recomputed for the new line.
        Canvas.ForceUpdateCanvases();
        HorizontalLayoutGroup.enabled = false;
        HorizontalLayoutGroup.enabled = true;
    }

    public IEnumerator moveToPositionAsync(Vector3 position)
    {
        Vector3 StartPosition = transform.position;
        Vector3 Distance = position - StartPosition;
        Vector3 step = Distance / 10;

        // Ten equal steps, each followed by 0.01 s of real time, which is unaffected by time
        // scale; the final assignment snaps exactly to the goal.
        for (int i = 0; i < 10; i++)
        {
            transform.position = transform.position + step;
            yield return new WaitForSecondsRealtime(0.01f);
        }
        transform.position = position;
        yield return null;
    }
}
