/*
 * Base for normal quests such as hunt or escort quests; subclasses supply the quest type and the
 * placeholders for the description text. Save and load add nothing of their own to the base quest
 * data. After loading, the description key and text are copied from the database quest with the
 * same ID. Experience scales with difficulty and quest type.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

public abstract class NormalQuest : BaseQuest
{
    public enum QuestTypes
    {
        HUNT, CLEAR, COLLECT, ESCORT, EXPLORE, SURVIVAL
    }

    [System.Serializable]
    public abstract class SaveDataNormalQuest : SaveDataBaseQuest
    {

    }
    public LocalizedString QuestDescriptionKey;
    public GameText QuestDescription;
    public override QuestCategories GetQuestCategory()
    {
        return QuestCategories.NORMAL;
    }

    public abstract QuestTypes GetQuestType();

    public SaveDataType SaveNormalQuestData(SaveDataNormalQuest saveDataNormalQuest)
    {
        return SaveBaseQuestData(saveDataNormalQuest);
    }

    /// <summary>
    /// Runs the base load first, so the database lookup uses the ID as it stands afterwards. If no
    /// quest has that ID, the description fields keep their values.
    /// </summary>
    public void LoadNormalQuestData(SaveDataNormalQuest saveDataNormalQuest, Database globalDatabase)
    {
        LoadBaseQuestData(saveDataNormalQuest, globalDatabase);

        BaseQuest baseQuest = globalDatabase.GetBaseQuest(ID);

        if(baseQuest != null)
        {
            NormalQuest normalQuest = baseQuest as NormalQuest;
            QuestDescriptionKey = normalQuest.QuestDescriptionKey;
            QuestDescription = normalQuest.QuestDescription;
        }
    }
    /// <summary>
    /// Only survival quests cannot be continued.
    /// </summary>
    public override bool IsQuestContinuable()
    {
        return GetQuestType() != QuestTypes.SURVIVAL;
    }

    public override string GetQuestDescription(TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(QuestDescriptionKey, QuestDescription.GetGameTextStruct(), GetVariableReplacers(textManager));
    }

    public abstract List<VariableReplacer> GetVariableReplacers(TextManager textManager);

    protected override void OnValidate()
    {
        base.OnValidate();
        if(QuestDescription == null)
        {
            Debug.LogError(this.name + ": Description is missing");
        }
        if(string.IsNullOrEmpty(ID))
        {
            Debug.LogError(this.name + ": ID is missing", this);
        }
    }
    /// <summary>
    /// Base exp is the base reward times (Difficulty + 1) raised to the difficulty exponent,
    /// rounded. The first modifier matching the quest type replaces the default multiplier of 1,
    /// and then the difficulty setting's modifier is added. Example: base 100, Difficulty 1 and
    /// exponent 2 give 400; a type modifier of 1.5 plus 0.1 gives 1.6, so the reward is 640.
    /// </summary>
    public override int GetExperienceReward(Database database)
    {
        int exp = Mathf.RoundToInt(GlobalVariableTable.GetInstance().NormalQuestBaseExperienceReward * Mathf.Pow(Difficulty + 1, GlobalVariableTable.GetInstance().NormalQuestExperienceRewardDifficultyModifier));
        float extraMultiplier = 1;
        foreach(GlobalVariableTable.NormalQuestTypeExperienceRewardModifier Modifier in GlobalVariableTable.GetInstance().NormalQuestTypeExperienceRewardModifiers)
        {
            if(Modifier.QuestType == this.GetQuestType())
            {
                extraMultiplier = Modifier.ExperienceRewardModifier;
                break;
            }
        }
        extraMultiplier += database.CurrentDifficultySetting.EXPRewardModifier;
        return Mathf.RoundToInt(exp * extraMultiplier);
    }

    public override int GetMaxPartySizeForQuest(Database database)
    {
        return database.MaxPartySize;
    }
    /// <summary>
    /// Loading is delegated to the quest location.
    /// </summary>
    public override void LoadAsset(GlobalSceneManager globalSceneManager)
    {
        this.QuestLocation.LoadAssets(globalSceneManager);
    }
}
