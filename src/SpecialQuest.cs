/*
 * Defines a scripted quest asset that carries its own dialogues, a prebuilt static map,
 * story-point outcomes and a set of named quest values that track progress. AddQuestValues merges
 * incoming values into CurrentQuestValues and then asks the dungeon to re-check its conditional
 * map objects, while HasQuestValue tests a stored value against a required one. Saving writes only
 * the runtime state (quest values, played dialogue IDs, extra story points) plus base quest data.
 * Loading restores that state and then copies each design field from the database entry with the
 * same ID. LoadAsset queues the map and dependent objects for loading, and GetStaticQuestMap later
 * fetches the map synchronously.
 */
using static GameText;
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New SpecialQuest", menuName = "Quests/SpecialQuest")]
public class SpecialQuest : BaseQuest,IInfoObject
{
    /// <summary>
    /// Addressable objects queued in LoadAsset in the same batch as the static map.
    /// </summary>
    public List<AssetReferenceGameObject> DependantObjectsToLoad = new List<AssetReferenceGameObject>();
    public List<Dialogue> Dialogues = new List<Dialogue>();
    /// <summary>
    /// Runtime progress state: AddQuestValues writes it, HasQuestValue reads it, and SaveData and
    /// LoadData carry it; OnValidate reports an error if the asset itself has entries.
    /// </summary>
    [SerializeField] List<QuestValues> CurrentQuestValues = new List<QuestValues>();
    /// <summary>
    /// Unity does not serialize this private field because it has no SerializeField, so played
    /// dialogue IDs persist only through SaveData and LoadData. OnDialoguePlayed adds without
    /// checking, so an ID can appear more than once.
    /// </summary>
    List<string> AlreadyPlayedDialogues = new List<string>();

    /// <summary>
    /// Saved and loaded with the runtime state rather than copied from the database entry, so
    /// entries added during play persist.
    /// </summary>
    [SerializeField] public List<StoryManager.StoryPoints> AdditionalStoryPointsToAddOnComplete = new List<StoryManager.StoryPoints>();

    public AssetReferenceGameObject StaticMapReference;
    public LocalizedString QuestTitleKey;
    public LocalizedString QuestDescriptionKey;

    public GameTextStruct QuestTitle;
    public GameTextStruct QuestDescription;
    public bool PartySizeLimit;
    /// <summary>
    /// MyBox shows MaxPartySize in the inspector only while PartySizeLimit is set, and
    /// GetMaxPartySizeForQuest reads it only in that case.
    /// </summary>
    [ConditionalField(nameof(PartySizeLimit))]
    public int MaxPartySize;


    public int ExperiencePointsReward;

    public WorldEvent StartingEvent;
    public Dialogue StartingDialogue;
    public ObjectRequirements.ObjectRequirementStruct ObjectRequirement;
    public bool RepeatableAfterLoss;
    public ObjectRequirements.ObjectRequirementStruct RepeatableAfterLossObjectRequirement;

    public bool StoryOutcomeOnEmbark;
    [ConditionalField(nameof(StoryOutcomeOnEmbark))]
    public StoryManager.StoryPoints RelatedStoryPointOnEmbark;

    public bool StoryOutcomeSuccess;
    [ConditionalField(nameof(StoryOutcomeSuccess))]
    public StoryManager.StoryPoints RelatedStoryPointToCompleteOnSuccess;

    public bool StoryOutcomeFailure;
    [ConditionalField(nameof(StoryOutcomeFailure))]
    public StoryManager.StoryPoints RelatedStoryPointToCompleteOnFailure;

    /// <summary>
    /// Special quests offer no text variables, so an empty list is returned.
    /// </summary>
    public override List<VariableReplacer> GetPossibleVariableReplacers(QuestMapManager questMapManager, TextManager textManager)
    {
        return new List<VariableReplacer>();
    }

    public override QuestCategories GetQuestCategory()
    {
        return QuestCategories.SPECIAL;
    }

