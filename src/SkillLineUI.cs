/*
 * Drives one skill row in the UI: the icon, an optional name, a cooldown badge, a favourite marker
 * and a remove button, plus tooltip and controller handling. Each public SetSkill variant stores
 * its own context (base character, battle character, party or event manager) and then goes through
 * SetSkillBase, which hides the favourite icon and remove button before showing the skill. Context
 * fields stay set until they are overwritten, and wherever both character contexts are present the
 * battle character is preferred. Removing a skill takes three steps: SetSkillForgetMode shows the
 * button, OnRemoveSkill opens a confirm dialog with this line as its handler, and HandleOption
 * applies the choice.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static BaseSkill;

/*
 * Represents a Skill line in the UI.
 */
public class SkillLineUI : TooltipHandler, IMessageBoxHandler, ControllerSelectable.IControllerSelectableHandler
{
    /// <summary>
    /// Optional; when assigned, Awake passes this line to it through Init so controller navigation
    /// calls back into the handler methods below.
    /// </summary>
    public ControllerSelectable ControllerSelectable;
    /// <summary>
    /// Shown while the controller has this line selected, and hidden on unselect or disconnect.
    /// </summary>
    public GameObject ControllerHighlightObject;
    public BaseSkill Skill;
    public Image SkillIcon;
    public GameObject FavouriteIcon;

    public TMPro.TextMeshProUGUI SkillName;

    public GameObject CoolDownObject;
    public TMPro.TextMeshProUGUI CoolDownText;

    public Button RemoveSkillButton;

    //Optional
    private BaseCharacter BaseCharacter;
    /// <summary>
    /// Set only by SetSkillBattleCharacter; when non-null it takes priority over BaseCharacter for
    /// tooltips and favourites.
    /// </summary>
    private BattleCharacter BattleCharacter;
    private AdventurerParty AdventurerParty;
    /// <summary>
    /// Set by the four-argument SetSkill; HandleOption passes it by ref to
    /// UtilityClass.FindEventManager before raising UPDATE_UI.
    /// </summary>
    private EventManager EventManager;

    //Toolitip
    private TextManager TextManager;

    //Using for forgetting.
    private MessageBox MessageBox;

    private void Awake()
    {
        ControllerInit();
    }

