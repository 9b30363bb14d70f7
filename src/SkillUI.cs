/*
 * Represents one active-skill button in the battle action menu. SetSkill binds the skill, battle
 * manager and action menu, and a null skill makes the slot invisible and non-interactive. UpdateUI
 * derives Playable from whether the current acting character can use the skill, then refreshes
 * charges, cooldown, glow and shade; IsInteractable reports that flag. A click selects the skill
 * for targeting, or casts stances and self-only skills at once when InstantStanceCast is on in the
 * global database. GetErrorText explains why a skill cannot be used, and dragging, allowed only on
 * hero turns, hands the button to the action menu.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SkillUI : ActionButtonUI, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public LocalizedString RootedErrorTextKey;
    public Canvas Canvas;
    public CanvasGroup CanvasGroup;
    public ActiveSkill Skill;
    public Image Image;
    public TMPro.TextMeshProUGUI Cooldown = null;
    public GameObject Shade;
    public TMPro.TextMeshProUGUI ChargesCounter;
    public GameText.GameTextStruct APCostGameText;
    public GameText.GameTextStruct ManaCostGameText;
    public GameText.GameTextStruct SkillUIText;
    public Image Frame;

    /// <summary>
    /// Set on a normal click and cleared in UnSelectSkill; non-stance skills show their particle
    /// glow while it is true.
    /// </summary>
    public bool Selected = false;

    /// <summary>
    /// Only hotkey buttons show HotkeyText and get a key from Count.
    /// </summary>
    public bool HotkeyButton = false;
    private bool Playable = false;

    /// <summary>
    /// Slot index for SetHotKey: 0 to 8 map to keys 1 to 9, 9 maps to 0, and any other value gets
    /// no key.
    /// </summary>
    public int Count = 0;

    public void SetSkill(ActiveSkill skill, BattleManagerV2 battleManagerV2, ActionMenu actionMenu)
    {
        Skill = skill;
        ActionMenu = actionMenu;
        BattleManager = battleManagerV2;
        HotkeyText.gameObject.SetActive(HotkeyButton);
        // Undoes the sorting override that OnDrag turns on.
        Canvas.overrideSorting = false;
        if (skill != null)
        {
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
            CanvasGroup.alpha = 1;
            Image.sprite = skill.GetIcon();
            bool isUlt = false;
            // These are exact type checks. The frame is red for an ultimate, or for a
            // multiple-choice skill with at least one ultimate among its choices, and yellow
            // otherwise.
            if (Skill.GetType() == typeof(UltimateSkill))
            {
                isUlt = true;
            }
            else if (Skill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill keyValuePair in (skill as ActiveSkillMultipleChoice).SkillChoices)
                {
                    if (keyValuePair.GetType() == typeof(UltimateSkill))
                    {
                        isUlt = true;
                        break;
                    }
                }
            }

            if (isUlt)
            {
                Frame.color = Color.red;
            }
            else
            {
                Frame.color = Color.yellow;
            }
            SetHotKey();
            UpdateUI();
        }
        else
        {
            // Empty slot: alpha 0 and no raycasts hide it, and Playable false makes IsInteractable
            // report false.
            Playable = false;
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;

            CanvasGroup.alpha = 0;
        }
    }

    public void UpdateUI()
    {
        if(Skill != null)
        {
            // Recomputed on every refresh against whichever character is acting now.
            Playable = Skill.CanBeUsed(BattleManager.GetCurrentActingCharacter());
            if (Skill.LimitedUses())
            {
                ActiveSkillLimited limitedSkill = Skill as ActiveSkillLimited;
                ChargesCounter.text = limitedSkill.GetCurrentCharges().ToString();
                // The counter's grandparent holds the whole charges badge, so that object is
                // toggled rather than the text.
                ChargesCounter.transform.parent.parent.gameObject.SetActive(true);
            }
            else
            {
                ChargesCounter.transform.parent.parent.gameObject.SetActive(false);
            }

            if (Skill.RunningCoolDown > 0)
            {
                Cooldown.text = Skill.RunningCoolDown.ToString();
            }
            else
            {
                Cooldown.text = "";
            }

            // Stances glow while they are active on the character; other skills glow while
            // selected.
            if (Skill.GetType() == typeof(ActiveSkillStance))
            {
                ActiveSkillStance stanceSkill = Skill as ActiveSkillStance;
                ParticleSystemRenderer.gameObject.SetActive(stanceSkill.IsActive());
            }
            else
            {
                ParticleSystemRenderer.gameObject.SetActive(Selected);
            }


            // The shade changes only on a transition between playable and unplayable. When it
            // turns on for a limited skill with no charges left, the cooldown number is cleared.
            if (!Shade.activeSelf && !Playable)
            {
                Shade.SetActive(true);
                if (Skill.LimitedUses() && (Skill as ActiveSkillLimited).GetCurrentCharges() <= 0)
                {
                    Cooldown.text = "";
                }
            }
            else if (Shade.activeSelf && (Playable))
            {
                Shade.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same as UnSelectSkill.
    /// </summary>
    public void ResetSkill()
    {
        UnSelectSkill();
    }

    /// <summary>
    /// Tells the battle manager first, then clears the flag and refreshes so the glow turns off.
    /// </summary>
    public void UnSelectSkill()
    {
        BattleManager.UnSelectSkill(this);
        Selected = false;
        UpdateUI();
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowSkillTooltip(Skill, BattleManager.GetCurrentActingCharacter(), BattleManager.TextManager, false, this, false, true);
    }

    public override void HandleButtonClicked()
    {
        BattleManager.GlobalSoundManager.PlayButtonClickedSound();

        // Instant stance: the turn executes with the skill's target info, the stance is activated
        // on the actor, the selection is cancelled, and SetDelayPossible(false) is applied.
        if (BattleManager.GlobalDatabase.InstantStanceCast && Skill.GetType() == typeof(ActiveSkillStance))
        {
            BattleCharacter actingCharacter = BattleManager.GetCurrentActingCharacter();
            BattleManagerV2.TargetInformations ti = Skill.GetTargetInformations(actingCharacter);
            BattleManager.OnTurnExecute(ti);
            actingCharacter.ActivateSkillStance(Skill as ActiveSkillStance);
            BattleManager.RightMouseCancel();
            actingCharacter.SetDelayPossible(false);
        }
        else if (BattleManager.GlobalDatabase.InstantStanceCast && Skill.GetTargetType(BattleManager.GetCurrentActingCharacter().GetBaseCharacter()) == ActiveSkill.TargetTypes.SELF && Skill.SelectionType == ActiveSkill.TargetTypes.SELF)
        {
            BattleManager.RightMouseCancel();
            BattleCharacter actingCharacter = BattleManager.GetCurrentActingCharacter();
            BattleManagerV2.TargetInformations ti = Skill.GetTargetInformations(actingCharacter);
            List<BattleMapTile> oldTiles = new();
            oldTiles.AddRange(actingCharacter.BattleMapTiles);
            BattleManager.SelectSkill(this);
            BattleManager.CurrentSelectedTilesTotal = UtilityClass.getRelatedTargets(actingCharacter.Size, actingCharacter.BattleMapTiles, ti, actingCharacter.BattleMapTiles[0]);
            BattleManager.CurrentSelectedTilesOriginal = oldTiles;
            BattleManager.ExecuteSelection();
            actingCharacter.SetDelayPossible(false);
        } else
        {
            // Normal path: the flag lets UpdateUI show the glow, and the skill is handed to the
            // battle manager.
            Selected = true;
            BattleManager.SelectSkill(this);
        }
        // Runs after every branch, so the tooltip closes and the menu refreshes after any click.
        ToolTip.HideToolTip();
        ActionMenu.UpdateUI();
    }

    public override int GetActionPointCost()
    {
        return Skill.GetActionCost(BattleManager.GetCurrentActingCharacter());
    }

    public override bool IsInteractable()
    {
        return Playable;
    }

    /// <summary>
    /// Returns the first matching reason in this order: cooldown, action points, SP, morale for
    /// ultimates, charges, and rooted for movement skills. An empty string means none matched. SP
    /// is checked only for heroes, because character stays null for other actors.
    /// </summary>
    public override string GetErrorText()
    {
        Character character = null;
        UltimateSkill ult = null;
        if (Skill != null && Skill.GetType() == typeof(UltimateSkill))
        {
            ult = Skill as UltimateSkill;
        }
        if (BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            character = BattleManager.GetCurrentActingCharacter().GetBaseCharacter() as Character;
        }
        string errorText = "";
        if (Skill.RunningCoolDown > 0)
        {
            errorText = BattleManager.TextManager.GetTextByID("COOLDOWN_ERROR");
        }
        else if (Skill.GetActionCost(BattleManager.GetCurrentActingCharacter()) > BattleManager.GetCurrentActingCharacter().GetCurrentActionPool(true))
        {
            errorText = BattleManager.TextManager.GetTextByID("INSUFFICIENT_ACTIONPOINTS");
        }
        else if (character != null && Skill.GetManaCost(BattleManager.GetCurrentActingCharacter()) > character.GetCurrentMana())
        {
            errorText = BattleManager.TextManager.GetTextByID("INSUFFICIENT_SP");
        }
        else if (ult != null && BattleManager.GetCurrentActingCharacter().GetCurrentMorale() < ult.GetBPCost(BattleManager.GetCurrentActingCharacter()))
        {
            errorText = BattleManager.TextManager.GetTextByID("INSUFFICIENT_MP");
        }
        else if (Skill.LimitedUses())
        {
            if ((Skill as ActiveSkillLimited).GetCurrentCharges() <= 0)
            {
                errorText = BattleManager.TextManager.GetTextByID("NO_CHARGES");
            }
        }
        else if(Skill.GetSkillTags(BattleManager.GetCurrentActingCharacter()).Contains(BaseSkill.SkillKeywords.MOVEMENT) && BattleManager.GetCurrentActingCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.ROOTED) != null)
        {
            errorText = RootedErrorTextKey.GetLocalizedString();
        }
        return errorText;
    }

    public override void SetHotKey()
    {
        if(HotkeyButton)
        {
            switch(Count)
            {
                case 0:
                    HotKey = KeyCode.Alpha1;
                    break;
                case 1:
                    HotKey = KeyCode.Alpha2;
                    break;
                case 2:
                    HotKey = KeyCode.Alpha3;
                    break;
                case 3:
                    HotKey = KeyCode.Alpha4;
                    break;
                case 4:
                    HotKey = KeyCode.Alpha5;
                    break;
                case 5:
                    HotKey = KeyCode.Alpha6;
                    break;
                case 6:
                    HotKey = KeyCode.Alpha7;
                    break;
                case 7:
                    HotKey = KeyCode.Alpha8;
                    break;
                case 8:
                    HotKey = KeyCode.Alpha9;
                    break;
                case 9:
                    HotKey = KeyCode.Alpha0;
                    break;
                default:
                    HotKey = KeyCode.None;
                    break;
            }
        }

        // The hotkey text is refreshed whenever a battle manager is known, including for
        // non-hotkey buttons.
        if(BattleManager != null)
        {
            UpdateHotKeyText(BattleManager.TextManager);
        }
    }
    public override void UpdateHotkey()
    {

    }
    //Drag stuff
    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Dragging works only on hero turns; the button follows the mouse through the main camera
        // with z forced to 0 and draws above other UI.
        if (BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            Canvas.overrideSorting = true;
            RectTransform.position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RectTransform.position = new Vector3(RectTransform.position.x, RectTransform.position.y, 0);
        }
    }

    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            // With raycasts off, the pointer reaches what lies under the dragged button, and
            // ActionMenu tracks the drag from here.
            CanvasGroup.interactable = false;
            CanvasGroup.blocksRaycasts = false;
            ActionMenu.OnBeginDrag(this);
        }
    }

    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            // ActionMenu handles the drop; SetSkill is what restores interaction and sorting on
            // this button.
            ActionMenu.OnEndDrag();
        }
    }
}
