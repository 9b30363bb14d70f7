/*
 * Reacts when a dialogue ends and when the player answers a message-box prompt, and declares the
 * battle's shared lists and nested types. HandleOption reads MessageState to decide what the
 * chosen option index means. Depending on the prompt, it runs or drops the first queued counter or
 * chain attack, flees, ends the turn, continues a move, or cancels it. It then resets MessageState
 * to NONE so each answer is used only once. HandleOnEndDialogue moves the battle to
 * START_NEW_ROUND and restores the encounter's music. The lists and structs below hold the state
 * that the battle manager's methods share: queued attacks, paths, selected tiles, per-side
 * characters and pending summons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Febucci.UI;
using MyBox;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using static DialogueSystem;
using UnityEngine.InputSystem.DualShock;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Once a dialogue closes, the round loop resumes at START_NEW_ROUND. The encounter's BGM is
    /// requested only when one is set and it is not already the current track, so a track that is
    /// already playing is not switched again.
    /// </summary>
    public void HandleOnEndDialogue(Dialogue dialogue)
    {
        ChangeBattleStage(BattleMenuStages.START_NEW_ROUND);
        if (SourceEncounter.BGM != null && !GlobalSoundManager.IsFollowingBGMCurrentlyPlaying(SourceEncounter.BGM))
        {
            GlobalSoundManager.ChangeBGMTo(SourceEncounter.BGM);
        }

    }

    /// <summary>
    /// Reports which prompt is open. It reads NONE after any answer, because HandleOption clears
    /// the state at its end.
    /// </summary>
    public MessageStates GetMessageState()
    {
        return MessageState;
    }

    /// <summary>
    /// The index is the position of the chosen option in the open prompt. Its meaning depends
    /// entirely on MessageState. An index that no branch matches does nothing except clear the
    /// state.
    /// </summary>
    public void HandleOption(int index)
    {
        switch (MessageState)
        {
            // Counter prompt: 0 runs the first queued counter, 1 discards it without running it,
            // and 2 sets CounterAll and then runs it. Index 1 needs at least one entry in
            // CountersToExecute, because RemoveAt(0) on an empty list throws
            // ArgumentOutOfRangeException.
            case MessageStates.COUNTER_PROMPT:
                switch (index)
                {
                    case 0: ExecuteNextCounter();break;
                    case 1: CountersToExecute.RemoveAt(0);break;
                    case 2: 
                        {
                            CounterAll = true;
                            ExecuteNextCounter();
                            break;
                        }
                }
                break;
            // Same three-way choice as the counter prompt, applied to FriendshipAttacksToExecute
            // and the ChainAll flag. Discarding with index 1 also needs a non-empty queue.
            case MessageStates.CHAIN_ATTACK_PROMPT:
                switch (index)
                {
                    case 0: ExecuteNextFriendshipAttack(); break;
                    case 1: FriendshipAttacksToExecute.RemoveAt(0);break;
                    case 2:
                        {
                            ChainAll = true;
                            ExecuteNextFriendshipAttack();
                            break;
                        }
                }
                break;
            // Choosing 0 flees. Any other index reopens the radial action menu so the player can
            // pick another action.
            case MessageStates.FLEE: 
                {
                    if (index == 0) 
                    { 
                        Flee();
                    }
                    else
                    {
                        RadialActionMenu.SetActive(true);
                    }
                    break; 
                }
            // Choosing 0 ends the turn even though action points remain. Any other index returns
            // to the radial action menu.
            case MessageStates.SKIP_WITH_AP_LEFT: 
                {
                    if (index == 0)
                    { 
                        EndTurn(false, true);
                    }
                    else
                    {
                        RadialActionMenu.SetActive(true);
                    }  
                    break; 
                }      
            // Both movement warnings share one branch. Choosing 0 accepts the risk and carries on;
            // any other index cancels as a right-click would. In both cases controller selection
            // mode is stopped and the camera is reset, so neither answer leaves the view in
            // targeting mode.
            case MessageStates.TRIGGER_ATTACK_OF_OPPORTUNITY_WARNING:
            case MessageStates.TRIGGER_PATH_HAZARD_WARNING:
                {
                    if (index == 0)
                    {
                        // When a continuation tile is stored, the walk goes on past the warned
                        // tile. This step reads the last entry of CurrentPath, so it needs
                        // CurrentPath to be non-empty.
                        if(AOTBattleMapTileContinueFrom != null)
                        {
                            // The extra leg is searched from the current path's end to the stored
                            // tile. It uses the characters this character can pass through and the
                            // current targeting range, and the result is appended so the move
                            // continues in one path.
                            CurrentPath.AddRange(FindPathAvoidTrapsIfPossible(CurrentCharacter, CurrentPath[CurrentPath.Count - 1], AOTBattleMapTileContinueFrom, CurrentCharacter.GetBattleCharactersTheyCanPassThrough(true), CurrentTargetingInformation.Range));
                        }
                        StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
                    }
                    else {
                        RightMouseCancel();
                    }
                    BattleManagerControllerSupport.StopControllerSelectionMode();
                    BattleManagerControllerSupport.ResetCamera();
                    break; 
                }
            // Same accept-or-cancel choice as the movement warnings, but with no path extension.
            // Confirming goes straight to the overwatch and attack-of-opportunity check.
            case MessageStates.ALLY_HIT_WARNINGs:
                {
                    if (index == 0)
                    {
                        StartCoroutine(CheckOverwatchAndAttackOfOpportunities());
                    }
                    else
                    {
                        RightMouseCancel();
                    }
                    BattleManagerControllerSupport.StopControllerSelectionMode();
                    BattleManagerControllerSupport.ResetCamera();
                    break;
                }
        }
        // Runs after every branch, including unmatched states, so an answered or ignored prompt
        // never stays pending.
        MessageState = MessageStates.NONE;
    }

    public void HandleConfirm()
    {
        
    }


    #region Tilemap Informations

    /// <summary>
    /// Each entry pairs two battle characters with the relationship that links them.
    /// </summary>
    private List<RelationshipBattleCharacter> RelationShipsOfHeroes = new List<RelationshipBattleCharacter>();

    
    public List<BattleMapEffect> BattleMapEffects = new List<BattleMapEffect>();
    public List<BattleMapTile> HighlightedPath = new List<BattleMapTile>();
    public List<BattleMapTile> CurrentPath = new List<BattleMapTile>();


    /// <summary>
    /// Effects held back until the round ends.
    /// </summary>
    private List<EffectToExecute> EffectsToExecuteOnRoundEnd = new List<EffectToExecute>();
    private List<SimpleStatusEffect> RunAndBowDamageStacksAdded = new List<SimpleStatusEffect>(); 

    /// <summary>
    /// These three queues are read front first. HandleOption runs or removes entry 0, so the first
    /// element is the one the open prompt is about.
    /// </summary>
    public List<CountersStruct> CountersToExecute = new List<CountersStruct>();
    public List<FriendshipAttackStruct> FriendshipAttacksToExecute = new List<FriendshipAttackStruct>();
    public List<AutoSkillAttackStruct> AutoSkillAttacksToExecute = new List<AutoSkillAttackStruct>();


    private List<BattleCharacter> FleeingCharacters = new List<BattleCharacter>();
    


    [SerializeField] protected List<BattleCharacter> Heroes = new List<BattleCharacter>();
    [SerializeField] protected List<BattleCharacter> Enemies = new List<BattleCharacter>();
    [SerializeField] protected List<BattleCharacter> NeutralCharacters = new List<BattleCharacter>();
    [SerializeField] protected List<BattleCharacter> AlliedCharacters = new List<BattleCharacter>();
    [SerializeField] protected List<BattleCharacter> AllBattleCharacters = new List<BattleCharacter>();
    public List<BaseNonPlayableCharacter> DefeatedEnemies = new List<BaseNonPlayableCharacter>();

    public List<BattleMapTile> CurrentReachableTiles = new List<BattleMapTile>();
    public List<BattleMapTile> CurrentSelectedTiles = new List<BattleMapTile>();
    public List<BattleMapTile> CurrentSelectedTilesTotal = new List<BattleMapTile>();
    public List<BattleMapTile> CurrentSelectedTilesOriginal = new List<BattleMapTile>();
    public List<BattleMapTile> CurrentSecondarySelectedTiles = new List<BattleMapTile>();

    public List<BaseCharacter.Tags> CurrentTagRestrictions = new List<BaseCharacter.Tags>();

    private List<SummonInformation> SummonInformations = new List<SummonInformation>();
    private List<SummonInformation> ReinforcementInformations = new List<SummonInformation>();

    public List<BattleCharacter> BattleCharactersOnOverwatch = new List<BattleCharacter>();
    public List<BattleCharacter> BattleCharactersAttackOfOpportunity = new List<BattleCharacter>();


    private List<EnemyEncounter.BGMRule> BGMRules = new List<EnemyEncounter.BGMRule>();
    private List<BattleCharacter> SpeakingBattleCharacters = new List<BattleCharacter>();

    #endregion

    #region EnumAndStructDefinitions
    /// <summary>
    /// Stages of the battle loop passed to ChangeBattleStage. HandleOnEndDialogue uses
    /// START_NEW_ROUND to leave the dialogue and resume the battle.
    /// </summary>
    public enum BattleMenuStages
    {
        SETUP,
        DETERMINE_TURN_ORDER,
        DETERMINE_CURRENT_CHARACTER,
        CURRENT_CHARACTER_CUE,
        ALLY_START_OFTURN,
        ALLY_TURN,
        EXECUTE_OVERWATCH,
        TURN_EXECUTING,
        NPC_STARTOFTURN,
        NPCTURN,
        NPCTURN_EXECUTING,
        START_NEW_ROUND,
        END_ROUND,
        BATTLE_OVER,
        NONE,
        END_OF_TURN,
        OUT_OF_ACTION,
        RANDOM_EVENT,
        RANDOM_EVENT_EXECUTING,
        SPAWNIN_SUMMON,
        DIALOGUE,
        ENDOFROUND_EFFECTS,
        BEGINNING_DIALOGUE,
        CHECK_TUTORIAL,
        FLEEING,
        ROUND_START,
        EXECUTE_ATTACK_OF_OPPORTUNITIES,
        SPAWNIN_REINFORCEMENT,
        SPAWNIN_IMMEDIATE_CASE,
    }

    public enum BattleOutcomes
    {
        NONE,
        BATTLE_WON,
        PARTY_WIPE,
        PARTY_FLED,
        PROTECT_TARGET_DIED,
        TIMER_OVER,
    }

    public enum BattleStarts
    {
        NORMAL,
        BROKEN_FORMATION,
        SURVIVAL,
        AMBUSH,
    }

    public enum SelectionType
    {
        SKILL_SELECTION,
        ITEM_SELECTION,
        MOVE_SELECTION,
        EQUIPPED_ITEM_SELECT,
        SECOND_SELECTION,
        INTERACTABLE_TILE_SELECTION,
        SHADOW_REALM_MOVESELECTION,
    }

    public enum TeleportTypes
    {
        TELEPORT,
        MOVE_STRAIGHT,
        JUMP,
        MOVE_AND_OCCUPY,
        MOVE_TOWARDS,
    }

    public enum EnemyStages
    {
        HOLDING,
        ENGAGING,
        IN_COMBAT,

    }

    /// <summary>
    /// Which prompt is waiting for an answer. Every value except NONE has a branch in HandleOption,
    /// and the two movement warnings share one.
    /// </summary>
    public enum MessageStates
    {
        NONE,
        FLEE,
        SKIP_WITH_AP_LEFT,
        TRIGGER_ATTACK_OF_OPPORTUNITY_WARNING,
        COUNTER_PROMPT,
        TRIGGER_PATH_HAZARD_WARNING,
        CHAIN_ATTACK_PROMPT,
        ALLY_HIT_WARNINGs,
    }

    public enum SummonSides
    {
        ENEMY_SIDE,
        NEUTRAL_SIDE,
        HEROES_SIDE,
    }

    /// <summary>
    /// Search node for one tile. FCost is GCost plus HCost: for example, G 3 and H 4 give F 7.
    /// CameFrom references another node.
    /// </summary>
    public class TileCost
    {
        public BattleMapTile Tile;
        public int GCost, FCost, HCost;
        public TileCost CameFrom;

        /// <summary>
        /// FCost is not kept up to date automatically. Call this after changing GCost or HCost, or
        /// FCost keeps its old sum.
        /// </summary>
        public void CalculateFCost()
        {
            FCost = GCost + HCost;
        }
    }
    /// <summary>
    /// Bundles an effect run with its tiles and a pool of particle effects that can be reused.
    /// </summary>
    private struct EffectToExecute
    {
        public bool Delayed;
        public BattleCharacter Source;
        public GameObject ParticleEffectPrefab;
        public List<ParticleEffectScript> ParticleEffects;
        public BaseEffect[] EffectsToExecute;
        public List<BattleMapTile> AffectedTiles;
        public List<BattleMapTile> TilesToInstantiateEffect;
        public List<GameObject> DangerEffects;

        /// <summary>
        /// Returns the first pooled particle effect whose InUse is false and sets its InUse to
        /// true. For example, in a pool of three where the first two are in use, the third is
        /// returned and flagged. If none is free, it instantiates the prefab under the given
        /// transform. It returns null when none is free and no prefab is set. ParticleEffects must
        /// be non-null for the loop to run.
        /// </summary>
        public ParticleEffectScript GetFreeParticleEffect(Transform transform)
        {
            ParticleEffectScript currentParticleEffect = null;
            foreach (ParticleEffectScript particleEffectScript in ParticleEffects)
            {
                if (!particleEffectScript.InUse)
                {
                    currentParticleEffect = particleEffectScript;
                    particleEffectScript.InUse = true;
                    break;
                }
            }
            if (currentParticleEffect == null && ParticleEffectPrefab != null)
            {
                currentParticleEffect = Instantiate(ParticleEffectPrefab, transform).GetComponent<ParticleEffectScript>();
                
            }
            return currentParticleEffect;
        }
    }

    /// <summary>
    /// One queued counter. Counter and Aggressor name the two characters involved, and AttackResult
    /// is stored with them.
    /// </summary>
    public struct CountersStruct
    {
        public BattleCharacter Counter;
        public BattleCharacter Aggressor;
        public BattleCharacter.AttackResults AttackResult;
    }

    public struct FriendshipAttackStruct
    {
        public BattleCharacter Attacker;
        public BattleCharacter Target;
        public BattleCharacter Initiator;
        public int Roll;
        public int Chance;
    }

    public struct AutoSkillAttackStruct
    {
        public BattleCharacter Attacker;
        public BattleCharacter Target;
        public BattleCharacter Initiator;
        public ActiveSkill ActiveSkill;
    }

    /// <summary>
    /// Marked Serializable so Unity can store it as field data. HandleOption passes its Range to
    /// the path search as a limit.
    /// </summary>
    [Serializable]
    public struct TargetInformations
    {
        public ActiveSkill.TargetTypes TargetType;
        public ActiveSkill.TargetTypes SelectionType;
        public List<Vector2Int> RelatedTargets;
        public int EffectHeightTolerance;
        public bool CharacterSizeTargets;
        public int Range;
        public int ActionCost;
        public bool CanTargetHidden;
        public bool SecondSelection;
        public bool IsSkill;
        public bool CanBeRotated;
        public bool OnlyStraight;
        public bool CanBeObstructed;
        public bool MultiSelection;
        public int SelectionAmount;
        public bool MapWide;
        public bool TargetAllInPath;
        public bool IgnoreSize;
        public bool IsMovement;
        public int MaxHeightDiffRelevant;
    }

    /// <summary>
    /// Tile data held only as values: coordinates plus a few flags, with no references to scene
    /// objects.
    /// </summary>
    public struct BattleMapTileStruct
    {
        public int x, y, z;
        public bool Exist, CanPass;
        public float DangerValue;
        public bool HasBattleCharacter;
    }

    /// <summary>
    /// Value-type version of TileCost. Nodes refer to each other through the int fields CameFrom
    /// and Index instead of by object reference.
    /// </summary>
    public struct TileCostStruct
    {
        public BattleMapTileStruct Tile;
        public int GCost, FCost, HCost;
        public int CameFrom;
        public int Index;

        public void CalculateFCost()
        {
            FCost = GCost + HCost;
        }
    }
    /// <summary>
    /// Everything needed to bring one character onto the map. It is stored in both the summon list
    /// and the reinforcement list.
    /// </summary>
    public struct SummonInformation
    {
        public BattleCharacter Summoner;
        public BaseNonPlayableCharacter BaseEnemy;
        public SummonVfxEffect SummonVFXEffect;
        public BattleMapTile TargetCircle;
        public SummonSides SummonSide;
        public GameObject HiddenCharacterBattlePortrait;
        public GameObject SimpleCharacterBattlePortrait;
        public bool ActImmediately;
        public bool PlayerControl;
        public BattleCharacter OriginalBattleCharacter;
    }
    #endregion

    #region Structs
    private struct RelationshipBattleCharacter
    {
        public RelationShip RelationShip;
        public BattleCharacter Partner1;
        public BattleCharacter Partner2;
    }
    #endregion
}
