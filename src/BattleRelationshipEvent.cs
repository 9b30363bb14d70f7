/*
 * Runs one scripted relationship moment in battle: the source character speaks a line chosen by
 * the event kind and the current relationship stage, then an effect lands on the target. The
 * constructor only stores the source, target, relationship and event type. ExecuteEvent is a
 * coroutine driven by BattleManagerV2. It extends the animation timer, points the camera at the
 * source and plays the line. It waits for the line to finish, then moves the camera to the target,
 * applies the effect and calls the target's OnAnyEndTurn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleRelationshipEvent
{
    /// <summary>
    /// ATTACK_ALLY takes the non-helpful path when a line is chosen, and the effect switch has no
    /// case for it, so it applies nothing beyond OnAnyEndTurn.
    /// </summary>
    public enum EventTypes
    {
        DISCOURAGE, ENCOURAGE, BUFF, DEBUFF, ATTACK_ALLY, HEAL_HEALTH, HEAL_MANA
    }

    private BattleCharacter BattleCharacterSource;
    private BattleCharacter BattleCharacterTarget;
    private RelationShip RelationShip;

    private EventTypes EventType;

    public BattleRelationshipEvent(BattleCharacter battleCharacterSource, RelationShip relationShip, BattleCharacter battleCharacterTarget, EventTypes eventType)
    {
        BattleCharacterSource = battleCharacterSource;
        BattleCharacterTarget = battleCharacterTarget;
        EventType = eventType;
        RelationShip = relationShip;
    }

    public IEnumerator ExecuteEvent(BattleManagerV2 battleManager)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        // The timer is extended before the line and effect play, by 2.5 on the manager's own
        // timer.
        battleManager.ExtendAnimationTimer(2.5f);

        // The source's Character supplies the spoken line; the target's Character supplies its
        // name for the replacer and its max mana for HEAL_MANA.
        Character battleCharacterSourceBaseCharacter = BattleCharacterSource.GetBaseCharacter() as Character;
        Character characterTarget = BattleCharacterTarget.GetBaseCharacter() as Character;

        bool isHelpfulTarget = false;

        battleManager.SetCameraFollow(BattleCharacterSource.transform, false);

        // Any #CHARACTER1 in the chosen line is replaced with the target's name.
        List<VariableReplacer> replacersForForCharacterTargetName = new List<VariableReplacer>()
        {
            new VariableReplacer("#CHARACTER1", characterTarget.GetName(battleManager.TextManager)),
        };

        // BUFF, ENCOURAGE, HEAL_HEALTH and HEAL_MANA count as helpful; DISCOURAGE, DEBUFF and
        // ATTACK_ALLY fall through as not helpful.
        switch (EventType)
        {
            case EventTypes.BUFF:
            case EventTypes.ENCOURAGE:
            case EventTypes.HEAL_HEALTH:
                isHelpfulTarget = true;
                break;
            case EventTypes.HEAL_MANA:
                isHelpfulTarget = true;
                break;
            case EventTypes.DISCOURAGE: 
            default:
                break;
        }

        if (isHelpfulTarget)
        {
            // Helpful events only get a line at FRIEND, OATHSWORN or LOVER; any other stage leaves
            // the source's current line unchanged.
            switch (RelationShip.GetCurrentRelationStage())
            {
                case RelationShip.RelationStages.FRIEND:
                    BattleCharacterSource.SetCurrentLineToSpeak(battleCharacterSourceBaseCharacter.GetARandomLine(Personality.SpeechSitutations.POSITIVE_BATTLE_RELATIONSHIP_EVENT_FRIEND, battleManager.TextManager, replacersForForCharacterTargetName));
                    break;
                case RelationShip.RelationStages.OATHSWORN:
                    BattleCharacterSource.SetCurrentLineToSpeak(battleCharacterSourceBaseCharacter.GetARandomLine(Personality.SpeechSitutations.POSITIVE_BATTLE_RELATIONSHIP_EVENT_OATHSWORN, battleManager.TextManager, replacersForForCharacterTargetName));
                    break;
                case RelationShip.RelationStages.LOVER:
                    BattleCharacterSource.SetCurrentLineToSpeak(battleCharacterSourceBaseCharacter.GetARandomLine(Personality.SpeechSitutations.POSITIVE_BATTLE_RELATIONSHIP_EVENT_LOVER, battleManager.TextManager, replacersForForCharacterTargetName));
                    break;
            }
        }
        else
        {
            // Non-helpful events only get a line at RIVAL or NEMESIS.
            switch (RelationShip.GetCurrentRelationStage())
            {
                case RelationShip.RelationStages.RIVAL:
                    BattleCharacterSource.SetCurrentLineToSpeak(battleCharacterSourceBaseCharacter.GetARandomLine(Personality.SpeechSitutations.NEGATIVE_BATTLE_RELATIONSHIP_EVENT_RIVAL, battleManager.TextManager, replacersForForCharacterTargetName));
                    break;
                case RelationShip.RelationStages.NEMESIS:
                    BattleCharacterSource.SetCurrentLineToSpeak(battleCharacterSourceBaseCharacter.GetARandomLine(Personality.SpeechSitutations.NEGATIVE_BATTLE_RELATIONSHIP_EVENT_NEMESIS, battleManager.TextManager, replacersForForCharacterTargetName));
                    break;
            }
        }
        BattleCharacterSource.GetCurrentLineToSpeak();
        // The line runs as its own coroutine on the manager, so this coroutine can poll it below.
        battleManager.StartCoroutine(BattleCharacterSource.SpeakLine());

        float timer = 0f;

        // Polls each fixed step until the line ends or the timer reaches 4, so a line that never
        // finishes cannot hold up the event.
        while (BattleCharacterSource.IsSpeakingLine() && timer < 4f)
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        battleManager.SetCameraFollow(BattleCharacterTarget.transform, false);

        switch (EventType)
        {
            case EventTypes.BUFF:
                // The effect is triggered by the source on the target's first map tile, with the
                // result forced to HIT.
                battleManager.GetRandomBufEffect().TriggerEffect(BattleCharacterSource, new List<BattleMapTile>() { BattleCharacterTarget.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false);
                break;
            case EventTypes.ENCOURAGE:
                // Morale gain is drawn with MaxExclValue as the upper bound of Random.Range.
                BattleCharacterTarget.RestoreMorale(UnityEngine.Random.Range(globalVariableTable.BattleEncourageMoraleGain.MinValue, globalVariableTable.BattleEncourageMoraleGain.MaxExclValue));
                break;
            case EventTypes.HEAL_HEALTH:
                // Heals 10% of the target's HITPOINTS battle stat, which is the value the health
                // bars use as the maximum. Mathf.RoundToInt rounds halves to even, so 45 gives 4.5
                // → 4 and 55 gives 5.5 → 6.
                BattleCharacterTarget.healCharacter(Mathf.RoundToInt((BattleCharacterTarget.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) * 0.1f)));
                break;
            case EventTypes.HEAL_MANA:
                // Restores 10% of the target's max mana, rounded; for example, 37 gives 3.7 → 4.
                BattleCharacterTarget.RestoreMana(Mathf.RoundToInt((characterTarget.GetMaxMana() * 0.1f)));
                break;
            case EventTypes.DEBUFF:
                battleManager.GetRandomDebufEffect().TriggerEffect(BattleCharacterSource, new List<BattleMapTile>() { BattleCharacterTarget.BattleMapTiles[0] }, BattleCharacter.AttackResults.HIT, false);
                break;
            case EventTypes.DISCOURAGE:
                BattleCharacterTarget.ReduceMoraleBase(UnityEngine.Random.Range(globalVariableTable.BattleDiscourageMoraleGain.MinValue, globalVariableTable.BattleDiscourageMoraleGain.MaxExclValue), false);
                break;
        }

        // The target's OnAnyEndTurn runs after the effect, whatever the event type.
        BattleCharacterTarget.OnAnyEndTurn();

        yield return null; 
    }
}
