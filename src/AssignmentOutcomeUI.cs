/*
 * Shows a preview of one assignment outcome in the assignment window. SetAssignmentOutcome stores
 * the outcome and text manager, then UpdateUI hides every optional part and turns on only what the
 * outcome's type needs. Guild effect, item and trait outcomes use RewardGroup with
 * RewardDescriptionText, while story, gold, relationship and simple outcomes fill
 * SimpleDescriptionText. Most texts come from a localized string with a fallback GameTextStruct,
 * with placeholders such as #AMOUNT replaced. Item previews read the selected characters and the
 * hub from AssignmentWindowUI, so that reference must be set before UpdateUI runs.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class AssignmentOutcomeUI : MonoBehaviour
{

    public AssignmentOutcome AssignmentOutcome;

    /// <summary>
    /// Unlike the other labels, this is a GameText read with TextManager.CurrentLanguage rather
    /// than a localized key and fallback pair.
    /// </summary>
    public GameText AssignmentOutcomeItemRewardText;
    public LocalizedString GainGoldRewardTextKey;
    public LocalizedString GainTraitRewardTextKey;
    public LocalizedString LoseTraitRewardTextKey;
    public LocalizedString GainStatsTextKey;
    public LocalizedString AssignmentOutcomeRelationshipChangeTextKey;
    public LocalizedString GainGuildEffectTextKey;
    public LocalizedString LoseGuildEffectTextKey;

    /// <summary>
    /// Fallback texts paired with the localized keys above and passed together to
    /// GetLocalizedStringTextWithVariables.
    /// </summary>
    public GameText.GameTextStruct GainGoldRewardText;
    public GameText.GameTextStruct GainTraitRewardText;
    public GameText.GameTextStruct LoseTraitRewardText;
    public GameText.GameTextStruct GainStatsText;
    public GameText.GameTextStruct AssignmentOutcomeRelationshipChangeText;
    public GameText.GameTextStruct GainGuildEffectText;
    public GameText.GameTextStruct LoseGuildEffectText;
    public TextMeshProUGUI SimpleDescriptionText;
    public TextMeshProUGUI RewardDescriptionText;

    public AssignmentWindowUI AssignmentWindowUI;
    //Groups

    public GameObject RewardGroup;
    //Items
    public GameObject ItemRewardsObject;
    /// <summary>
    /// Fixed pool of item slots. Possible items beyond its count are counted but not shown.
    /// </summary>
    public List<ItemUI> ItemUIs;
    //Trait
    public GameObject TraitRewardObject;
    public TraitUI TraitUI;
    //GuildEffect
    public GameObject GuildEffectObject;
    public GuildEffectUI GuildEffectUI;


    /// <summary>
    /// Must be set through SetAssignmentOutcome before UpdateUI runs, because every case that
    /// builds child widgets or stat lines reads it.
    /// </summary>
    private TextManager TextManager;
    public void SetAssignmentOutcome(AssignmentOutcome assignmentOutcome, TextManager textManager)
    {
        this.AssignmentOutcome = assignmentOutcome;
        this.TextManager = textManager;
        UpdateUI();
    }

    /// <summary>
    /// Rebuilds the whole preview from AssignmentOutcome on each call.
    /// </summary>
    public void UpdateUI()
    {

        // Japanese and Chinese locales get bold only, and every other locale gets bold italic.
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
        {
            SimpleDescriptionText.fontStyle = FontStyles.Bold;
            RewardDescriptionText.fontStyle = FontStyles.Bold;
        }
        else
        {
            SimpleDescriptionText.fontStyle = FontStyles.Italic | FontStyles.Bold;
            RewardDescriptionText.fontStyle = FontStyles.Italic | FontStyles.Bold;
        }

        // Resets every optional part first, so nothing from a previously shown outcome stays
        // visible. Each case below turns on its own parts.
        RewardGroup.SetActive(false);
        ItemRewardsObject.SetActive(false);
        GuildEffectObject.SetActive(false);
        SimpleDescriptionText.gameObject.SetActive(false);
        TraitRewardObject.SetActive(false);

        switch (AssignmentOutcome.GetOutcomeType())
        {
            case AssignmentOutcome.OutcomeTypes.GUILD_EFFECT:
                // The cast depends on GetOutcomeType matching the concrete class. A mismatch makes
                // the as cast return null.
                AssignmentOutcomeGuildEffect assignmentOutcomeGuildEffect = AssignmentOutcome as AssignmentOutcomeGuildEffect;

                GuildEffectObject.SetActive(true);
                RewardGroup.SetActive(true);

                if (assignmentOutcomeGuildEffect.Remove)
                {
                    RewardDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(LoseGuildEffectTextKey, LoseGuildEffectText);
                }
                else
                {
                    RewardDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(GainGuildEffectTextKey, GainGuildEffectText);
                }

                // Previews a fresh copy with RemainingDuration set to its full Duration, so the
                // display shows the whole length without changing the asset.
                GuildEffect GuildEffect = assignmentOutcomeGuildEffect.GuildEffect.GetNewInstance() as GuildEffect;
                GuildEffect.RemainingDuration = GuildEffect.Duration;
                GuildEffectUI.SetGuildEffect(GuildEffect, TextManager);

                break;
            case AssignmentOutcome.OutcomeTypes.ITEM_REWARD:

                AssignmentOutcomeItemReward assignmentOutcomeItemReward = AssignmentOutcome as AssignmentOutcomeItemReward;

                ItemRewardsObject.SetActive(true);

                RewardGroup.SetActive(true);

                // Uses the same value formula as HandleOutcome, but with the characters currently
                // selected in the window.
                float modifier = UtilityClass.GetLoodModifier(AssignmentWindowUI.SelectedCharacters, AssignmentWindowUI.HubManager.Database) + assignmentOutcomeItemReward.AdditionalValuePerRank * (int)UtilityClass.GetReputationRank(AssignmentWindowUI.HubManager.Database.Reputation);
                // The expected value is the table's ValueLimit times the modifier, shown as a ±15%
                // range. For example, ValueLimit 200 and modifier 1.5 give 300, so the text reads
                // 255 to 345.
                int fullValue = Mathf.RoundToInt(assignmentOutcomeItemReward.LootTableValueDriven.ValueLimit * modifier);
                int lowerValue = Mathf.RoundToInt(fullValue * 0.85f);
                int upperValue = Mathf.RoundToInt(fullValue * 1.15f);

                VariableReplacer lowerValueVariableReplacer = new VariableReplacer("#LOWER_VALUE", lowerValue.ToString());
                VariableReplacer upperVariableReplacer = new VariableReplacer("#UPPER_VALUE", upperValue.ToString());

                RewardDescriptionText.text = AssignmentOutcomeItemRewardText.GetText(TextManager.CurrentLanguage, new List<VariableReplacer> { lowerValueVariableReplacer, upperVariableReplacer });

                // The counter is shared by both loops, so tier-filtered items continue after the
                // tier-independent ones in the same slot list. It keeps counting past the slot
                // count, and only the writes to slots are bounded.
                int counter = 0;
                foreach (ItemWeight.ItemWeightStruct item in assignmentOutcomeItemReward.LootTableValueDriven.PossibleItemsTierIndependent)
                {
                    // A one-item stack created per entry, used only for display.
                    ItemStack ItemStack = ScriptableObject.CreateInstance<ItemStack>();
                    ItemStack.InitItemStack(item.BaseItem, 1);
                    if (counter < ItemUIs.Count)
                    {
                        ItemUIs[counter].SetItem(ItemStack, null, null, TextManager);
                        ItemUIs[counter].gameObject.SetActive(true);
                    }
                    counter++;
                }

                // Uses the same character-adjusted tier bounds as HandleOutcome. Only
                // PossibleItems whose tier lies inside them, inclusive, are listed.
                UtilityClass.Tiers MinTier = (UtilityClass.Tiers)UtilityClass.GetLootMinTier((int)assignmentOutcomeItemReward.MinTier, AssignmentWindowUI.SelectedCharacters);
                UtilityClass.Tiers MaxTier = (UtilityClass.Tiers)UtilityClass.GetLootMaxTier((int)assignmentOutcomeItemReward.MaxTier, AssignmentWindowUI.SelectedCharacters);

                foreach (ItemWeight.ItemWeightStruct item in assignmentOutcomeItemReward.LootTableValueDriven.PossibleItems)
                {
                    if (item.BaseItem.Tier >= MinTier && item.BaseItem.Tier <= MaxTier)
                    {
                        ItemStack ItemStack = ScriptableObject.CreateInstance<ItemStack>();
                        ItemStack.InitItemStack(item.BaseItem, 1);
                        if (counter < ItemUIs.Count)
                        {
                            ItemUIs[counter].SetItem(ItemStack, null, null, TextManager);
                            ItemUIs[counter].gameObject.SetActive(true);
                        }
                        counter++;
                    }
                }

                // Hides the slots this preview did not fill, which may still be showing items from
                // an earlier outcome.
                if (counter < ItemUIs.Count)
                {
                    for (int i = counter; i < ItemUIs.Count; i++)
                    {
                        ItemUIs[i].gameObject.SetActive(false);
                    }
                }

                break;
            case AssignmentOutcome.OutcomeTypes.STORY:

                AssignmentOutcomeStory assignmentOutcomeStory = AssignmentOutcome as AssignmentOutcomeStory;
                SimpleDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(assignmentOutcomeStory.SuccessfulOutcomeLocalizedString, assignmentOutcomeStory.SuccessfulOutcomeText);
                SimpleDescriptionText.gameObject.SetActive(true);
                break;
            case AssignmentOutcome.OutcomeTypes.GOLD_REWARD:

                AssignmentOutcomeGoldReward assignmentOutcomeGoldReward = AssignmentOutcome as AssignmentOutcomeGoldReward;
                // Shows the base GoldReward as #AMOUNT. The difficulty modifier that HandleOutcome
                // applies is not part of this number.
                SimpleDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(GainGoldRewardTextKey, GainGoldRewardText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", assignmentOutcomeGoldReward.GoldReward.ToString()) });
                SimpleDescriptionText.gameObject.SetActive(true);

                break;
            case AssignmentOutcome.OutcomeTypes.RELATIONSHIP_CHANGE:

                AssignmentOutcomeRelationshipChange assignmentOutcomeRelationshipChange = AssignmentOutcome as AssignmentOutcomeRelationshipChange;
                // Green by default. A negative change value switches to red, and zero stays green.
                string relationshipColorHex = UtilityClass.DARKGREEN_HEX_COLOR;
                if (assignmentOutcomeRelationshipChange.RelationShipChange.GetChangeValue() < 0)
                {
                    relationshipColorHex = UtilityClass.DARKRED_HEX_COLOR;
                }
                // Fills #RELATIONSHIPCHANGE_EVENT_DESCRIPTION with the change's tooltip line and
                // #HEX_COLOR with the chosen color.
                SimpleDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(AssignmentOutcomeRelationshipChangeTextKey, AssignmentOutcomeRelationshipChangeText, new List<VariableReplacer> { new VariableReplacer("#RELATIONSHIPCHANGE_EVENT_DESCRIPTION", TextManager.GetRelationshipChangeLineTooltipText(assignmentOutcomeRelationshipChange.RelationShipChange)), new VariableReplacer("#HEX_COLOR", relationshipColorHex) });
                SimpleDescriptionText.gameObject.SetActive(true);

                break;
            case AssignmentOutcome.OutcomeTypes.TRAIT:
                AssignmentOutcomeTrait assignmentOutcomeTrait = AssignmentOutcome as AssignmentOutcomeTrait;
                TraitRewardObject.SetActive(true);
                RewardGroup.SetActive(true);

                if (assignmentOutcomeTrait.Lose)
                {
                    RewardDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(LoseTraitRewardTextKey, LoseTraitRewardText);
                }
                else
                {
                    RewardDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(GainTraitRewardTextKey, GainTraitRewardText);
                }
                // TraitUI shows the same trait for both gain and loss; only the description line
                // differs.
                TraitUI.SetTrait(assignmentOutcomeTrait.Trait, TextManager);


                break;
            case AssignmentOutcome.OutcomeTypes.SIMPLE:
                AssignmentOutcomeSimple assignmentOutcomeSimple = AssignmentOutcome as AssignmentOutcomeSimple;

                if (assignmentOutcomeSimple.SimpleOutcomeType == AssignmentOutcomeSimple.SimpleOutcomeTypes.STAT_GAIN)
                {
                    // Two entries give line1 + separator + line2, because the separator goes only
                    // before the second and later entries. An empty StatGains leaves #STAT_GAINS
                    // blank.
                    string statGainText = "";

                    foreach (AssignmentOutcomeSimple.StatGainStruct statGainStruct in assignmentOutcomeSimple.StatGains.Value)
                    {
                        if (statGainText != "")
                        {
                            statGainText += UtilityClass.GetEnumerationSeperator();
                        }

                        // Each line fills #SIGN with +, #VALUE with the gain and #STAT with the
                        // stat's description, then gets color tags.
                        statGainText += UtilityClass.AddColorTags(UtilityClass.GetLocalizedStringTextWithVariables(TextManager.StatLine, new List<VariableReplacer> { new VariableReplacer("#SIGN", "+"), new VariableReplacer("#VALUE", statGainStruct.GainAmount.ToString()), new VariableReplacer("#STAT", TextManager.GetBattleStatDescription(statGainStruct.BattleStat)) }));
                    }

                    SimpleDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(GainStatsTextKey, GainStatsText, new List<VariableReplacer> { new VariableReplacer("#STAT_GAINS", statGainText) });
                    SimpleDescriptionText.gameObject.SetActive(true);
                }
                else
                {

                    // Every other simple type, NONE included, shows the outcome's own text.
                    SimpleDescriptionText.text = UtilityClass.GetLocalizedStringTextWithVariables(assignmentOutcomeSimple.SimpleOutcomeLocalizedString, assignmentOutcomeSimple.SimpleOutcomeText);
                    SimpleDescriptionText.gameObject.SetActive(true);
                }

                break;
        }
    }
}
