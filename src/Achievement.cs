/*
 * Defines an achievement asset tied to one character. Subclasses supply the condition, the
 * progress text and the text variables. CheckCondition runs the condition and, when it is met,
 * OnAccomplished grants reputation, informs the character and fires an ACHIEVEMENT_ACCOMPLISHED
 * event. Init must run first, because every reward and lookup goes through the stored character.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public abstract class Achievement : BaseScriptableObject, IInfoObject
{
    public LocalizedString NameLocalKey;
    public LocalizedString DescriptionKey;
    public GameText.GameTextStruct Name;
    public GameText.GameTextStruct Description;
    public Sprite Icon;
    public EquipmentBonus EquipmentBonus;
    public int ReputationGain;
    public bool SteamAchievement;
    public string AchievementAPI;
    /// <summary>
    /// Set only by Init and null until then, so OnAccomplished, HasCharacterAccomplishedAchievement
    /// and CheckCondition all depend on Init having run.
    /// </summary>
    protected Character Character;

    public void Init(Character character)
    {
        Character = character;
    }

    public abstract bool ConditionFullfilled();

    public void OnAccomplished()
    {
        Character.AddReputationPoints(ReputationGain);
        Character.OnAchievementCompleted(this);
        Character.FireEvent(Event.EventTypes.ACHIEVEMENT_ACCOMPLISHED, new List<InfoObject>(){new InfoObject(InfoObject.InfoTypes.ACHIEVEMENT, this)});
    }

    public bool HasCharacterAccomplishedAchievement()
    {
        return Character.HasAchievedAchievement(ID);
    }

    /// <summary>
    /// Does not consult HasCharacterAccomplishedAchievement, so each call that finds the condition
    /// met grants the reputation and fires the event again.
    /// </summary>
    public void CheckCondition()
    {
        if (ConditionFullfilled())
        {
            OnAccomplished();
        }
    }

    public Character GetCharacter()
    {
        return Character;
    }

    /// <summary>
    /// Editor-time check that logs one error for each empty localization key.
    /// </summary>
    private void OnValidate()
    {
        Name.OnValidate(this, int.MaxValue);
        if (NameLocalKey.IsEmpty)
        {
            Debug.LogError(name + ": missing name key", this);
        }
        if (DescriptionKey.IsEmpty)
        {
            Debug.LogError(name + ": missing descr key", this);
        }
    }

    public string GetDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, GetVariableReplacers(textManager));
    }

    public abstract string GetProgress(TextManager textManager);

    public string GetName(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(NameLocalKey, Name);
    }

    public abstract List<VariableReplacer> GetVariableReplacers(TextManager textManager);

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
