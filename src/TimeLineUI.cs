/*
 * Keeps the battle turn order and the vertical strip of portraits that shows it. TurnPortraits
 * holds every portrait spawned for the battle's characters, one per action. TurnOrder is the
 * sublist still to act, with the front acting first. DetermineTurnOrder rebuilds that list from
 * rolled speeds, RemoveCurrentTurn pops its front, and the add, delay and reset methods edit it in
 * place. After most edits OrderTurnPortraits redraws the strip: queued portraits are tweened into
 * a stack and linked for controller navigation, and portraits that are not queued slide aside and
 * are parked off-screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class TimeLineUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    /// <summary>
    /// Set by this object's own pointer enter and exit handlers.
    /// </summary>
    public bool MouseInsideTimeline;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;
    public GameObject TurnPortraitPrefab;
    public BattleCharacterInfoUI BattleCharacterInfoUI;
    /// <summary>
    /// Every live portrait, whether or not it still has a turn this round; OrderTurnPortraits
    /// treats the ones absent from TurnOrder as spent.
    /// </summary>
    public List<TurnPortraitUI> TurnPortraits = new List<TurnPortraitUI>();
    /// <summary>
    /// Pending turns, with index 0 acting next; its entries are portraits taken from TurnPortraits.
    /// </summary>
    public List<TurnPortraitUI> TurnOrder = new List<TurnPortraitUI>();
    public RectTransform Timeline;
    public BattleManagerV2 BattleManager;
    public TextMeshProUGUI TurnCounter;
    /// <summary>
    /// Round number last passed to SetTurn; DetermineTurnOrder reads 0 for the ambush skip and 1
    /// for the impatient trait.
    /// </summary>
    public int TurnTimerInt = 0;
    public AudioClip NewRoundCue;
    public Image TurnRoundImage;

    /// <summary>
    /// Rounds after the first get a punch-scaled counter, a tween that raises the round image's
    /// alpha while darkening the counter text, a new-round sound and one extra second on the battle
    /// animation timer; turn 0 or 1 only updates the number.
    /// </summary>
    public void SetTurn(int turn)
    {
        TurnTimerInt = turn;
        TurnCounter.text = turn.ToString();
        if (turn > 1)
        {
            LeanTween.scale(TurnCounter.gameObject, new Vector3(3, 3, 3), 2.0f).setEasePunch();
            LeanTween.value(0f, 1f, 2f).setOnUpdate((float value) =>
            {
                TurnRoundImage.color = new Color(1, 1, 1, value);
                TurnCounter.color = new Color(1 - value, 1 - value, 1 - value, 1);
            }).setEasePunch();
            BattleManager.ExtendAnimationTimer(1);
            BattleManager.GlobalSoundManager.PlayEffectSound(NewRoundCue);
        }

    }

    private TextManager TextManager;

    /// <summary>
    /// Stores the text manager later handed to each new portrait and hides existing portraits; if
    /// this object was inactive, activating it runs OnEnable, which redraws the strip.
    /// </summary>
    public void Init(TextManager textManager)
    {
        TextManager = textManager;
        foreach (TurnPortraitUI turnPortraitUi in TurnPortraits)
        {
            turnPortraitUi.gameObject.SetActive(false);
        }

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Consumes the front turn, so TurnOrder must be non-empty: index 0 is read unchecked and an
    /// empty list throws. Temporary portraits are destroyed, while permanent ones stay in
    /// TurnPortraits and the redraw slides them out of the strip as spent.
    /// </summary>
    public void RemoveCurrentTurn()
    {
        TurnPortraitUI turn = TurnOrder[0];
        TurnOrder.RemoveAt(0);
        if (turn != null)
        {
            if (turn.Temporary)
            {
                TurnPortraits.Remove(turn);
                Destroy(turn.gameObject);
            }

        }
        OrderTurnPortraits();
    }

    /// <summary>
    /// Counts only queued turns, so actions already consumed this round are not included.
    /// </summary>
    public int GetRemainingAmountOfTurns(BattleCharacter battleCharacter)
    {
        return TurnOrder.Where(portrait => portrait.BattleCharacter == battleCharacter).ToList().Count;
    }

    public List<TurnPortraitUI> GetTurnPortraits(BattleCharacter battleCharacter)
    {
        return this.TurnOrder.Where(portrait => portrait.BattleCharacter == battleCharacter).ToList();
    }

    /// <summary>
    /// Spawns one portrait per action of the base character without queuing any, so they show as
    /// spent until DetermineTurnOrder includes them.
    /// </summary>
    public void AddCharacter(BattleCharacter battleCharacter)
    {
        for (int i = 0; i < battleCharacter.GetBaseCharacter().GetActionAmount(); i++)
            AddAction(battleCharacter, false, false);
        OrderTurnPortraits();
    }

    /// <summary>
    /// Adds a turnPortrait for battlecharacter
    /// </summary>
    /// <param name="battleCharacter">the battleCharacter for which we want to add a turnportrait</param>
    /// <param name="addToTurnOrderImmediate">Should the action be immediately added to the TurnOrder (to go next)</param>
    public void AddAction(BattleCharacter battleCharacter, bool addToTurnOrderImmediate, bool temporary = true)
    {
        // New portraits start parked at (5.5, 800), the same spot OrderTurnPortraits sends spent
        // portraits to, and are registered with both controller helpers. The temporary flag is
        // applied only on the immediate path, where the portrait jumps to the front of TurnOrder
        // and RemoveCurrentTurn destroys it once used; otherwise Temporary keeps the prefab's
        // value.
        TurnPortraitUI turnPortraitUI = Instantiate(TurnPortraitPrefab, Timeline).GetComponent<TurnPortraitUI>();
        turnPortraitUI.SetBattleCharacter(battleCharacter, TextManager, BattleCharacterInfoUI);
        turnPortraitUI.RectTransform.anchoredPosition = new Vector2(5.5f, 800);
        TurnPortraits.Add(turnPortraitUI);
        ControllerInputWindow.AddControllerSelectable(turnPortraitUI.ControllerSelectable);
        ControllerScrollviewSupport.AddControllerSelectable(turnPortraitUI.ControllerSelectable);

        if (addToTurnOrderImmediate)
        {
            turnPortraitUI.Temporary = temporary;
            TurnOrder.Insert(0, turnPortraitUI);
            OrderTurnPortraits();
        }

    }

    /// <summary>
    /// Destroys every portrait of the character and drops it from both lists; the matches are
    /// copied with ToList, so removing from TurnPortraits inside the loop does not disturb the
    /// enumeration.
    /// </summary>
    public void RemoveCharacter(BattleCharacter battleCharacter)
    {
        foreach (TurnPortraitUI turnPortraitUI in TurnPortraits.Where(portrait => portrait.BattleCharacter == battleCharacter).ToList())
        {
            TurnPortraits.Remove(turnPortraitUI);
            TurnOrder.Remove((turnPortraitUI));
            Destroy(turnPortraitUI.gameObject);
        }

        OrderTurnPortraits();
    }

    /// <summary>
    /// True while at least one turn of the character is still queued.
    /// </summary>
    public bool HasFutureTurn(BattleCharacter battleCharacter)
    {
        return TurnOrder.FirstOrDefault(portrait => portrait.BattleCharacter == battleCharacter) != null;
    }

    /// <summary>
    /// True when every portrait of the character is still queued, so none of its actions has been
    /// consumed this round; a character with no portraits also yields true, since 0 equals 0.
    /// </summary>
    public bool HasNotActedYet(BattleCharacter battleCharacter)
    {
        return TurnOrder.Where(portrait => portrait.BattleCharacter == battleCharacter).Count() ==
               TurnPortraits.Where(portrait => portrait.BattleCharacter == battleCharacter).Count();
    }

    /// <summary>
    /// Replaces the portrait list with one unqueued portrait per action of each character; building
    /// TurnOrder and redrawing are left to later DetermineTurnOrder and OrderTurnPortraits calls.
    /// </summary>
    public void SetCharacters(List<BattleCharacter> battleCharacters)
    {
        TurnPortraits.Clear();
        foreach (BattleCharacter battleCharacter in battleCharacters)
        {
            for (int i = 0; i < battleCharacter.GetBaseCharacter().GetActionAmount(); i++)
                AddAction(battleCharacter, false, false);
        } 
    }

    /// <summary>
    /// OrderTurnPortraits does nothing while the object is inactive, so the strip is redrawn here
    /// to catch up with edits made in the meantime.
    /// </summary>
    private void OnEnable()
    {
        OrderTurnPortraits();
    }

    /// <summary>
    /// Reuses each portrait's pointer-enter path; that handler never reads its event data, so
    /// passing null is accepted.
    /// </summary>
    public void HighlightCharacter(BattleCharacter battleCharacter)
    {
        foreach (TurnPortraitUI turnPortraitUI in TurnPortraits.Where(turnPortraitUI =>
                     turnPortraitUI.BattleCharacter == battleCharacter).ToList())
        {
            turnPortraitUI.OnPointerEnter(null);
        }
    }

    /// <summary>
    /// Mirrors HighlightCharacter through the pointer-exit path, which also hides the unit marker
    /// and shrinks the portrait.
    /// </summary>
    public void UnhighlightCharacter(BattleCharacter battleCharacter)
    {
        foreach (TurnPortraitUI turnPortraitUI in TurnPortraits.Where(turnPortraitUI =>
                     turnPortraitUI.BattleCharacter == battleCharacter).ToList())
        {
            turnPortraitUI.OnPointerExit(null);
        }
    }

    public void CleanUp()
    {
        foreach (TurnPortraitUI turnPortraitUI in TurnPortraits)
        {
            Destroy(turnPortraitUI.gameObject);
        }

        TurnPortraits.Clear();
    }

    /// <summary>
    /// Clears the character's used-action flags and puts its first portrait from TurnPortraits back
    /// at the front of TurnOrder; a character without portraits only gets the flags reset.
    /// </summary>
    public void ResetTurn(BattleCharacter battleCharacter)
    {
        battleCharacter.ResetAllActionUsed();
        //put this battleCharacter's turn back at the front of the order
        TurnPortraitUI turn = TurnPortraits.FirstOrDefault(portrait => portrait.BattleCharacter == battleCharacter);
        if (turn != null)
        {
            TurnOrder.Insert(0, turn);
            OrderTurnPortraits();
        }
    }

    /// <summary>
    /// Rebuilds TurnOrder from scratch: each portrait is marked as on the timeline, rolls an
    /// initiative unless skipped, is sorted fastest first, and then impatient or adrenaline heroes
    /// are pulled to the front.
    /// </summary>
    public void DetermineTurnOrder()
    {
        TurnOrder.Clear();
        List<BattleCharacterInitiative> battleCharacterInitiatives = new List<BattleCharacterInitiative>();
        foreach (TurnPortraitUI turnPortraitUI in TurnPortraits)
        {
            turnPortraitUI.OutOfTimeline = false;
            List<BattleCharacterInitiative> initiativesForBattleCharacter =
                battleCharacterInitiatives.Where(initiative =>
                    initiative.TurnPortraitUI.BattleCharacter == turnPortraitUI.BattleCharacter).ToList();
            // A character's later actions roll slower. The multiplier is 2/(n+1), where n counts
            // that character's portraits already rolled, so the first action gets 2, the second 1
            // and the third about 0.67. Portraits skipped below are not rolled and do not raise n.
            float speedDivider = 1.0f / (initiativesForBattleCharacter.Count + 1);
            float speedMultiplier = speedDivider * 2;
            // In an ambush the main enemies get +0.5 on the multiplier, and in round 0 every other
            // portrait is left out of TurnOrder entirely.
            if (BattleManager.GetBattleStart() == BattleManagerV2.BattleStarts.AMBUSH)
            {
                if (BattleManager.GetMainEnemies().Contains(turnPortraitUI.BattleCharacter))
                {
                    speedMultiplier += 0.5f;
                }
                else
                {
                    if (TurnTimerInt == 0)
                    {
                        continue;
                    }

                }
            }
                
                
            if (turnPortraitUI.BattleCharacter.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
            {
                battleCharacterInitiatives.Add(new BattleCharacterInitiative(turnPortraitUI,
                    turnPortraitUI.BattleCharacter
                        .GetCurrentBattleStat(UtilityClass.BattleStats.SPEED),
                    speedMultiplier));
            }
            else
            {
                battleCharacterInitiatives.Add(new BattleCharacterInitiative(turnPortraitUI,
                    turnPortraitUI.BattleCharacter
                        .GetCurrentBattleStat(UtilityClass.BattleStats.SPEED),
                    speedMultiplier));
            }
                
         
            
        }



        //sort list by speed
        for (int i = 0; i < battleCharacterInitiatives.Count; i++)
        {
            // Exchange sort, highest Speed first: after pass i, slot i holds the largest remaining
            // value. Example: speeds 12, 30, 20 become 30, 12, 20 after the first pass and 30, 20,
            // 12 after the second.
            for (int j = i + 1; j < battleCharacterInitiatives.Count; j++)
            {
                if (battleCharacterInitiatives[i].Speed < battleCharacterInitiatives[j].Speed)
                {
                    BattleCharacterInitiative temp = battleCharacterInitiatives[j];
                    battleCharacterInitiatives[j] = battleCharacterInitiatives[i];
                    battleCharacterInitiatives[i] = temp;
                }
            }
        }

        //set turnOrder
        TurnOrder.Clear();
        foreach (BattleCharacterInitiative initiative in battleCharacterInitiatives)
        {
            TurnOrder.Add(initiative.TurnPortraitUI);
        }

        //execute traits that happen on turn start (impatient/adrenaline)
        List<TurnPortraitUI> impatientAndAdrenalineAlliesTurnPortraits = new List<TurnPortraitUI>();
        // Only heroes are checked. The impatient trait counts only in round 1 and needs a simple
        // effect of type IMPATIENT. An adrenaline morale action counts in any round and its status
        // effect is removed here, so each one moves the hero forward once.
        foreach (TurnPortraitUI turnPortraitUI in TurnOrder)
        {
            if (turnPortraitUI.BattleCharacter.IsCharacterHero())
            {
                Character character = turnPortraitUI.BattleCharacter.GetBaseCharacter() as Character;
                if (TurnTimerInt == 1)
                {
                    // Looks up the trait by its fixed id; heroes without it return null and are
                    // skipped.
                    Trait impatient = character.GetTrait("6e14bb8e-ee69-4ae1-9016-e78bc1c4c25a");
                    if (impatient != null)
                    {
                        foreach (TraitEffect traitEffect in impatient.Effects)
                        {
                            if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT)
                            {
                                if ((traitEffect as TraitSimpleEffect).SimpleEffectType == TraitSimpleEffect.SimpleEffectTypes.IMPATIENT)
                                {
                                    impatientAndAdrenalineAlliesTurnPortraits.Add(turnPortraitUI);
                                    break;
                                }
                            }
                        }

                    }
                }
                
                MoraleAction adrenalineAction =
                    turnPortraitUI.BattleCharacter.GetMoraleAction(MoraleAction.MoraleActionTypes.ADRENALINE);
                if (adrenalineAction != null)
                {
                    impatientAndAdrenalineAlliesTurnPortraits.Add(turnPortraitUI);
                    turnPortraitUI.BattleCharacter.RemoveStatusEffect(adrenalineAction);
                }
            }
        }

        // Each listed portrait is moved to index 0 in turn, so the group ends up ahead of everyone
        // else in reverse of the order it was collected. A hero listed twice still appears only
        // once, because the earlier copy is removed first.
        foreach (TurnPortraitUI turnPortraitUI in impatientAndAdrenalineAlliesTurnPortraits)
        {
            TurnOrder.Remove(turnPortraitUI);
            TurnOrder.Insert(0, turnPortraitUI);
        }
    }


    /// <summary>
    /// Pairs a portrait with its rolled initiative for one DetermineTurnOrder call.
    /// </summary>
    private class BattleCharacterInitiative
    {
        public TurnPortraitUI TurnPortraitUI;
        public int Speed;

        public BattleCharacterInitiative(
            TurnPortraitUI turnPortraitUI, int speed, float speedMultiplier)
        {
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            TurnPortraitUI = turnPortraitUI;
            // Speed is the current speed stat plus a random modifier from the global table's range
            // (max exclusive), times the multiplier and rounded; an initiative penalty then halves
            // it. Example: speed 10, roll 2 and multiplier 2 give 24, or 12 with the penalty.
            Speed = Mathf.RoundToInt((speed + UnityEngine.Random.Range(globalVariableTable.InitiativeRandomModifier.MinValue,
                                        globalVariableTable.InitiativeRandomModifier.MaxExclValue)) * speedMultiplier);

            if (turnPortraitUI.BattleCharacter.HasInitiativePenalty())
            {
                Speed = Mathf.RoundToInt(Speed * 0.5f);
            }
        }
    }

    /// <summary>
    /// Moves the next turn of this char by amount places in the order, clamped to the start and end of the order.
    /// </summary>
    /// <param name="battleCharacter">the battleCharacter whose next turn is moved</param>
    /// <param name="amount">the number of places to move the turn</param>
    public void DelayCharacter(BattleCharacter battleCharacter, int amount)
    {

        // Only the character's earliest queued turn moves. The target index is turnIndex + amount
        // in the list shortened by the removal: with five queued and the turn at index 1, amount 2
        // inserts it at index 3. Targets past the end append it, and targets below 0 insert it at
        // the front.
        TurnPortraitUI turn = TurnOrder.FirstOrDefault(portrait => portrait.BattleCharacter == battleCharacter);
        if (turn != null)
        {
            int turnIndex = TurnOrder.IndexOf(turn);
            TurnOrder.Remove(turn);
            if (turnIndex + amount < TurnOrder.Count && turnIndex + amount >= 0)
            {
                TurnOrder.Insert(turnIndex + amount, turn);
            }
            else
            {
                if (turnIndex + amount >= TurnOrder.Count)
                {
                    TurnOrder.Add(turn);
                }
                else
                {
                    if (turnIndex + amount < 0)
                    {
                        TurnOrder.Insert(0, turn);
                    }
                }
            }
            // The moved turn is queued again, so it is marked as on the timeline, which makes it
            // selectable by controller.
            turn.OutOfTimeline = false;
            OrderTurnPortraits();
        }
    }

    /// <summary>
    /// Requeues the current actor's already consumed portrait at the back of TurnOrder. Only
    /// portraits absent from TurnOrder qualify, and nothing is redrawn here.
    /// </summary>
    public void DelayTurn()
    {
        TurnPortraitUI turn = TurnPortraits.FirstOrDefault(portrait =>
            portrait.BattleCharacter == BattleManager.GetCurrentActingCharacter() && !TurnOrder.Contains(portrait));
        if (turn != null)
        {
            TurnOrder.Add(turn);
            turn.OutOfTimeline = false;
        }
    }

    public void OrderTurnPortraits()
    {
        if (gameObject.activeInHierarchy)
        {
            List<TurnPortraitUI> finalOrder = new List<TurnPortraitUI>();

            // Starts from all portraits and strikes out the queued ones, leaving only the spent
            // ones.
            List<TurnPortraitUI> removedTurnOrderStuff = new List<TurnPortraitUI>();
            removedTurnOrderStuff.AddRange(TurnPortraits);
            foreach (TurnPortraitUI turnPortraitUI in TurnOrder)
            {
                finalOrder.Add(turnPortraitUI);
                removedTurnOrderStuff.Remove(turnPortraitUI);
            }

            foreach (TurnPortraitUI turnPortraitUI in removedTurnOrderStuff)
            {
                turnPortraitUI.OutOfTimeline = true;
                

                // Cancelling first stops an earlier tween from fighting the new one. Spent
                // portraits slide to x 60 in 0.3 s and then jump to the same parking spot used for
                // new portraits.
                LeanTween.cancel(turnPortraitUI.RectTransform);
                LeanTween.moveX(turnPortraitUI.RectTransform, 60, 0.3f).setEaseOutQuad().setOnComplete(
                    () =>
                    {
                        turnPortraitUI.RectTransform.anchoredPosition = new Vector2(5.5f, 800);
                    });
            }

            // The half second matches the 0.5 s stacking tweens below.
            BattleManager.ExtendAnimationTimer(0.5f);


            float amount = 0;
            TurnPortraitUI lastPortraitUI = null;
            foreach (TurnPortraitUI turnPortraitUI in finalOrder)
            {
                LeanTween.cancel(turnPortraitUI.RectTransform);
                LeanTween.moveY(turnPortraitUI.RectTransform, amount, 0.5f).setEaseOutQuad();
                // Each portrait sits 5 units above the previous one's top. With 40-unit portraits
                // the y targets are 0, 45 and 90, and the timeline ends up 135 tall.
                amount += (5 + turnPortraitUI.RectTransform.rect.height);
                if (lastPortraitUI != null)
                {
                    // Links each portrait to the next one in turn order. TopNeighbor is cleared
                    // just after and filled in on the next iteration, so only the last queued
                    // portrait keeps a null top and the first a null bottom.
                    lastPortraitUI.ControllerSelectable.TopNeighbor = turnPortraitUI.ControllerSelectable;
                    turnPortraitUI.ControllerSelectable.BottomNeighbor = lastPortraitUI.ControllerSelectable;
                }
                else
                {
                    turnPortraitUI.ControllerSelectable.BottomNeighbor = null;
                }

                turnPortraitUI.ControllerSelectable.TopNeighbor = null;

                lastPortraitUI = turnPortraitUI;
            }

            // The timeline's height covers the whole stack, including the trailing 5-unit gap.
            this.Timeline.sizeDelta = new Vector2(this.Timeline.rect.width, amount);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        MouseInsideTimeline = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        MouseInsideTimeline = false;
    }
}
