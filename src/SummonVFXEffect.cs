/*
 * A particle effect that brings a summoned character into play once its timer reaches SummonTime.
 * It reactivates the character and starts the character's assemble coroutine on the battle
 * manager. If a localized key is set, it also has the character speak an entrance line.
 */
using UnityEngine;
using UnityEngine.Localization;

public class SummonVfxEffect : ParticleEffectScript
{
    public LocalizedString SummonedCharacterEntranceLineKey;
    public GameText.GameTextStruct SummonedCharacterEntranceLine;
    public float SummonTime;
    public BattleCharacter SummonedCharacter;

    public void SummonCharacter()
    {
        SummonedCharacter.SetActiveGroup(true);
        // The coroutine is started on the battle manager rather than on this effect.
        SummonedCharacter.BattleManager.StartCoroutine(SummonedCharacter.Assemble(true));
        if (!SummonedCharacterEntranceLineKey.IsEmpty)
        {
            SummonedCharacter.SetCurrentLineToSpeak(UtilityClass.GetLocalizedStringTextWithVariables(SummonedCharacterEntranceLineKey, SummonedCharacterEntranceLine));
            SummonedCharacter.TriggerLine();
        }
    }

    public override void CustomUpdate()
    {
        base.CustomUpdate();
        // The activeSelf check means the summon runs once, because once the character is active,
        // later updates skip it.
        if (SummonedCharacter != null && InnerTimer >= SummonTime)
        {
            if (!SummonedCharacter.gameObject.activeSelf)
                SummonCharacter();
        }
    }

    private void OnValidate()
    {
        // Editor check that logs an error when the entrance text is filled in but its localization
        // key is empty.
        if (!string.IsNullOrEmpty(SummonedCharacterEntranceLine.Text))
        { 
            if (SummonedCharacterEntranceLineKey.IsEmpty)
            {
                Debug.LogError(name + ": Missing Entranceline", this);
            }
        }
    }
}
