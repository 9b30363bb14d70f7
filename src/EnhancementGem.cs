/*
 * Material item that carries equipment bonuses and the kinds of equipment it can be applied to.
 * Its description adds a usable-on line after the base text, and editor validation logs an error
 * when no equipment kind is chosen. Saving writes only the stackable data. Loading restores that
 * data and copies both lists by reference from the database gem with the same ID, so the loaded
 * gem shares them with the database asset.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "New EnhancementGem", menuName = "Items/EnhancementGem")]
public class EnhancementGem : ItemMaterial
{
    [SerializeField] public List<EquipmentBonus> EquipmentBonus = new List<EquipmentBonus>();
    public List<EnhancementTypes> EnhancableEquipment = new List<EnhancementTypes>();
    public enum EnhancementTypes 
    { 
        ARMOR, 
        WEAPON, 
        ACCESSOIR 
    }
    
    public override BaseItem.ItemTypes GetItemType()
    {
        return ItemTypes.MATERIAL;
    }

    public override string getDescription(TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        // A blank line separates the base description from the usable-on text.
        return base.getDescription(textManager, variableReplacers) + "\n\n" + textManager.GetGemUsableOnText(this);
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when the asset changes. The error names the asset and
    /// passes it as context, so it can be selected from the console.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();

        if(EnhancableEquipment.Count == 0)
        {
            Debug.LogError(this.name + ": No Equipment chosen", this);
        }
    }

    [System.Serializable]
    public class SaveDataEnhancementGem : SaveDataItemMaterial
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            EnhancementGem loadedData = ScriptableObject.CreateInstance($"{nameof(EnhancementGem)}") as EnhancementGem;
            loadedData.LoadData(this, globalDatabase);
            return loadedData;
        }
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataEnhancementGem saveDataEnhancementGem = saveDataType as SaveDataEnhancementGem;

        LoadSaveStackableItemData(saveDataEnhancementGem, globalDatabase);

        BaseItem baseItem = globalDatabase.GetBaseItem(saveDataEnhancementGem.ID);

        if (baseItem != null)
        {
            EnhancementGem baseEnhancementGem = baseItem as EnhancementGem;
            EquipmentBonus = baseEnhancementGem.EquipmentBonus;
            EnhancableEquipment = baseEnhancementGem.EnhancableEquipment;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }

    public override SaveDataType SaveData()
    {
        SaveDataEnhancementGem saveDataEnhancementGem = new SaveDataEnhancementGem();

        return SaveStackableItemData(saveDataEnhancementGem);
    }

}
