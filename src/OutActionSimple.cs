/*
 * Carries out out actions that need no data beyond a type chosen in the inspector. ExecuteAction
 * acts only on SKIP_TURN and CHARMED_ACTION, and every other type has no effect there.
 * ActionPossible allows the four abuse and encouragement types only when another hero is in
 * battle, and allows every other type. Charming moves the character between the battle manager's
 * side lists and swaps its AI, recording the original AI and both lists in
 * CharmedPreviousAllegiance and setting its NeedReset flag.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "OutActionSimple", menuName = "OutActions/OutActionSimple")]
public class OutActionSimple : OutAction
{
    public enum SimpleOutActionTypes
    {
        SKIP_TURN,
        CHANGE_POSITION,
        RANDOM_ACTION,
        LOSE_CONSUMABLE,
        FLEE_FROM_COMBAT,
        ABUSIVE,
        ENCOURAGE,
        ENCOURAGE_ALL,
        ABUSE_ALL,
        CHARMED_ACTION
    }
    public SimpleOutActionTypes SimpleOutActionType;

    /// <summary>
    /// Template AI for charmed characters; each charm instantiates its own copy and initialises it
    /// with the charmed character.
    /// </summary>
    public NPCAI CharmedAI;

    public override void ExecuteAction(BattleCharacter battleCharacter)
    {
        BattleManagerV2 battleManagerV2 = battleCharacter.BattleManager;
        switch (SimpleOutActionType)
        {
            // Ends the turn first, then shows the skip popup over the acting character.
            case SimpleOutActionTypes.SKIP_TURN:
                battleManagerV2.EndTurn(false, true); //Skip
                battleCharacter.PopupController.setUpSkip();
                break;
            case SimpleOutActionTypes.CHARMED_ACTION:
                // Without a charmer nothing changes: there is no AI swap, no list move and no
                // stage change.
                if (battleCharacter.GetCharmer() == null)
                {
                    return;
                }
                // The current AI is saved here, before it is replaced at the end of this case.
                battleCharacter.CharmedPreviousAllegiance.NeedReset = true;
                battleCharacter.CharmedPreviousAllegiance.OriginalAI = battleCharacter.EnemyAI;

                NPCAI charmedAI = Instantiate(CharmedAI);
                charmedAI.Init(battleCharacter);

                //Remove from current
                switch (battleCharacter.GetBattleCharacterType())
                {
                    // The character leaves the list that matches its own type, and that list is
                    // recorded as OriginalList before the removal.
                    case BattleCharacter.BattleCharacterTypes.ADVENTURER:
                        battleCharacter.CharmedPreviousAllegiance.OriginalList = battleManagerV2.GetHeroes();
                        battleManagerV2.GetHeroes().Remove(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.ALLY:
                        battleCharacter.CharmedPreviousAllegiance.OriginalList = battleManagerV2.GetMainAllies();
                        battleManagerV2.GetMainAllies().Remove(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.ENEMY:
                        battleCharacter.CharmedPreviousAllegiance.OriginalList = battleManagerV2.GetMainEnemies();
                        battleManagerV2.GetMainEnemies().Remove(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.NEUTRAL:
                        battleCharacter.CharmedPreviousAllegiance.OriginalList = battleManagerV2.GetNeutralCharacters();
                        battleManagerV2.GetNeutralCharacters().Remove(battleCharacter);
                        break;
                }

                //Add against current
                switch (battleCharacter.GetCharmer().GetBattleCharacterType())
                {
                    // The destination follows the charmer's type. Adventurer and ally charmers
                    // both put the character into the main allies, an enemy charmer puts it into
                    // the main enemies and a neutral one into the neutral list, and CurrentList
                    // records which list it was.
                    case BattleCharacter.BattleCharacterTypes.ADVENTURER:
                        battleCharacter.CharmedPreviousAllegiance.CurrentList = battleManagerV2.GetMainAllies();
                        battleManagerV2.GetMainAllies().Add(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.ENEMY:
                        battleCharacter.CharmedPreviousAllegiance.CurrentList = battleManagerV2.GetMainEnemies();
                        battleManagerV2.GetMainEnemies().Add(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.ALLY:
                        battleCharacter.CharmedPreviousAllegiance.CurrentList = battleManagerV2.GetMainAllies();
                        battleManagerV2.GetMainAllies().Add(battleCharacter);
                        break;
                    case BattleCharacter.BattleCharacterTypes.NEUTRAL:
                        battleCharacter.CharmedPreviousAllegiance.CurrentList = battleManagerV2.GetNeutralCharacters();
                        battleManagerV2.GetNeutralCharacters().Add(battleCharacter);
                        break;
                }
                // The new AI is assigned only after both list moves. Its state check then starts
                // as a coroutine on the battle manager, and the battle switches to the NPC turn
                // stage.
                battleCharacter.EnemyAI = charmedAI;

                battleManagerV2.StartCoroutine(battleCharacter.EnemyAI.CheckCurrentState());
                battleManagerV2.ChangeBattleStage(BattleManagerV2.BattleMenuStages.NPCTURN);
                break;
        }
    }
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    /// <summary>
    /// ABUSIVE, ENCOURAGE, ENCOURAGE_ALL and ABUSE_ALL need at least one hero other than the
    /// caller, and every other type returns true. For example, heroes A and B with A calling leaves
    /// one other hero, so the result is true; a lone hero calling gets false.
    /// </summary>
    public override bool ActionPossible(BattleCharacter battleCharacter)
    {
        BattleManagerV2 battleManagerV2 = battleCharacter.BattleManager;
        switch (SimpleOutActionType)
        {
            case SimpleOutActionTypes.ABUSIVE:
                if (battleManagerV2.GetHeroes().Where(battlechar => battlechar != battleCharacter).ToList().Count > 0)
                {
                    return true;
                }
                return false;
            case SimpleOutActionTypes.ENCOURAGE:
                if (battleManagerV2.GetHeroes().Where(battlechar => battlechar != battleCharacter).ToList().Count > 0)
                {
                    return true;
                }
                return false;
            case SimpleOutActionTypes.ENCOURAGE_ALL:
                if (battleManagerV2.GetHeroes().Where(battlechar => battlechar != battleCharacter).ToList().Count > 0)
                {
                    return true;
                }
                return false;
            case SimpleOutActionTypes.ABUSE_ALL:
                if (battleManagerV2.GetHeroes().Where(battlechar => battlechar != battleCharacter).ToList().Count > 0)
                {
                    return true;
                }
                return false;
            default:
                return true;
        }
    }
}
