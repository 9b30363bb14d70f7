/*
 * Represents one combatant on the battle grid. It holds that combatant's per-battle state: action
 * pool, movement flag, shield, counter amount, per-turn and per-round flags, facing and resolved
 * animation names. It works out allegiance live from the BattleManager's hero, enemy and ally
 * lists, and answers tactical queries about neighbours, reachability, engagement and buff totals.
 * The full Init runs when the character enters battle: it resets the flags, binds the UI objects
 * and registers the character as an event listener. CleanUp runs when it leaves: it copies
 * limited-use charges back to the persistent hero, unregisters it and destroys its objects. Stat
 * buffs come from BUFF status effects, summed as flat bonuses by one method and as percentage
 * multipliers by another.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Rendering;
using System.Linq;
using UnityEngine.UI;
using System;
using UnityEngine.Events;
using Febucci.UI;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, System.IComparable, IStatObject
{
    public Transform FloatingBarPosition;
    [SerializeField]
    private Directions CurrentDirection;
    [SerializeField]
    protected BaseCharacter character;
    public int Size = 1;
    private int CurrentLayer;
    /// <summary>
    /// Suffix index for animation state names; 0 means the plain names are used.
    /// </summary>
    private int CurrentAnimationSet;
    public int TemporaryLayer;
    public int CurrentShield;
    /// <summary>
    /// ReduceActionPool clamps this at 0, so it never goes negative through that path.
    /// </summary>
    private int CurrentActionPool = 0;
    private int CounterAmount = 0;
    private int ManaToRestoreAtEnd;
    /// <summary>
    /// Running total of every IncreaseActionPool amount; nothing in this class resets it.
    /// </summary>
    private int APRecovered = 0;

    public const string ANIMATION_IDLE = "Idle";
    public const string ANIMATION_ATTACK = "Attack";
    public const string ANIMATION_HIT = "Hit";
    public const string ANIMATION_BLOCK = "Block";
    public const string ANIMATION_DODGE = "Dodge";
    public const string ANIMATION_CASTING_FRIENDLY = "FriendlyCasting";
    public const string ANIMATION_CASTING_HOSTILE = "HostileCasting";
    public const string ANIMATION_CUSTOM1 = "Custom1";
    public const string ANIMATION_CUSTOM2 = "Custom2";
    public const string ANIMATION_DOUBLEATTACK = "DoubleAttack";
    public const string ANIMATION_CHANNELING = "Channeling";
    public const string ANIMATION_JUMP = "Jump";
    /// <summary>
    /// Resolved animation state names, built by UpdateAnimationStrings from the constants above
    /// plus the set suffix; they stay null until that method has run.
    /// </summary>
    private string AnimationIdle;
    private string AnimationAttack;
    private string AnimationHit;
    private string AnimationBlock;
    private string AnimationDodge;
    private string AnimationCastingFriendly;
    private string AnimationCastingHostile;
    private string AnimationCustom1;
    private string AnimationCustom2;
    private string AnimationDoubleAttack;
    private string AnimationChanneling;
    private string AnimationJump;
    public Vector3 OriginalPosition;
    private bool PlayingHitAnimation = false;
    private int BloodBathAPRecoveredThisTurn = 0;
    private float DeathBlowResistDebuff = 0;
    private AnnihilationEffectStruct AnnihilationEffect;
    public bool Flying;
    private bool SkipLine;
    private bool LineSpeaking;
    private bool RemoveSureHit;
    public CharmedPreviousAllegianceStruct CharmedPreviousAllegiance;
    protected bool PlayerControl;
    public Vector2Int CurrentPosition;
    private AppearanceManager AppearanceManager;
    [SerializeField]
    protected List<BaseSkill> TotalSkills;
    private Animator CharacterAnimator;
    public bool Relevant;
    public Color CurrentColor;
    public bool ForeGround = false;
    public ActiveSkill CurrentSkillToExecute;
    public BattleCharacter.Targets CurrentTargets;
    public int CurrentHostileInfluenceRange;
    public int CurrentSupportInfluenceRange;
    public Transform SpeechbubblePosition;
    public SortingGroup SortingGroup;
    public FloatingBarsUI FloatingBarsUI;
    public HiddenCharacterBattlePortrait HiddenCharacterPortrait;
    public Canvas HiddenCharacterPortraitCanvas;
    public PopupController PopupController;
    public EventManager EventManager;
    public BattleManagerV2 BattleManager;
    public GlobalSoundManager GlobalSoundManager;
    public Database GlobalDatabase;
    public TextManager TextManager;
    public SpeechBubbleBattlescene SpeechBubble;
    public StatusEffecGameObjectEffects StatusEffecGameObjectEffects;
    private bool EmergencyEscaped = false;
    private bool Dead;
    public bool FirstTurnInRound = true; //for start of round effects
    private bool AlreadyDiedOnce;
    private bool AlreadyDelayedThisTurn;
    private bool InitiativePenalty;
    private bool AlreadyExecutingSkill;
    /// <summary>
    /// Both damage flags are set together in DealtDamage. The full Init clears only the round flag.
    /// </summary>
    private bool HasDealtDamageThisRound = false;
    private bool HasDealtDamageThisTurn = false;
    private bool GotDamaged = false;
    private bool EvadedDeathAlready;
    /// <summary>
    /// Movement is tracked apart from the action pool: GetCurrentActionPool(true) counts it as one
    /// extra action while it is still true.
    /// </summary>
    private bool CanMove;
    private bool AlreadyMovedThisTurn = false;
    private bool AlreadyUsedItemThisRound = false;
    private BattleCharacter Summoner;
    public BattleCharacter LastAggressor;
    public bool IsMoving = false;
    public Vector3 MoveDirection;
    public float MoveTimer = 0;
    private Coroutine MoveCoroutine;
    public NPCAI EnemyAI;
    private StatusEffect HiddenEffectToRemove;
    private int DamageReceivedThisRound;
    private ActiveSkill FriendShipSkill;
    private ActiveSkill OverwatchSkill;
    private ActiveSkill CounterSkill;
    private ActiveSkill AttackOfOpportunitySkill;
    private BattleCharacter DamageTransferGuardianAngel;
    private BattleCharacter EnvyTarget;
    private BattleCharacter OriginalSourceCharacter;
    /// <summary>
    /// Allegiance stored once at Init; GetBattleCharacterType instead reads the manager's current
    /// lists, so the two can disagree.
    /// </summary>
    private BattleCharacterTypes BattleCharacterType;
    public bool DeadLineSpoken;
    private BattleCharacter Charmer;
    private bool OutActionLastRound;
    private int MoraleLoss;
    private int MoraleGain;

    /// <summary>
    /// A target is visible when it has no hidden effect, or when this character has the
    /// CAN_TARGET_HIDDEN simple status effect.
    /// </summary>
    public bool CanSeeBattleCharacter(BattleCharacter battleCharacter)
    {
        return battleCharacter.GetHiddenEffect() == null || GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) != null;
    }

    /// <summary>
    /// Checks heroes, then main enemies, then main allies, and the first list that holds this
    /// character decides the result. A character in none of the three lists is NEUTRAL.
    /// </summary>
    public BattleCharacterTypes GetBattleCharacterType()
    {
        if (BattleManager.GetHeroes().Contains(this))
        {
            return BattleCharacterTypes.ADVENTURER;
        }
         if (BattleManager.GetMainEnemies().Contains(this))
        {
            return BattleCharacterTypes.ENEMY;
        }
        if( BattleManager.GetMainAllies().Contains(this))
        {
            return BattleCharacterTypes.ALLY;
        }
        return BattleCharacterTypes.NEUTRAL;
    }
    public BattleCharacterTypes GetBattleCharacterTypeTrue()
    {
        return BattleCharacterType;
    }

    /// <summary>
    /// Builds every animation name as constant plus suffix. For example, set 2 gives "Attack2" and
    /// "Idle2". Set 0 or any negative set adds no suffix and gives "Attack".
    /// </summary>
    public void UpdateAnimationStrings(int set = 0)
    {
        CurrentAnimationSet = set;
        string add = "";
        if (CurrentAnimationSet > 0)
        {
            add = CurrentAnimationSet.ToString();
        }

        AnimationIdle = ANIMATION_IDLE + add; ;
        AnimationAttack = ANIMATION_ATTACK + add;
        AnimationHit = ANIMATION_HIT + add;
        AnimationBlock = ANIMATION_BLOCK + add;
        AnimationDodge = ANIMATION_DODGE + add;
        AnimationCastingFriendly = ANIMATION_CASTING_FRIENDLY + add;
        AnimationCastingHostile = ANIMATION_CASTING_HOSTILE + add;
        AnimationCustom1 = ANIMATION_CUSTOM1 + add;
        AnimationCustom2 = ANIMATION_CUSTOM2 + add;
        AnimationDoubleAttack = ANIMATION_DOUBLEATTACK + add;
        AnimationChanneling = ANIMATION_CHANNELING + add;
        AnimationJump = ANIMATION_JUMP + add;
        
    }

    public List<BaseSkill> GetTotalSkills()
    {
        return TotalSkills;
    }
    /// <summary>
    /// Passive skills are kept as they are. A skill whose exact type is ActiveSkillMultipleChoice
    /// is replaced by its choices, and the container itself is left out. Every other skill is kept.
    /// Subclasses of the multiple-choice type fail the exact-type test, so they are not expanded.
    /// </summary>
    public List<BaseSkill> GetTotalSkillSubs()
    {
        List<BaseSkill> returnList = new List<BaseSkill>();
        foreach (BaseSkill skill in TotalSkills)
        {
            if (skill.IsPassive())
            {
                returnList.Add(skill);
            }
            else if (skill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach(ActiveSkill subSkill in (skill as ActiveSkillMultipleChoice).SkillChoices)
                {
                    returnList.Add(subSkill);
                }
            }
            else
            {
                returnList.Add(skill);
            }
        }
        return returnList;
    }

    public int GetCurrentAnimationSet()
    {
        return CurrentAnimationSet;
    }

    public bool HasBeenDealtDamage()
    {
        return GotDamaged;
    }

    public void RemoveDamageTransfer(BattleCharacter battleCharacter)
    {
        DamageTransferHex.Remove(battleCharacter);
    }

    public void RemoveGuardian()
    {
        DamageTransferGuardianAngel = null;
    }

    /// <summary>
    /// Runs the demonic rage passive's effect as a HIT, fires champion effects with true, and then
    /// marks damage as dealt for both the turn and the round.
    /// </summary>
    public void DealtDamage()
    {
        SimplePassiveSkill demonicRage = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.DEMONIC_RAGE);
        if (demonicRage != null)
        {
            demonicRage.RelatedBaseEffect.TriggerEffect(this, BattleMapTiles, AttackResults.HIT, false);
        }
        TriggerChampionEffects(true);
        HasDealtDamageThisRound = true;
        HasDealtDamageThisTurn = true;
    }

    /// <summary>
    /// An enemy counts as reachable when the closest distance between its tiles and this
    /// character's tiles is no more than hostile influence range plus the MOVEMENT stat. For
    /// example, range 1 and movement 4 reach any enemy whose closest tile is 5 or less away.
    /// </summary>
    public bool HasReachableEnemy()
    {
        List<BattleCharacter> enemies = BattleManager.GetEnemies(this);
        foreach (BattleCharacter enemy in enemies)
        {
            Vector2Int closestTile;
            int distance = UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(enemy.BattleMapTiles,BattleMapTiles,out closestTile);

            if (distance <= this.CurrentHostileInfluenceRange + this.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Without STRIDER only allies can be passed through. With it, every living character can be,
    /// and self is removed from that list when includeSelf is false.
    /// </summary>
    public List<BattleCharacter> GetBattleCharactersTheyCanPassThrough(bool includeSelf = true)
    {
        List<BattleCharacter> returnList;
        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.STRIDER) == null)
        {
            returnList = BattleManager.GetAllies(this, includeSelf);
        }
        else
        {
            returnList = this.BattleManager.GetAllLivingBattleCharacters();
            if(includeSelf == false)
            {
                returnList.Remove(this);
            }
        }
        return returnList;
    }
    
    public Directions GetCurrentDirection()
    {
        return CurrentDirection;
    }

    public bool IsMainEnemy()
    {
        return BattleManager.GetMainEnemies().Contains(this);
    }
    public bool IsEnemy()
    {
        return BattleManager.GetNeutralCharacters().Contains(this);
    }
    public bool IsMainAlly()
    {
        return BattleManager.GetMainAllies().Contains(this);
    }
    
    public void AddSpriteRenderer(UnityEngine.SpriteRenderer spriteRenderer)
    {
        AllSpriteRenderers.Add(spriteRenderer);
    }

    public void RemoveNullSpriteRenderers()
    {
        AllSpriteRenderers.RemoveAll(render => render == null);
    }

    /// <summary>
    /// The rotation toggles between y = 180 and y = 0, so a change of direction mirrors the sprite
    /// rather than mapping each direction to an angle. Any y other than exactly 180 becomes 180.
    /// Passing the current direction leaves the rotation unchanged.
    /// </summary>
    public void ChangeDirection(Directions direction)
    {
         if (direction != CurrentDirection)
         {
            if (transform.localEulerAngles.y != 180)
            {
                transform.localEulerAngles = new Vector3(0, 180, 0);
            }
            else
            {
                transform.localEulerAngles = new Vector3(0, 0, 0);
            }
         }
         CurrentDirection = direction;
        
    }

    /// <summary>
    /// Concatenates all five outcome lists: hit, glancing, crit, dodge and block. It does no null
    /// checks, so every list must be set before it is called.
    /// </summary>
    public List<BattleMapTile> GetAllCurrentTargets()
    {
        List<BattleMapTile> returnList = new List<BattleMapTile>();
        returnList.AddRange(CurrentTargets.TargetsHit);
        returnList.AddRange(CurrentTargets.TargetsGlancingBlow);
        returnList.AddRange(CurrentTargets.TargetsCrit);
        returnList.AddRange(CurrentTargets.TargetsDodge);
        returnList.AddRange(CurrentTargets.TargetsBlock);

        return returnList;
    }

    /// <summary>
    /// Only outcomes that landed count: hit, crit and glancing blow. Dodge and block are left out,
    /// and any null list is skipped.
    /// </summary>
    public List<BattleMapTile> GetAllHitTargets()
    {
        List<BattleMapTile> returnList = new List<BattleMapTile>();

        if(CurrentTargets.TargetsHit != null)
        {
            returnList.AddRange(CurrentTargets.TargetsHit);
        }
        if (CurrentTargets.TargetsCrit != null)
        {
            returnList.AddRange(CurrentTargets.TargetsCrit);
        }
        if (CurrentTargets.TargetsGlancingBlow != null)
        {
            returnList.AddRange(CurrentTargets.TargetsGlancingBlow);
        }

        return returnList;
    }

    /// <summary>
    /// The floating bars are switched together with this object, so they show and hide along with
    /// the character.
    /// </summary>
    public void SetActiveGroup(bool boolean)
    {
        FloatingBarsUI.gameObject.SetActive(boolean);
        this.gameObject.SetActive(boolean);
    }

    public void OnUseItem()
    {
        AlreadyUsedItemThisRound = true;
    }

    public bool AlreadyUsedItem()
    {
        return AlreadyUsedItemThisRound;
    }

    public List<BaseSkill> GetAllSkillsWithSubskills()
    {
        List<BaseSkill> skillsWithSubSkills = new List<BaseSkill>();

        foreach (BaseSkill baseSkill in TotalSkills)
        {
            skillsWithSubSkills.Add(baseSkill);
            if(baseSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill activeskill in ((ActiveSkillMultipleChoice)baseSkill).SkillChoices)
                {
                    skillsWithSubSkills.Add(activeskill);
                }
            }
        }

        return skillsWithSubSkills;
    }

    /// <summary>
    /// Loops over a copy because RemoveStatusEffect changes StatusEffects, and changing a List
    /// while enumerating it throws InvalidOperationException.
    /// </summary>
    public void RemoveAllNegativeStatusEffects()
    {
        List<StatusEffect> loopingStatusEffectList = new List<StatusEffect>();
        loopingStatusEffectList.AddRange(StatusEffects);
        foreach(StatusEffect effect in loopingStatusEffectList)
        {
            if(effect.IsNegative() == true)
            {
                RemoveStatusEffect(effect,false,false);
            }
        }
        
    }

    /// <summary>
    /// Mirror of the negative case: every effect whose IsNegative is false is removed, again by
    /// looping over a copy.
    /// </summary>
    public void RemoveAllPositiveStatusEffects()
    {
        List < StatusEffect > loopingStatusEffectList = new List<StatusEffect>();
        loopingStatusEffectList.AddRange(StatusEffects);
        foreach (StatusEffect effect in loopingStatusEffectList)
        {
            if (effect.IsNegative() == false)
            {
                RemoveStatusEffect(effect,false,false);
            }
        }
    }

    /// <summary>
    /// Takes the first skill with the ID. It returns null when there is none, when that skill is
    /// passive, or when the 'as' cast to ActiveSkill fails.
    /// </summary>
    public ActiveSkill GetActiveSkill(string id)
    {
        ActiveSkill foundSkill = null;
        BaseSkill firstSkill = TotalSkills.FirstOrDefault(skill => skill.ID == id);
        if( firstSkill != null && firstSkill.IsPassive() == false)
        {
            foundSkill = firstSkill as ActiveSkill;
        }
       
        
        return foundSkill;
    }
    
    /// <summary>
    /// Reloads the counter amount from the base character's value in the battle manager's database,
    /// then refreshes the floating bars so the new number shows.
    /// </summary>
    public void ResetCounterAmount()
    {
        CounterAmount = character.GetCounterAmount(this.BattleManager.GlobalDatabase);
        this.FloatingBarsUI.updateUI();
    }

    /// <summary>
    /// First gathers the distinct neighbour tiles of every occupied tile, then the distinct
    /// characters standing on them. For a multi-tile character some neighbours are its own tiles,
    /// and the self check drops those.
    /// </summary>
    public List<BattleCharacter> GetSurroundingCharacters()
    {
        List<BattleMapTile> loopingList = new List<BattleMapTile>();
        //get surrounding tiles
        foreach(BattleMapTile tile in BattleMapTiles)
        {
            foreach(BattleMapTile tileNeighbor in tile.GetNeighbors())
            {
                if(loopingList.Contains(tileNeighbor) == false)
                {
                    loopingList.Add(tileNeighbor);
                }
            }
        }
        List<BattleCharacter> returnList = new List<BattleCharacter>();
        foreach(BattleMapTile tile in loopingList)
        {
            if (tile.GetBattleCharacter() != null && tile.GetBattleCharacter() != this)
            {
                if(returnList.Contains(tile.GetBattleCharacter()) == false)
                {
                    returnList.Add(tile.GetBattleCharacter());
                }
            }
        }
        return returnList;
    }

    /// <summary>
    /// Uses up movement and records that a move happened this turn; CancelMove gives movement back
    /// but leaves AlreadyMovedThisTurn set.
    /// </summary>
    public void OnMove()
    {
        CanMove = false;
        AlreadyMovedThisTurn = true;
    }

    public void CancelMove()
    {
        CanMove = true;
    }

    public void CancelHasAlreadyMoved()
    {
        AlreadyMovedThisTurn = false;
    }

    public bool IsCanMove()
    {
        return CanMove;
    }

    /// <summary>
    /// For heroes, charges of PER_REST and PER_QUEST limited skills are written to the persistent
    /// character's skill with the same ID, so charges spent in battle carry over. Then the portrait
    /// is destroyed, event listening is removed, and the parent object is destroyed, which takes
    /// this component with it.
    /// </summary>
    public void CleanUp()
    {
        if (IsCharacterHero() == true)
        {
            Character cleaningCharacter = character as Character;
            //getting keeping track of charges, in case they don't get spent but it was an activechargerepeation effect that happend on death
            foreach (ActiveSkill activeSkill in GetAllActiveEquippedSkillsNoMultiple())
            {
                if (activeSkill.LimitedUses())
                {
                    ActiveSkillLimited skill = activeSkill as ActiveSkillLimited;
                    if (skill.LimitedType == ActiveSkillLimited.LimitedTypes.PER_REST || skill.LimitedType == ActiveSkillLimited.LimitedTypes.PER_QUEST)
                    {
                        ActiveSkillLimited permamentSkill = cleaningCharacter.GetActiveSkillLimited(skill.ID);
                        if (permamentSkill != null)
                        {
                            permamentSkill.SetCurrentCharges(skill.GetCurrentCharges());
                        }
                    }
                }
            }

            cleaningCharacter.TempFace = null;
        }
        Destroy(this.HiddenCharacterPortrait.gameObject);


        BattleManager.EventManager.RemoveListenerCompletely(this);
        Destroy(this.transform.parent.gameObject);
    }

    /// <summary>
    /// Uses Manhattan distance from this character's first tile to each enemy tile. For example,
    /// own tile (3,4) and enemy tile (4,5) give 1 + 1 = 2, which is engaged only if hostile
    /// influence range is 2 or more.
    /// </summary>
    public bool IsEnganged()
    {
        foreach (BattleCharacter enemy in BattleManager.GetEnemies(this))
        {
            foreach(BattleMapTile enemyTile in enemy.BattleMapTiles)
            {
                Vector2Int distanceVector = enemyTile.Location - this.BattleMapTiles[0].Location;
                int distance = Mathf.Abs(distanceVector.x) + Mathf.Abs(distanceVector.y);
                if (distance <= this.CurrentHostileInfluenceRange)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public int GetSurroundedByEnemiesAmount(bool heightRelevant, List<BattleMapTile> futureTiles)
    {
        return GetSurroundingEnemies(heightRelevant, futureTiles).Count;
    }

    /// <summary>
    /// Checks the four orthogonal neighbours of the given tiles, which may be a planned position
    /// rather than the current one. When heightRelevant is true, a neighbour more than 1 height
    /// away is ignored. OBJECT-tagged characters and allies are skipped. An enemy that touches
    /// several of the tiles is added once per contact, so the count measures contacts, not distinct
    /// enemies.
    /// </summary>
    public List<BattleCharacter> GetSurroundingEnemies(bool heightRelevant, List<BattleMapTile> futureTiles)
    {
        List<BattleCharacter> surroundingEnemies = new List<BattleCharacter>();
        foreach (BattleMapTile tile in futureTiles)
        {
            if (tile.TopNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.TopNeighbor.Height) <= 1)
                {
                    if (tile.TopNeighbor.GetBattleCharacter() != null && tile.TopNeighbor.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) == false
                        && BattleManager.AreAllies(this, tile.TopNeighbor.GetBattleCharacter()) == false)
                    {
                        surroundingEnemies.Add(tile.TopNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.RightNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.RightNeighbor.Height) <= 1)
                {
                    if (tile.RightNeighbor.GetBattleCharacter() != null && tile.RightNeighbor.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) == false
                        && BattleManager.AreAllies(this, tile.RightNeighbor.GetBattleCharacter()) == false)
                    {
                        surroundingEnemies.Add(tile.RightNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.BottomNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.BottomNeighbor.Height) <= 1)
                {
                    if (tile.BottomNeighbor.GetBattleCharacter() != null && tile.BottomNeighbor.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) == false
                        && BattleManager.AreAllies(this, tile.BottomNeighbor.GetBattleCharacter()) == false)
                    {
                        surroundingEnemies.Add(tile.BottomNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.LeftNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.LeftNeighbor.Height) <= 1)
                {
                    if (tile.LeftNeighbor.GetBattleCharacter() != null && tile.LeftNeighbor.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) == false
                        && BattleManager.AreAllies(this, tile.LeftNeighbor.GetBattleCharacter()) == false)
                    {
                        surroundingEnemies.Add(tile.LeftNeighbor.GetBattleCharacter());
                    }
                }
            }
        }
        return surroundingEnemies;
    }

    /// <summary>
    /// Defaults to height-relevant adjacency, unlike the enemy count, which always takes the flag
    /// explicitly.
    /// </summary>
    public int GetSurroundedByAlliesAmount(bool heightRelevant = true)
    {
        return GetSurroundingAllies(heightRelevant).Count;
    }

    /// <summary>
    /// Same four-way scan as for enemies, but over the current tiles and with no OBJECT filter.
    /// Repeated contacts with one ally are likewise added more than once.
    /// </summary>
    public List<BattleCharacter> GetSurroundingAllies(bool heightRelevant)
    {
        List<BattleCharacter> surroundingAllies = new List<BattleCharacter>();
        foreach (BattleMapTile tile in BattleMapTiles)
        {
            if (tile.TopNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.TopNeighbor.Height) <= 1)
                {
                    if (tile.TopNeighbor.GetBattleCharacter() != null
                        && BattleManager.AreAllies(this, tile.TopNeighbor.GetBattleCharacter()) == true)
                    {
                        surroundingAllies.Add(tile.TopNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.RightNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.RightNeighbor.Height) <= 1)
                {
                    if (tile.RightNeighbor.GetBattleCharacter() != null
                        && BattleManager.AreAllies(this, tile.RightNeighbor.GetBattleCharacter()) == true)
                    {
                        surroundingAllies.Add(tile.RightNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.BottomNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.BottomNeighbor.Height) <= 1)
                {
                    if (tile.BottomNeighbor.GetBattleCharacter() != null
                        && BattleManager.AreAllies(this, tile.BottomNeighbor.GetBattleCharacter()) == true)
                    {
                        surroundingAllies.Add(tile.BottomNeighbor.GetBattleCharacter());
                    }
                }
            }
            if (tile.LeftNeighbor != null)
            {
                if (heightRelevant == false || Mathf.Abs(tile.Height - tile.LeftNeighbor.Height) <= 1)
                {
                    if (tile.LeftNeighbor.GetBattleCharacter() != null
                        && BattleManager.AreAllies(this, tile.LeftNeighbor.GetBattleCharacter()) == true)
                    {
                        surroundingAllies.Add(tile.LeftNeighbor.GetBattleCharacter());
                    }
                }
            }
        }
        return surroundingAllies;
    }

    /// <summary>
    /// True while the timeline UI still lists at least one remaining turn for this character.
    /// </summary>
    public bool StillHasATurn()
    {
        return BattleManager.TimeLineUI.GetRemainingAmountOfTurns(this) > 0;
    }

    /// <summary>
    /// Lighter set-up path: stores the managers, caches components through Init(), then rebuilds
    /// the sprite renderer list from this transform's hierarchy so no stale renderers stay in it.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager,TextManager textManager,Database database)
    {
        GlobalDatabase = database;
        this.GlobalSoundManager = globalSoundManager;
        this.TextManager = textManager;

        Init();
        AllSpriteRenderers.Clear();
        GetAllSpriterenderers(transform);
    }

    /// <summary>
    /// Summons one sapling, or two at or below half hit points. The division is done in float
    /// because integer division would turn 40/100 into 0. For example, 40 of 100 HP gives 0.4, so
    /// two saplings. Candidate tiles are the distinct free tiles around every occupied tile,
    /// corners included. Each summon removes its tile, so no two share one, and fewer tiles than
    /// the amount means fewer summons.
    /// </summary>
    IEnumerator TriggerLivingNature(SimplePassiveSkill livingNature)
    {
        int amount = 1;
        if( (float)this.GetCurrentHitPoints()/(float)this.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) <= 0.5f)
        {
            amount++;
        }

        List<BattleMapTile> freeTiles = new List<BattleMapTile>();
        foreach(BattleMapTile tile in this.BattleMapTiles)
        {
            foreach(BattleMapTile neighborTiles in tile.GetNeighborTilesIncludingCorners())
            {
                if(neighborTiles.IsOccupied(null) == false && freeTiles.Contains(neighborTiles) == false)
                {
                    freeTiles.Add(neighborTiles);
                }
            }
        }

        for (int i = 0; i < amount; i++)
        {
            if(freeTiles.Count > 0)
            {
                BattleManagerV2.SummonInformation summonInformation = new BattleManagerV2.SummonInformation();
                summonInformation.SummonSide = BattleManagerV2.SummonSides.ENEMY_SIDE;
                summonInformation.TargetCircle = freeTiles[UnityEngine.Random.Range(0, freeTiles.Count)];
                summonInformation.BaseEnemy = livingNature.Saplings.Value[UnityEngine.Random.Range(0, livingNature.Saplings.Value.Length)].GetNewInstance();
                // Saplings come in five levels below the summoner; a level 12 summoner gives level
                // 7 saplings.
                summonInformation.BaseEnemy.InitWithLevel(this.character.GetLevel() - 5, BattleManager.GlobalDatabase);
                summonInformation.Summoner = this;
                freeTiles.Remove(summonInformation.TargetCircle);

                summonInformation.SummonVFXEffect = livingNature.GetFreeParticleEffect(BattleManager.EffectsPool) as SummonVfxEffect;
                this.BattleManager.SummonBattleCharacter(summonInformation);
                // The battle animation timer is extended by the full VFX time, but the coroutine
                // waits only half of it before the next summon, so the summons overlap.
                BattleManager.ExtendAnimationTimer(summonInformation.SummonVFXEffect.AnimationTime);
                yield return new WaitForSeconds(summonInformation.SummonVFXEffect.AnimationTime / 2);

            }
        }
        
    }
    public AppearanceManager GetAppearanceManager()
    {
        return this.AppearanceManager;
    }

    /// <summary>
    /// Needs the serialized character to be set already, because the portrait and the adventurer
    /// branch read it. Animation names, sprite renderers and per-battle flags are reset before the
    /// UI and managers are bound. Event listening starts only at the end, once the references it
    /// may use are in place. It listens for CRITICAL_HIT, DEATH, UPDATE_KEYBINDINGS and each simple
    /// passive skill's event type.
    /// </summary>
    public void Init(FloatingBarsUI floatingBarsUI, HiddenCharacterBattlePortrait portraitUI,
        EventManager eventManager, GlobalSoundManager globalSoundManager,TextManager textManager , SpeechBubbleBattlescene speechBubble,Database database,BattleCharacterTypes battleCharacterType)
    {
        this.StatusEffecGameObjectEffects.Init(globalSoundManager);
        UpdateAnimationStrings(0);
        AllSpriteRenderers.Clear();
        GetAllSpriterenderers(transform);
        
        AlreadyDiedOnce = false;
        EvadedDeathAlready = false;
        this.DeadLineSpoken = false;
        this.Relevant = true;
        this.LineSpeaking = false;
        this.SkipLine = false;
        this.EmergencyEscaped = false;
        this.MoraleActionEffects = new List<MoraleAction>();
        this.OutActionLastRound = false;

        GlobalDatabase = database;
        FirstTurnInRound = true;
        HasDealtDamageThisRound = false;
        GotDamaged = false;
        CanMove = true;
        AlreadyUsedItemThisRound = false;

        this.FloatingBarsUI = floatingBarsUI;
        this.HiddenCharacterPortrait = portraitUI;
        this.HiddenCharacterPortraitCanvas = portraitUI.gameObject.GetComponent<Canvas>();
        this.HiddenCharacterPortrait.SetCharacter(this.character, battleCharacterType,textManager);
        this.BattleCharacterType = battleCharacterType;
         
        this.EventManager = eventManager;
        this.GlobalSoundManager = globalSoundManager;
        this.TextManager = textManager;
        this.SpeechBubble = speechBubble;
        this.SpeechBubble.Init(this);

        this.EventManager.addListener(this, Event.EventTypes.CRITICAL_HIT);
        this.EventManager.addListener(this, Event.EventTypes.DEATH);
        this.EventManager.addListener(this, Event.EventTypes.UPDATE_KEYBINDINGS);
        foreach(SimplePassiveSkill skill in this.SimplePassiveSkillsEventListeners)
        {
            this.EventManager.addListener(this, skill.EventType);
        }

        CurrentShield = 0;
        // Adventurers get the event manager handed to their Character. If they have the trait with
        // this fixed ID, they also listen for POSITION_CHANGED.
        if (character.GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            Character currentCharacter = character as Character;
            currentCharacter.EventManager = this.EventManager;
            Trait backStabKeeper = currentCharacter.GetTrait("f8ea0acf-e113-4e3c-a7b3-cdf9f6bf4f7d");
            if (backStabKeeper != null)
            {
                eventManager.addListener(this, Event.EventTypes.POSITION_CHANGED);
            }
        }
    }

    /// <summary>
    /// Caches the Animator and AppearanceManager found on this same GameObject; both are null when
    /// the object lacks them.
    /// </summary>
    public void Init()
    {
        CharacterAnimator = this.gameObject.GetComponent<Animator>();
        AppearanceManager = this.gameObject.GetComponent<AppearanceManager>();
    }

    public void ResetMovement()
    {
        CanMove = true;
    }

    /// <summary>
    /// Clamps at zero and blocks movement only when the cost overshoots. For example, a pool of 2
    /// reduced by 3 becomes 0 with CanMove false. A pool of 2 reduced by exactly 2 becomes 0 and
    /// leaves CanMove unchanged.
    /// </summary>
    public void ReduceActionPool(int amount)
    {
        CurrentActionPool -= amount;
        if (CurrentActionPool < 0)
        {
            CurrentActionPool = 0;
            this.CanMove = false;
        }
    }

    /// <summary>
    /// No upper limit is applied, and the same amount is added to the recovered-AP total.
    /// </summary>
    public void IncreaseActionPool(int amount)
    {
        CurrentActionPool += amount;
        APRecovered += amount;
    }

    /// <summary>
    /// When withMovement is true and movement is still available, unused movement counts as one
    /// more action. For example, pool 2 with CanMove true returns 3.
    /// </summary>
    public int GetCurrentActionPool(bool withMovement = false)
    {
        
        int movementAdd = 0;
        if(withMovement == true && CanMove)
        {
            movementAdd = 1;
        }
        return CurrentActionPool+movementAdd;
    }

    /// <summary>
    /// Only the exact empty string means no line; any other value, null included, counts as a line
    /// to speak.
    /// </summary>
    public bool HasLineToSpeak()
    {
        if(CurrentLineToSpeak == "")
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Keeps effects of type COMBO_STATUSEFFECT, casts them to ComboStatusEffect, and returns the
    /// first with the requested combo type, or null if there is none.
    /// </summary>
    public ComboStatusEffect HasComboStatusEffect(ComboStatusEffect.ComboStatusEffectTypes comboStatusEffectType)
    {
        return this.StatusEffects.Where(effect => effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.COMBO_STATUSEFFECT).Cast<ComboStatusEffect>().ToList().FirstOrDefault(effect => effect.ComboStatusEffectType == comboStatusEffectType);
    }

    /// <summary>
    /// With SWORDMASTERY the BLOCK bonus is always 0, and block buffs count toward DODGE instead.
    /// For example, +3 dodge, +2 block and a 1-point dodge debuff give DODGE 4 and BLOCK 0. Debuffs
    /// subtract, so the total can be negative.
    /// </summary>
    public int GetBuffBonus(UtilityClass.BattleStats battleStat)
    {
        int bonusAmount = 0;
        SimplePassiveSkill swordMastery = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SWORDMASTERY);
        if(swordMastery != null  && battleStat == UtilityClass.BattleStats.BLOCK)
        {
            return 0;
        }
        foreach(StatusEffect effect in StatusEffects)
        {
            if(effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.BUFF)
            {
                StatusEffectBuff buffEffect = effect as StatusEffectBuff;
                if(buffEffect.AffectedStat == battleStat || (swordMastery != null && battleStat == UtilityClass.BattleStats.DODGE && buffEffect.AffectedStat == UtilityClass.BattleStats.BLOCK))
                {
                    if(buffEffect.Debuff == false)
                    {
                        bonusAmount = bonusAmount + buffEffect.BuffAmount;
                    }
                    else
                    {
                        bonusAmount = bonusAmount - buffEffect.BuffAmount;
                    }
                }
            }
        }
        return bonusAmount;
    }

    /// <summary>
    /// Starts at 1 and adds or subtracts each percentile divided by 100. For example, +20% and a
    /// 50% debuff give 1 + 0.2 − 0.5 = 0.7. The result is clamped at 0, and SWORDMASTERY has no
    /// effect here.
    /// </summary>
    public float GetBuffBonusMultiplier(UtilityClass.BattleStats battleStat)
    {
        float bonusMultiplier = 1;
        foreach (StatusEffect effect in StatusEffects)
        {
            if (effect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.BUFF)
            {
                StatusEffectBuff buffEffect = effect as StatusEffectBuff;
                if (buffEffect.AffectedStat == battleStat )
                {
                    if (buffEffect.Debuff == false)
                    {
                        bonusMultiplier = bonusMultiplier + (float)buffEffect.BuffPercentile / 100;
                    }
                    else
                    {
                        bonusMultiplier = bonusMultiplier - (float)buffEffect.BuffPercentile / 100;
                    }
                }
            }
        }
        if(bonusMultiplier <= 0)
        {
            bonusMultiplier = 0;
        }
        return bonusMultiplier;
    }
}
