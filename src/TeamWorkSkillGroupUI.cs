/*
 * Displays one teamwork skill slot of an adventurer party, with Tier used as an index into the
 * party's TeamworkSkills. SetAdventurerParty must run before tooltips are shown, because it stores
 * the party and text manager they use and decides whether the slot is locked, empty or filled.
 * ControllerInit registers the slot for controller selection, which only toggles a highlight
 * image.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TeamWorkSkillGroupUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightImage;

    public SimpleToolTipUIV2 SimpleToolTipUIV2;
    public Image SkillImage;

    public Image LockedImage;
    public SkillLineUI SkillLineUI;

    private AdventurerParty AdventurerParty;
    /// <summary>
    /// Index of this slot; slots at or above the database's UnlockedTeamworkSkills count show as
    /// locked.
    /// </summary>
    public int Tier;

    private TextManager TextManager;
    
    public void ControllerInit()
    {
        if (ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    public void SetAdventurerParty(AdventurerParty adventurerParty, TextManager textManager, Database database)
    {
        TextManager = textManager;
        AdventurerParty = adventurerParty;
        // For example, with 2 unlocked skills, tiers 0 and 1 are open and tier 2 shows the lock
        // image.
        if (Tier < database.UnlockedTeamworkSkills)
        {
            LockedImage.gameObject.SetActive(false);
            if (AdventurerParty.TeamworkSkills[Tier] != null)
            {
                SkillLineUI.SetSkill(AdventurerParty.TeamworkSkills[Tier], null, textManager);
                SkillLineUI.gameObject.SetActive(true);
                // A skill whose requirement the party does not meet is still shown, but drawn with
                // the grey shader material; a null material restores the default look.
                if (AdventurerParty.TeamworkSkills[Tier].DoesPartyFullfillRequirement(adventurerParty))
                {
                    SkillImage.material = null;
                }
                else
                {
                    SkillImage.material = GlobalVariableTable.GetInstance().GreyShaderMaterial;
                }
            }
            else
            {
                SkillLineUI.gameObject.SetActive(false);
            }
        }
        else
        {
            LockedImage.gameObject.SetActive(true);
            SkillLineUI.gameObject.SetActive(false);
        }

        // The simple tooltip's #AMOUNT placeholder is filled for every slot, locked or not, with
        // the quest amount required for this tier.
        SimpleToolTipUIV2.SetVariableReplacers(new List<VariableReplacer>()
        {
            new VariableReplacer("#AMOUNT",
                GlobalVariableTable.GetInstance().GetTeamworkSkillQuestAmountRequirement(Tier).ToString())
        });
    }
    
    /// <summary>
    /// Skill tooltips appear only while a skill is shown; otherwise this override shows nothing.
    /// </summary>
    public override void ShowTooltip()
    {
        if (SkillLineUI.gameObject.activeSelf)
        {
            ToolTip.ShowSkillTooltip(SkillLineUI.Skill, AdventurerParty, TextManager, true, this);
        }
    }

    #region Controller

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    { 
    }

    #region Tooltip

    public bool HasTooltip()
    {
        return SkillLineUI.gameObject.activeSelf;
    }
    
    /// <summary>
    /// Anchors the tooltip at this slot for controller use; without a skill it falls back to the
    /// simple tooltip, if one is assigned.
    /// </summary>
    public void ShowTooltipController()
    {
        ToolTip.ControllerPosition = transform;
        if (SkillLineUI.gameObject.activeSelf)
        {
            ToolTip.ShowSkillTooltip(SkillLineUI.Skill, AdventurerParty, TextManager,true, this);
        }
        else if (SimpleToolTipUIV2 != null)
        {
            SimpleToolTipUIV2.ShowTooltip();
        }
    }

    #endregion

    #endregion
}