    /// <summary>
    /// Checks whether the stored value with the same Identifier meets the required one. With no
    /// stored entry, only an all-default requirement (false, 0, 0, null or empty string) counts as
    /// met. Otherwise BoolValue must match exactly, FloatValue and IntValue must be at least the
    /// required amounts, and the strings must be equal or both null or empty. Example: a required
    /// IntValue of 3 passes against a stored 5 and fails against a stored 2. A required BoolValue
    /// of false fails against a stored true.
    /// </summary>
    public bool HasQuestValue(QuestValues questValue)
    {
        // Only the first entry with a matching Identifier is considered.
        QuestValues questValueToCheck = CurrentQuestValues.FirstOrDefault((QuestValues value) => value.Identifier == questValue.Identifier);

        if (questValueToCheck == null)
        {
            if (questValue.BoolValue || questValue.FloatValue != 0 || questValue.IntValue != 0 || !string.IsNullOrEmpty(questValue.StringValue))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        if (questValueToCheck.BoolValue == questValue.BoolValue
            && questValueToCheck.FloatValue >= questValue.FloatValue
            && questValueToCheck.IntValue >= questValue.IntValue && (questValueToCheck.StringValue == questValue.StringValue
            || (string.IsNullOrEmpty(questValueToCheck.StringValue) && string.IsNullOrEmpty(questValue.StringValue))))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Records a dialogue ID so HasDialogueAlreadyBeenPlayed reports it; SaveData persists the
    /// list.
    /// </summary>
    public void OnDialoguePlayed(string dialogueID)
    {
        AlreadyPlayedDialogues.Add(dialogueID);
    }

    public bool HasDialogueAlreadyBeenPlayed(string id)
    {
        return AlreadyPlayedDialogues.Contains(id);
    }

    /// <summary>
    /// Restores the quest from its save in three steps: base quest data first, then the saved quest
    /// values and extra story points, then each design field from the database entry with this
    /// quest's ID. If no such entry exists, the design fields keep whatever the instance already
    /// holds.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataSpecialQuest saveDataSpecialQuest = saveDataType as SaveDataSpecialQuest;
        LoadBaseQuestData(saveDataSpecialQuest, globalDatabase);
        CurrentQuestValues = new List<QuestValues>();
        // A new list is made, but the QuestValues objects in it are the ones from the save.
        CurrentQuestValues.AddRange(saveDataSpecialQuest.QuestValues);

        AdditionalStoryPointsToAddOnComplete = new List<StoryManager.StoryPoints>();

        // A save whose list is null leaves the quest with an empty list.
        if(saveDataSpecialQuest.AdditionalStoryPointsToAddOnComplete != null)
        {
            AdditionalStoryPointsToAddOnComplete.AddRange(saveDataSpecialQuest.AdditionalStoryPointsToAddOnComplete);
        }

        // Assigned by reference, so the quest and the save object share one list.
        AlreadyPlayedDialogues = saveDataSpecialQuest.AlreadyPlayedDialogues;
        // Design data is not stored in the save; it is read again from the database entry, so
        // changes to the asset apply to loaded games.
        BaseQuest baseQuest = globalDatabase.GetBaseQuest(ID);

        if (baseQuest != null)
        {
            SpecialQuest specialQuest = baseQuest as SpecialQuest;
            ObjectRequirement = specialQuest.ObjectRequirement;
            QuestTitleKey = specialQuest.QuestTitleKey;
            QuestDescriptionKey = specialQuest.QuestDescriptionKey;
            QuestTitle = specialQuest.QuestTitle;
            StartingEvent = specialQuest.StartingEvent;
            StartingDialogue = specialQuest.StartingDialogue;
            QuestDescription = specialQuest.QuestDescription;
            Dialogues = specialQuest.Dialogues;
            PartySizeLimit = specialQuest.PartySizeLimit;
            MaxPartySize = specialQuest.MaxPartySize;

            StoryOutcomeSuccess = specialQuest.StoryOutcomeSuccess;
            RelatedStoryPointToCompleteOnSuccess = specialQuest.RelatedStoryPointToCompleteOnSuccess;
            StoryOutcomeFailure = specialQuest.StoryOutcomeFailure;
            RelatedStoryPointToCompleteOnFailure = specialQuest.RelatedStoryPointToCompleteOnFailure;

            RepeatableAfterLoss = specialQuest.RepeatableAfterLoss;
            RepeatableAfterLossObjectRequirement = specialQuest.RepeatableAfterLossObjectRequirement;

            RelatedStoryPointOnEmbark = specialQuest.RelatedStoryPointOnEmbark;
            StoryOutcomeOnEmbark = specialQuest.StoryOutcomeOnEmbark;

            ExperiencePointsReward = specialQuest.ExperiencePointsReward;

            StaticMapReference = specialQuest.StaticMapReference;
            DependantObjectsToLoad = specialQuest.DependantObjectsToLoad;
        }
    }

    /// <summary>
    /// Returns the first dialogue with the given ID, or null if none matches.
    /// </summary>
    public Dialogue GetDialogue(string id)
    {
        return Dialogues.FirstOrDefault(dialogue => dialogue.ID == id);
    }

    /// <summary>
    /// Nothing is resolved here, since LoadData already copies all references from the database
    /// entry.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        
    }

