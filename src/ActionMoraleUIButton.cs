/*
 * Provides one brave (morale) action button. Each instance has a MoraleActionType and a
 * MoraleAction template, and clones that template whenever it needs a cost, a check or an action
 * to run. IsInteractable decides whether UpdateUI shows the Shade. GetErrorText tests the same
 * kinds of conditions to choose a message, falling back to the insufficient-points text. A click
 * sends a clone to BattleManager.ExecuteMoraleAction, while the hotkey path applies INSTANTENOUS
 * actions directly and passes other types to the base class.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ActionMoraleUIButton : ActionButtonUI
{

    public LocalizedString StrainedErrorTextKey;
    public LocalizedString CanAlreadyMoveTextKey;
    public LocalizedString AlreadyAtMaxAPTextkey;
    public LocalizedString NotYetAvailableTextKey;
    public LocalizedString NotAnAdventurerTextKey;
    public LocalizedString UnlockedAtLevelErrorTextKey;
    public GameText.GameTextStruct UnlockedAtLevelErrorText;
    /// <summary>
    /// Chooses which brave action this button represents. It is copied onto every clone and selects
    /// the hotkey in SetHotKey.
    /// </summary>
    public MoraleAction.MoraleActionTypes MoraleActionType;
    /// <summary>
    /// Template that is cloned with Instantiate and given MoraleActionType before each use.
    /// </summary>
    public MoraleAction MoraleAction;
    public GameText.GameTextStruct StrainedErrorText;
    public GameText.GameTextStruct MoralActionGameText;
    public GameText.GameTextStruct APCostText;
    public GameText.GameTextStruct MPCostText;
    

    /// <summary>
    /// Shown by UpdateUI whenever the action cannot be used.
    /// </summary>
    public GameObject Shade;
    
    /// <summary>
    /// Sends a fresh clone with a stack of 1. No interactability check is made in this method.
    /// </summary>
    public override void HandleButtonClicked()
    {
            MoraleAction newMoraleAction = Instantiate(MoraleAction);
            newMoraleAction.MoraleActionType = MoraleActionType;
            newMoraleAction.StackAmount = 1;
            BattleManager.ExecuteMoraleAction(newMoraleAction);
    }

    /// <summary>
    /// Other action types fall through to the base hotkey behaviour. For INSTANTENOUS, the action
    /// is applied immediately if the action pool is below 6: it adds 1 AP, deducts the morale cost,
    /// adds the clone as a status effect, plays the effect and moves to TURN_EXECUTING. At 6 or
    /// more, the hotkey does nothing.
    /// </summary>
    public override void HandleHotkeyClicked()
    {
        if (MoraleActionType != MoraleAction.MoraleActionTypes.INSTANTENOUS)
        {
            base.HandleHotkeyClicked();
            return;
        }
        if (BattleManager.GetCurrentActingCharacter().GetCurrentActionPool(false) < 6)
        {
            MoraleAction newMoraleAction = Instantiate(MoraleAction);
            newMoraleAction.MoraleActionType = MoraleActionType;
            newMoraleAction.StackAmount = 1;

            BattleManager.GetCurrentActingCharacter().IncreaseActionPool(1);
            BattleManager.GetCurrentActingCharacter().ReduceMoraleBase(newMoraleAction.GetMoraleLoss(BattleManager.GetCurrentActingCharacter()), false);
            BattleManager.GetCurrentActingCharacter().AddEffects(new List<StatusEffect>(){newMoraleAction}, false, false);
            BattleManager.PlayMoraleActionEffect();
            BattleManager.ChangeBattleStage(BattleManagerV2.BattleMenuStages.TURN_EXECUTING);
        }
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowBraveActionTooltip(this,BattleManager.TextManager);
    }
    
    public void Init(BattleManagerV2 battleManagerV2)
    {
        BattleManager = battleManagerV2;
        UpdateUI();
    }

    /// <summary>
    /// The AP cost depends on the type, so it is read from a clone that has the type set.
    /// </summary>
    public override int GetActionPointCost()
    {
        MoraleAction newMoraleAction = Instantiate(MoraleAction);
        newMoraleAction.MoraleActionType = MoraleActionType;
        return newMoraleAction.GetActionCost();
    }
    
    /// <summary>
    /// Returns false at the first failing check: tutorial done, hero, not already used when the
    /// action cannot stack, level requirement, RUSH only when the character cannot move,
    /// INSTANTENOUS stack limit, and not STRAINED. Finally it requires current morale to be at
    /// least the cost; for example, morale 3 against a cost of 4 gives false.
    /// </summary>
    public override bool IsInteractable()
    {

        MoraleAction newMoraleAction = Instantiate(MoraleAction);
        newMoraleAction.MoraleActionType = MoraleActionType;
        
        if (!BattleManager.GlobalDatabase.BraveryTutorial)
        {
            return false;
        }

        if (!BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            return false;
        }

        if (!newMoraleAction.CanStack() && BattleManager.GetCurrentActingCharacter().GetMoraleAction(MoraleActionType)!=null)
        {
            return false;
        }

        if (BattleManager.GetCurrentActingCharacter().GetBaseCharacter().GetLevel() < MoraleAction.GetLevelRequirement(MoraleActionType))
        {
            return false;
        }
        
        if (newMoraleAction.MoraleActionType==MoraleAction.MoraleActionTypes.RUSH && BattleManager.GetCurrentActingCharacter().IsCanMove())
        {
            return false;
        }

        if (newMoraleAction.MoraleActionType== MoraleAction.MoraleActionTypes.INSTANTENOUS)
        {
            var currentMorale = BattleManager.GetCurrentActingCharacter().GetMoraleAction(MoraleActionType);
            // The INSTANTENOUS stack limit comes from the global variable table.
            if (currentMorale!=null && currentMorale.StackAmount >= GlobalVariableTable.GetInstance().MaxAPBraveryRecovery)
            {
                return false;
            }
        }

        if (BattleManager.GetCurrentActingCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.STRAINED)!=null)
        {
            return false;
        }

        return BattleManager.GetCurrentActingCharacter().GetCurrentMorale() >= newMoraleAction.GetMoraleLoss(BattleManager.GetCurrentActingCharacter());
    }

    /// <summary>
    /// Equals the morale loss for the current acting character.
    /// </summary>
    public int GetBPCost()
    {
        
        MoraleAction newMoraleAction = Instantiate(MoraleAction);
        newMoraleAction.MoraleActionType = MoraleActionType;
        return newMoraleAction.GetMoraleLoss(BattleManager.GetCurrentActingCharacter());
    }

    /// <summary>
    /// Returns the message for the first condition that matches. INSUFFICIENT_MP is the fallback,
    /// and it is also returned when every earlier check passes.
    /// </summary>
    public override string GetErrorText()
    {
        
        if (!BattleManager.GlobalDatabase.BraveryTutorial)
        {
            return NotYetAvailableTextKey.GetLocalizedString();
        }

        if (!BattleManager.GetCurrentActingCharacter().IsCharacterHero())
        {
            return NotAnAdventurerTextKey.GetLocalizedString();
        }

        if (BattleManager.GetCurrentActingCharacter().GetBaseCharacter().GetLevel() < MoraleAction.GetLevelRequirement(MoraleActionType))
        {
            // Replaces #LEVEL with the level required for this action type.
            return UtilityClass.GetLocalizedStringTextWithVariables(UnlockedAtLevelErrorTextKey,UnlockedAtLevelErrorText,new List<VariableReplacer>(){new VariableReplacer("#LEVEL",MoraleAction.GetLevelRequirement(MoraleActionType).ToString())});
        }
        MoraleAction newMoraleAction = Instantiate(MoraleAction);
        newMoraleAction.MoraleActionType = MoraleActionType;
        if (!newMoraleAction.CanStack() && BattleManager.GetCurrentActingCharacter().GetMoraleAction(MoraleActionType)!=null)
        {
            return BattleManager.TextManager.GetTextByID("ALREADY_USED_MORALEACTION", null);
        }

        if (newMoraleAction.MoraleActionType==MoraleAction.MoraleActionTypes.RUSH && BattleManager.GetCurrentActingCharacter().IsCanMove())
        {
            return CanAlreadyMoveTextKey.GetLocalizedString();
        }
        
        if (newMoraleAction.MoraleActionType== MoraleAction.MoraleActionTypes.INSTANTENOUS )
        {
            var currentMorale = BattleManager.GetCurrentActingCharacter().GetMoraleAction(MoraleActionType);
            // Here the stack limit is a fixed 6.
            if (currentMorale!=null && currentMorale.StackAmount >= 6)
            {
                return AlreadyAtMaxAPTextkey.GetLocalizedString();
            }
            
        }
        
        if (BattleManager.GetCurrentActingCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.STRAINED)!=null)
        {
            return UtilityClass.GetLocalizedStringTextWithVariables(StrainedErrorTextKey,StrainedErrorText);
        }

        return BattleManager.TextManager.GetTextByID("INSUFFICIENT_MP", null);
    }

    /// <summary>
    /// An UNWORTHY_SPECIAL button is shown only while the acting character has the UNWORTHY effect.
    /// The null check runs before IsInteractable, so with no acting character the Shade is shown
    /// and nothing more is evaluated.
    /// </summary>
    public void UpdateUI()
    {
        if (MoraleActionType==MoraleAction.MoraleActionTypes.UNWORTHY_SPECIAL)
        {
            if (BattleManager.GetCurrentActingCharacter() != null && BattleManager.GetCurrentActingCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.UNWORTHY) != null)
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
        
        if (BattleManager.GetCurrentActingCharacter() == null || !IsInteractable())
        {
            Shade.gameObject.SetActive(true);
        }
        else
        {
            Shade.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Only SURE_HIT and INSTANTENOUS get a hotkey. Each reads the value saved in PlayerPrefs under
    /// "HOTKEY" plus the hotkey enum name, falling back to the standard key. Other types leave
    /// HotKey unchanged.
    /// </summary>
    public override void SetHotKey()
    {
        switch (MoraleActionType)
        {
            case MoraleAction.MoraleActionTypes.SURE_HIT:
                GlobalVariableTable.HotKeyStandardKey hotKeyStandardKey =
                    GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION);
                HotKey = (KeyCode) PlayerPrefs.GetInt("HOTKEY"+GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION.ToString(),(int)hotKeyStandardKey.StandardKeycode);
                break;
            case MoraleAction.MoraleActionTypes.INSTANTENOUS:
                GlobalVariableTable.HotKeyStandardKey hotKeyStandardKey2 =
                    GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION_INSTANEOUS);
                HotKey = (KeyCode) PlayerPrefs.GetInt("HOTKEY"+GlobalVariableTable.Hotkeys.BATTLE_HOTKEY_BRAVEACTION_INSTANEOUS.ToString(),(int)hotKeyStandardKey2.StandardKeycode);
                break;
        }
    }

    /// <summary>
    /// Reloads the hotkey so that a rebinding saved in PlayerPrefs takes effect.
    /// </summary>
    public override void UpdateHotkey()
    {
        SetHotKey();
    }
}
