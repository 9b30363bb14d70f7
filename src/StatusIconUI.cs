/*
 * One status icon slot. It holds the effects it stands for: setStatus starts the list and
 * AddStatusEffect appends more. It shows the first effect's sprite, remaining duration and a
 * secondary number, and its tooltip covers the whole list. On pointer enter it tells the battle
 * manager the pointer is over UI and, for an aura, overwatch, charmed or guardian-angel effect,
 * highlights related map tiles. Pointer exit clears the flag and those highlights. As a
 * controller-selectable it reacts only by toggling a highlight image. setStatus must run first,
 * since hover and tooltip use the list and TextManager it sets.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.InputSystem;

public class StatusIconUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    
    /// <summary>
    /// The first entry decides the sprite and texts, and all entries go to the tooltip.
    /// </summary>
    public List<StatusEffect> StatusEffects;
    public Image StatusIcon;
    public TextMeshProUGUI DurationText;
    public TextMeshProUGUI SecondaryText;
    private TextManager TextManager;
    public bool BlockRaycast;
    /// <summary>
    /// Tiles highlighted by the last pointer enter. Pointer exit clears them.
    /// </summary>
    List<BattleMapTile> BattleMapTiles = new List<BattleMapTile>();
    /// <summary>
    /// Set by setStatus or by pointer enter, and read by pointer exit to reset highlights and the
    /// UI flag.
    /// </summary>
    BattleManagerV2 BattleManagerV2;

    private void Awake()
    {
        // Registers this icon as the handler so selection callbacks reach it. This is skipped when
        // no ControllerSelectable is assigned.
        if(ControllerSelectable != null)
            ControllerSelectable.Init(this);
    }

    public void setStatus(BattleCharacter battleCharacter, StatusEffect statusEffect, TextManager textManager)
    {
        // When battleCharacter is null, the manager from an earlier call is kept.
        if (battleCharacter != null)
            BattleManagerV2 = battleCharacter.BattleManager;

        // Replaces the list, which drops any effects merged into this slot by an earlier fill.
        StatusEffects = new List<StatusEffect>() { statusEffect };
        StatusIcon.sprite = statusEffect.Sprite.GetSprite();

        TextManager = textManager;

        // Infinite effects hide the duration counter instead of showing a number.
        if (!statusEffect.IsInfinte())
        {
            DurationText.text = statusEffect.GetDuration().ToString();
            DurationText.gameObject.SetActive(true);
        }
        else
        {
            DurationText.gameObject.SetActive(false);
        }

        // Cleared first so a reused slot doesn't keep an old count when the new effect has none to
        // show.
        SecondaryText.text = "";
        if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.DOT)
        {
            StatusEffectDot statusEffectDOT = statusEffect as StatusEffectDot;
            SecondaryText.text = statusEffectDOT.GetStackAmount().ToString();
        }
        else if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
        {
            SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;

            // Stackable simple effects show their stack count. A non-stackable barrier shows the
            // character's current shield instead, and stays blank when no character is given.
            if (simpleStatusEffect.IsStackable())
            {
                SecondaryText.text = simpleStatusEffect.GetStackAmount(battleCharacter).ToString();
            }
            else if (simpleStatusEffect.SimpleStatusEffectType == SimpleStatusEffect.SimpleStatusEffectTypes.BARRIER)
            {
                if (battleCharacter != null)
                {
                    SecondaryText.text = battleCharacter.CurrentShield.ToString();
                }
            }
        }
        else if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.MORALE_SKILL)
        {
            MoraleAction moraleAction = statusEffect as MoraleAction;

            // Morale skills show a count only when they can stack.
            if (moraleAction.CanStack())
            {
                SecondaryText.text = moraleAction.StackAmount.ToString();
            }
        }
    }

    /// <summary>
    /// The sprite and texts keep describing the first effect, and only the tooltip list grows.
    /// </summary>
    public void AddStatusEffect(StatusEffect statusEffect)
    {
        StatusEffects.Add(statusEffect);
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowStatusEffectTooltip(StatusEffects, TextManager, this);
    }

    public override void CustomOnPointerEnter()
    {
        // When BlockRaycast is set, the icon does not mark the pointer as being over non-blockable
        // UI.
        if (BattleManagerV2 != null && !BlockRaycast)
        {
            BattleManagerV2.IsOverNonBlockableUI = true;
        }
            

        AuraEffect auraEffect = null;
        SimpleStatusEffect overwatchStatusEffect = null;
        SimpleStatusEffect targetTilesSpawner = null;
        // The scan stops at the first effect of a highlightable kind, so one icon drives only one
        // highlight source. Whichever comes first in the list wins.
        foreach(StatusEffect statusEffect in StatusEffects)
        {
            if(statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA)
            {
                auraEffect = statusEffect as AuraEffect;
                break;
            }
            else if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
            {
                SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                bool found = false;
                switch (simpleStatusEffect.SimpleStatusEffectType)
                {
                    case SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.OVERWATCH_SPEARSTANCE:
                        overwatchStatusEffect = statusEffect as SimpleStatusEffect;
                        found = true;
                        break;
                    case SimpleStatusEffect.SimpleStatusEffectTypes.CHARMED:
                    case SimpleStatusEffect.SimpleStatusEffectTypes.GUARDIAN_ANGEL:
                        targetTilesSpawner = simpleStatusEffect;
                        found = true;
                        break;
                }
                // A break inside the switch only leaves the switch, so this flag is what ends the
                // foreach.
                if (found)
                    break;
            }
        }
        if(auraEffect != null)
        {
            BattleCharacter battleCharacter = auraEffect.GetSource();
            // Highlighting is skipped while the battle manager is in selection mode.
            if (battleCharacter != null && battleCharacter.BattleManager.SelectionMode == false)
            {
                BattleManagerV2 = battleCharacter.BattleManager;
                // The whole map is unhighlighted, then the stored list is replaced by the aura's
                // affected tiles.
                battleCharacter.BattleManager.BattleMap.UnhighlightAllTilesSimple();
                BattleMapTiles = auraEffect.GetAffectedTiles();
            }
        }
        else if(overwatchStatusEffect != null)
        {
            BattleCharacter battleCharacter = overwatchStatusEffect.GetSource();
            if (battleCharacter != null && battleCharacter.BattleManager.SelectionMode == false)
            {
                BattleManagerV2 = battleCharacter.BattleManager;
                battleCharacter.BattleManager.BattleMap.UnhighlightAllTilesSimple();
                // The tiles the source can reach from its current tiles with its overwatch skill's
                // targeting information.
                BattleMapTiles = UtilityClass.GetReachableTiles(battleCharacter, battleCharacter.BattleMapTiles, battleCharacter.GetOverwatchSkill().GetTargetInformations(battleCharacter));
            }
        }
        else if(targetTilesSpawner != null)
        {
            BattleCharacter battleCharacter = targetTilesSpawner.GetSource();
            if(battleCharacter != null && battleCharacter.BattleManager.SelectionMode == false)
            {
                // Unlike the other branches, this adds to the existing list without clearing
                // highlights first.
                BattleMapTiles.AddRange(battleCharacter.BattleMapTiles);
            }
        }


        // Each collected tile is marked as TARGET. If no branch applied, this is whatever the list
        // already held.
        foreach (BattleMapTile Tile in BattleMapTiles)
        {
            Tile.HighlightTile(BattleMapTile.HighlightTypes.TARGET);
        }
    }

    public override void CustomOnPointerExit()
    {
        if (BattleManagerV2 != null)
        {
            BattleManagerV2.IsOverNonBlockableUI = false;
        }

        // Cleanup runs only if tiles were highlighted. With a manager, the whole map is reset;
        // without one, each stored tile is unhighlighted on its own.
        if (BattleMapTiles.Count > 0)
        {
            if (BattleManagerV2 != null)
            {
                BattleManagerV2.BattleMap.UnhighlightAllTilesSimple();
            }
            else
            {
                foreach (BattleMapTile Tile in BattleMapTiles)
                {
                    Tile.UnhighlightTileSimple();
                }
            }

            // Emptied so the next enter starts fresh, which matters for the charmed and
            // guardian-angel branch because it appends to the list.
            BattleMapTiles.Clear();
        }
    }

    #region Selectable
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

    /// <summary>
    /// Icons are always selectable by controller.
    /// </summary>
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

    #endregion

    #region Tooltip Controller
    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        // Points the tooltip's controller anchor at this icon before showing the same tooltip the
        // pointer path uses.
        ToolTip.ControllerPosition = this.transform;
        ShowTooltip();
    }
    #endregion
}
