/*
 * Defines one kind of relationship event as an asset with a point value and localized text.
 * RelationShip.AddRelationshipChange clones such an asset and links the clone to the relationship.
 * The clone's description fills #CHARACTER1 and #CHARACTER2 from that relationship, and its value
 * text fills #VALUE. Only the ID and the owning relationship's ID are saved: LoadData copies value
 * and texts from the database asset with that ID, and LoadReferences reattaches the relationship.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;


[CreateAssetMenu(fileName = "New RelationshipChange", menuName = "Relationships/RelationshipChange")]
public class RelationShipChange : BaseScriptableObject, ISavable, IInfoObject
{
    [SerializeField] protected int ChangeValue;
    public LocalizedString DescriptionKey;
    public GameText.GameTextStruct Description;
    public LocalizedString ValueTextKey;
    public GameText ValueGameText;

    /// <summary>
    /// Set when the change is added to a relationship or restored by LoadReferences; SaveData reads
    /// its ID, so saving requires it.
    /// </summary>
    public RelationShip RelationShip;

    [Serializable]
    public class SaveDataRelationShipChange : SaveDataType
    {
        public string ID;
        public string Relationship;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            RelationShipChange ReturnValue = ScriptableObject.CreateInstance("RelationShipChange") as RelationShipChange;
            ReturnValue.LoadData(this, globalDatabase);
            return ReturnValue;
        }
    }

    public string GetAPossibleReportDescription(TextManager textManager)
    {
        List<VariableReplacer> ListOfVariables = new List<VariableReplacer>();

        // Without a relationship the variable list stays empty; with one, both related characters
        // must be set, since their names are read.
        if (RelationShip != null)
        {
            VariableReplacer Character1Variable = new VariableReplacer("#CHARACTER1", RelationShip.RelatedCharacter1.GetName(textManager));
            VariableReplacer Character2Variable = new VariableReplacer("#CHARACTER2", RelationShip.RelatedCharacter2.GetName(textManager));
            ListOfVariables.Add(Character1Variable);
            ListOfVariables.Add(Character2Variable);
        }

        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, ListOfVariables);

    }

    /// <summary>
    /// Returns an Instantiate copy of this object, which AddRelationshipChange uses so each
    /// relationship holds its own entry.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    public string GetValueString(TextManager textManager) 
    {
        return ValueGameText.GetText(textManager.CurrentLanguage, new List<VariableReplacer> { new VariableReplacer("#VALUE", GetChangeValue().ToString())});
    }

    /// <summary>
    /// Unity editor callback on inspector edits; it flags assets with no value text, which
    /// GetValueString reads.
    /// </summary>
    private void OnValidate()
    {
        if (ValueGameText == null)
        {
            Debug.LogError(name + ": Missing GameText", this);
        }
    }

    public SaveDataType SaveData()
    {
        SaveDataRelationShipChange SavedData = new SaveDataRelationShipChange();
        SavedData.ID = ID;
        SavedData.Relationship = RelationShip.ID;
        return SavedData;
    }

    public int GetChangeValue() 
    {
        int ReturnValue = ChangeValue;
        int ChangeFromAbilities = 0;
        ReturnValue += ChangeFromAbilities;
        return ReturnValue;
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataRelationShipChange subSavedData = saveDataType as SaveDataRelationShipChange;
        ID = subSavedData.ID;
        // When the database has no asset with this ID, value and texts keep their defaults, so
        // GetChangeValue returns 0.
        RelationShipChange tempRelationShipChange = globalDatabase.GetRelationShipChange(ID);
        if (tempRelationShipChange != null)
        {
            ChangeValue = tempRelationShipChange.ChangeValue;
            DescriptionKey = tempRelationShipChange.DescriptionKey;
            Description = tempRelationShipChange.Description;
            ValueTextKey = tempRelationShipChange.ValueTextKey;
            ValueGameText = tempRelationShipChange.ValueGameText;
        }
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataRelationShipChange saveData = saveDataType as SaveDataRelationShipChange;
        RelationShip = globalDatabase.GetRelationShip(saveData.Relationship);
    }
}
