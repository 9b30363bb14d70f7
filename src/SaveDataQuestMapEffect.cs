/*
 * Serializable record of a quest map status effect: duration type, duration, saved status effects
 * and a sprite string, which GetLoadedData turns back into a QuestMapStatusEffect.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveDataQuestMapEffect : SaveDataType
{
    public QuestMapStatusEffect.DurationTypes DurationType;
    public int Duration;
    public List<StatusEffect.SaveDataStatusEffect> StatusEffects = new List<StatusEffect.SaveDataStatusEffect>();

    public string Sprite;

    public override ISavable GetLoadedData(Database globalDatabase)
    {
        // Constructed with ENCOUNTER, zero duration and null arguments, then given this record and
        // the database through LoadData.
        QuestMapStatusEffect saveData = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, 0, null, null);

        saveData.LoadData(this, globalDatabase);

        return saveData;
    }
}