    public void ControllerInit()
    {
        if(ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    /// <summary>
    /// Only SetSkillBattleCharacter can show the cooldown badge, so this entry point always hides
    /// it.
    /// </summary>
    public void SetSkill(BaseSkill skill, BaseCharacter characterContext, TextManager textManager)
    {
        if(CoolDownObject != null)
        {
            CoolDownObject.SetActive(false);
        }
        BaseCharacter = characterContext;
        SetSkillBase(skill, textManager);
        CheckFavouriteIcon(skill);
    }
    /// <summary>
    /// Finds the owning adventurer from the battle context first, else from the base context;
    /// non-adventurers get no marker. The marker is only updated while a controller is connected,
    /// which is also how favourites are toggled through OnButtonWest. Otherwise it stays hidden as
    /// SetSkillBase left it.
    /// </summary>
    private void CheckFavouriteIcon(BaseSkill skill)
    {
        Character charToUse = null;
        if(BattleCharacter != null)
        {
            if(BattleCharacter.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                charToUse = BattleCharacter.GetBaseCharacter() as Character;
            }
        }
        else if(BaseCharacter != null)
        {
            if(BaseCharacter.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                charToUse = BaseCharacter as Character;
            }
        }

        if(FavouriteIcon != null && charToUse != null && ControllerSelectable != null && ControllerSelectable.ControllerInputManager.GetConnectState())
        {
            // The marker shows exactly when the skill's ID is in the character's SkillFavourites.
            FavouriteIcon.SetActive(charToUse.SkillFavourites.Contains(skill.ID));
        }
    }

    //Sets skill for a battle character, this can include temporary skills
    public void SetSkillBattleCharacter(BaseSkill skill, BattleCharacter battleCharacterContext, TextManager textManager)
    {
        BattleCharacter = battleCharacterContext;
        SetSkillBase(skill, textManager);

        //Doing stuff to set the cooldown.
        if(CoolDownObject != null)
        {
            CoolDownObject.SetActive(false);
            // Only active skills are read for RunningCoolDown. This reads the Skill field, so
            // SetSkillBase must run first. A cooldown of 2 shows the badge with "2", while 0
            // leaves it hidden.
            if (!Skill.IsPassive())
            {
                ActiveSkill activeSkill = Skill as ActiveSkill;
                if(activeSkill.RunningCoolDown > 0)
                {
                    CoolDownObject.SetActive(true);
                    CoolDownText.text = activeSkill.RunningCoolDown.ToString();
                }
            }
        }

        CheckFavouriteIcon(skill);
    }

    /*
     * Sets the skill for the skill line.
     */
    public void SetSkill(BaseSkill skill, TextManager textManager, AdventurerParty partyContext)
    {
        AdventurerParty = partyContext;
        SetSkillBase(skill, textManager);
    }

    /*
     * Sets skill for everything that subclasses it.
     */
    private void SetSkillBase(BaseSkill skill, TextManager textManager)
    {
        // Resets per-skill controls so a reused line does not keep a previous skill's marker or
        // remove button; SkillIcon is required, SkillName is optional.
        if(FavouriteIcon != null)
        {
            FavouriteIcon.SetActive(false);
        }

        if (RemoveSkillButton != null)
        {
            RemoveSkillButton.gameObject.SetActive(false);
        }

        TextManager = textManager;
        Skill = skill;
        SkillIcon.sprite = skill.GetIcon();
        if(SkillName != null)
        {
            SkillName.text = skill.GetName();
        }
    }

    /*
     * Sets the skill with event manager. Use instead of SetSkill if you want to forget skills and don't want to use the Skill Line Draggable
     */
    public void SetSkill(BaseSkill skill, BaseCharacter characterContext, TextManager textManager, EventManager eventManager)
    {
        // Stored before delegating so HandleOption raises UPDATE_UI on this manager.
        EventManager = eventManager;
        SetSkill(skill, characterContext, textManager);
    }

    /*
     * Shows the tool tip in either battle or upgrade mode.
     */
    public override void ShowTooltip()
    {
        // The battle context wins; otherwise BaseCharacter is passed, which can be null on lines
        // set up with only a party context.
        if(BattleCharacter != null)
        {
            ToolTip.ShowSkillTooltip(Skill, BattleCharacter, TextManager, true, this, false, false);
            return;
        }
        ToolTip.ShowSkillTooltip(Skill, BaseCharacter, TextManager, true, this, false, false);
    }

    //Works for multiple choice and normal skills.
    public void SetSkillForgetMode(bool mode, MessageBox messageBox)
    {
        // Keeps the dialog for OnRemoveSkill; passing false hides the button but keeps this
        // reference.
        MessageBox = messageBox;
        if(RemoveSkillButton != null)
        {
            RemoveSkillButton.gameObject.SetActive(mode);
        }
    }

    //Called when the remove skill button is pressed.
    public void OnRemoveSkill()
    {
        if(MessageBox != null)
        {
            // Option order matters: HandleOption treats index 0 (CONFIRM) as removal and ignores
            // every other index.
            List<string> messageBoxTexts = new List<string> { TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL") };
            MessageBox.InitWindow(TextManager.GetTextByID("REMOVE_SKILL_CONFORMATION_TITLE"), TextManager.GetTextByID("REMOVE_SKILL_CONFORMATION_DESCRIPTION"), messageBoxTexts, this);
        }
    }

    public void ShowTooltipController()
    {
        // Anchors the tooltip at this line for controller use before taking the normal tooltip
        // path.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }

    //Handles when an option is chosen.
    public void HandleOption(int index)
    {
        // Removal needs a BaseCharacter context; lines set up only with a battle or party context
        // ignore the choice.
        if(BaseCharacter != null)
        {
            if(index == 0)
            {
                BaseCharacter.RemoveSkill(Skill);
                // Raised only after RemoveSkill, so listeners refresh against the reduced skill
                // set.
                UtilityClass.FindEventManager(ref EventManager);
                EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
            }
        }
    }

    //Skill Status Line doesn't need this required to be overriden but might be usefull.
    public void HandleConfirm()
    {

    }

    public void OnSelect()
    {
        ControllerHighlightObject.SetActive(true);
    }

    /// <summary>
    /// Only disconnection is handled; reconnecting does not restore the highlight until the next
    /// OnSelect.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        if(!connected)
        {
            ControllerHighlightObject.SetActive(false);
        }
    }

    public void UnSelect()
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

    /// <summary>
    /// The west button toggles the favourite for an adventurer's active skill.
    /// FavouriteIcon.activeSelf decides between remove and add, so the icon acts as the current
    /// state. Passive skills, non-adventurers and lines without an icon are ignored, and the click
    /// sound plays only when a toggle happens.
    /// </summary>
    public void OnButtonWest()
    {
        Character charToUse = null;
        if (BattleCharacter != null)
        {
            if (BattleCharacter.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                charToUse = BattleCharacter.GetBaseCharacter() as Character;
            }
        }
        else if (BaseCharacter != null)
        {
            if (BaseCharacter.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                charToUse = BaseCharacter as Character;
            }
        }

        if (FavouriteIcon != null && charToUse != null && Skill != null && !Skill.IsPassive())
        {
            if(FavouriteIcon.activeSelf)
            {
                charToUse.RemoveSkillFavourite(Skill as ActiveSkill);
            } else
            {
                charToUse.AddSkillFavourite(Skill as ActiveSkill);
            }
            FavouriteIcon.SetActive(!FavouriteIcon.activeSelf);
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        }
    }

    public bool HasTooltip()
    {
        return true;
    }

    /// <summary>
    /// These controller-facing overloads forward to the parameterless versions.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {

    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }
}
