/*
 * Defines a guild-wide effect as an asset, either one of the simple effect kinds or a mood change,
 * with a Duration that each new instance copies into RemainingDuration. Saving stores only the ID
 * and RemainingDuration. Loading creates a blank instance, restores those two values and copies
 * every other field from the database's asset with the same ID.
 */
using MyBox;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New GuildEffect", menuName = "Others/GuildEffect")]
public class GuildEffect : BaseScriptableObject, ISavable
{
    public Sprite Icon;
    public LocalizedString NameKey;
    public GameText.GameTextStruct Name;

    public LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;

    public int Duration;
    /// <summary>
    /// Hidden in the inspector because GetNewInstance sets it from Duration and save data restores
    /// it.
    /// </summary>
    [HideInInspector]
    public int RemainingDuration;

    public EffectTypes EffectType;

    /// <summary>
    /// MyBox shows these fields only for the matching EffectType.
    /// </summary>
    [ConditionalField("EffectType", false, EffectTypes.SIMPLE)]
    public SimpleEffectTypes SimpleEffectType;
    [ConditionalField("EffectType", false, EffectTypes.MOODCHANGE)]
    public MoodChange MoodChange;
    [ConditionalField("EffectType", false, EffectTypes.MOODCHANGE)]
    public bool Grimoire;


    public enum EffectTypes
    {
        SIMPLE,
        MOODCHANGE
    }

    public enum SimpleEffectTypes
    {
        UNSAFE_ROADS,
        MEDICAL_SUPPLIES,
        GRIMOIRE
    }

    public override BaseScriptableObject GetNewInstance()
    {
        // The first copy gets RemainingDuration set to Duration, and the second Instantiate
        // carries that value into the returned object.
        GuildEffect guildEffect = ScriptableObject.Instantiate(this);

        guildEffect.RemainingDuration = Duration;

        return ScriptableObject.Instantiate(guildEffect);
    }

    public SaveDataType SaveData()
    {
        return new SaveDataGuildEffect()
        {
            ID = this.ID,
            RemainingDuration = RemainingDuration
        };
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataGuildEffect saveData = saveDataType as SaveDataGuildEffect;

        ID = saveData.ID;
        RemainingDuration = saveData.RemainingDuration;

        // If the database has no effect with this ID, only ID and RemainingDuration are restored
        // and the other fields keep blank defaults.
        GuildEffect guildEffect = globalDatabase.GetGuildEffect(ID);

        if (guildEffect != null)
        {
            Icon = guildEffect.Icon;
            NameKey = guildEffect.NameKey;
            Name = guildEffect.Name;
            DescriptionKey = guildEffect.DescriptionKey;
            Description = guildEffect.Description;
            Duration = guildEffect.Duration;
            EffectType = guildEffect.EffectType;
            SimpleEffectType = guildEffect.SimpleEffectType;
            MoodChange = guildEffect.MoodChange;
            Grimoire = guildEffect.Grimoire;
        }
    }

    /// <summary>
    /// Nothing to resolve, because LoadData already copies every field from the database.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }

    [System.Serializable]
    public class SaveDataGuildEffect : SaveDataType
    {
        public string ID;
        public int RemainingDuration;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Created by type name, then filled by LoadData.
            GuildEffect guildEffect = ScriptableObject.CreateInstance("GuildEffect") as GuildEffect;
            guildEffect.LoadData(this, globalDatabase);

            return guildEffect;
        }
    }

    protected virtual void OnValidate()
    {
        if (Icon == null)
        {
            Debug.LogWarning(name + ": Icon missing", this);
        }

        if (Duration == 0)
        {
            Debug.LogWarning(name + ":Duration is 0. Should either be -1 or greater 0", this);
        }

        // A missing MoodChange counts as an error only for MOODCHANGE effects.
        if (EffectType == EffectTypes.MOODCHANGE && MoodChange == null)
        {
            Debug.LogError(name + ":Moodchange is missing!", this);
        }
    }
}
