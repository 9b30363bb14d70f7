/*
 * Base class for all items. It holds the localized name and description, tier, sprite, value,
 * requirement and loot flag, and it declares abstract equality, type, save, load and stacking
 * members. LoadSaveBaseItemData copies display data from the database item with the same ID.
 * GetNewInstance and GetItemSprite fall back to that database item when this object has no sprite.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public abstract class BaseItem : BaseScriptableObject, IInfoObject, ISavable
{
    /// <summary>
    /// Each text is given as a LocalizedString plus a GameTextStruct, and the two are passed
    /// together to GetLocalizedStringTextWithVariables.
    /// </summary>
    [SerializeField] protected LocalizedString NameLocalizedKey;
    [SerializeField] protected GameText.GameTextStruct Name;
    public UtilityClass.Tiers Tier;

    [SerializeField] protected Sprite ItemSprite;

    public int Value;

    public ObjectRequirements Requirement;

    public bool NotALootTableDrop;

    [SerializeField] protected LocalizedString DescriptionLocalizedKey;
    [SerializeField] protected GameText.GameTextStruct Description;

    public abstract bool IsEqual(BaseItem baseItem);

    public abstract ItemTypes GetItemType();

    public abstract SaveDataType SaveData();

    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);

    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    public abstract int GetMaxItemStackAmount();

    public enum ItemTypes
    {
        ACCESSOIR,
        ARMOR,
        WEAPON,
        CONSUMABLE,
        SKILLBOOK,
        CLASSBOOK,
        MATERIAL,
        MISC,
        GUILD_UPGRADE,
        EQUIPMENT_TEMPLATE,
        CONSUMABLE_QUESTMAP_EFFECT
    };

    [System.Serializable]
    public abstract class SaveDataBaseItem : SaveDataType
    {
        public string ID;
    }

    /// <summary>
    /// Only the ID is written; everything else is restored from the database when loading.
    /// </summary>
    public SaveDataType SaveBaseItemData(SaveDataBaseItem save)
    {
        save.ID = ID;
        return save;
    }

    /// <summary>
    /// If the ID is not found, nothing changes, not even ID. NotALootTableDrop is never copied.
    /// </summary>
    public void LoadSaveBaseItemData(SaveDataBaseItem saveDataBaseItem, Database globalDatabase)
    {
        BaseItem baseItem = globalDatabase.GetBaseItem(saveDataBaseItem.ID);
        if (baseItem != null)
        {
            this.NameLocalizedKey = baseItem.NameLocalizedKey;
            this.DescriptionLocalizedKey = baseItem.DescriptionLocalizedKey;
            ID = baseItem.ID;
            Name = baseItem.Name;
            Tier = baseItem.Tier;
            ItemSprite = baseItem.ItemSprite;
            Value = baseItem.Value;
            Requirement = baseItem.Requirement;
            Description = baseItem.Description;
        }
    }

    public virtual bool IsEquipment()
    {
        return false;
    }

    /// <summary>
    /// A list passed in is modified: the item's custom replacers are appended to the caller's list.
    /// A null argument gets a new list instead. getDescription works the same way.
    /// </summary>
    public virtual string GetName(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        if (variableReplacers != null)
        {
            variableReplacers.AddRange(GetCustomVariableReplacers(textManager));
        }
        else
        {
            variableReplacers = GetCustomVariableReplacers(textManager);
        }
        return UtilityClass.GetLocalizedStringTextWithVariables(NameLocalizedKey, Name, variableReplacers);
    }
    public virtual string getDescription(TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        if (variableReplacers != null)
        {
            variableReplacers.AddRange(GetCustomVariableReplacers(textManager));
        }
        else
        {
            variableReplacers = GetCustomVariableReplacers(textManager);
        }
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description, variableReplacers);
    }

    public virtual List<VariableReplacer> GetCustomVariableReplacers(TextManager textManager)
    {
        return new List<VariableReplacer>();
    }


    public virtual bool IsStackable()
    {
        return false;
    }

    /// <summary>
    /// When this object has no sprite, or instantiating throws, the database item with the same ID
    /// is instantiated instead of this object.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        try
        {
            if (ItemSprite == null)
            {
                return Instantiate(UtilityClass.GetDatabaseInstance().GetBaseItem(ID));

            }
            return Instantiate(this);
        }
        catch (System.Exception )
        {
           return Instantiate(UtilityClass.GetDatabaseInstance().GetBaseItem(ID));
        }
    }

    /// <summary>
    /// A missing sprite is filled from the database item with the same ID and cached on this
    /// object.
    /// </summary>
    public Sprite GetItemSprite()
    {
        if (ItemSprite == null)
        {
            BaseItem baseItem = UtilityClass.GetDatabaseInstance().GetBaseItem(ID);
            ItemSprite = baseItem.ItemSprite;
        }
        return ItemSprite;
    }
    /// <summary>
    /// These are editor checks only: a missing sprite logs a warning, and a missing name or
    /// description key logs an error.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (ItemSprite == null)
        {
            Debug.LogWarning(name + " has no Sprite", this);
        }

        if (NameLocalizedKey.IsEmpty || DescriptionLocalizedKey.IsEmpty)
        {
            Debug.LogError(name + "missing texts", this);
        }
    }
}
