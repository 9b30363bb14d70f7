/*
 * Tracks the bond between two characters as a clamped point total, a stage and a short history of
 * changes. AddRelationshipChange clones a change template, appends it to the history, adds its
 * value to TotalValue, clamps the total to -100..100 and fires an event. It does not touch the
 * stage: CheckRelationStage must be called to move RelationStage, based on the points and the
 * previous stage. Saving stores character IDs instead of references, so loading runs in two
 * passes. LoadData rebuilds the scalar fields and the change list, then LoadReferences resolves
 * the characters and hands each change its matching save entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A ScriptableObject, so it can exist as an editor asset made through this menu entry or be
/// created at runtime by GetNewRelationshipInstance.
/// </summary>
[CreateAssetMenu(fileName = "New Relationship", menuName = "Relationships/Relationship")]
public class RelationShip : ScriptableObject, ISavable
{
    /// <summary>
    /// Assigned as a new GUID string at creation and restored from saves; each change's save entry
    /// refers back to its relationship by this value.
    /// </summary>
    public string ID;

    /// <summary>
    /// Upper bound of the points; after clamping, a total equal to this is the only one that
    /// promotes a relationship to OATHSWORN in CheckRelationStage.
    /// </summary>
    public const int MaxPositivePoints = 100;
    /// <summary>
    /// Despite its name this is the lower bound of the points, -100; a total at this value is what
    /// moves most stages to NEMESIS.
    /// </summary>
    public const int MaxNegativePoints = -100;

    /// <summary>
    /// The romance flags and the save entries pair with these by position:
    /// Character1RomanticallyInterested goes with RelatedCharacter1,
    /// Character2RomanticallyInterested with RelatedCharacter2.
    /// </summary>
    public Character RelatedCharacter1;
    public Character RelatedCharacter2;

    public RelationStages RelationStage;

    /// <summary>
    /// History of applied changes, oldest first, capped at ten entries by AddRelationshipChange.
    /// </summary>
    private List<RelationShipChange> RelationShipChanges = new List<RelationShipChange>();


    public bool Character1RomanticallyInterested;
    public bool Character2RomanticallyInterested;

    /// <summary>
    /// Kept within -100..100 by CheckTotalValue after each added change and after loading; it is
    /// public, so a direct write can leave it out of range, and getRelationPoints clamps it again
    /// on read.
    /// </summary>
    public int TotalValue = 0;

    public enum RelationStages
    {
        AQUAINTANCE = 0,
        FRIEND = 1,
        OATHSWORN = 2,
        LOVER = 3,
        RIVAL = 4,
        NEMESIS = 5
    };

    /// <summary>
    /// Returns the internal list itself, not a copy, so a caller's edits change this relationship's
    /// history.
    /// </summary>
    public List<RelationShipChange> GetRelationShipChanges()
    {
        return RelationShipChanges;
    }


    /// <summary>
    /// The new relationship gets a fresh GUID ID and the AQUAINTANCE stage, with TotalValue 0 and
    /// both romance flags false from their defaults; the database is told through
    /// OnCreatedRelationship before it is returned.
    /// </summary>
    public static RelationShip GetNewRelationshipInstance(Character character1, Character character2, Database database) 
    {
        RelationShip ReturnValue = ScriptableObject.CreateInstance("RelationShip") as RelationShip;
        ReturnValue.ID = Guid.NewGuid().ToString();
        ReturnValue.RelatedCharacter1 = character1;
        ReturnValue.RelatedCharacter2 = character2;
        ReturnValue.RelationStage = RelationStages.AQUAINTANCE;
        database.OnCreatedRelationship(ReturnValue);
        return ReturnValue;
    }

    /// <summary>
    /// Reads TotalValue clamped to -100..100, e.g. a directly set 130 reads as 100 and -140 as
    /// -100; CheckRelationStage and RemoveLoverStatus take their thresholds from this value.
    /// </summary>
    public int getRelationPoints()
    {
        int ReturnValue = TotalValue;
        if (ReturnValue < MaxNegativePoints)
        {
            ReturnValue = MaxNegativePoints;
        }
        else if (ReturnValue > MaxPositivePoints)
        {
            ReturnValue = MaxPositivePoints;
        }
        return ReturnValue;
    }

    /// <summary>
    /// Any character that is not RelatedCharacter1, including one outside this relationship, gets
    /// Character2's flag.
    /// </summary>
    public bool IsRomanticallyInterestedInRelationship(Character character) 
    {
        if (RelatedCharacter1 == character) 
        {
            return Character1RomanticallyInterested;
        }
        return Character2RomanticallyInterested;
    }

    /// <summary>
    /// Returns weather the change from one relation stage to another is a positive one.
    /// </summary>
    /// <param name="oldStage"></param>
    /// <param name="newStage"></param>
    /// <returns></returns>
    public bool PositiveRelationshipChange(RelationStages oldStage, RelationStages newStage) 
    {
        // From AQUAINTANCE, a move to FRIEND, OATHSWORN or LOVER is positive; from FRIEND, a move
        // to OATHSWORN or LOVER; from OATHSWORN, only LOVER; from LOVER, nothing; from RIVAL,
        // AQUAINTANCE, FRIEND, OATHSWORN or LOVER; from NEMESIS, any new stage returns true.
        // Example: RIVAL to AQUAINTANCE gives true, AQUAINTANCE to RIVAL gives false.
        switch (oldStage) 
        {
            case RelationStages.AQUAINTANCE:
                if (newStage == RelationStages.FRIEND || newStage == RelationStages.OATHSWORN || newStage == RelationStages.LOVER) 
                {
                    return true;
                }
                return false;
            case RelationStages.FRIEND:
                if (newStage == RelationStages.OATHSWORN || newStage == RelationStages.LOVER) 
                {
                    return true;
                }
                return false;
            case RelationStages.OATHSWORN:
                if (newStage == RelationStages.LOVER) 
                {
                    return true;
                }
                return false;
            case RelationStages.LOVER:
                return false;
            case RelationStages.NEMESIS:
                return true;
            case RelationStages.RIVAL:
                if (newStage == RelationStages.AQUAINTANCE || newStage == RelationStages.FRIEND || newStage == RelationStages.OATHSWORN || newStage == RelationStages.LOVER) 
                {
                    return true;
                }
                return false;
            default:
                return false;
        }
    }

    public string getRelationshipStageText(TextManager textManager) 
    {
        return textManager.GetRelationshipStageText(RelationStage);
    }

    /// <summary>
    /// Returns the other side of the pair; any argument that is not RelatedCharacter1, even an
    /// outsider, gets RelatedCharacter1 back.
    /// </summary>
    public Character GetRelatedCharacter(Character character) 
    {
        if (RelatedCharacter1 == character) 
        {
            return RelatedCharacter2;
        }
        else 
        {
            return RelatedCharacter1;
        }
    }

    /// <summary>
    /// True when either side reports IsCharacterGone; a null side is skipped rather than counted.
    /// </summary>
    public bool HasDeadCharacter()
    {
        if ((RelatedCharacter1 != null && RelatedCharacter1.IsCharacterGone()) || (RelatedCharacter2 != null && RelatedCharacter2.IsCharacterGone())) 
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a new instance of this relationshipchange.
    /// </summary>
    /// <param name="relationShipChange"></param>
    /// <returns></returns>
    public RelationShipChange AddRelationshipChange(RelationShipChange relationShipChange, EventManager eventManager) 
    {
        // Works on the copy from GetNewInstance, so the back-link set next is written on the copy
        // and not on the argument.
        RelationShipChange ReturnValue = relationShipChange.GetNewInstance() as RelationShipChange;
        ReturnValue.RelationShip = this;
        RelationShipChanges.Add(ReturnValue);
        // Holds at most ten entries: the eleventh add removes index 0, the oldest.
        if (RelationShipChanges.Count > 10) 
        {
            RelationShipChanges.RemoveAt(0);
        }
        // The full change value is added first and the result is clamped afterwards, e.g.
        // TotalValue 95 plus a +10 change gives 105, stored as 100.
        TotalValue += ReturnValue.GetChangeValue();
        CheckTotalValue();
        // Fires after the total is updated, so listeners that read the relationship see the new
        // points; the new copy is passed as a RELATIONSHIP_CHANGE info object.
        eventManager.triggerEvent(Event.EventTypes.RELATIONSHIP_CHANGE_ADDED, new List<InfoObject>() { new InfoObject(InfoObject.InfoTypes.RELATIONSHIP_CHANGE, ReturnValue) });
        return ReturnValue;
    }    

    public RelationStages GetCurrentRelationStage() 
    {
        return RelationStage;
    }

    /// <summary>
    /// Returns the old stage.
    /// </summary>
    /// <returns></returns>
    public RelationStages CheckRelationStage()
    {
        // Captured before anything changes, so the caller can compare it with RelationStage
        // afterwards to see whether the stage moved.
        RelationStages OldStage = RelationStage;

        int RelationPoints = getRelationPoints();

        //find new stage if candidate for lover
        if (RelationPoints >= 50 && Character1RomanticallyInterested && Character2RomanticallyInterested
            && RelationStage != RelationStages.LOVER
            && !RelatedCharacter1.IsInARelationship() && !RelatedCharacter2.IsInARelationship()) 
        {
            // The pair becomes lovers only with at least 50 points, interest from both sides, the
            // stage not already LOVER and neither character already in a relationship; both
            // characters' lovers are reset before the stage is set. The switch then enters the
            // LOVER case, which acts only at 0 points or below, so the new LOVER stage stands.
            RelatedCharacter1.ResetLovers();
            RelatedCharacter2.ResetLovers();
            RelationStage = RelationStages.LOVER;
        }
        // Most stages are left at a different threshold from the one that enters them, e.g. RIVAL
        // is reached at -50 but turns back to AQUAINTANCE only at -25, so points hovering near a
        // threshold don't flip the stage back and forth.
        switch (RelationStage) 
        {
            
            // From AQUAINTANCE, -100 gives NEMESIS, -99..-50 RIVAL, 50..99 FRIEND and 100
            // OATHSWORN; -49..49 keeps AQUAINTANCE. Example: 60 points gives FRIEND.
            case RelationStages.AQUAINTANCE:
                {
                    if (RelationPoints <= MaxNegativePoints)
                    {
                        RelationStage = RelationStages.NEMESIS;
                    }
                    else if (RelationPoints <= -50 && RelationPoints > MaxNegativePoints)
                    {
                        RelationStage = RelationStages.RIVAL;
                    }
                    else if (RelationPoints >= 50 && RelationPoints < MaxPositivePoints)
                    {
                        RelationStage = RelationStages.FRIEND;
                    }
                    else if (RelationPoints >= MaxPositivePoints)
                    {
                        RelationStage = RelationStages.OATHSWORN;
                    }
                }
                break;
            // From RIVAL, -100 gives NEMESIS, -25..49 AQUAINTANCE, 50..99 FRIEND and 100
            // OATHSWORN; -99..-26 keeps RIVAL, so -40 stays RIVAL.
            case RelationStages.RIVAL:
                {
                    if (RelationPoints <= MaxNegativePoints)
                    {
                        RelationStage = RelationStages.NEMESIS;
                    }
                    else if (RelationPoints < 50 && RelationPoints >= -25)
                    {
                        RelationStage = RelationStages.AQUAINTANCE;
                    }
                    else if (RelationPoints >= 50 && RelationPoints < MaxPositivePoints)
                    {
                        RelationStage = RelationStages.FRIEND;
                    }
                    else if (RelationPoints >= MaxPositivePoints)
                    {
                        RelationStage = RelationStages.OATHSWORN;
                    }
                }
                break;
            // From NEMESIS, -49..-25 gives RIVAL, -24..49 AQUAINTANCE, 50..99 FRIEND and 100
            // OATHSWORN; -100..-50 keeps NEMESIS.
            case RelationStages.NEMESIS:
                {
                    if (RelationPoints <= -25 && RelationPoints > -50)
                    {
                        RelationStage = RelationStages.RIVAL;
                    }
                    else if (RelationPoints > -25 && RelationPoints < 50)
                    {
                        RelationStage = RelationStages.AQUAINTANCE;
                    }
                    else if (RelationPoints >= 50 && RelationPoints < MaxPositivePoints)
                    {
                        RelationStage = RelationStages.FRIEND;
                    }
                    else if (RelationPoints >= MaxPositivePoints)
                    {
                        RelationStage = RelationStages.OATHSWORN;
                    }
                }
                break;
            // From FRIEND, -100 gives NEMESIS, -99..-50 RIVAL, -49..24 AQUAINTANCE and 100
            // OATHSWORN; 25..99 keeps FRIEND, so 30 stays FRIEND although 30 would not make an
            // AQUAINTANCE a FRIEND.
            case RelationStages.FRIEND:
                {
                    if (RelationPoints <= MaxNegativePoints)
                    {
                        RelationStage = RelationStages.NEMESIS;
                    }
                    else if (RelationPoints <= -50 && RelationPoints > MaxNegativePoints)
                    {
                        RelationStage = RelationStages.RIVAL;
                    }
                    else if (RelationPoints > -50 && RelationPoints < 25)
                    {
                        RelationStage = RelationStages.AQUAINTANCE;
                    }
                    else if (RelationPoints >= MaxPositivePoints)
                    {
                        RelationStage = RelationStages.OATHSWORN;
                    }
                }
                break;
            // From OATHSWORN, -100 gives NEMESIS, -99..-50 RIVAL, -49..24 AQUAINTANCE and 25..74
            // FRIEND; 75..100 keeps OATHSWORN.
            case RelationStages.OATHSWORN:
                {
                    if (RelationPoints <= MaxNegativePoints)
                    {
                        RelationStage = RelationStages.NEMESIS;
                    }
                    else if (RelationPoints <= -50 && RelationPoints > MaxNegativePoints)
                    {
                        RelationStage = RelationStages.RIVAL;
                    }
                    else if (RelationPoints > -50 && RelationPoints < 25)
                    {
                        RelationStage = RelationStages.AQUAINTANCE;
                    }
                    else if (RelationPoints >= 25 && RelationPoints < 75)
                    {
                        RelationStage = RelationStages.FRIEND;
                    }
                }
                break;
            // A LOVER changes only at 0 points or below: -100 gives NEMESIS, -99..-50 RIVAL and
            // -49..0 AQUAINTANCE. Both romance flags are then cleared, so the lover check above
            // cannot restore LOVER until both are set again; above 0 the stage stays LOVER.
            case RelationStages.LOVER:
                {
                    if (RelationPoints <= 0)
                    {
                        if (RelationPoints <= MaxNegativePoints)
                        {
                            RelationStage = RelationStages.NEMESIS;
                        }
                        else if (RelationPoints > MaxNegativePoints && RelationPoints <= -50)
                        {
                            RelationStage = RelationStages.RIVAL;
                        }
                        else if (RelationPoints <= 0 && RelationPoints > -50)
                        {
                            RelationStage = RelationStages.AQUAINTANCE;
                        }
                        Character1RomanticallyInterested = false;
                        Character2RomanticallyInterested = false;
                    }
                }
                break;
        }

        return OldStage;
    }    

    /// <summary>
    /// Does nothing unless the stage is LOVER. It leaves the romance flags set and places the pair
    /// by points alone, with the same bands as a fresh AQUAINTANCE: -100 NEMESIS, -99..-50 RIVAL,
    /// 50..99 FRIEND, 100 OATHSWORN and anything else AQUAINTANCE. Example: 75 points gives FRIEND.
    /// </summary>
    public void RemoveLoverStatus()
    {
        if (RelationStage == RelationStages.LOVER)
        {
            int RelationPoints = getRelationPoints();

            RelationStage = RelationStages.AQUAINTANCE;

            if (RelationPoints <= MaxNegativePoints)
            {
                RelationStage = RelationStages.NEMESIS;
            }
            else if (RelationPoints <= -50 && RelationPoints > MaxNegativePoints)
            {
                RelationStage = RelationStages.RIVAL;
            }
            else if (RelationPoints >= 50 && RelationPoints < MaxPositivePoints)
            {
                RelationStage = RelationStages.FRIEND;
            }
            else if (RelationPoints >= MaxPositivePoints)
            {
                RelationStage = RelationStages.OATHSWORN;
            }
        }
    }

    /// <summary>
    /// Holds the characters as ID strings and the changes as their own save entries, so that
    /// LoadReferences can resolve them into objects later.
    /// </summary>
    [Serializable]
    public class SaveDataRelationship : SaveDataType 
    {
        public string ID;
        public string RelatedCharacter1;
        public string RelatedCharacter2;
        public RelationStages RelationStage;
        public int TotalValue;

        public List<RelationShipChange.SaveDataRelationShipChange> RelationShipChanges = new List<RelationShipChange.SaveDataRelationShipChange>();

        public bool Character1RomanticallyInterested;
        public bool Character2RomanticallyInterested;

        /// <summary>
        /// Creates an empty instance and fills only what LoadData sets; the Character references
        /// stay unset until LoadReferences runs with the same save entry.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            RelationShip ReturnValue = ScriptableObject.CreateInstance("RelationShip") as RelationShip;
            ReturnValue.LoadData(this, globalDatabase);
            return ReturnValue;
        }
    }

    /// <summary>
    /// Both characters must be set, since their IDs are read. Each history entry adds its own save
    /// entry in list order, and LoadReferences relies on that order to pair them back by index.
    /// </summary>
    public SaveDataType SaveData()
    {
        SaveDataRelationship saveData = new SaveDataRelationship();
        saveData.Character1RomanticallyInterested = Character1RomanticallyInterested;
        saveData.Character2RomanticallyInterested = Character2RomanticallyInterested;
        saveData.ID = ID;
        saveData.TotalValue = TotalValue;
        saveData.RelatedCharacter1 = RelatedCharacter1.GetID();
        saveData.RelatedCharacter2 = RelatedCharacter2.GetID();
        saveData.RelationStage = RelationStage;
        foreach (RelationShipChange relationShipChange in RelationShipChanges) 
        {
            saveData.RelationShipChanges.Add(relationShipChange.SaveData() as RelationShipChange.SaveDataRelationShipChange);
        }
        return saveData;
    }

    /// <summary>
    /// Check that the total value doesn't exceed the max or min.
    /// </summary>
    private void CheckTotalValue()
    {
        if (TotalValue > MaxPositivePoints)
        {
            TotalValue = MaxPositivePoints;
        }
        else if (TotalValue < MaxNegativePoints) 
        {
            TotalValue = MaxNegativePoints;
        }
    }

    /// <summary>
    /// First pass of loading: the total is clamped again, and the history is rebuilt in saved order
    /// from each entry's GetLoadedData, replacing any existing list.
    /// </summary>
    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataRelationship saveData = saveDataType as SaveDataRelationship;
        Character1RomanticallyInterested = saveData.Character1RomanticallyInterested;
        Character2RomanticallyInterested = saveData.Character2RomanticallyInterested;
        ID = saveData.ID;
        TotalValue = saveData.TotalValue;
        CheckTotalValue();
        RelationStage = saveData.RelationStage;
        RelationShipChanges = new List<RelationShipChange>();
        foreach (RelationShipChange.SaveDataRelationShipChange saveDataRelationShipChange in saveData.RelationShipChanges) 
        {
            RelationShipChanges.Add(saveDataRelationShipChange.GetLoadedData(globalDatabase) as RelationShipChange);
        }
    }

    /// <summary>
    /// Second pass, to run after LoadData: the characters are looked up by their saved IDs, and the
    /// i-th change save entry goes to the i-th rebuilt change. The count check skips save entries
    /// beyond the rebuilt list.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataRelationship saveData = saveDataType as SaveDataRelationship;
        RelatedCharacter1 = globalDatabase.GetCharacter(saveData.RelatedCharacter1);
        RelatedCharacter2 = globalDatabase.GetCharacter(saveData.RelatedCharacter2);
        int indexCounter = 0;
        foreach (RelationShipChange.SaveDataRelationShipChange subSaveData in saveData.RelationShipChanges)
        {
            if (indexCounter < RelationShipChanges.Count) 
            {
                RelationShipChanges[indexCounter].LoadReferences(subSaveData, globalDatabase);
            }
            indexCounter += 1;
        }
    }
}
