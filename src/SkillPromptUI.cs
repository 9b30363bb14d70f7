/*
 * Shows a small popup under the acting battle character for choosing an amount for the selected
 * skill, together with the total SP and AP that amount costs. InitBattleCharacter resets the
 * amount to zero, remembers whether the cancel prompt was already visible, and opens with a bounce
 * tween and a sound. The left and right buttons change the amount by one, and UpdateUI recomputes
 * the texts and which buttons are enabled. The popup closes on confirm or on a right mouse
 * release, and both restore the cancel prompt to its earlier state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SkillPromptUI : MonoBehaviour
{
    public BattleManagerV2 BattleManager;

    public Button LeftButton;
    public Button RightButton;
    public TMPro.TextMeshProUGUI AmountText;
    public TMPro.TextMeshProUGUI CostText;
    public LocalizedString APGameTextKey;
    public LocalizedString SPGameTextKey;
    public GameText.GameTextStruct APGameText;
    public GameText.GameTextStruct SPGameText;
    public AudioClip OpenSound;

    //keep track of state to not stress.
    private int CurrentAdditionalAmount = 0;
    /// <summary>
    /// Must be set before UpdateUI runs, because every cost and limit below reads its Skill.
    /// </summary>
    private SkillUI SelectedSkillUI;
    private BattleCharacter BattleCharacter;

    /// <summary>
    /// Saved at open so that closing restores the cancel prompt to how it was, rather than leaving
    /// it forced on.
    /// </summary>
    private bool CancelPromptActiveBefore = false;

    public void InitBattleCharacter(BattleCharacter battleCharacter, SkillUI selectedSkillUI)
    {
        SelectedSkillUI = selectedSkillUI;
        CancelPromptActiveBefore = BattleManager.CancelPrompt.activeSelf;

        BattleCharacter = battleCharacter;
        // Placed one world unit below the character.
        transform.position = BattleCharacter.transform.position + Vector3.down;
        CurrentAdditionalAmount = 0;
        BattleManager.CancelPrompt.SetActive(true);
        UpdateUI();
        // Starts at zero scale so the tween grows it to 0.05 over 0.3 seconds with a bounce.
        transform.localScale = Vector3.one * 0;
        this.gameObject.SetActive(true);
        LeanTween.scale(gameObject, Vector3.one * 0.05f, 0.3f).setEaseOutBounce();
        BattleManager.GlobalSoundManager.PlayEffectSound(OpenSound);
    }

    // Update is called once per frame
    void Update()
    {
        // A right mouse release closes the prompt and brings back the radial action ring.
        if (Input.GetMouseButtonUp(1))
        {
            BattleManager.RadialActionMenu.SetActionRingActive(true);
            BattleManager.CancelPrompt.SetActive(CancelPromptActiveBefore);
            this.gameObject.SetActive(false);
        }
    }

    public void UpdateUI()
    {
        AmountText.text = CurrentAdditionalAmount.ToString();
        // Both totals scale with the amount: for a skill costing 3 SP and 2 AP, an amount of 2
        // shows 6 and 4.
        CostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPGameTextKey, SPGameText, new List<VariableReplacer>{ new VariableReplacer("#AMOUNT", (CurrentAdditionalAmount * SelectedSkillUI.Skill.GetManaCost(BattleCharacter)).ToString()) }) + "\n" + UtilityClass.GetLocalizedStringTextWithVariables(APGameTextKey, APGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", (CurrentAdditionalAmount * SelectedSkillUI.Skill.GetActionCost(BattleCharacter)).ToString()) });

        if (CurrentAdditionalAmount <= 0)
        {
            LeftButton.interactable = false;
        }
        else
        {
            // A positive amount gets a red minus sign prefix to mark the totals as deductions.
            CostText.text = "<color=red>-" + CostText.text;
            LeftButton.interactable = true;
        }

        // Skills without limited uses get no charge cap.
        int maxChargeUsage = int.MaxValue;

        if(SelectedSkillUI.Skill.LimitedUses())
        {
            maxChargeUsage = (SelectedSkillUI.Skill as ActiveSkillLimited).GetCurrentCharges();
        }

        // Right is enabled only if one more step still fits the mana, the action pool and the
        // charges. Example: a cost of 3 SP with 8 mana at amount 2 gives 3 * 3 = 9 > 8, so the
        // button is disabled.
        if ((CurrentAdditionalAmount + 1) * SelectedSkillUI.Skill.GetManaCost(BattleCharacter) <= BattleCharacter.GetCurrentMana() && (CurrentAdditionalAmount + 1) * SelectedSkillUI.Skill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool(true) && (CurrentAdditionalAmount + 1) <= maxChargeUsage)
        {
            RightButton.interactable = true;
        }
        else
        {
            RightButton.interactable = false;
        }
    }

    public void OnLeftButton()
    {
        CurrentAdditionalAmount -= 1;
        UpdateUI();
    }

    public void OnRightButton()
    {
        CurrentAdditionalAmount += 1;
        UpdateUI();
    }

    /// <summary>
    /// Restores the cancel prompt first, then either executes the skill or returns to the action
    /// ring; the popup is hidden in both cases.
    /// </summary>
    public void OnConfirm()
    {
        BattleManager.CancelPrompt.SetActive(CancelPromptActiveBefore);
        if (CurrentAdditionalAmount > 0)
        {
            BattleManager.RightMouseCancel();
            BattleCharacter actingCharacter = BattleManager.GetCurrentActingCharacter();
            BattleManagerV2.TargetInformations ti = SelectedSkillUI.Skill.GetTargetInformations(actingCharacter);
            // The character's tiles are copied before SelectSkill and stored as the original
            // selection, and the targets come from the character's own tiles with the first tile
            // as origin; SkillUI's instant self-cast uses the same sequence.
            List<BattleMapTile> oldTiles = new();
            oldTiles.AddRange(actingCharacter.BattleMapTiles);
            BattleManager.SelectSkill(SelectedSkillUI);
            BattleManager.CurrentSelectedTilesTotal = UtilityClass.getRelatedTargets(actingCharacter.Size, actingCharacter.BattleMapTiles, ti, actingCharacter.BattleMapTiles[0]);
            BattleManager.CurrentSelectedTilesOriginal = oldTiles;
            BattleManager.ExecuteSelection();
        } else
        {
            //go back
            BattleManager.RadialActionMenu.SetActionRingActive(true);
        }
        this.gameObject.SetActive(false);
    }
}
