/*
 * Base asset for an effect attached to a quest on the quest map. It holds display data, exclusion
 * rules, a reward modifier and an optional battle map effect. Subclasses supply the description
 * and the save and load steps. Saving keeps only the ID. Loading looks up the database entry with
 * that ID and copies its fields onto this instance. ValidForQuest decides whether the effect may
 * be added to a given quest.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

public abstract class QuestMapEffect : BaseScriptableObject, ISavable
{
    public Sprite Icon;
    public LocalizedString EffectNameKey;
    public GameText.GameTextStruct EffectName;
    public enum QuestMapEffectTypes
    {
        SIMPLE,
        STATUS_EFFECT
    }
    public QuestMapEffectTypes QuestMapEffectType = QuestMapEffectTypes.SIMPLE;
    public List<QuestLocation> NotValidInQuestLocations = new();
    public List<NormalQuest.QuestTypes> NotValidForQuestTypes = new();
    public List<BaseQuest.QuestLengths> NotValidForQuestLengths = new();
    public float RewardModifier = 0;

    public bool HasBattleMapEffect = false;
    [ConditionalField(nameof(HasBattleMapEffect))]public BattleMapEffect BattleMapEffect;

    public abstract string GetDescription(TextManager textManager);

    public abstract SaveDataType SaveData();
    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);
    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    /// <summary>
    /// Instantiate clones this asset, so the returned instance can be changed without altering the
    /// shared asset.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    [System.Serializable]
    public class SaveDataQuestMapEffect : SaveDataType
    {
        public string ID;
        /// <summary>
        /// Always builds a QuestMapSimpleEffect and lets its LoadData fill it from the saved ID,
        /// whatever subclass was saved.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            QuestMapSimpleEffect questMapSimpleEffect = CreateInstance(nameof(QuestMapSimpleEffect)) as QuestMapSimpleEffect;
            questMapSimpleEffect.LoadData(this, globalDatabase);
            return questMapSimpleEffect;
        }
    }

    /// <summary>
    /// Only the ID comes from the save data. If the database has no effect with that ID, every
    /// other field keeps its current value. The three exclusion lists are assigned by reference, so
    /// they are the database entry's own list objects.
    /// </summary>
    public void LoadQuestMapEffectDataBase(SaveDataQuestMapEffect saveDataQuestMapEffect, Database database)
    {
        ID = saveDataQuestMapEffect.ID;
        QuestMapEffect load = database.GetQuestMapEffect(ID);
        if (load != null)
        {
            EffectNameKey = load.EffectNameKey;
            EffectName = load.EffectName;
            Icon = load.Icon;
            QuestMapEffectType = load.QuestMapEffectType;
            HasBattleMapEffect = load.HasBattleMapEffect;
            BattleMapEffect = load.BattleMapEffect;

            NotValidForQuestTypes = load.NotValidForQuestTypes;
            NotValidInQuestLocations = load.NotValidInQuestLocations;
            NotValidForQuestLengths = load.NotValidForQuestLengths;
            RewardModifier = load.RewardModifier;
        }
    }

    public bool ValidForQuest(NormalQuest normalQuest)
    {
        // Rejects an effect that is already on the quest or already among the location's effects,
        // matched by ID. The location check relies on the found element's implicit bool
        // conversion, so no match counts as false.
        if(normalQuest.QuestMapEffects.FirstOrDefault(effect => effect.ID == ID) != null || (normalQuest.QuestLocation.LocationEffects.FirstOrDefault(effect => effect.ID == ID)))
        {
            return false;
        }

        // The same implicit bool conversion applies here: the quest passes this check unless its
        // location's ID appears in the exclusion list.
        if(NotValidInQuestLocations.FirstOrDefault(loc => loc.ID == normalQuest.QuestLocation.ID))
        {
            return false;
        }

        if (NotValidForQuestTypes.Contains(normalQuest.GetQuestType()))
        {
            return false;
        }

        if (NotValidForQuestLengths.Contains(normalQuest.QuestLength))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Writes only the ID into the caller's save object and returns that same object.
    /// </summary>
    public SaveDataType SaveQuestMapEffectDataBase(SaveDataQuestMapEffect saveDataQuestMapEffect)
    {
        saveDataQuestMapEffect.ID = ID;
        return saveDataQuestMapEffect;
    }

    protected virtual void OnValidate()
    {
        if (Icon == null)
        {
            Debug.LogWarning(name + ": has no Icon");
        }
    }
}