    /// <summary>
    /// Merges incoming values by Identifier. For an existing entry, BoolValue and StringValue are
    /// overwritten, while FloatValue and IntValue are added; for example, a stored IntValue of 2
    /// plus an incoming 3 gives 5. Unknown identifiers are added as new copies, so the caller's
    /// objects are never stored. A null list returns before anything is touched, including the
    /// dungeon check.
    /// </summary>
    public void AddQuestValues(List<QuestValues> questValues, DungeonV2 dungeonV2)
    {
        if (questValues == null)
        {
            return;
        }

        foreach (QuestValues questValue in questValues)
        {
            QuestValues questValueToEdit = CurrentQuestValues.FirstOrDefault((QuestValues value) => value.Identifier == questValue.Identifier);

            if (questValueToEdit != null)
            {
                questValueToEdit.BoolValue = questValue.BoolValue;
                questValueToEdit.FloatValue = questValueToEdit.FloatValue + questValue.FloatValue;
                questValueToEdit.IntValue = questValueToEdit.IntValue + questValue.IntValue;
                questValueToEdit.StringValue = questValue.StringValue;
            }
            else
            {
                QuestValues valueToAdd = new QuestValues();
                valueToAdd.BoolValue = questValue.BoolValue;
                valueToAdd.FloatValue = questValue.FloatValue;
                valueToAdd.Identifier = questValue.Identifier;
                valueToAdd.IntValue = questValue.IntValue;
                valueToAdd.StringValue = questValue.StringValue;

                CurrentQuestValues.Add(valueToAdd);
            }
        }

        // Runs once after all values are merged, so conditional map objects see the new state; it
        // also runs for an empty list.
        dungeonV2.CheckConditionalQuestMapObjects();
    }

    /// <summary>
    /// A named progress value with four typed slots; HasQuestValue and AddQuestValues set how each
    /// slot is compared and merged.
    /// </summary>
    [System.Serializable]
    public class QuestValues
    {
        public string Identifier;
        public string StringValue;
        public bool BoolValue;
        public float FloatValue;
        public int IntValue;
    }

    [System.Serializable]
    public class SaveDataSpecialQuest : SaveDataBaseQuest
    {
        public List<QuestValues> QuestValues = new List<QuestValues>();
        public List<string> AlreadyPlayedDialogues = new List<string>();

        public List<StoryManager.StoryPoints> AdditionalStoryPointsToAddOnComplete = new List<StoryManager.StoryPoints>();

