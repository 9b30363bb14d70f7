/*
 * Holds a group of status effects for a quest-map character, with a duration counted in encounters
 * or turns and an icon sprite. SaveData stores the duration, type, sprite ID and each effect's own
 * save data in a SaveDataQuestMapEffect, and LoadData rebuilds them from it. LoadReferences has to
 * run after LoadData so that each rebuilt effect can resolve its references.
 */
using System.Collections.Generic;
using UnityEngine;

public class QuestMapStatusEffect : ISavable
{
    public enum DurationTypes
    {
        ENCOUNTER,
        TURN
    }

    public DurationTypes DurationType;
    public int Duration;
    public SpriteScriptableObject Sprite;

    public List<StatusEffect> StatusEffects = new List<StatusEffect>();

    public QuestMapStatusEffect(DurationTypes durationType, int duration, SpriteScriptableObject sprite, List<StatusEffect> statusEffects)
    {
        DurationType = durationType;
        Duration = duration;
        Sprite = sprite;
        StatusEffects = statusEffects;
    }

    public SaveDataType SaveData()
    {
        SaveDataQuestMapEffect saveDataStatusEffect = new SaveDataQuestMapEffect();
        saveDataStatusEffect.Duration = Duration;
        saveDataStatusEffect.DurationType = DurationType;
        // Without a sprite the save keeps its default sprite ID, and LoadData later looks up that
        // default.
        if (Sprite != null)
        {
            saveDataStatusEffect.Sprite = Sprite.ID;
        }

        foreach (StatusEffect statusEffect in StatusEffects)
        {
            saveDataStatusEffect.StatusEffects.Add(statusEffect.SaveData() as StatusEffect.SaveDataStatusEffect);
        }
        return saveDataStatusEffect;
    }

    public void ApplyEffect(Character character)
    {
        // Only TURN effects act here; ENCOUNTER effects do nothing in this method.
        if (DurationType == DurationTypes.TURN)
        {
            foreach (StatusEffect statusEffect in StatusEffects)
            {
                statusEffect.ApplyEffect(character);
            }
        }
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataQuestMapEffect saveDataQuestMapEffect = saveDataType as SaveDataQuestMapEffect;

        DurationType = saveDataQuestMapEffect.DurationType;
        Duration = saveDataQuestMapEffect.Duration;
        Sprite = globalDatabase.GetSpriteScriptableObject(saveDataQuestMapEffect.Sprite);

        StatusEffects = new List<StatusEffect>();
        foreach (StatusEffect.SaveDataStatusEffect saveDataStatusEffect in saveDataQuestMapEffect.StatusEffects)
        {
            StatusEffects.Add(saveDataStatusEffect.GetLoadedData(globalDatabase) as StatusEffect);
        }
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataQuestMapEffect saveDataQuestMapEffect = saveDataType as SaveDataQuestMapEffect;
        // Pairs saved entries with loaded effects by position and skips saved entries past the end
        // of the loaded list; for example, with 3 saved and 2 loaded, the third is ignored.
        int current = 0;
        foreach (StatusEffect.SaveDataStatusEffect saveDataStatusEffect in saveDataQuestMapEffect.StatusEffects)
        {
            if (current < StatusEffects.Count)
            {
                StatusEffects[current].LoadReferences(saveDataStatusEffect, globalDatabase);
                current++;
            }
        }
    }
}
