/*
 * Shows a candidate adventurer's details with a recruit button whose label carries the recruitment
 * cost. Init wires the sub-panels and controller handlers once. InitWindow then binds a character,
 * refreshes the panel and shows it. UpdateUI rebuilds every field from the bound Character,
 * including whether recruiting is currently allowed. Recruiting, by mouse through OnRecruit or by
 * the controller west button, hands the character to HubManager and closes the panel.
 */
using UnityEngine.Localization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using Steamworks;

public class RecruitOverview : AdventurerOverviewUI, IListener
{
    public LocalizedString RecruitGameTextKey;
    public GameText.GameTextStruct RecruitGameText;

    public TextMeshProUGUI RecruitText;
    public Button ButtonRecruit;

    public ControllerPrompt RecruitControllerPrompt;

    /// <summary>
    /// Must run before InitWindow, because UpdateUI uses the managers assigned here and the
    /// sub-panels initialized here.
    /// </summary>
    public void Init(EventManager eventManager, TextManager textManager, GlobalSoundManager globalSoundManager, Database database)
    {
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;
        EventManager = eventManager;

        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        

        AdventurerOverviewSO.Init(eventManager, textManager, globalSoundManager);
        AdventurerOverviewEquipment.Init(textManager, eventManager, globalSoundManager, database);

        ControllerInputWindow.SetHandler(this);
        StatWindowUI.SetControllerSelectableListeners(this);
    }

    public override void InitWindow(Character character)
    {
        // Moving to the last sibling makes the panel render above the other children of its
        // parent.
        transform.SetAsLastSibling();
        Character = character;
        StatWindowUI.SetCharacter(character);
        // Fields are filled before the object is activated, so the first visible frame already
        // shows this character.
        UpdateUI();
        OpenStatWindow(StatwindowCounter);
        OpenTab(0);
        foreach (BattleStatCompositionTooltipTrigger trigger in BattleStatCompositionTooltipTriggers)
        {
            trigger.SetCharacter(Character);
        }
        

        gameObject.SetActive(true);
    }

    public override void UpdateUI()
    {
        StatWindowUI.SetCharacter(Character);

        if (Character.LevelUpReady)
        {
            LevelButton.gameObject.SetActive(true);
        }
        else
        {
            LevelButton.gameObject.SetActive(false);
        }

        ExperienceText.text = (Character.ExperiencePoints).ToString() + "/" + UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()).ToString();

        // Gives the fraction of the way to the next level, and experience past the requirement is
        // capped at a full bar: 150 of 100 gives 1.5, which is shown as 1.
        float fill = ((float)Character.ExperiencePoints / (float)UtilityClass.GetExperienceAmountNextlevel(Character.GetLevel()));
        if (fill > 1)
        {
            fill = 1;
        }

        ExperienceBar.fillAmount = fill;

        DismissButton.interactable = CanBeDismissed();

        MoodUI.SetMood(Character, TextManager);

        LevelObject.SetCharacter(Character);

        HitpointsText.text = Character.getHitpoints().ToString();
        ManaText.text = Character.GetMaxMana().ToString();
        ClassText.SetCharacterClass(Character.CharacterClass, Character, CharacterClassDetailsUI, TextManager);
        MoraleText.text = Character.GetBravery(false).ToString();

        if (PartyObject != null)
        {
            if (Character.Party != null)
            {
                PartyObject.SetActive(true);
                PartyText.text = Character.Party.Name;
            }
            else
            {
                PartyObject.SetActive(false);
            }
        }

        RankText.text = TextManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(Character.GetLevel()));
        WageText.text = Character.GetWage().ToString();

        PortraitUI.setCharacter(Character);
        Name.text = Character.GetName(TextManager);

        AdventurerOverviewCO.PublicUpdateUI();
        AdventurerOverviewEquipment.PublicUpdateUI();
        AdventurerOverviewSO.PublicUpdateUI();

        // The localized recruit label has its #COST placeholder replaced with this character's
        // recruitment cost.
        RecruitText.text = UtilityClass.GetLocalizedStringTextWithVariables(RecruitGameTextKey, RecruitGameText, new List<VariableReplacer>() { new VariableReplacer("#COST", UtilityClass.GetRecruitmentCost(Character).ToString()) });

        // Recruiting is blocked when gold is below the cost or when the roster already holds
        // AdventurerLimit or more recruited characters. For example, with a limit of 8 and 8
        // recruited, the button stays disabled even with enough gold.
        if(HubManager.GetGold() < UtilityClass.GetRecruitmentCost(Character) || HubManager.Database.GetRecruitedCharacters().Count >= HubManager.Database.AdventurerLimit)
        {
            ButtonRecruit.interactable = false;
        }
        else
        {
            ButtonRecruit.interactable = true;
        }

        RecruitControllerPrompt.UpdateUI();
    }


    public void OnRecruit()
    {
        HubManager.RecruitCharacter(Character);

        this.Close();
    }

    /// <summary>
    /// Left empty, so the north button does nothing on this panel.
    /// </summary>
    public override void OnNorthButton()
    {
        
    }
    public override void OnWestButton()
    {
        // Reusing the button's interactable state applies the same gold and roster checks from
        // UpdateUI to controller input.
        if (ButtonRecruit.interactable)
        {
            OnRecruit();
        }
        
    }
}
