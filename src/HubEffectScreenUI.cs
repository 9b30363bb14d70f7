/*
 * Shows a short pop-up for a hub event: a learned skill, a received blessing, a crafted item, an
 * unlocked trainer, or a character joining, reviving or gaining a title. Each Trigger method
 * deactivates every object in IconUIs, sets LabelText from its localized key, fills and activates
 * one matching display widget, then calls TriggerEffect. TriggerEffect shows the screen, plays the
 * sound, scales EffectBody in and deactivates the screen two seconds after the scale-in completes.
 */
using System.Collections.Generic;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;

public class HubEffectScreenUI : MonoBehaviour
{
    [MustBeAssigned]
    public List<GameObject> IconUIs;
    [MustBeAssigned]
    public SkillLineUI LearnedSkill;
    [MustBeAssigned]
    public ItemUI ItemUI;
    [MustBeAssigned]
    public QuestMapEffectUI QuestMapEffectUI;
    [MustBeAssigned]
    public TrainerSimpleUI TrainerSimpleUI;
    [MustBeAssigned]
    public PortraitUI PortraitUI;

    [MustBeAssigned]
    public GameObject EffectBody;
    [MustBeAssigned]
    public AudioClipScript EffectSound;
    [MustBeAssigned]
    public TextMeshProUGUI LabelText;

    [Header("Translation")]
    public LocalizedString SkillLearnedGameTextKey;
    public LocalizedString BlessingReceivedGameTextKey;
    public LocalizedString ItemCraftedGameTextKey;
    public LocalizedString TrainerUnlockedGameTextKey;
    public LocalizedString CharacterJoinsGameTextKey;
    public LocalizedString CharacterGainedTitleGameTextKey;
    public LocalizedString CharacterRevivedGameTextKey;

    public GameText.GameTextStruct SkillLearnedGameText;
    public GameText.GameTextStruct BlessingReceivedGameText;
    public GameText.GameTextStruct ItemCraftedGameText;
    public GameText.GameTextStruct TrainerUnlockedGameText;
    public GameText.GameTextStruct CharacterJoinsGameText;
    public GameText.GameTextStruct CharacterGainedTitleGameText;
    public GameText.GameTextStruct CharacterRevivedGameText;

    public void TriggerEffect()
    {
        // Cancelling the tweens on EffectBody also drops the delayed hide queued by an earlier
        // trigger, so a quick second trigger is not cut short by the first one's timer.
        LeanTween.cancel(EffectBody);

        gameObject.SetActive(true);

        EffectSound.PlaySound();

        //If the effect body is visible already, it probalby did not got the time to shrink before, so just rerun the "animation"

        EffectBody.transform.localScale = Vector3.zero;

        // The pop-up stays up for 0.5 s of ease-out growth plus a 2 s hold, then the whole screen
        // is deactivated without a shrink animation.
        LeanTween.scale(EffectBody, Vector3.one, 0.5f).setEaseOutQuint().setOnComplete(() =>
        {
            LeanTween.delayedCall(EffectBody, 2.0f, () =>
            {
                gameObject.SetActive(false);
            });
        });

    }

    public void TriggerSkillLearnedEffect(BaseSkill baseSkill, Character character, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(SkillLearnedGameTextKey, SkillLearnedGameText);

        // The widget is filled and activated before TriggerEffect runs, so the pop-up opens with
        // its content in place.
        LearnedSkill.SetSkill(baseSkill, character, textManager);
        LearnedSkill.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerBlessingReceivedEffect(QuestMapEffect questMapEffect, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(BlessingReceivedGameTextKey, BlessingReceivedGameText);

        QuestMapEffectUI.SetQuestMapEffect(questMapEffect, textManager);
        QuestMapEffectUI.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerItemCrafted(ItemStack itemStack, Character character, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(ItemCraftedGameTextKey, ItemCraftedGameText);

        ItemUI.SetItem(itemStack, null, character, textManager, true);
        ItemUI.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerTrainerUnlocked(Trainer trainer, TextManager textManager, Database database)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(TrainerUnlockedGameTextKey, TrainerUnlockedGameText);

        TrainerSimpleUI.SetTrainer(trainer, textManager, database);
        TrainerSimpleUI.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerCharacterUnlocked(Character character, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(CharacterJoinsGameTextKey, CharacterJoinsGameText);

        // Joining and revival both use PortraitUI and differ only in their label text.
        PortraitUI.setCharacter(character);
        PortraitUI.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerCharacterRevived(Character character, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(CharacterRevivedGameTextKey, CharacterRevivedGameText);

        PortraitUI.setCharacter(character);
        PortraitUI.gameObject.SetActive(true);

        TriggerEffect();
    }

    public void TriggerCharacterTitleGained(Character character, AdventurerTitle adventurerTitle, TextManager textManager)
    {
        foreach (GameObject icon in IconUIs)
        {
            icon.SetActive(false);
        }

        // Only the title effect substitutes a variable: #TITLE is replaced by the name from
        // GetTitleNameText.
        LabelText.text = UtilityClass.GetLocalizedStringTextWithVariables(CharacterGainedTitleGameTextKey, CharacterGainedTitleGameText, new List<VariableReplacer>() { new VariableReplacer("#TITLE", adventurerTitle.GetTitleNameText(textManager)) });

        PortraitUI.setCharacter(character);
        PortraitUI.gameObject.SetActive(true);

        TriggerEffect();
    }
}