        /// <summary>
        /// Rebuilds a live quest: a fresh SpecialQuest instance is created and filled by LoadData,
        /// which also pulls design fields from the database.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SpecialQuest specialQuest = CreateInstance("SpecialQuest") as SpecialQuest;
            specialQuest.LoadData(this, globalDatabase);
            return specialQuest;
        }
    }

    public override bool RespawnEnemies()
    {
        return false;
    }

    /// <summary>
    /// Captures runtime state only. The quest values and story points go into new lists, but the
    /// QuestValues objects and the played-dialogue list are the same instances the quest holds.
    /// SaveBaseQuestData then adds the shared quest fields and returns the result.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataSpecialQuest saveDataSpecialQuest = new SaveDataSpecialQuest();
        saveDataSpecialQuest.QuestValues = new List<QuestValues>();
        saveDataSpecialQuest.QuestValues.AddRange(CurrentQuestValues);

        saveDataSpecialQuest.AdditionalStoryPointsToAddOnComplete = new List<StoryManager.StoryPoints>();
        saveDataSpecialQuest.AdditionalStoryPointsToAddOnComplete.AddRange(AdditionalStoryPointsToAddOnComplete);
        saveDataSpecialQuest.AlreadyPlayedDialogues = AlreadyPlayedDialogues;
        return SaveBaseQuestData(saveDataSpecialQuest);
    }

    /// <summary>
    /// Editor-time checks that report descriptions over 430 characters, a static map key that is
    /// not valid, and any quest values stored on the asset itself.
    /// </summary>
    protected override void OnValidate()
    {
        base.OnValidate();

        if (QuestDescription.Text.Length > 430)
        {
            Debug.LogError(name + ": Questdescription is too long", this);
        }

        if(!StaticMapReference.RuntimeKeyIsValid())
        {
            Debug.LogError(name + "has no static map!",this);
        }

        if(CurrentQuestValues.Count > 0)
        {
            Debug.LogError(name + "has Questvalues!",this);
        }
    }

    public override bool IsQuestContinuable()
    {
        return false;
    }

    public override string GetQuestDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(QuestDescriptionKey, QuestDescription);
    }

    /// <summary>
    /// Scales the base reward by the difficulty modifier and rounds the result; for example, 100
    /// points with a modifier of 0.25 gives 125, and with -0.5 gives 50.
    /// </summary>
    public override int GetExperienceReward(Database database)
    {
        return Mathf.RoundToInt(ExperiencePointsReward * (1 + database.CurrentDifficultySetting.EXPRewardModifier));
    }

    /// <summary>
    /// The per-quest limit replaces the database-wide party size only when PartySizeLimit is set.
    /// </summary>
    public override int GetMaxPartySizeForQuest(Database database)
    {
        if (PartySizeLimit)
        {
            return MaxPartySize;
        }
        else
        {
            return database.MaxPartySize;
        }
    }

    /// <summary>
    /// Dependent objects and the static map (when its key is valid) are gathered into one list and
    /// handed to the scene manager to load together. The quest location, the starting dialogue and
    /// each dialogue load their own assets directly.
    /// </summary>
    public override void LoadAsset(GlobalSceneManager globalSceneManager)
    {
        List<AssetReference> assetReferences = new List<AssetReference>();
        assetReferences.AddRange(DependantObjectsToLoad);
        QuestLocation.LoadAssets(globalSceneManager);

        if(StaticMapReference.RuntimeKeyIsValid())
        {
            assetReferences.Add(StaticMapReference);
        }

        if (StartingDialogue != null)
        {
            StartingDialogue.LoadAssets(globalSceneManager);
        }
        foreach (Dialogue dialogue in Dialogues)
        {
            dialogue.LoadAssets(globalSceneManager);
        }

        globalSceneManager.AddAssetReferencesToLoadTogeter(assetReferences);
    }

    /// <summary>
    /// Loads the static map prefab synchronously, blocking the caller until Addressables finishes.
    /// It then releases the operation handle and returns the loaded object, or returns null when
    /// the map key is not valid.
    /// </summary>
    public GameObject GetStaticQuestMap()
    {
        if (StaticMapReference.RuntimeKeyIsValid())
        {
            var result = Addressables.LoadAssetAsync<GameObject>(StaticMapReference);
            result.WaitForCompletion();
            GameObject newObject = result.Result;
            Addressables.Release(result);
            return newObject;
        }
        else
        {
            return null;
        }
    }
}
