/*
 * A quest-map effect asset made of a type tag, an integer magnitude and a localized description.
 * Saving writes only the shared base data. Loading restores that base data and then copies the
 * type, magnitude and description from the database effect with the same ID, so those values come
 * from the current asset and not from the save.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New QuestMapSimpleEffect", menuName = "QuestMapEffects/QuestMapSimpleEffect")]
public class QuestMapSimpleEffect : QuestMapEffect
{
    public enum SimpleEffectTypes
    {
        BLESSING_OF_VIGOR,
        GUIDANCE_OF_THE_DIVINE,
        SPOOKY_ENVIRONMENT,
        DARK_PLACE,
        TRAPS_ALL_OVER,
        FULL_OF_RICHES,
        FULL_OF_LIFE,
        BEWARE_OF_OBSTACLES,
        SWARMING_WITH_ENEMIES,
        MORE_ELITES,
        FULL_OF_RESSOURCES,
        WEAKLINGS,
        HARDER_CHECKS,
        RAINY,
        NIGHTIME,
        NO_CAMPING,
        REINFORCING_BATTLES,
        DEATHWARD,
        FORTUNE_BLESSING,
        KNOWLEDGE_BLESSING,
        NON_LETHAL,
        WATCHFUL_EYES,
        NO_RETREAT,
        ALL_OR_NOTHING,
        SNOW_STORM,
        BATTLEMAPEFFECT,
    }

    public SimpleEffectTypes SimpleEffectType;
    public int Magnitude;
    public UnityEngine.Localization.LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;



    public override string GetDescription(TextManager textManager)
    {
        // The magnitude replaces the #POTENCY placeholder; for example, a Magnitude of 3 puts "3"
        // in its place.
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>() { new VariableReplacer("#POTENCY", Magnitude.ToString()) });
    }

    [System.Serializable]
    public class SaveDataQuestMapSimpleEffect : SaveDataQuestMapEffect
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Created through ScriptableObject.CreateInstance by type name and then filled by
            // LoadData.
            QuestMapSimpleEffect questMapSimpleEffect = ScriptableObject.CreateInstance("QuestMapSimpleEffect") as QuestMapSimpleEffect;
            questMapSimpleEffect.LoadData(this, globalDatabase);
            return questMapSimpleEffect;
        }
    }

    public override SaveDataType SaveData()
    {
        SaveDataQuestMapSimpleEffect saveDataQuestMapEffect = SaveQuestMapEffectDataBase(new SaveDataQuestMapSimpleEffect()) as SaveDataQuestMapSimpleEffect;
        return saveDataQuestMapEffect;
    }


    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataQuestMapEffect saveDataQuestMapEffect = saveDataType as SaveDataQuestMapEffect;
        LoadQuestMapEffectDataBase(saveDataQuestMapEffect, globalDatabase);

        QuestMapEffect baseQuestMapEffect = globalDatabase.GetQuestMapEffect(saveDataQuestMapEffect.ID);
        // When the database has no effect with that ID, only the base data is loaded and the other
        // fields keep their defaults.
        if (baseQuestMapEffect != null)
        {
            QuestMapSimpleEffect questMapSimpleEffect = baseQuestMapEffect as QuestMapSimpleEffect;
            DescriptionKey = questMapSimpleEffect.DescriptionKey;
            SimpleEffectType = questMapSimpleEffect.SimpleEffectType;
            Magnitude = questMapSimpleEffect.Magnitude;
            Description = questMapSimpleEffect.Description;
        }
    }

    /// <summary>
    /// Nothing to resolve here, because LoadData copies every field directly.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }
}
