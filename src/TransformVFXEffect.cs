/*
 * Drives one transformation effect. While enabled it counts time, reveals and assembles the
 * transformed character once ActivationTime has passed, and plays its audio commands as their
 * start times arrive. Enabling resets the run and extends the battle animation timer by
 * AnimationTime, and ItsDone marks the effect free and hides it.
 */
using UnityEngine;
using UnityEngine.Localization;

public class TransformVFXEffect : MonoBehaviour
{
    public LocalizedString TransformedCharacterEntranceLineKey;
    public GameText.GameTextStruct TransformedCharacterEntranceLine;

    public BattleCharacter TransformedCharacter;

    public float AnimationTime;

    public bool InUse;

    public float ActivationTime;
    private float Timer;
    private bool Activated;
    private int AudioIndex;

    public ParticleEffectScript.AudioCommand[] AudioCommands;

    private AudioSource PreviousSource;
    private void Update()
    {
        // The timer does not advance on the activation frame but keeps running afterwards for the
        // audio.
        if (!Activated && Timer > ActivationTime)
        {
            ActivateCharacter();
        }
        else
        {
            Timer += Time.deltaTime;
        }

        // At most one audio command fires per frame, and only the one at AudioIndex is tested, so
        // the commands must be ordered by startingTime.
        if (AudioIndex < AudioCommands.Length)
        {
            if (AudioCommands[AudioIndex].startingTime <= Timer)
            {
                if (PreviousSource != null)
                {
                    if (AudioCommands[AudioIndex].StopPreviousSound)
                    {
                        PreviousSource.Stop();
                    }
                }
             
                PreviousSource = TransformedCharacter.BattleManager.GlobalSoundManager.PlayEffectSound(AudioCommands[AudioIndex].AudioClip);
                AudioIndex++;
            }
        }
    }

    private void OnValidate()
    {
        // Editor check: entrance text without a localized key logs an error.
        if (!string.IsNullOrEmpty(TransformedCharacterEntranceLine.Text) && TransformedCharacterEntranceLineKey.IsEmpty)
        {
            Debug.LogError($"{name}: Missing Entranceline", this);
        }
    }

    public void ActivateCharacter()
    {
        Activated = true;
        TransformedCharacter.SetActiveGroup(true);
        // The assembly coroutine is started on the battle manager, not on this object.
        TransformedCharacter.BattleManager.StartCoroutine(TransformedCharacter.Assemble(false));
        if (!TransformedCharacterEntranceLineKey.IsEmpty)
        {
            TransformedCharacter.SetCurrentLineToSpeak(UtilityClass.GetLocalizedStringTextWithVariables(TransformedCharacterEntranceLineKey,
                TransformedCharacterEntranceLine));
            TransformedCharacter.TriggerLine();
        }
    }

    private void OnEnable()
    {
        Timer = 0;
        Activated = false;
        AudioIndex = 0;
        PreviousSource = null;
        // Without a target the effect disables itself at once.
        if (TransformedCharacter != null)
        {
            TransformedCharacter.BattleManager.ExtendAnimationTimer(AnimationTime);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void ItsDone()
    {
        AudioIndex = 0;
        InUse = false;
        gameObject.SetActive(false);
    }
}
