/*
 * Shows one learnable skill from a tree, greyed out until the character knows it, with a cost and
 * a learn button. The four-argument InitSkill prepares for learning: it stores the character, the
 * managers and the owning screen. It enables the button only when the character can learn the
 * skill and has enough gold to pay the cost. The two-argument form is for display only and leaves
 * the button disabled. LearnSkill either asks for confirmation through the message box, which
 * calls back HandleOption, or goes straight to LearnSkillFinal. LearnSkillFinal spends a skill
 * point and gold, gives the character a new copy of the skill, and refreshes the owning screen.
 */
using static ControllerSelectable;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

[System.Serializable]
public class SkillUIGroupLearn : MonoBehaviour, IMessageBoxHandler, IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    public Material GreyShaderMaterial;

    public SkillLineUI SkillLineUI;

    public GameText LearnText;

    [SerializeField]
    BaseSkill BaseSkill;

    Character Character;

    HubManager HubManager;
    TextManager TextManager;

    TrainingsGroundTeachSkillUI TrainingsGroundTeachSkillUI;

    /// <summary>
    /// Registers with controller navigation as soon as the object wakes, before any InitSkill call.
    /// </summary>
    private void Awake()
    {
        ControllerInit();
    }

    public bool InitSkill(Character character, HubManager hubManager, TextManager textManager, TrainingsGroundTeachSkillUI trainingsGroundTeachSkillUI)
    {
        bool hasSkill = false;
        TrainingsGroundTeachSkillUI = trainingsGroundTeachSkillUI;
        Character = character;
        HubManager = hubManager;
        TextManager = textManager;
        SkillLineUI.SetSkill(BaseSkill, Character, TextManager);


        // The defaults treat the skill as not learnable: the cost shows in red and the button is
        // disabled. Only the branch below enables it.
        CostText.gameObject.SetActive(true);
        CostText.text = HubManager.GetSkillLearnCost(BaseSkill).ToString();
        LearnButton.interactable = false;
        CostText.color = Color.red;

        // With a null character the default state stays, the skill counts as not learned, and the
        // icon material is left unchanged.
        if (character != null)
        {
            if (character.AlreadyLearnedSkill(BaseSkill) == false)
            {
                SkillLineUI.SkillIcon.material = GreyShaderMaterial;
                // The gold check is less-or-equal. With a cost of 100, a purse of 100 passes,
                // while 99 leaves the cost red and the button disabled.
                if(Character.CanLearnSkill(BaseSkill) == true && HubManager.GetSkillLearnCost(BaseSkill) <= HubManager.GetGold())
                {
                    CostText.color = Color.white;
                    LearnButton.interactable = true;
                }             
            }
            else
            {
                hasSkill = true;
                SkillLineUI.SkillIcon.material = null;
                CostText.gameObject.SetActive(false);
               
            }
        }

        return hasSkill;
    }

    public Button LearnButton;
    public TMPro.TextMeshProUGUI CostText;

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    /// <summary>
    /// Display only: the cost is hidden and the button disabled in every case. A null character
    /// shows the icon in full colour.
    /// </summary>
    public bool InitSkill(Character character, TextManager textManager)
    {
        bool hasSkill = false;
        if (character == null)
        {
            SkillLineUI.SkillIcon.material = null;
        }
        else
        if (character.AlreadyLearnedSkill(BaseSkill) == false)
        {
            SkillLineUI.SkillIcon.material = GreyShaderMaterial;
        }
        else
        {
            hasSkill = true;
            SkillLineUI.SkillIcon.material = null;
        }

        Character = character;
        TextManager = textManager;
        SkillLineUI.SetSkill(BaseSkill, Character, TextManager);
        CostText.gameObject.SetActive(false);

        LearnButton.interactable = false;
        return hasSkill;
    }

    public BaseSkill GetSkill()
    {
        return BaseSkill;
    }

    /// <summary>
    /// Reads HubManager and TrainingsGroundTeachSkillUI, which only the four-argument InitSkill
    /// sets, so that form must run first.
    /// </summary>
    public void LearnSkill()
    {
        if(HubManager.Database.SkillLearnPrompt == true)
        {
            MessageBox messageBox = HubManager.MessageBox;
            string title = UtilityClass.GetLocalizedStringTextWithVariables(LearnSkillTitleTextKey, LearnSkillTitleText);
            string description = UtilityClass.GetLocalizedStringTextWithVariables(LearnSkillDescriptionTextKey, LearnSkillDescriptionText, new List<VariableReplacer>() { new VariableReplacer("#SKILL", BaseSkill.GetName()), new VariableReplacer("#CHARACTER", Character.GetName(TextManager)) });
            messageBox.InitWindow(title, description, new List<string>() { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") }, this);
        }
        else
        {
            LearnSkillFinal();
        }
       
    }

    /// <summary>
    /// Index 0 is the first option given to the message box, CONFIRM. Any other index, such as
    /// CANCEL, does nothing.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        {
            LearnSkillFinal();
        }
    }

    /// <summary>
    /// The cost is read again here rather than reused from InitSkill. LearnButton.interactable is
    /// read after the owning screen's UpdateUI, so the teach prompt takes whatever button state
    /// that refresh leaves.
    /// </summary>
    private void LearnSkillFinal()
    {
        Character.RemoveSkillPoint();
        Character.AddSkillCharacter(BaseSkill.GetNewInstance() as BaseSkill);
        HubManager.RemoveGold(HubManager.GetSkillLearnCost(BaseSkill));
        TrainingsGroundTeachSkillUI.UpdateUI();
        TrainingsGroundTeachSkillUI.TriggerSkillLearnedEffect(BaseSkill);
        SkillLineUI.ResetTooltip();

        // The story point fires only for the first skill taught, guarded by the saved
        // FirstSkillTaught flag.
        if (HubManager.Database.FirstSkillTaught == false)
        {
            HubManager.Database.FirstSkillTaught = true;
            HubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.TEACHED_FIRST_SKILL);
        }

        TrainingsGroundTeachSkillUI.TeachSkillPrompt.SetInteractable(LearnButton.interactable);

    }

    public void HandleConfirm()
    {
       
    }

    public LocalizedString LearnSkillTitleTextKey;
    public LocalizedString LearnSkillDescriptionTextKey;

    public GameText.GameTextStruct LearnSkillTitleText;
    public GameText.GameTextStruct LearnSkillDescriptionText;


    /// <summary>
    /// The owning screen stays null until the four-argument InitSkill runs, so display-only entries
    /// skip the prompt update.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(true);
        if (TrainingsGroundTeachSkillUI != null)
        {
            TrainingsGroundTeachSkillUI.TeachSkillPrompt.SetInteractable(LearnButton.interactable);
        }
    
    }

    /// <summary>
    /// Applies the same button check a mouse user meets, so a disabled learn button also blocks the
    /// controller.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if(LearnButton.interactable == true)
        {
            LearnSkill();
        }
    }

    /// <summary>
    /// Only a disconnect hides the highlight.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        if (!connected)
        {
            ControllerHighlightObject.SetActive(false);
        }
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightObject.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        SkillLineUI.ShowTooltipController();
    }

}
