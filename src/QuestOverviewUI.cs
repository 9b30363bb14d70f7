/*
 * Fills the quest overview panel for a chosen quest. InitQuestOverview stores the quest and text
 * manager, then writes the texts through UpdateText and the experience reward. It fills reward
 * slots from a reusable pool and lists location and quest effects. It also decides whether to show
 * the non-lethal notice and shows one star per difficulty step plus one. UpdateText can be called
 * again later to refresh the texts, for example after a language change, as long as a quest is
 * still set.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class QuestOverviewUI : MonoBehaviour
{

    public HorizontalLayoutGroup DifficultyStarGroup;
    public QuestMapEffectUI NonLethalUI;
    public List<QuestMapEffectUI> QuestMapEffectUIs;
    public List<GameObject> DifficultyStars;
    public LocalizedString QuestLengthTextKey, QuestDifficultyGameTextKey, SuppliesRecommendationGameTextKey, QuestLocatiohTextKey;
    public GameText.GameTextStruct QuestLengthText, QuestDifficultyGameText, SuppliesRecommendationGameText, QuestLocatiohText;
    public TextMeshProUGUI SuppliesRecommendationText,  QuestTitle, QuestDescription, QuestDifficulty, QuestLength, ExperienceRewardText;
    public GameObject RewardPrefab;
    public Transform RewardGroup;
    public ForceLayoutRefresh ForceLayoutRefresh;

    public List<RewardUI> RewardUIs;

    public TextMeshProUGUI QuestLocation;

    private BaseQuest BaseQuest;

    private TextManager TextManager;

    public GameObject LocationModifiers;
    

    public void UpdateText()
    {
        // Does nothing until InitQuestOverview has set both values, or after ResetQuest has
        // cleared the quest.
        if (TextManager != null && BaseQuest != null)
        {
            QuestDescription.text = BaseQuest.GetQuestDescription(TextManager);
            QuestTitle.text = TextManager.GetQuestTitle(BaseQuest);
            QuestLocation.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestLocatiohTextKey, QuestLocatiohText, new List<VariableReplacer>() { new VariableReplacer("#LOCATION", BaseQuest.QuestLocation.Name.GetText(TextManager.CurrentLanguage)) });
            QuestLength.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestLengthTextKey, QuestLengthText, new List<VariableReplacer>() { new VariableReplacer("#LENGTH", TextManager.GetQuestDuration(BaseQuest)) });
            SuppliesRecommendationText.text = UtilityClass.GetLocalizedStringTextWithVariables(SuppliesRecommendationGameTextKey, SuppliesRecommendationGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", UtilityClass.GetRecommendedSupplyAmount(BaseQuest).ToString()) });


            // Takes the level recommendation from the first RecommendedLevels entry whose
            // Difficulty equals the quest's Difficulty.
            string recommendation = GlobalVariableTable.GetInstance().RecommendedLevels.FirstOrDefault(rec => rec.Difficulty == BaseQuest.Difficulty).LevelRecommendation;
            QuestDifficulty.text = UtilityClass.GetLocalizedStringTextWithVariables(QuestDifficultyGameTextKey, QuestDifficultyGameText, new List<VariableReplacer>() { new VariableReplacer("#LEVEL", recommendation) });
        }
    }

    public BaseQuest GetBaseQuest()
    {
        return BaseQuest;
    }

    public void ResetQuest()
    {
        BaseQuest = null;
    }

    public void InitQuestOverview(BaseQuest baseQuest, TextManager textManager, Database database)
    {
        TextManager = textManager;
        BaseQuest = baseQuest;
        // i counts the rewards placed so far. After the loop, it marks where the hide pass for
        // unused pooled reward slots starts.
        int i = 0;
        UpdateText();

        ExperienceRewardText.text = baseQuest.GetExperienceReward(database).ToString();

        foreach (ItemStack itemStack in baseQuest.Rewards)
        {
            // Existing RewardUIs are reused first. Only rewards beyond the pool size get a new
            // instance, which is then added to the pool for later calls.
            if (i < RewardUIs.Count)
            {
                RewardUIs[i].gameObject.SetActive(true);
                RewardUIs[i].SetReward(itemStack, textManager);
            } else
            {
                RewardUI rewardUI = Instantiate(RewardPrefab, RewardGroup).GetComponent<RewardUI>();
                rewardUI.SetReward(itemStack, textManager);
                RewardUIs.Add(rewardUI);
            }

            i++;
        }
      
        // Location effects come before the quest's own effects. Only as many effects as there are
        // QuestMapEffectUIs are displayed, and any extra effects are left out.
        List<QuestMapEffect> list = new List<QuestMapEffect>();
        list.AddRange(baseQuest.QuestLocation.LocationEffects);
        list.AddRange(baseQuest.QuestMapEffects);

        bool NonLethalBool = false;

        // The modifiers section stays visible when there are no effects but permadeath is off, so
        // the non-lethal notice still has a place to appear.
        if (list.Count > 0 || database.CurrentDifficultySetting.NoPermaDeath)
        {
            LocationModifiers.SetActive(true);
            for (int j = 0; j < QuestMapEffectUIs.Count; j++)
            {
                if (j < list.Count)
                {
                    if (list[j].QuestMapEffectType == QuestMapEffect.QuestMapEffectTypes.SIMPLE && ((QuestMapSimpleEffect)(list[j])).SimpleEffectType == QuestMapSimpleEffect.SimpleEffectTypes.NON_LETHAL)
                    {
                        NonLethalBool = true;
                    }
                    QuestMapEffectUIs[j].SetQuestMapEffect(list[j], textManager);
                    QuestMapEffectUIs[j].gameObject.SetActive(true);
                }
                else
                {
                    QuestMapEffectUIs[j].gameObject.SetActive(false);
                }
            }
        } else
        {
            LocationModifiers.SetActive(false);
        } 
        

        NonLethalUI.SetTextManager(textManager);
        // The separate non-lethal notice appears only when permadeath is off and no displayed
        // effect is already a simple NON_LETHAL effect. This avoids showing the same notice twice.
        NonLethalUI.gameObject.SetActive(!NonLethalBool && database.CurrentDifficultySetting.NoPermaDeath);

        for (int j = i; j < RewardUIs.Count; j++)
        {
            RewardUIs[j].gameObject.SetActive(false);
        }

        // Integer division sets star overlap. Difficulty 5 gives 120/7 = 17, so spacing is -3.
        // Difficulty 4 gives 120/6 = 20, so spacing is 0. Any difficulty below 5 gives no overlap.
        int referenceValue = Mathf.RoundToInt(120 / (baseQuest.Difficulty + 2));

        if (referenceValue < 20)
        {
            DifficultyStarGroup.spacing = -(20 - referenceValue);
        } else
        {
            DifficultyStarGroup.spacing = 0;
        }


        // Stars with index 0 through Difficulty are shown, so Difficulty 2 lights three stars.
        // DifficultyStars must hold at least Difficulty + 1 entries.
        for (int j = 0; j <= baseQuest.Difficulty; j++)
        {
            DifficultyStars[j].SetActive(true);
        }

        for (int j = baseQuest.Difficulty + 1; j < DifficultyStars.Count; j++)
        {
            DifficultyStars[j].SetActive(false);
        }

        gameObject.SetActive(true);

        ForceLayoutRefresh.RefreshLayout();
    }
}
