/*
 * Drives one NPC's turns in battle as a ScriptableObject asset that Init binds to a character.
 * Each turn CheckCurrentState runs first: it clears the per-turn caches, builds engagement paths
 * for each considered target, moves CurrentAIState, picks CurrentTargetPreference and sets
 * PreferencesSet. DecideOnNextAction waits for that flag, runs GetPossibleSingleActions to fill
 * EnemyActions for the current state, and hands the best positively scored action to
 * PlayNPCAction. Candidates are scored through EvaluateAction, the position evaluators,
 * GetSafetyValueOfTile and EvaluateSkillAgainstTarget. Long searches are coroutines started on the
 * battle manager; they yield when the AISpeed time budget runs out and report back through shared
 * flag fields.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;
using static BattleManagerV2;
using static UtilityClass;

[CreateAssetMenu(fileName = "New NPCAI", menuName = "Enemies/NPCAI")]
public partial class NPCAI : ScriptableObject
{

    /// <summary>
    /// Gate between CheckCurrentState and DecideOnNextAction. It is cleared when the state check
    /// starts and set when it ends, and DecideOnNextAction polls it each fixed update.
    /// </summary>
    private bool PreferencesSet = false;
    /// <summary>
    /// In STAYING_SAFE, repositioning moves are generated only when this is false or the character
    /// has already delayed.
    /// </summary>
    public bool CanDelay;
    /// <summary>
    /// Action generation walks every rule, but scoring a skill uses only the first rule whose
    /// ActiveSkill ID matches it.
    /// </summary>
    public List<SkillRule> SkillRules = new List<SkillRule>();
    /// <summary>
    /// Considered only in ENGAGING, and only when a skill with the same ID is among the currently
    /// usable skills and is affordable.
    /// </summary>
    public ActiveSkill ChargeSkill;
    /// <summary>
    /// Matched by ID against the usable skills. In EvaluateTargetValue, a tile it can reach within
    /// hostile range of a target marks that target as engageable. In ENGAGING, its non-rotatable
    /// actions are proposed at half score.
    /// </summary>
    public ActiveSkill MovementSkill;

    /// <summary>
    /// Starts as HOLDING, the enum's first value, unless Init selects HOLDING_UNTIL_ENGANGED. It is
    /// changed by Init, CheckCurrentState and CheckAllyDeath.
    /// </summary>
    private AIStates CurrentAIState;
    /// <summary>
    /// Resolved in CheckCurrentState by matching ProtectionTargetNPC's ID among the allies, then
    /// kept. HasProtectionTarget also requires it to be alive.
    /// </summary>
    private BattleCharacter ProtectionTarget;

    /// <summary>
    /// Shown in the inspector only for PROTECTOR and ESCORT; its ID selects which allied character
    /// to protect.
    /// </summary>
    [ConditionalField(nameof(Personality), inverse: false, Personalities.PROTECTOR, Personalities.ESCORT)]
    public BaseNonPlayableCharacter ProtectionTargetNPC;


    /// <summary>
    /// The three HOLDUNTIL_ variants put the AI into HOLDING_UNTIL_ENGANGED in Init and decide
    /// which checks release it in CheckCurrentState.
    /// </summary>
    public EnemyEncounter.StartingBehaviours StartingBehaviour;
    /// <summary>
    /// Allies sharing this number wake each other; AllyInGroupActive and CheckAllyDeath compare it.
    /// </summary>
    public int GroupNumber;

    /// <summary>
    /// Highest-valued entry of BattleCharacterTargetInformations. When it is null,
    /// CheckCurrentState forces HOLDING and DecideOnNextAction plays a null action.
    /// </summary>
    public BattleCharacterTargetInformation CurrentTargetPreference;
    /// <summary>
    /// Rebuilt in every CheckCurrentState with one entry per considered target, in the order the
    /// battle manager returns them.
    /// </summary>
    public List<BattleCharacterTargetInformation> BattleCharacterTargetInformations = new List<BattleCharacterTargetInformation>();
    public List<TurnAction> OptimalPlan = new List<TurnAction>();
    /// <summary>
    /// Set for DEFENSIVE and COWARDLY in CheckCurrentState, or by GetCachedSafetyValues.
    /// EvaluatePositionV2 measures each tile's distance to it.
    /// </summary>
    private BattleMapTile SafestConsideredTile;
    /// <summary>
    /// Candidate actions for the current decision; DecideOnNextAction clears the list and
    /// GetPossibleSingleActions fills it.
    /// </summary>
    private List<TurnAction> EnemyActions = new List<TurnAction>();
    /// <summary>
    /// Per-tile memo of GetSafetyValueOfTile, cleared in each CheckCurrentState.
    /// GetSafestBattleMapTile fills it for every tile the character can occupy.
    /// </summary>
    private Dictionary<BattleMapTile, float> CachedSafetyValues = new Dictionary<BattleMapTile, float>();
    /// <summary>
    /// Memo of EvaluateSkillAgainstTarget, keyed by skill ID, target location, future-tile location
    /// and rotation joined as a string, and cleared in each CheckCurrentState.
    /// </summary>
    private Dictionary<string, CachedSkillEvaluationStruct> CachedSkillEvaluations = new Dictionary<string, CachedSkillEvaluationStruct>();

    public Personalities Personality;
    public BattleCharacter BattleCharacter;
    /// <summary>
    /// Used by the PASSIVE wake-up check, by HAS_NOT_ENGAGED_PREFFERED_TARGET and, on a summoned
    /// unit's AI, by summon scoring. OnValidate flags a COWARDLY AI whose value is 1 or less.
    /// </summary>
    public int PreferredHostileEngangementRange;
    /// <summary>
    /// Read from a summoned unit's AI when a SummonEffect is scored.
    /// </summary>
    public int PreferredSupportEngangementRange;
    /// <summary>
    /// Completion flag of GetPossibleSingleActions, polled by DecideOnNextAction.
    /// </summary>
    private bool NextActionDecided;
    /// <summary>
    /// Output of GetAllReachableEngagementPath. CheckCurrentState stores the reference in the
    /// target entry, and the next run allocates a fresh list, so entries never share one.
    /// </summary>
    private List<List<BattleMapTile>> CalculatedPath;
    /// <summary>
    /// Completion flag of GetAllReachableEngagementPath; CheckCurrentState resets it before each
    /// start.
    /// </summary>
    private bool CalculatingPathDone;
    /// <summary>
    /// Binds the asset to a character. Starting behaviours other than the three HOLDUNTIL_ ones
    /// leave the current state unchanged.
    /// </summary>
    public void Init(BattleCharacter battleCharacter)
    {
        BattleCharacter = battleCharacter;

        if (StartingBehaviour == EnemyEncounter.StartingBehaviours.HOLDUNTIL_ATTACKED || StartingBehaviour == EnemyEncounter.StartingBehaviours.HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK || StartingBehaviour == EnemyEncounter.StartingBehaviours.HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK_IGNORE_BOSS)
        {
            CurrentAIState = AIStates.HOLDING_UNTIL_ENGANGED;
        }
    }

    /// <summary>
    /// A dead protection target counts as none, which sends PROTECTOR and ESCORT scoring back to
    /// the general branches.
    /// </summary>
    private bool HasProtectionTarget()
    {
        if (ProtectionTarget != null && !ProtectionTarget.IsDead())
        {
            return true;
        }

        return false;
    }

    public AIStates GetAIState()
    {
        return CurrentAIState;
    }

    /// <summary>
    /// Targeting data for a plain walk: a free position, range equal to the MOVEMENT stat, no
    /// action cost, a height-difference limit of 99, and obstruction turned off for flying
    /// characters.
    /// </summary>
    public TargetInformations GetMoveTargetInformation()
    {
        return new TargetInformations
        {
            ActionCost = 0,
            TargetType = ActiveSkill.TargetTypes.FREE_POSITION,
            Range = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT),
            RelatedTargets = new List<Vector2Int>(),
            SelectionType = ActiveSkill.TargetTypes.FREE_POSITION,
            IsSkill = false,
            IsMovement = true,
            MaxHeightDiffRelevant = 99,
            CanBeObstructed = !BattleCharacter.Flying
        };
    }
    /// <summary>
    /// Coroutine for one decision. It waits for PreferencesSet, runs GetPossibleSingleActions on
    /// the battle manager and waits for NextActionDecided. It then drops actions scoring zero or
    /// less, sorts the rest best-first and passes the top one, or null, to PlayNPCAction.
    /// </summary>
    public IEnumerator DecideOnNextAction()
    {
        // CheckCurrentState must already be running or finished for this wait to end.
        while (!PreferencesSet)
        {
            yield return new WaitForFixedUpdate();
        }
        //Currently the AI decides on an action to choose and saves this action to a list. Eventually, it creates a couple of other actions and evaluates also these actions. 
        TurnAction action = null;
        // Reset before the search starts, so a flag left true from the previous turn cannot end
        // the wait early.
        NextActionDecided = false;
        EnemyActions.Clear();
        if (CurrentTargetPreference != null)
        {

            // Started on the battle manager because a ScriptableObject has no StartCoroutine of
            // its own.
            BattleCharacter.BattleManager.StartCoroutine(GetPossibleSingleActions());

            while (!NextActionDecided)
            {
                yield return new WaitForFixedUpdate();
            }

            // Scores of 0 include every evaluation that bailed out early, so those actions are
            // never played.
            EnemyActions.RemoveAll((TurnAction a) => a.PointValue <= 0);
            // Uses TurnAction.CompareTo, which puts the highest PointValue first. List.Sort is
            // unstable, so the order among equal scores is not fixed.
            EnemyActions.Sort();
            if (EnemyActions.Count > 0)
            {
                action = EnemyActions[0];
            }
        }
        // Receives null when there is no target preference or when nothing scored above zero.
        BattleCharacter.BattleManager.PlayNPCAction(action);
        yield return null;
    }

    /// <summary>
    /// Takes the first entry even if its value is zero or negative; later entries replace it only
    /// when strictly greater, so ties keep the earlier one. An empty list leaves the preference
    /// null.
    /// </summary>
    public void FindCurrentTargetPreferemce()
    {
        float bestValue = 0;
        CurrentTargetPreference = null;
        foreach (BattleCharacterTargetInformation battleCharacterTargetInformation in BattleCharacterTargetInformations)
        {
            // Also writes SkillImpact on each entry as a side effect.
            float value = EvaluateTargetValue(battleCharacterTargetInformation);
            if (bestValue < value || CurrentTargetPreference == null)
            {
                bestValue = value;
                CurrentTargetPreference = battleCharacterTargetInformation;
            }
        }
    }

    /// <summary>
    /// True when no usable skill fits in the action pool together with activeSkillUsedBefore and
    /// can currently be used. The skill itself is not excluded: with a pool of 4, a 2-cost skill
    /// still fits beside itself (2 + 2 = 4), so the result is false. With a pool of 5, a 3-cost
    /// used skill and only 3-cost others give 6 &gt; 5, so the result is true.
    /// </summary>
    public bool NotEnoughAPForOtherSkills(ActiveSkill activeSkillUsedBefore)
    {
        List<ActiveSkill> activeSkills = GetAllUsableSkills();


        foreach (var skill in activeSkills)
        {
            if (skill.GetActionCost(BattleCharacter) + activeSkillUsedBefore.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && skill.CanBeUsed(BattleCharacter))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Scores how attractive a target is. An influence term measures how soon the owner can engage
    /// it, the summed value of the owner's enemy-targeting skills is added when the personality
    /// allows, and the total is scaled for main enemies, HARMLESS characters and protection
    /// distance. Hidden targets that cannot be exposed return 0, as do OBJECT targets while a
    /// non-object enemy has a path.
    /// </summary>
    public float EvaluateTargetValue(BattleCharacterTargetInformation battleCharacterTargetInformation)
    {
        #region Basic Decisions

        float points = 0;
        float distanceToTheirEngangementRange = 1;

        float influence = 0;


        var hiddenEffect = battleCharacterTargetInformation.BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN);

        if (hiddenEffect != null && BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) == null && !hiddenEffect.Exposable)
        {
            return 0;
        }

        // OBJECT-tagged targets are ignored while any non-object target has an engagement path.
        if (battleCharacterTargetInformation.BattleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) && !HasNoPathToNonObjectEnemies())
        {
            return 0;
        }

        var statusEffect = BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED);

        // While taunted, only the taunt's source has value, and it gets a fixed 10 that skips all
        // other scoring.
        if (statusEffect != null)
        {
            if (statusEffect.GetSource() == battleCharacterTargetInformation.BattleCharacter)
            {
                return 10;
            }
            return 0;
        }
        // Every later path that reaches skill scoring overwrites this placeholder.
        int range = int.MaxValue;
        bool withinMovement = false;
        // If the movement skill can reach any selectable tile within hostile influence range of
        // the target, the target counts as immediately engageable: range 0 and influence 2, which
        // also stops the tile scan.
        if (MovementSkill != null)
        {
            ActiveSkill movementSkill = GetAllUsableSkills().FirstOrDefault<ActiveSkill>(skill => skill.ID == MovementSkill.ID);
            if (movementSkill != null && movementSkill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && movementSkill.CanBeUsed(BattleCharacter))
            {

                TargetInformations targetInfos = movementSkill.GetTargetInformations(BattleCharacter);
                List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleCharacter.BattleMapTiles, targetInfos);
                foreach (BattleMapTile battleMapTile in reachableTiles)
                {
                    if (battleMapTile.CanBeSelected(BattleCharacter, targetInfos, movementSkill.TagRestrictions, BattleCharacter.BattleMapTiles, false))
                    {
                        if (GetClosestAirDistanceBetweenGroupOfTilesToASingleTile(battleMapTile, battleCharacterTargetInformation.BattleCharacter.BattleMapTiles, out _) <= BattleCharacter.CurrentHostileInfluenceRange)
                        {
                            withinMovement = true;
                            range = 0;
                            influence = 2;
                            break;
                        }
                    }
                }
            }
        }
        List<BattleMapTile> closestPath = null;

        // Otherwise air distance decides. Within influence range gives influence 2; beyond it, the
        // shortest engagement path sets range to its length minus one.
        if (!withinMovement)
        {
            range = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacterTargetInformation.BattleCharacter.BattleMapTiles, BattleCharacter.BattleMapTiles, out _);

            if (range > BattleCharacter.CurrentHostileInfluenceRange)
            {

                foreach (List<BattleMapTile> engagementPath in battleCharacterTargetInformation.AllEngangementPaths)
                {
                    // Keeps the first of several equally short paths.
                    if (closestPath == null || closestPath.Count > engagementPath.Count)
                    {
                        closestPath = engagementPath;
                    }
                }
                if (closestPath != null)
                {
                    range = closestPath.Count - 1;
                    // A path walkable in full this turn gives 2; otherwise the value is MOVEMENT
                    // divided by range squared, plus 1. For example, MOVEMENT 4 and a 6-tile path
                    // give range 5 and 4 / 25 + 1 = 1.16.
                    if (closestPath.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
                    {
                        influence = 2;
                    }
                    else if (closestPath.Count > 0)
                    {
                        influence = ((BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT)) / Mathf.Pow(range, 2)) + 1;
                    }
                }
                else
                {
                    // With no path at all, returns 1 over the air distance at once and skips skill
                    // scoring and the multipliers; a target 8 tiles away gives 0.125.
                    influence = (1 / (float)range);
                    return influence;
                }
            }
            else
            {
                influence = 2;
            }
        }
        #endregion

        // Skill scoring runs for non-DUMB AIs in three cases: the target is within MOVEMENT range
        // (except for CAUTIOUS, DEFENSIVE and COWARDLY), a DEVIOUS AI has a path, or one of those
        // three cautious personalities is already within hostile influence range.
        if (Personality != Personalities.DUMB)
        {
            if ((range <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT) && Personality != Personalities.CAUTIOUS && Personality != Personalities.DEFENSIVE && Personality != Personalities.COWARDLY) || (Personality == Personalities.DEVIOUS && closestPath != null) || ((Personality == Personalities.CAUTIOUS || Personality == Personalities.DEFENSIVE || Personality == Personalities.COWARDLY) && range <= BattleCharacter.CurrentHostileInfluenceRange))
            {
                foreach (var skill in GetAllUsableSkills())
                {
                    // Skills carrying any PositionChangeEffect are skipped. The rest are scored
                    // only if they can target enemies, as if cast from the owner's current tile at
                    // rotation 0.
                    if (skill.GetSkillEffects(BattleCharacter).FirstOrDefault<BaseEffect>(effect => effect.GetType() == typeof(PositionChangeEffect)) == null)
                    {

                        TargetInformations targetInformations = skill.GetTargetInformations(BattleCharacter);
                        if (targetInformations.TargetType == ActiveSkill.TargetTypes.ALL || targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMY || targetInformations.TargetType == ActiveSkill.TargetTypes.ENEMY_AND_ALLY)
                        {
                            points += EvaluateSkillAgainstTarget(skill, battleCharacterTargetInformation.BattleCharacter.BattleMapTiles[0], BattleCharacter.BattleMapTiles[0], 0);
                        }
                    }
                }
            }
        }

        // Stored on the entry so other evaluations can read this skill total later.
        battleCharacterTargetInformation.SkillImpact = points;
        float value = (influence + points);

        // Main enemies value non-hero targets at 0.7. HARMLESS is applied afterwards and overrides
        // this with 0.1.
        if (BattleCharacter.IsMainEnemy() && !battleCharacterTargetInformation.BattleCharacter.IsCharacterHero())
        {
            distanceToTheirEngangementRange = 0.7f;
        }

        if (BattleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HARMLESS) != null)
        {
            distanceToTheirEngangementRange = 0.1f;
        }

        // PROTECTOR and ESCORT scale by how close the target is to the protected ally, multiplying
        // by CurrentSupportInfluenceRange + 2 / range. With a support range of 1 and a target 4
        // tiles from the ally, that is 1.5; a target at range 0 multiplies by 5.
        if (Personality == Personalities.PROTECTOR || Personality == Personalities.ESCORT)
        {
            if (HasProtectionTarget())
            {
                range = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacterTargetInformation.BattleCharacter.BattleMapTiles, ProtectionTarget.BattleMapTiles, out _);
                if (range > 0)
                {
                    distanceToTheirEngangementRange *= BattleCharacter.CurrentSupportInfluenceRange + 2f / (range);
                }
                else
                {
                    distanceToTheirEngangementRange *= 5;
                }
            }
        }
        return value * distanceToTheirEngangementRange;
    }

    /// <summary>
    /// True only for a main enemy whose boss AI is ENGAGING or in COMBAT; used to release
    /// HOLDING_UNTIL_ENGANGED.
    /// </summary>
    public bool BossIsEngaging()
    {
        if (BattleCharacter.IsMainEnemy() && BattleCharacter.BattleManager.GetBoss() != null)
        {
            if (BattleCharacter.BattleManager.GetBoss().EnemyAI.GetAIState() == AIStates.ENGAGING || BattleCharacter.BattleManager.GetBoss().EnemyAI.GetAIState() == AIStates.COMBAT)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Scans every map tile the character can occupy and returns the safest, the first found on
    /// ties, or null when none can be occupied. This fills CachedSafetyValues for all of those
    /// tiles.
    /// </summary>
    public BattleMapTile GetSafestBattleMapTile()
    {
        BattleMapTile lastFoundSafestTile = null;
        float lastFoundSafestValue = 0;
        foreach (BattleMapTile battleMapTile in BattleCharacter.BattleManager.BattleMap.BattleMapTiles)
        {
            if (BattleCharacter.CanOccupyTile(battleMapTile))
            {
                float value = GetSafetyValueOfTile(battleMapTile);
                if (value > lastFoundSafestValue || lastFoundSafestTile == null)
                {
                    lastFoundSafestTile = battleMapTile;
                    lastFoundSafestValue = value;
                }
            }
        }
        return lastFoundSafestTile;
    }

    /// <summary>
    /// Coroutine that collects walkable paths from the attacker to each tile from which it could
    /// engage the target within its hostile or support influence range. It stores them in
    /// CalculatedPath and then sets CalculatingPathDone. Small attackers expand from each target
    /// tile directly; larger ones expand from the engagement tiles their size needs, with the
    /// attacker added to the pass-through list.
    /// </summary>
    private IEnumerator GetAllReachableEngagementPath(BattleCharacter attacker, BattleCharacter target, bool hostile, int maxObstaclesInARow)
    {
        // Time budget pattern: each checkpoint adds the real time since the previous checkpoint
        // and yields one fixed update once the sum exceeds AISpeed.
        float startTime = Time.realtimeSinceStartup;
        float timer = 0;
        CalculatedPath = new List<List<BattleMapTile>>();
        int range;
        if (hostile)
        {
            range = attacker.CurrentHostileInfluenceRange;
        }
        else
        {
            range = attacker.CurrentSupportInfluenceRange;
        }
        List<BattleMapTile> engangementTiles = new List<BattleMapTile>();
        List<BattleCharacter> battleCharactersToIgnore = attacker.GetBattleCharactersTheyCanPassThrough(true);
        // A HashSet, so a tile reached from several target tiles gets only one path search.
        HashSet<BattleMapTile> battleMapTilesHash = new HashSet<BattleMapTile>();
        foreach (BattleMapTile battleMapTile in target.BattleMapTiles)
        {

            if (attacker.Size == CharacterSizes.SMALL)
            {
                GetReachableTargetsRecursive(attacker, battleMapTile, range, ref battleMapTilesHash, battleCharactersToIgnore, attacker.Flying, true);
            }
            else
            {
                battleCharactersToIgnore.Add(attacker);
                List<BattleMapTile> tiles = GetEngagementBattleMapTilesForSize(attacker.Size, battleMapTile);
                foreach (BattleMapTile battleMapTileSub in tiles)
                {
                    GetReachableTargetsRecursive(attacker, battleMapTileSub, range, ref battleMapTilesHash, battleCharactersToIgnore, attacker.Flying, true);

                    timer += Time.realtimeSinceStartup - startTime;
                    startTime = Time.realtimeSinceStartup;
                    if (timer > BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                    {
                        yield return new WaitForFixedUpdate();
                        timer = 0;
                    }
                }
            }
        }

        engangementTiles.AddRange(battleMapTilesHash);
        //Only engange target on the same height levels +1 or -1
        if (range == 1)
        {
            engangementTiles.RemoveAll(tile => Mathf.Abs(tile.Height - target.GetCurrentHeight()) > 1);
        }

        for (int i = 0; i < engangementTiles.Count; i++)
        {

            // Only tiles the attacker can stand on get a path search from its first tile, and a
            // null result (unreachable) is dropped.
            if (attacker.CanOccupyTile(engangementTiles[i]))
            {


                //Also, calculate which of these tiles would work with movement 
                List<BattleMapTile> battleMapTilesTo = attacker.BattleManager.FindPathBetween(attacker, attacker.BattleMapTiles[0], engangementTiles[i], attacker.GetBattleCharactersTheyCanPassThrough(true));

                if (battleMapTilesTo != null)
                {
                    CalculatedPath.Add(battleMapTilesTo);
                }

                timer += Time.realtimeSinceStartup - startTime;
                startTime = Time.realtimeSinceStartup;
                if (timer > BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                {
                    yield return new WaitForFixedUpdate();
                    timer = 0;
                }
            }
        }
        // maxObstaclesInARow comes from CheckCurrentState as the MOVEMENT stat; paths with a
        // longer obstacle run are removed.
        CalculatedPath.RemoveAll(path => !PathHasNoMoreThanXObstaclesInARow(path, attacker.Size, maxObstaclesInARow));


        // Set last, so CheckCurrentState reads a finished list.
        CalculatingPathDone = true;
    }

    /// <summary>
    /// True when no non-OBJECT target has a stored engagement path; OBJECT targets then count again
    /// in target, reach and skill scoring. It reads whatever BattleCharacterTargetInformations
    /// holds at the moment of the call.
    /// </summary>
    private bool HasNoPathToNonObjectEnemies()
    {
        foreach (BattleCharacterTargetInformation battleCharacterTargetInformation in BattleCharacterTargetInformations)
        {
            if (!battleCharacterTargetInformation.BattleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) && battleCharacterTargetInformation.AllEngangementPaths != null && battleCharacterTargetInformation.AllEngangementPaths.Count > 0)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Coroutine run before each decision. It clears the caches, resolves the protection target,
    /// rebuilds per-target engagement paths one target at a time, stores the safest tile for
    /// DEFENSIVE and COWARDLY, applies the transition for the current state, updates the enemy
    /// stage, chooses the target preference and finally sets PreferencesSet.
    /// </summary>
    public IEnumerator CheckCurrentState()
    {
        PreferencesSet = false;
        // The memos hold only for one turn, because positions, hit points and effects change
        // between turns.
        CachedSkillEvaluations.Clear();
        CachedSafetyValues.Clear();
        if (Personality == Personalities.PROTECTOR || Personality == Personalities.ESCORT)
        {
            // Looked up only while unset; after a match the reference is kept for later turns.
            if (ProtectionTarget == null)
            {
                foreach (BattleCharacter battleCharacter in BattleCharacter.BattleManager.GetAllies(BattleCharacter, false))
                {
                    if (battleCharacter.GetBaseCharacter().GetID() == ProtectionTargetNPC.GetID())
                    {
                        ProtectionTarget = battleCharacter;
                        break;
                    }
                }
            }
        }

        BattleCharacterTargetInformations.Clear();


        //Escort NPCs do not care for any of their enemies. Thus, only do this if its not an escort AI
        List<BattleCharacter> TargetsToConsider;
        // An ESCORT whose protection target was not found falls back to all enemies.
        if (Personality == Personalities.ESCORT && ProtectionTarget != null)
        {
            TargetsToConsider = new List<BattleCharacter> { ProtectionTarget };
        }
        else
        {
            TargetsToConsider = BattleCharacter.BattleManager.GetEnemies(BattleCharacter);
        }
        //Create List of Targets with engagement tiles for each target. Evaluate target preference by calculating all info known
        foreach (BattleCharacter battleCharacter in TargetsToConsider)
        {
            // Searches run one at a time because they share CalculatedPath and
            // CalculatingPathDone; starting the next before the flag is set would overwrite the
            // previous result.
            CalculatingPathDone = false;
            BattleCharacterTargetInformation battleCharacterTargetInformation = new BattleCharacterTargetInformation
            {
                BattleCharacter = battleCharacter
            };


            // The MOVEMENT stat also serves as the obstacle-run limit for these paths.
            BattleCharacter.BattleManager.StartCoroutine(GetAllReachableEngagementPath(BattleCharacter, battleCharacter, true, BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT)));

            while (!CalculatingPathDone)
            {
                yield return new WaitForFixedUpdate();
            }

            battleCharacterTargetInformation.AllEngangementPaths = CalculatedPath;
            BattleCharacterTargetInformations.Add(battleCharacterTargetInformation);
        }


        // Only DEFENSIVE and COWARDLY use the safest tile in EvaluatePositionV2. Computing it here
        // also refills the safety cache cleared above.
        if (Personality == Personalities.DEFENSIVE || Personality == Personalities.COWARDLY)
        {
            SafestConsideredTile = GetSafestBattleMapTile();
        }

        //For each state, look at the positional context now, and decide whether state flips!
        switch (CurrentAIState)
        {
            // Released by an enemy in reach, damage taken, or an engaging boss unless the
            // behaviour is the IGNORE_BOSS variant. An active group ally also releases it under
            // any of the behaviours, because && binds tighter than ||. The next state is COMBAT if
            // an enemy is in reach, otherwise ENGAGING. Reach includes movement only for
            // HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK.
            case AIStates.HOLDING_UNTIL_ENGANGED:
                bool hostileTargetisWithinReach = EnemiesInReach(StartingBehaviour == EnemyEncounter.StartingBehaviours.HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK);
                if (hostileTargetisWithinReach || BattleCharacter.HasBeenDealtDamage() || (BossIsEngaging() && StartingBehaviour != EnemyEncounter.StartingBehaviours.HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK_IGNORE_BOSS || AllyInGroupActive(StartingBehaviour == EnemyEncounter.StartingBehaviours.HOLDUNTIL_ENGAGED_OR_INREACH_FOR_ATTACK)))
                {
                    if (!hostileTargetisWithinReach)
                    {
                        CurrentAIState = AIStates.ENGAGING;
                    }
                    else
                    {
                        CurrentAIState = AIStates.COMBAT;
                    }
                }
                break;
            // HOLDING lasts one check. DEFENSIVE and PASSIVE go to STAYING_SAFE; others go to
            // ENGAGING or COMBAT depending on reach with movement.
            case AIStates.HOLDING:
                if (Personality == Personalities.DEFENSIVE || Personality == Personalities.PASSIVE)
                {
                    CurrentAIState = AIStates.STAYING_SAFE;
                }
                else if (!EnemiesInReach(true))
                {
                    CurrentAIState = AIStates.ENGAGING;
                }
                else
                {
                    CurrentAIState = AIStates.COMBAT;
                }
                break;

            // Only PASSIVE leaves STAYING_SAFE: after taking damage, or when some target's
            // distance is below PreferredHostileEngangementRange. Other personalities stay.
            case AIStates.STAYING_SAFE:
                if (Personality == Personalities.PASSIVE)
                {
                    bool canReachAnEnemyWithMoveOnly = false;
                    if (BattleCharacter.HasBeenDealtDamage())
                    {
                        canReachAnEnemyWithMoveOnly = true;
                    }
                    else
                    {
                        foreach (BattleCharacterTargetInformation battleCharacterTargetInformation in BattleCharacterTargetInformations)
                        {
                            if (GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacterTargetInformation.BattleCharacter.BattleMapTiles, BattleCharacter.BattleMapTiles, out _) < PreferredHostileEngangementRange)
                            {
                                canReachAnEnemyWithMoveOnly = true;
                                break;
                            }
                        }
                    }


                    if (canReachAnEnemyWithMoveOnly)
                    {
                        CurrentAIState = AIStates.ENGAGING;
                    }
                }

                break;
            // Switches to COMBAT once some skill cast from the current tile would score above zero
            // against an enemy, or against an ally for SUPPORTIVE.
            case AIStates.ENGAGING:
                if (Personality != Personalities.SUPPORTIVE && HasSkillThatCanTargetAnEnemy(BattleCharacter.BattleMapTiles[0], new List<ActiveSkill>(), 0, false))
                {
                    CurrentAIState = AIStates.COMBAT;
                }
                else if (Personality == Personalities.SUPPORTIVE && HasSkillThatCanTargetAnAlly(BattleCharacter.BattleMapTiles[0], new List<ActiveSkill>(), 0, false))
                {
                    CurrentAIState = AIStates.COMBAT;
                }

                break;
            // Drops back to ENGAGING when no target is in reach, even counting movement.
            case AIStates.COMBAT:
                if (!EnemiesInReach(true))
                {
                    CurrentAIState = AIStates.ENGAGING;
                }
                break;
        }



        BattleCharacter.BattleManager.UpdateEnemyStage();
        // Runs after the transitions, so a missing preference overrides whatever state was chosen
        // above with HOLDING.
        FindCurrentTargetPreferemce();
        if (CurrentTargetPreference == null)
        {
            CurrentAIState = AIStates.HOLDING;
        }

        // Set last, so DecideOnNextAction sees complete targets and a settled state.
        PreferencesSet = true;
    }

    /// <summary>
    /// True when some target is not hidden (or the owner can target hidden ones) and is not an
    /// excluded OBJECT, and it is either within hostile influence range by air or, when
    /// withMovement, has an engagement path no longer than MOVEMENT.
    /// </summary>
    private bool EnemiesInReach(bool withMovement)
    {
        bool enemyinReach = false;
        foreach (BattleCharacterTargetInformation battleCharacterTargetInformation in BattleCharacterTargetInformations)
        {
            if (battleCharacterTargetInformation.BattleCharacter.GetHiddenEffect() == null || BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) != null)

            {
                if (!battleCharacterTargetInformation.BattleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) || HasNoPathToNonObjectEnemies())
                {
                    if (GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(BattleCharacter.BattleMapTiles, battleCharacterTargetInformation.BattleCharacter.BattleMapTiles, out _) <= BattleCharacter.CurrentHostileInfluenceRange || (withMovement && battleCharacterTargetInformation.AllEngangementPaths.FirstOrDefault<List<BattleMapTile>>(path => path.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT)) != null))
                    {
                        enemyinReach = true;
                        break;
                    }
                }

            }
        }
        return enemyinReach;
    }
    /// <summary>
    /// Checks allies with an NPCAI in the same group. An ally counts as active through its action
    /// amount combined with its state or hit points, or when its own EnemiesInReach holds. That
    /// check uses the ally's target list from its most recent CheckCurrentState.
    /// </summary>
    private bool AllyInGroupActive(bool withMovement)
    {
        foreach (BattleCharacter ally in BattleCharacter.BattleManager.GetAllies(BattleCharacter, false))
        {
            if (ally.EnemyAI != null && ally.EnemyAI.GroupNumber == GroupNumber)
            {
                if ((ally.GetBaseCharacter().GetActionAmount() > 0 && (ally.EnemyAI.CurrentAIState == AIStates.COMBAT || ally.EnemyAI.CurrentAIState == AIStates.ENGAGING)) || ((ally.GetBaseCharacter().GetActionAmount() < 0 && ally.GetCurrentHitPoints() < ally.GetCurrentBattleStat(BattleStats.HITPOINTS)) || ally.EnemyAI.EnemiesInReach(withMovement)))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Switches a HOLDING_UNTIL_ENGANGED AI to ENGAGING when the given character is not itself,
    /// shares its true character type, and has an NPCAI with the same group number.
    /// </summary>
    public void CheckAllyDeath(BattleCharacter battleCharacter)
    {
        if (CurrentAIState == AIStates.HOLDING_UNTIL_ENGANGED && battleCharacter != BattleCharacter && BattleCharacter.GetBattleCharacterTypeTrue() == battleCharacter.GetBattleCharacterTypeTrue() && battleCharacter.EnemyAI != null && battleCharacter.EnemyAI.GroupNumber == GroupNumber)
        {
            CurrentAIState = AIStates.ENGAGING;
        }
    }
    /// <summary>
    /// Coroutine that fills EnemyActions with scored single actions for the current state, then
    /// sets NextActionDecided. Holding states try only rules marked AlsoUseWhileHolding.
    /// STAYING_SAFE tries every affordable skill plus moves to safer tiles. ENGAGING proposes moves
    /// along the preferred target's paths, the charge, movement and rule skills, and defers risky
    /// tiles. COMBAT tries every affordable skill plus moves to tiles where a skill pays off, with
    /// position-improving moves as a fallback.
    /// </summary>
    public IEnumerator GetPossibleSingleActions()
    {
        float startTime = Time.realtimeSinceStartup;
        float timer = 0;

        var BattleMapTiles = BattleCharacter.BattleMapTiles;
        var BattleManager = BattleCharacter.BattleManager;

        switch (CurrentAIState)
        {
            case AIStates.HOLDING:
            case AIStates.HOLDING_UNTIL_ENGANGED:
                foreach (SkillRule skillRule in SkillRules)
                {
                    if (skillRule.AlsoUseWhileHolding)
                    {
                        // A rule whose skill is not currently usable resolves to null and is
                        // skipped.
                        ActiveSkill activeSkill = GetAllUsableSkills().FirstOrDefault<ActiveSkill>(skill => skill.ID == skillRule.ActiveSkill.ID);
                        if (activeSkill != null && activeSkill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && activeSkill.CanBeUsed(BattleCharacter))
                        {
                            TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                            List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);
                            foreach (BattleMapTile battleMapTile in reachableTiles)
                            {
                                if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, BattleMapTiles, false))
                                {
                                    // Rotatable skills are tried in rotations 0 to 2; others use
                                    // the single rotation facing the tile.
                                    List<int> rotationsToConsider = new List<int>();
                                    if (activeSkill.IsRotatable(BattleCharacter))
                                    {
                                        rotationsToConsider.Add(0);
                                        rotationsToConsider.Add(1);
                                        rotationsToConsider.Add(2);
                                    }
                                    else
                                    {
                                        int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                        rotationsToConsider.Add(rotation);
                                    }

                                    foreach (int rotation in rotationsToConsider)
                                    {
                                        // Scoring checks the first rule for this skill again, so a
                                        // rule-gated action can still score 0 and be dropped
                                        // later.
                                        if (skillRule.RuleFullfilled(this, activeSkill, battleMapTile, rotation))
                                        {
                                            EnemyActions.Add(CreateAndEvaluateAction(activeSkill, new List<BattleMapTile> { battleMapTile }, rotation));
                                        }
                                        timer += Time.realtimeSinceStartup - startTime;
                                        startTime = Time.realtimeSinceStartup;
                                        if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                        {
                                            timer = 0;
                                            yield return new WaitForFixedUpdate();
                                        }
                                    }
                                }
                            }
                        }
                    }


                }
                NextActionDecided = true;
                break;
            case AIStates.STAYING_SAFE:

                //Search through all skills this character may use and look for possible targets within their area that have to be considered
                foreach (ActiveSkill skill in GetAllUsableSkills())
                {
                    if (skill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && skill.CanBeUsed(BattleCharacter))
                    {
                        TargetInformations targetInformations = skill.GetTargetInformations(BattleCharacter);
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);

                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, skill.TagRestrictions, BattleMapTiles, false))
                            {
                                // In this loop, rotatable skills get rotations 0 and 1 only,
                                // unlike the rule loops, which also try 2.
                                if (skill.IsRotatable(BattleCharacter))
                                {
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, 0));
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, 1));
                                }
                                else
                                {
                                    int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, rotation));
                                }
                            }
                        }
                    }

                    timer += Time.realtimeSinceStartup - startTime;
                    startTime = Time.realtimeSinceStartup;
                    if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                    {
                        timer = 0;
                        yield return new WaitForFixedUpdate();
                    }
                }

                // Repositioning is proposed only when the character can move and either cannot
                // delay or has already delayed.
                if (BattleCharacter.IsCanMove() && (!CanDelay || BattleCharacter.HasAlreadyDelayed()))
                {
                    float safetyValueCurrentTile = EvaluatePositionV2(BattleMapTiles[0]);
                    TargetInformations moveTargetInfo = GetMoveTargetInformation();
                    //Step one: Find possible tiles to walk to
                    List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, moveTargetInfo);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile != BattleMapTiles[0] && battleMapTile.CanBeSelected(BattleCharacter, moveTargetInfo, null, BattleMapTiles, true))
                        {


                            List<BattleMapTile> battleMapTilesTo = BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                            // Paths must be non-empty and no longer than MOVEMENT tiles; only
                            // destinations scoring above the current tile's value are added.
                            if (battleMapTilesTo != null && battleMapTilesTo.Count > 0 && battleMapTilesTo.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
                            {
                                float safetyValue = GetSafetyValueOfTile(battleMapTile);
                                if (safetyValue > safetyValueCurrentTile)
                                {
                                    // A null ActiveSkill marks a plain move; SelectedTiles holds
                                    // the whole path, whose last tile EvaluatePath treats as the
                                    // destination.
                                    EnemyActions.Add(new TurnAction
                                    {
                                        ActiveSkill = null,
                                        PointValue = safetyValue,
                                        SkillRotation = 0,
                                        SelectedTiles = battleMapTilesTo
                                    });
                                }

                                timer += Time.realtimeSinceStartup - startTime;
                                startTime = Time.realtimeSinceStartup;
                                if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                {
                                    timer = 0;
                                    yield return new WaitForFixedUpdate();
                                }
                            }
                        }

                    }
                }

                break;
            case AIStates.ENGAGING:
                // Tiles under hostile influence where no skill could follow are kept aside here
                // and used only if no other action scores above zero.
                List<BattleMapTile> deferredTiles = new List<BattleMapTile>();
                if (BattleCharacter.IsCanMove())
                {
                    TargetInformations moveTargetInfo = GetMoveTargetInformation();
                    //Step one: Find possible tiles to walk to
                    List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, moveTargetInfo);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        // Only tiles lying on some engagement path toward the preferred target are
                        // considered.
                        if (battleMapTile != BattleMapTiles[0] && battleMapTile.CanBeSelected(BattleCharacter, moveTargetInfo, null, BattleMapTiles, true) && CurrentTargetPreference.AllEngangementPaths.FirstOrDefault<List<BattleMapTile>>(path => path.Contains(battleMapTile)) != null)
                        {
                            //Tiles within hostile influence where no skill can be used are only considered if nothing else is found
                            if (battleMapTile.GetHostileInfluence(BattleCharacter) > 0 && Personality != Personalities.AGGRESSIVE && Personality != Personalities.SUICIDAL && Personality != Personalities.DUMB && Personality != Personalities.CHARMED && !CanUseASkillInThatSpot(battleMapTile, new List<ActiveSkill>(), 0, true))
                            {
                                deferredTiles.Add(battleMapTile);
                                continue;
                            }

                            List<BattleMapTile> battleMapTilesTo = BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                            // moveTargetInfo.Range equals the MOVEMENT stat, so this is the same
                            // walkability limit as in the other states.
                            if (battleMapTilesTo != null && battleMapTilesTo.Count > 0 && battleMapTilesTo.Count <= moveTargetInfo.Range)
                            {
                                timer += Time.realtimeSinceStartup - startTime;
                                startTime = Time.realtimeSinceStartup;
                                if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                {
                                    timer = 0;
                                    yield return new WaitForFixedUpdate();
                                }
                                // Scored through EvaluateAction: the destination's
                                // EvaluatePositionV2 minus the opportunity-attack penalty.
                                EnemyActions.Add(CreateAndEvaluateAction(null, battleMapTilesTo, 0));
                            }
                        }
                    }
                }

                if (ChargeSkill != null)
                {
                    ActiveSkill chargeSkill = GetAllUsableSkills().FirstOrDefault<ActiveSkill>(skill => skill.ID == ChargeSkill.ID);
                    if (chargeSkill != null && chargeSkill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && chargeSkill.CanBeUsed(BattleCharacter))
                    {
                        TargetInformations targetInformations = chargeSkill.GetTargetInformations(BattleCharacter);
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);
                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, chargeSkill.TagRestrictions, BattleMapTiles, false))
                            {
                                if (chargeSkill.IsRotatable(BattleCharacter))
                                {
                                    EnemyActions.Add(CreateAndEvaluateAction(chargeSkill, new List<BattleMapTile> { battleMapTile }, 0));
                                    EnemyActions.Add(CreateAndEvaluateAction(chargeSkill, new List<BattleMapTile> { battleMapTile }, 1));
                                }
                                else
                                {
                                    int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                    EnemyActions.Add(CreateAndEvaluateAction(chargeSkill, new List<BattleMapTile> { battleMapTile }, rotation));
                                }
                            }

                            timer += Time.realtimeSinceStartup - startTime;
                            startTime = Time.realtimeSinceStartup;
                            if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                            {
                                timer = 0;
                                yield return new WaitForFixedUpdate();
                            }
                        }
                    }
                }

                if (MovementSkill != null)
                {
                    ActiveSkill movementSkill = GetAllUsableSkills().FirstOrDefault<ActiveSkill>(skill => skill.ID == MovementSkill.ID);
                    if (movementSkill != null && movementSkill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && movementSkill.CanBeUsed(BattleCharacter))
                    {
                        TargetInformations targetInformations = movementSkill.GetTargetInformations(BattleCharacter);
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);
                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, movementSkill.TagRestrictions, BattleMapTiles, false))
                            {
                                if (movementSkill.IsRotatable(BattleCharacter))
                                {
                                    EnemyActions.Add(CreateAndEvaluateAction(movementSkill, new List<BattleMapTile> { battleMapTile }, 0));
                                    EnemyActions.Add(CreateAndEvaluateAction(movementSkill, new List<BattleMapTile> { battleMapTile }, 1));
                                }
                                else
                                {
                                    int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                    TurnAction movementAction = CreateAndEvaluateAction(movementSkill, new List<BattleMapTile> { battleMapTile }, rotation);
                                    // Only this non-rotatable branch halves the score; rotatable
                                    // movement-skill actions keep their full value.
                                    movementAction.PointValue *= 0.5f;
                                    EnemyActions.Add(movementAction);
                                }
                            }

                            timer += Time.realtimeSinceStartup - startTime;
                            startTime = Time.realtimeSinceStartup;
                            if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                            {
                                timer = 0;
                                yield return new WaitForFixedUpdate();
                            }
                        }
                    }
                }

                foreach (SkillRule skillRule in SkillRules)
                {

                    // A rule whose skill is not among the usable skills resolves to null and is
                    // skipped.
                    ActiveSkill activeSkill = GetAllUsableSkills().FirstOrDefault<ActiveSkill>(skill => skill.ID == skillRule.ActiveSkill.ID);
                    if (activeSkill != null && activeSkill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && activeSkill.CanBeUsed(BattleCharacter))
                    {
                        TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);
                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, BattleMapTiles, false))
                            {
                                List<int> rotationsToConsider = new List<int>();
                                if (activeSkill.IsRotatable(BattleCharacter))
                                {
                                    rotationsToConsider.Add(0);
                                    rotationsToConsider.Add(1);
                                    rotationsToConsider.Add(2);
                                }
                                else
                                {
                                    int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                    rotationsToConsider.Add(rotation);
                                }

                                foreach (int rotation in rotationsToConsider)
                                {
                                    if (skillRule.RuleFullfilled(this, activeSkill, battleMapTile, rotation))
                                    {
                                        EnemyActions.Add(CreateAndEvaluateAction(activeSkill, new List<BattleMapTile> { battleMapTile }, rotation));
                                    }
                                    timer += Time.realtimeSinceStartup - startTime;
                                    startTime = Time.realtimeSinceStartup;
                                    if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                    {
                                        timer = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }
                        }
                    }


                }

                // Pruned before the fallback check, so only actions scoring above zero keep the
                // deferred tiles unused.
                EnemyActions.RemoveAll((TurnAction a) => a.PointValue <= 0);
                if (EnemyActions.Count == 0)
                {
                    foreach (BattleMapTile battleMapTile in deferredTiles)
                    {
                        List<BattleMapTile> battleMapTilesTo = BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                        if (battleMapTilesTo != null && battleMapTilesTo.Count > 0 && battleMapTilesTo.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
                        {
                            // Deferred moves are scored like normal moves once nothing else
                            // remains.
                            EnemyActions.Add(CreateAndEvaluateAction(null, battleMapTilesTo, 0));

                            timer += Time.realtimeSinceStartup - startTime;
                            startTime = Time.realtimeSinceStartup;
                            if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                            {
                                timer = 0;
                                yield return new WaitForFixedUpdate();
                            }
                        }
                    }
                }
                break;
            case AIStates.COMBAT:
                //Search through all skills this character may use and look for possible targets within their area that have to be considered
                foreach (ActiveSkill skill in GetAllUsableSkills())
                {
                    if (skill.GetActionCost(BattleCharacter) <= BattleCharacter.GetCurrentActionPool() && skill.CanBeUsed(BattleCharacter))
                    {
                        TargetInformations targetInformations = skill.GetTargetInformations(BattleCharacter);
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, targetInformations);

                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, skill.TagRestrictions, BattleMapTiles, false))
                            {
                                if (skill.IsRotatable(BattleCharacter))
                                {
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, 0));
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, 1));
                                }
                                else
                                {
                                    int rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleMapTiles, battleMapTile);
                                    EnemyActions.Add(CreateAndEvaluateAction(skill, new List<BattleMapTile> { battleMapTile }, rotation));
                                }
                            }

                            timer += Time.realtimeSinceStartup - startTime;
                            startTime = Time.realtimeSinceStartup;
                            if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                            {
                                timer = 0;
                                yield return new WaitForFixedUpdate();
                            }


                        }
                    }



                }

                // DUMB characters never reposition in COMBAT before using skills.
                if (BattleCharacter.IsCanMove() && Personality != Personalities.DUMB)
                {


                    TargetInformations moveTargetInfo = GetMoveTargetInformation();
                    //Step one: Find possible tiles to walk to
                    List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, moveTargetInfo);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile != BattleMapTiles[0] && battleMapTile.CanBeSelected(BattleCharacter, moveTargetInfo, null, BattleMapTiles, true))
                        {
                            // Measured from the current tiles, so the same escape risk applies to
                            // every destination. The product is the chance that no opportunity
                            // attack hits: two attackers at 30% give 0.7 × 0.7 = 0.49, which is
                            // below 0.6, so the tile is skipped. Taunted characters skip this
                            // check.
                            List<BattleCharacter> surrCharacters = BattleCharacter.GetSurroundingEnemies(true, BattleCharacter.BattleMapTiles);
                            if (surrCharacters.Count > 0 && BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED) == null)
                            {
                                float hitChance = 1f;
                                foreach (BattleCharacter battleCharacter in surrCharacters)
                                {
                                    if (battleCharacter.CanUseAttackOfOpportunityAgainstTarget(BattleCharacter))
                                    {
                                        hitChance *= 1 - battleCharacter.GetAttackOfOpportunityHitChance(BattleCharacter) / 100f;
                                    }
                                }
                                if (hitChance < 0.6)
                                {
                                    continue;
                                }
                            }

                            // COWARDLY moves only to tiles at least as safe as the current one and
                            // with no non-allied character around them.
                            if (Personality == Personalities.COWARDLY && GetSafetyValueOfTile(battleMapTile) < GetSafetyValueOfTile(BattleCharacter.BattleMapTiles[0]))
                            {
                                continue;
                            }

                            if (Personality == Personalities.COWARDLY)
                            {
                                bool tileHasSurroundingEnemies = false;
                                foreach (BattleCharacter battleCharacter in battleMapTile.GetSurroundingBattleCharacters())
                                {
                                    if (!BattleCharacter.BattleManager.AreAllies(battleCharacter, BattleCharacter))
                                    {
                                        tileHasSurroundingEnemies = true;
                                    }
                                }
                                if(tileHasSurroundingEnemies)
                                {
                                    continue;
                                }
                            }
                            // GetMaxSkillValueInThatSpot reports through these shared fields, so
                            // both are reset before each start and the loop waits for completion
                            // before trying the next tile.
                            MaxSkillValueInThatSpotDone = false;
                            MaxSkillValueInThatSpot = 0;
                            BattleCharacter.BattleManager.StartCoroutine(GetMaxSkillValueInThatSpot(battleMapTile, new List<ActiveSkill>(), 0, true));

                            while (!MaxSkillValueInThatSpotDone)
                            {
                                yield return new WaitForFixedUpdate();
                            }
                            // A move counts only if some skill would score from there. Its score
                            // is twice the best skill value, plus the tile's safety for COWARDLY.
                            if (MaxSkillValueInThatSpot > 0)
                            {

                                List<BattleMapTile> battleMapTilesTo = BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                                if (battleMapTilesTo != null && battleMapTilesTo.Count > 0 && battleMapTilesTo.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
                                {
                                    float points = MaxSkillValueInThatSpot * 2;

                                    if (Personality == Personalities.COWARDLY)
                                    {
                                        points += GetSafetyValueOfTile(battleMapTile);
                                    }
                                    EnemyActions.Add(new TurnAction
                                    {
                                        ActiveSkill = null,
                                        SelectedTiles = battleMapTilesTo,
                                        PointValue = points,
                                        SkillRotation = 0
                                    });

                                    timer += Time.realtimeSinceStartup - startTime;
                                    startTime = Time.realtimeSinceStartup;
                                    if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                    {
                                        timer = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }
                        }

                    }
                }

                EnemyActions.RemoveAll((TurnAction a) => a.PointValue <= 0);
                // Fallback when nothing scored: moves that end within hostile influence range of
                // the preferred target and improve EvaluatePositionV2 over the current tile,
                // allowed only when the chance of escaping all opportunity attacks is at least
                // 0.6.
                if (EnemyActions.Count == 0 && BattleCharacter.IsCanMove())
                {
                    float hitChance = 1f;
                    List<BattleCharacter> surroundingEnemies = BattleCharacter.GetSurroundingEnemies(true, BattleCharacter.BattleMapTiles);
                    foreach (BattleCharacter battleCharacter in surroundingEnemies)
                    {
                        if (battleCharacter.CanUseAttackOfOpportunityAgainstTarget(BattleCharacter))
                        {
                            hitChance *= 1 - battleCharacter.GetAttackOfOpportunityHitChance(BattleCharacter) / 100f;
                        }
                    }

                    if (hitChance >= 0.6)
                    {
                        float positionValueCurrentTile = EvaluatePositionV2(BattleMapTiles[0]);
                        TargetInformations moveTargetInfo = GetMoveTargetInformation();
                        List<BattleMapTile> reachableTiles = UtilityClass.GetReachableTiles(BattleCharacter, BattleMapTiles, moveTargetInfo);
                        foreach (BattleMapTile battleMapTile in reachableTiles)
                        {
                            if (battleMapTile != BattleMapTiles[0] && battleMapTile.CanBeSelected(BattleCharacter, moveTargetInfo, null, BattleMapTiles, true) && GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(CurrentTargetPreference.BattleCharacter.BattleMapTiles, GetRelatedTilesForCharacterSize(BattleCharacter.Size, battleMapTile), out _) <= BattleCharacter.CurrentHostileInfluenceRange)
                            {
                                List<BattleMapTile> battleMapTilesTo = BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                                if (battleMapTilesTo != null && battleMapTilesTo.Count > 0 && battleMapTilesTo.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
                                {
                                    float positionValue = EvaluatePositionV2(battleMapTile);
                                    if (positionValue > positionValueCurrentTile)
                                    {
                                        EnemyActions.Add(new TurnAction
                                        {
                                            ActiveSkill = null,
                                            PointValue = positionValue,
                                            SkillRotation = 0,
                                            SelectedTiles = battleMapTilesTo
                                        });
                                    }

                                    timer += Time.realtimeSinceStartup - startTime;
                                    startTime = Time.realtimeSinceStartup;
                                    if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                    {
                                        timer = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }
                        }
                    }
                }
                break;
        }

        // Reached after every state branch, so DecideOnNextAction's wait always ends once this
        // coroutine finishes.
        NextActionDecided = true;
    }

    /// <summary>
    /// Manhattan distance from the tile to the nearest tile of the group, together with the offset
    /// (tile minus group tile) of that nearest one. An empty group gives int.MaxValue and a zero
    /// vector. Tile (3,1) against {(0,0),(2,2)} gives distances 4 and 2, so the result is 2 with
    /// the vector (1,-1).
    /// </summary>
    public int GetClosestAirDistanceBetweenGroupOfTilesToASingleTile(BattleMapTile battleMapTile, List<BattleMapTile> battleMapTiles, out Vector2Int smallestDistanceVector)
    {
        int smallestDistance = int.MaxValue;
        smallestDistanceVector = new Vector2Int();
        foreach (BattleMapTile selectedTile in battleMapTiles)
        {
            var distanceVector = battleMapTile.Location - selectedTile.Location;
            int distance = Mathf.Abs(distanceVector.x) + Mathf.Abs(distanceVector.y);
            if (distance < smallestDistance)
            {
                smallestDistance = distance;
                smallestDistanceVector = distanceVector;
            }
        }
        return smallestDistance;
    }

    /// <summary>
    /// The action is built first because EvaluateAction reads its skill, tiles and rotation.
    /// </summary>
    public TurnAction CreateAndEvaluateAction(ActiveSkill activeSkill, List<BattleMapTile> selectedTiles, int rotation)
    {
        TurnAction turnActionToConsider = new()
        {
            ActiveSkill = activeSkill,
            SelectedTiles = selectedTiles,
            SkillRotation = rotation
        };
        turnActionToConsider.PointValue = EvaluateAction(turnActionToConsider);
        return turnActionToConsider;
    }

    /// <summary>
    /// Unity calls OnValidate in the editor when the asset changes; this logs an error for a
    /// COWARDLY AI whose preferred hostile range is 1 or less.
    /// </summary>
    private void OnValidate()
    {
        if(Personality == Personalities.COWARDLY && PreferredHostileEngangementRange <= 1)
        {
            Debug.LogError(name + ":Check AI", this);
        }
    }

    /// <summary>
    /// Moves (null skill) score the destination's EvaluatePositionV2 minus a penalty for
    /// opportunity attacks from enemies around the current tiles. Skills score twice the sum of
    /// EvaluateSkillAgainstTarget over every tile the skill affects from the first selected tile
    /// and rotation.
    /// </summary>
    public float EvaluateAction(TurnAction action)
    {

        float points = 0;


        if (action.ActiveSkill == null)
        {
            float moveAIValue = EvaluatePath(action.SelectedTiles);
            float penalty = 0;
            //penalty
            List<BattleCharacter> inRangeEnemies = BattleCharacter.GetSurroundingEnemies(true, BattleCharacter.BattleMapTiles);

            if (inRangeEnemies.Count > 0)
            {
                float hitChance = 1f;
                foreach (BattleCharacter battleCharacter in inRangeEnemies)
                {
                    if (battleCharacter.CanUseAttackOfOpportunityAgainstTarget(BattleCharacter))
                    {
                        hitChance *= 1 - battleCharacter.GetAttackOfOpportunityHitChance(BattleCharacter) / 100f;
                    }
                }
                // Returns 0 when the chance of escaping all opportunity attacks falls below 0.6.
                // Otherwise the penalty is twice the chance of being hit: one attacker at 25%
                // gives 0.75, so the penalty is 0.5.
                if (hitChance < 0.6)
                {
                    return 0;
                }

                penalty = 2 * (1 - hitChance);
            }

            float weight = 1;

            points += (moveAIValue - penalty) * weight;


        }
        else
        {


            TargetInformations targetInformations = action.ActiveSkill.GetTargetInformations(BattleCharacter);
            // The shape is resolved from the owner's current tiles, with the current first tile as
            // the future tile, so skills are valued as cast without moving.
            List<BattleMapTile> relatedTargets = UtilityClass.getRelatedTargets(BattleCharacter.Size, BattleCharacter.BattleMapTiles, targetInformations, action.SelectedTiles[0], action.SkillRotation);
            List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(BattleCharacter, targetInformations, relatedTargets, action.ActiveSkill.TagRestrictions);
            float weight = 2;
            foreach (BattleMapTile battleMapTile in affectedTiles)
            {
                points += EvaluateSkillAgainstTarget(action.ActiveSkill, battleMapTile, BattleCharacter.BattleMapTiles[0], action.SkillRotation) * weight;
            }
        }


        return points;
    }

    /// <summary>
    /// Simulates standing on targetTile. For each usable, non-ignored skill that is affordable with
    /// additionalPointsToConsider extra cost, it checks tiles reachable from the size-expanded
    /// targetTile and each rotation. The skill is added once per tile and rotation whose affected
    /// tiles score above zero, so the list can hold the same skill several times. movement is
    /// passed negated to GetCurrentActionPool.
    /// </summary>
    public List<ActiveSkill> SkillsThatCanBeUsedInThatSpot(BattleMapTile targetTile, List<ActiveSkill> skillsToIgnore, int additionalPointsToConsider, bool movement)
    {

        List<BattleMapTile> targetTiles = GetRelatedTilesForCharacterSize(BattleCharacter.Size, targetTile);
        List<ActiveSkill> activeSkillsPossible = new List<ActiveSkill>();
        foreach (ActiveSkill activeSkill in GetAllUsableSkills())
        {
            if (!skillsToIgnore.Contains(activeSkill))
            {
                // A 2-cost skill with 1 additional point needs an action pool of at least 3.
                if ((activeSkill.GetActionCost(BattleCharacter) + additionalPointsToConsider) <= BattleCharacter.GetCurrentActionPool(!movement) && activeSkill.CanBeUsed(BattleCharacter))
                {
                    TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                    // Only ranged skills with a positive range gain the standing tile's
                    // ExtendedRange.
                    if (targetInformations.Range > 0 && activeSkill.TargetRangeType == ActiveSkill.TargetRangeTypes.RANGED)
                    {
                        targetInformations.Range += targetTile.ExtendedRange;
                    }
                    List<BattleMapTile> reachableTiles = GetReachableTiles(BattleCharacter, targetTiles, targetInformations);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, targetTiles, false))
                        {
                            // Rotatable skills are checked in all three rotations 0 to 2; others
                            // face the selected tile.
                            int nrRotations = 1;
                            if (activeSkill.IsRotatable(BattleCharacter))
                            {
                                nrRotations = 3;
                            }
                            for (int j = 0; j < nrRotations; j++)
                            {
                                int rotation = j;
                                if (nrRotations == 1)
                                {
                                    rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleCharacter.BattleMapTiles, battleMapTile);
                                }
                                List<BattleMapTile> relatedTargets = UtilityClass.getRelatedTargets(BattleCharacter.Size, BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation);
                                List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(BattleCharacter, targetInformations, relatedTargets, activeSkill.TagRestrictions);
                                float points = 0;
                                foreach (BattleMapTile battleMapTileToConsider in affectedTiles)
                                {
                                    points += EvaluateSkillAgainstTarget(activeSkill, battleMapTileToConsider, targetTile, rotation);

                                }
                                if (points > 0)
                                {
                                    activeSkillsPossible.Add(activeSkill);
                                }
                            }

                        }
                    }
                }
            }
        }

        return activeSkillsPossible;
    }

    /// <summary>
    /// Same search as SkillsThatCanBeUsedInThatSpot, but it sums only over affected tiles whose
    /// occupant AreAllies pairs with the owner. It stops after the first skill that scores above
    /// zero.
    /// </summary>
    public bool HasSkillThatCanTargetAnAlly(BattleMapTile targetTile, List<ActiveSkill> skillsToIgnore, int additionalPointsToConsider, bool movement)
    {

        List<BattleMapTile> targetTiles = GetRelatedTilesForCharacterSize(BattleCharacter.Size, targetTile);
        List<ActiveSkill> activeSkillsPossible = new List<ActiveSkill>();
        foreach (ActiveSkill activeSkill in GetAllUsableSkills())
        {
            if (!skillsToIgnore.Contains(activeSkill))
            {
                if ((activeSkill.GetActionCost(BattleCharacter) + additionalPointsToConsider) <= BattleCharacter.GetCurrentActionPool(!movement) && activeSkill.CanBeUsed(BattleCharacter))
                {
                    TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                    if (targetInformations.Range > 0 && activeSkill.TargetRangeType == ActiveSkill.TargetRangeTypes.RANGED)
                    {
                        targetInformations.Range += targetTile.ExtendedRange;
                    }
                    List<BattleMapTile> reachableTiles = GetReachableTiles(BattleCharacter, targetTiles, targetInformations);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, targetTiles, false))
                        {
                            int nrRotations = 1;
                            if (activeSkill.IsRotatable(BattleCharacter))
                            {
                                nrRotations = 3;
                            }
                            for (int j = 0; j < nrRotations; j++)
                            {
                                int rotation = j;
                                if (nrRotations == 1)
                                {
                                    rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleCharacter.BattleMapTiles, battleMapTile);
                                }
                                List<BattleMapTile> relatedTargets = UtilityClass.getRelatedTargets(BattleCharacter.Size, BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation);
                                List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(BattleCharacter, targetInformations, relatedTargets, activeSkill.TagRestrictions);
                                float points = 0;
                                foreach (BattleMapTile battleMapTileToConsider in affectedTiles)
                                {
                                    if (battleMapTileToConsider.GetBattleCharacter() != null && BattleCharacter.BattleManager.AreAllies(battleMapTileToConsider.GetBattleCharacter(), BattleCharacter))
                                    {
                                        points += EvaluateSkillAgainstTarget(activeSkill, battleMapTileToConsider, targetTile, rotation);
                                    }

                                }
                                if (points > 0)
                                {
                                    activeSkillsPossible.Add(activeSkill);
                                }
                            }

                        }
                    }
                    if (activeSkillsPossible.Count > 0)
                    {
                        break;
                    }
                }
            }
        }

        return activeSkillsPossible.Count > 0;
    }

    /// <summary>
    /// Enemy counterpart of the ally search: only non-allied occupants add to the score, and the
    /// first skill that scores above zero ends the search.
    /// </summary>
    public bool HasSkillThatCanTargetAnEnemy(BattleMapTile targetTile, List<ActiveSkill> skillsToIgnore, int additionalPointsToConsider, bool movement)
    {

        List<BattleMapTile> targetTiles = GetRelatedTilesForCharacterSize(BattleCharacter.Size, targetTile);
        List<ActiveSkill> activeSkillsPossible = new List<ActiveSkill>();
        foreach (ActiveSkill activeSkill in GetAllUsableSkills())
        {
            if (!skillsToIgnore.Contains(activeSkill))
            {
                if ((activeSkill.GetActionCost(BattleCharacter) + additionalPointsToConsider) <= BattleCharacter.GetCurrentActionPool(!movement) && activeSkill.CanBeUsed(BattleCharacter))
                {
                    TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                    if (targetInformations.Range > 0 && activeSkill.TargetRangeType == ActiveSkill.TargetRangeTypes.RANGED)
                    {
                        targetInformations.Range += targetTile.ExtendedRange;
                    }
                    List<BattleMapTile> reachableTiles = GetReachableTiles(BattleCharacter, targetTiles, targetInformations);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, targetTiles, false))
                        {
                            int nrRotations = 1;
                            if (activeSkill.IsRotatable(BattleCharacter))
                            {
                                nrRotations = 3;
                            }
                            for (int j = 0; j < nrRotations; j++)
                            {
                                int rotation = j;
                                if (nrRotations == 1)
                                {
                                    rotation = UtilityClass.GetRotationBetweenTwoTargets(BattleCharacter.BattleMapTiles, battleMapTile);
                                }
                                List<BattleMapTile> relatedTargets = UtilityClass.getRelatedTargets(BattleCharacter.Size, BattleCharacter.BattleMapTiles, targetInformations, battleMapTile, rotation);
                                List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(BattleCharacter, targetInformations, relatedTargets, activeSkill.TagRestrictions);
                                float points = 0;
                                foreach (BattleMapTile battleMapTileToConsider in affectedTiles)
                                {
                                    if (battleMapTileToConsider.GetBattleCharacter() != null && !BattleCharacter.BattleManager.AreAllies(battleMapTileToConsider.GetBattleCharacter(), BattleCharacter))
                                    {
                                        points += EvaluateSkillAgainstTarget(activeSkill, battleMapTileToConsider, targetTile, rotation);
                                    }

                                }
                                if (points > 0)
                                {
                                    activeSkillsPossible.Add(activeSkill);
                                }
                            }

                        }
                    }
                    if (activeSkillsPossible.Count > 0)
                    {
                        break;
                    }
                }
            }
        }

        return activeSkillsPossible.Count > 0;
    }

    /// <summary>
    /// Result slots of GetMaxSkillValueInThatSpot; the caller resets both before starting it and
    /// waits on the flag.
    /// </summary>
    private bool MaxSkillValueInThatSpotDone;
    private float MaxSkillValueInThatSpot;
    /// <summary>
    /// Coroutine version of the spot search that records the highest total for any single tile and
    /// rotation. Unlike the synchronous variants, it resolves rotation and skill shape from the
    /// tiles the character would occupy on targetTile, and it yields whenever the AISpeed budget is
    /// used up. The result never drops below the value the caller set, 0 in the COMBAT loop.
    /// </summary>
    public IEnumerator GetMaxSkillValueInThatSpot(BattleMapTile targetTile, List<ActiveSkill> skillsToIgnore, int additionalPointsToConsider, bool movement)
    {
        List<BattleMapTile> targetTiles = GetRelatedTilesForCharacterSize(BattleCharacter.Size, targetTile);
        float startTime = Time.realtimeSinceStartup;
        float timer = 0;
        List<ActiveSkill> skillsToConsider = GetAllUsableSkills();
        foreach (ActiveSkill activeSkill in skillsToConsider)
        {
            if (!skillsToIgnore.Contains(activeSkill))
            {
                if ((activeSkill.GetActionCost(BattleCharacter) + additionalPointsToConsider) <= BattleCharacter.GetCurrentActionPool(!movement) && activeSkill.CanBeUsed(BattleCharacter))
                {
                    TargetInformations targetInformations = activeSkill.GetTargetInformations(BattleCharacter);
                    if (targetInformations.Range > 0 && activeSkill.TargetRangeType == ActiveSkill.TargetRangeTypes.RANGED)
                    {
                        targetInformations.Range += targetTile.ExtendedRange;
                    }
                    List<BattleMapTile> reachableTiles = GetReachableTiles(BattleCharacter, targetTiles, targetInformations);
                    foreach (BattleMapTile battleMapTile in reachableTiles)
                    {
                        if (battleMapTile.CanBeSelected(BattleCharacter, targetInformations, activeSkill.TagRestrictions, targetTiles, false))
                        {
                            int nrRotations = 1;
                            if (activeSkill.IsRotatable(BattleCharacter))
                            {
                                nrRotations = 3;
                            }
                            for (int j = 0; j < nrRotations; j++)
                            {
                                int rotation = j;
                                if (nrRotations == 1)
                                {
                                    rotation = UtilityClass.GetRotationBetweenTwoTargets(targetTiles, battleMapTile);
                                }
                                List<BattleMapTile> relatedTargets = UtilityClass.getRelatedTargets(BattleCharacter.Size, targetTiles, targetInformations, battleMapTile, rotation);
                                List<BattleMapTile> affectedTiles = UtilityClass.GetAffectedTiles(BattleCharacter, targetInformations, relatedTargets, activeSkill.TagRestrictions);
                                float points = 0;
                                foreach (BattleMapTile battleMapTileToConsider in affectedTiles)
                                {
                                    points += EvaluateSkillAgainstTarget(activeSkill, battleMapTileToConsider, targetTile, rotation);
                                    timer += Time.realtimeSinceStartup - startTime;
                                    startTime = Time.realtimeSinceStartup;
                                    if (timer >= BattleCharacter.BattleManager.GlobalDatabase.AISpeed)
                                    {
                                        timer = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                                if (points > MaxSkillValueInThatSpot)
                                {
                                    MaxSkillValueInThatSpot = points;
                                }
                            }

                        }
                    }
                }
            }



        }
        MaxSkillValueInThatSpotDone = true;
    }


    /// <summary>
    /// True if at least one skill, tile and rotation from that spot would score above zero.
    /// </summary>
    private bool CanUseASkillInThatSpot(BattleMapTile targetTile, List<ActiveSkill> skillsToIgnore, int additionalPointsToConsider, bool movement)
    {
        return SkillsThatCanBeUsedInThatSpot(targetTile, skillsToIgnore, additionalPointsToConsider, movement).Count > 0;
    }



    /// <summary>
    /// Returns the shortest engagement path to the preferred target that contains the tile, the
    /// first on ties, or null. Requires CurrentTargetPreference to be set.
    /// </summary>
    private List<BattleMapTile> GetShortestEngagementPathThisTileBelongTo(BattleMapTile battleMapTile)
    {
        var allEngangementPath = CurrentTargetPreference.AllEngangementPaths.Where(path => path.Contains(battleMapTile)).ToList();

        List<BattleMapTile> shortesPath = null;
        foreach (List<BattleMapTile> path in allEngangementPath)
        {
            if (shortesPath == null || shortesPath.Count > path.Count)
            {
                shortesPath = path;
            }
        }
        return shortesPath;
    }
    /// <summary>
    /// Only the final tile matters; the route itself is not scored. An empty path scores 0.
    /// </summary>
    public float EvaluatePath(List<BattleMapTile> battleMapTiles)
    {

        if (battleMapTiles.Count == 0)
        {
            return 0;
        }
        BattleMapTile battleMapTile = battleMapTiles[battleMapTiles.Count - 1];
        return EvaluatePositionV2(battleMapTile);
    }

    /// <summary>
    /// Weighted average of up to four terms for standing on a tile: engagement with the preferred
    /// target (alpha), support reach (beta), closeness to the safest tile for DEFENSIVE and
    /// COWARDLY (zeta), and tile safety (gamma). Terms turned off by a negative influence range or
    /// by personality get weight 0, and the sum is divided by the total weight.
    /// </summary>
    public float EvaluatePositionV2(BattleMapTile battleMapTile)
    {
        BattleManagerV2 battleManager = BattleCharacter.BattleManager;
        float points = 0;
        float supportPoints = 0;
        float passivePoints = 0;

        float alpha = 1;
        float beta = 1;
        float gamma = 1;
        float zeta = 0;

        // COWARDLY rates a tile 0 whenever TileHasSurroundingEnemies reports enemies there.
        if (Personality == Personalities.COWARDLY && TileHasSurroundingEnemies(battleMapTile, BattleCharacter))
        {
            return 0;
        }

        if (BattleCharacter.CurrentHostileInfluenceRange >= 0)
        {
            if ((Personality != Personalities.PROTECTOR || !HasProtectionTarget()))
            {
                // Dereferences CurrentTargetPreference; DecideOnNextAction starts the action
                // search only when it is set.
                int distanceToEngage = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(CurrentTargetPreference.BattleCharacter.BattleMapTiles, GetRelatedTilesForCharacterSize(BattleCharacter.Size, battleMapTile), out _);

                float engangePoints;
                // In range scores 1. Otherwise the score is 1 over the distance, which becomes the
                // steps left along the shortest engagement path through this tile: index 2 of a
                // 6-tile path gives 6 - 2 = 4, so 0.25.
                if (distanceToEngage <= BattleCharacter.CurrentHostileInfluenceRange + battleMapTile.ExtendedRange)
                {

                    engangePoints = 1;
                }
                else
                {

                    List<BattleMapTile> battleMapTiles = GetShortestEngagementPathThisTileBelongTo(battleMapTile);
                    if (battleMapTiles != null)
                    {

                        if (battleMapTiles.Count > battleMapTile.ExtendedRange)
                        {
                            distanceToEngage = battleMapTiles.Count - battleMapTiles.IndexOf(battleMapTile);
                        }

                    }
                    engangePoints = (1 / (float)distanceToEngage);
                }
                points += engangePoints;
            }

            else
            {
                alpha = 0;
            }
        }
        else
        {
            alpha = 0;
        }

        if (BattleCharacter.CurrentSupportInfluenceRange >= 0)
        {

            // Protectors and escorts measure walking range to the protection target. Within
            // support range scores 1, otherwise 1 / (range - support range + 1): range 5 with
            // support range 2 gives 1/4.
            if ((Personality == Personalities.PROTECTOR || Personality == Personalities.ESCORT) && HasProtectionTarget())
            {

                List<BattleMapTile> path = battleManager.FindPathBetween(BattleCharacter, battleMapTile, ProtectionTarget.BattleMapTiles[0], BattleCharacter.GetBattleCharactersTheyCanPassThrough(true), true);
                int range = int.MaxValue;
                if (path != null)
                {
                    range = path.Count - 1;
                }

                if (range <= BattleCharacter.CurrentSupportInfluenceRange + battleMapTile.ExtendedRange)
                {

                    supportPoints += 1;
                }
                else
                {
                    supportPoints += 1f / (range - BattleCharacter.CurrentSupportInfluenceRange + 1);
                }
            }
            else
            {

                foreach (BattleCharacter battleCharacter in battleManager.GetAllies(BattleCharacter, false))
                {
                    List<BattleMapTile> path = battleManager.FindPathBetween(BattleCharacter, battleMapTile, battleCharacter.BattleMapTiles[0], BattleCharacter.GetBattleCharactersTheyCanPassThrough(true), true);
                    int range = int.MaxValue;
                    if (path != null)
                    {
                        range = path.Count - 1;
                    }
                    if (range <= BattleCharacter.CurrentSupportInfluenceRange + battleMapTile.ExtendedRange)
                    {
                        //support skill range: close
                        supportPoints += 1;
                    }
                    else
                    {
                        supportPoints += 1f / (range - BattleCharacter.CurrentSupportInfluenceRange + 1);
                    }

                }
                supportPoints /= battleManager.GetAllies(BattleCharacter, true).Count;
            }
        }
        else
        {
            beta = 0;
        }

        if (Personality == Personalities.DEFENSIVE || Personality == Personalities.COWARDLY)
        {
            int distance;

            // Path length to the safest tile, or Manhattan distance when no path exists. Distance
            // 0 scores 1, otherwise the score is 1 over the distance.
            List<BattleMapTile> path = battleManager.FindPathBetween(BattleCharacter, battleMapTile, SafestConsideredTile, BattleCharacter.GetBattleCharactersTheyCanPassThrough(true), true);
            if (path != null)
            {
                distance = path.Count;

            }
            else
            {
                distance = GetClosestAirDistanceBetweenGroupOfTilesToASingleTile(SafestConsideredTile, new List<BattleMapTile> { battleMapTile }, out _);
            }
            if (distance > 0)
            {
                passivePoints = 1f / distance;
            }
            else
            {
                passivePoints = 1;
            }
            zeta = 1;
            if (Personality == Personalities.COWARDLY)
            {
                zeta = 5;
            }
        }

        // Safety is ignored for AGGRESSIVE, SUICIDAL, DUMB and CHARMED.
        if (Personality == Personalities.AGGRESSIVE || Personality == Personalities.SUICIDAL || Personality == Personalities.DUMB || Personality == Personalities.CHARMED)
        {
            gamma = 0;
        }


        float value = 0;
        // With every term active, COWARDLY weighs 1 + 1 + 1 + 5 = 8, so safety counts for one
        // eighth and closeness to the safest tile for five eighths.
        if ((alpha + beta + gamma + zeta) > 0)
        { value = 1f / (beta + alpha + gamma + zeta); }
        return ((points * alpha + supportPoints * beta + passivePoints * zeta + GetSafetyValueOfTile(battleMapTile) * gamma)) * value;
    }


    /// <summary>
    /// Scores a jump or teleport destination. It returns 0 when the character could simply walk
    /// there this turn (a path within MOVEMENT through allies), so such skills earn nothing over
    /// walking. Otherwise it blends engagement with the preferred target, support reach to allies
    /// and an influence term.
    /// </summary>
    public float EvaluatePositionChangeEffect(BattleMapTile battleMapTile)
    {

        //Until Jump is defined better, here is a list of positions you should not want to jump to, so we return 0
        if (BattleCharacter.IsCanMove())
        {
            List<BattleMapTile> jumppath = BattleCharacter.BattleManager.FindPathBetween(BattleCharacter, BattleCharacter.BattleMapTiles[0], battleMapTile, BattleCharacter.BattleManager.GetAllies(BattleCharacter, true));
            if (jumppath != null && jumppath.Count <= BattleCharacter.GetCurrentBattleStat(BattleStats.MOVEMENT))
            {
                return 0;
            }
        }
        BattleManagerV2 battleManager = BattleCharacter.BattleManager;
        float points = 0;
        float engagementPoints = 0;
        float supportPoints = 0;


        float alpha = 1;
        float beta = 1;
        float gamma = 1;
        float zeta = 1;

        if (BattleCharacter.CurrentHostileInfluenceRange >= 0)
        {

            int distanceToEngage = int.MaxValue;
            float engangePoints;
            // Without a preference the distance stays int.MaxValue, and engagement scores close to
            // zero.
            if (CurrentTargetPreference != null)
            {

                distanceToEngage = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(CurrentTargetPreference.BattleCharacter.BattleMapTiles, GetRelatedTilesForCharacterSize(BattleCharacter.Size, battleMapTile), out _);

                if (distanceToEngage > BattleCharacter.CurrentHostileInfluenceRange + battleMapTile.ExtendedRange)
                {

                    List<BattleMapTile> battleMapTiles = GetShortestEngagementPathThisTileBelongTo(battleMapTile);
                    if (battleMapTiles != null)
                    {
                        // Off-range tiles on an engagement path use the path length minus one plus
                        // the hostile range.
                        distanceToEngage = battleMapTiles.Count - 1;
                        distanceToEngage += BattleCharacter.CurrentHostileInfluenceRange;
                    }

                }

            }
            if (distanceToEngage <= BattleCharacter.CurrentHostileInfluenceRange + battleMapTile.ExtendedRange)

            {
                engangePoints = 1;
            }
            else
            {
                engangePoints = (1 / (float)distanceToEngage);
            }
            engagementPoints += engangePoints;
        }
        else
        {
            alpha = 0;
        }

        if (BattleCharacter.CurrentSupportInfluenceRange >= 0)
        {
            int supportLevel = 1;
            foreach (BattleCharacter battleCharacter in battleManager.GetAllies(BattleCharacter, false))
            {
                List<BattleMapTile> path = battleManager.FindPathBetween(BattleCharacter, battleMapTile, battleCharacter.BattleMapTiles[0], BattleCharacter.GetBattleCharactersTheyCanPassThrough(true));
                int range = int.MaxValue;
                if (path != null)
                {
                    range = path.Count - 1;
                }
                if (range <= BattleCharacter.CurrentSupportInfluenceRange + battleMapTile.ExtendedRange)
                {
                    //support skill range: close
                    points += 1 / Mathf.Pow(supportLevel, 2);
                    supportLevel++;
                }
                else
                {
                    supportPoints += 1f / (range - BattleCharacter.CurrentSupportInfluenceRange + 1);
                }

            }
            supportPoints /= battleManager.GetAllies(BattleCharacter, true).Count;
        }
        else
        {
            beta = 0;
        }

        // The influence term starts at 1, loses the tile's hostile influence (and is 0 for
        // AGGRESSIVE, SUICIDAL, DUMB and CHARMED), gains allied influence for DEFENSIVE, and is
        // weighted by zeta: 0.2 for COWARDLY, 0.01 otherwise.
        zeta = 0.01f;
        if (Personality == Personalities.COWARDLY)
        {
            zeta = 0.2f;
        }
        if (Personality != Personalities.AGGRESSIVE && Personality != Personalities.SUICIDAL && Personality != Personalities.DUMB && Personality != Personalities.CHARMED)
        {
            gamma -= battleMapTile.GetHostileInfluence(BattleCharacter);
        }
        else
        {
            gamma = 0;
        }
        if (Personality == Personalities.DEFENSIVE)
        {
            gamma += battleMapTile.GetAlliesInfluence(BattleCharacter);
        }


        float value = 0;
        // Normalised by alpha + beta + zeta; the influence term enters only through its zeta
        // weight.
        if ((alpha + beta + zeta) > 0)
        { value = 1f / (beta + alpha + zeta); }
        points = (engagementPoints * alpha + supportPoints * beta + gamma * zeta) * value;

        return points;
    }


    /// <summary>
    /// With an empty cache, GetSafestBattleMapTile first fills it with every tile the character can
    /// occupy. If the cache already holds some entries, only those are returned, safest first.
    /// </summary>
    public IOrderedEnumerable<KeyValuePair<BattleMapTile, float>> GetCachedSafetyValues()
    {
        if (CachedSafetyValues.Count <= 0)
        {
            SafestConsideredTile = GetSafestBattleMapTile();
        }
        return CachedSafetyValues.OrderByDescending(entry => entry.Value);
    }
    /// <summary>
    /// Returns the safety value of a certain tile
    /// </summary>
    /// <param name="battleMapTile"></param>
    /// <returns></returns>
    public float GetSafetyValueOfTile(BattleMapTile battleMapTile)
    {
        float points;
        // Memoised per tile until the next CheckCurrentState. The value is 1 + (hostile × gamma +
        // danger × epsilon + height share × iota) / (gamma + epsilon). Hostile influence lowers it
        // (five-fold plus allied influence for DEFENSIVE), danger lowers it with weight 1 (0.001
        // for reckless personalities), and height relative to MaxVisibleHeight raises it slightly.
        if (CachedSafetyValues.TryGetValue(battleMapTile, out points)) return points;
        float alpha = 1;
        float beta = 0;
        float gamma = 0.01f;
        if (Personality == Personalities.COWARDLY || Personality == Personalities.DEFENSIVE)
        {
            gamma = 0.2f;
        }



        beta -= battleMapTile.GetHostileInfluence(BattleCharacter);
        if (Personality == Personalities.DEFENSIVE)
        {
            beta *= 5;
            beta += battleMapTile.GetAlliesInfluence(BattleCharacter);
        }

        float delta = -battleMapTile.GetDangerValue(BattleCharacter);
        float epsilon = 1;
        if (Personality == Personalities.AGGRESSIVE || Personality == Personalities.SUICIDAL || Personality == Personalities.DUMB || Personality == Personalities.CHARMED)
        {
            epsilon = 0.001f;
        }

        float tetha = 0;
        float iota = 0.25f;
        if (Personality == Personalities.AGGRESSIVE || Personality == Personalities.SUICIDAL || Personality == Personalities.DUMB || Personality == Personalities.CHARMED)
        {
            iota = 0.001f;
        }

        // Maps whose MaxVisibleHeight is 0 or less get no height term.
        if(BattleCharacter.BattleManager.BattleMap.MaxVisibleHeight > 0)
        {
            tetha = (float)battleMapTile.Height / (float)BattleCharacter.BattleManager.BattleMap.MaxVisibleHeight;
        }

        float value = 0;
        if ((gamma + epsilon) > 0)
        { value = 1f / (epsilon + gamma); }
        // For a plain AI with hostile influence 2, danger 0.5 and height 2 of 4: (-2 × 0.01 - 0.5
        // + 0.5 × 0.25) / 1.01 ≈ -0.391, so the value is about 0.609.
        points = alpha + (beta * gamma + delta * epsilon + tetha * iota) * value;
        // Add throws on a duplicate key, but cached tiles already returned at the TryGetValue
        // above.
        CachedSafetyValues.Add(battleMapTile, points);

        return points;
    }


    /// <summary>
    /// Scores casting activeSkill at target while standing on futureTile with the given rotation.
    /// It applies the flags of the first matching SkillRule, then sums capped lethality plus half
    /// of disruption and half of support from EvaluateEffectOfSkill over the skill's effects, and
    /// over its self effects unless IgnoreSelfEffect is set. Bonuses apply for hunt targets, the
    /// taunter and the envy target. Early returns and the randomised branch are not memoised.
    /// </summary>
    public float EvaluateSkillAgainstTarget(ActiveSkill activeSkill, BattleMapTile target, BattleMapTile futureTile, int rotation)
    {
        // The key is plain string concatenation, such as the ID followed by "(3, 4)(1, 1)2".
        if (CachedSkillEvaluations.TryGetValue(activeSkill.ID + target.Location.ToString() + futureTile.Location.ToString() + rotation.ToString(), out CachedSkillEvaluationStruct cachedEvaluation))
        {
            return cachedEvaluation.Points;
        }

        if (target.GetBattleCharacter() != null)
        {
            // OBJECT targets while a non-object target has a path, and hidden characters other
            // than the owner unless it can target hidden ones, are worth 0.
            if ((target.GetBattleCharacter().GetBaseCharacter().HasTag(BaseCharacter.Tags.OBJECT) && !HasNoPathToNonObjectEnemies()) || (target.GetBattleCharacter().GetHiddenEffect() != null && target.GetBattleCharacter() != BattleCharacter && BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.CAN_TARGET_HIDDEN) == null))
            {
                return 0;
            }
        }

        BattleManagerV2 battleManager = BattleCharacter.BattleManager;
        float points = 0;
        float lethalityOfSkill = 0;
        float disruptionOfSkill = 0;
        float supportValueOfSkill = 0;


        var statusEffect = BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED);

        // Under TAUNTED, empty tiles and everyone except the taunter are worth 0.
        if (statusEffect != null)
        {
            if (target.GetBattleCharacter() == null || target.GetBattleCharacter() != statusEffect.GetSource())
            {
                return 0;
            }
        }

        if (target.GetBattleCharacter() != null)
        {

            // COMPANION characters get +5 against a target marked HUNT_TARGET.
            if (BattleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.COMPANION))
            {
                if (target.GetBattleCharacter().GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.HUNT_TARGET) != null)
                {
                    points += 5;
                }
            }
        }

        bool ignoreSelfEffect = false;

        SkillRule skillRule = SkillRules.FirstOrDefault<SkillRule>(rule => rule.ActiveSkill.ID == activeSkill.ID);

        if (skillRule != null)
        {

            ignoreSelfEffect = skillRule.IgnoreSelfEffect;



            // A fulfilled non-restraining rule sets the points to 5. An unfulfilled rule returns 0
            // only when OnlyUseIfConditionFullfilled is set.
            if (skillRule.SkillConditions.Count > 0)
            {
                if (skillRule.RuleFullfilled(this, activeSkill, target, rotation))
                {
                    if (!skillRule.IsRestrainingRule)
                    {
                        points = 5;
                    }
                }
                else if (skillRule.OnlyUseIfConditionFullfilled)
                {
                    return 0;
                }
            }

            // Returns 0 unless some other usable skill still scores from target once this skill is
            // excluded and its cost is reserved.
            if (skillRule.OnlyUseIfOtherSkillsCouldBeUsedAfterwards)
            {
                if (!CanUseASkillInThatSpot(target, new List<ActiveSkill> { activeSkill }, activeSkill.GetActionCost(BattleCharacter), !BattleCharacter.IsCanMove()))
                {
                    return 0;

                }
            }
            // Adds 0 to 4 to any earlier bonus without evaluating effects; integer Random.Range
            // excludes its upper bound.
            if (skillRule.RandomizeTarget)
            {

                points += UnityEngine.Random.Range(0, 5);


                return points;
            }

        }


        foreach (BaseEffect activeSkillEffect in activeSkill.GetSkillEffects(BattleCharacter))
        {
            EvaluateEffectOfSkill(activeSkill, activeSkillEffect, target, ref lethalityOfSkill, ref disruptionOfSkill, ref supportValueOfSkill, futureTile, false);
        }
        if (!ignoreSelfEffect)
        {
            foreach (BaseEffect activeSkillEffect in activeSkill.GetSkillEffectsExecuteOnSelf(BattleCharacter))
            {
                EvaluateEffectOfSkill(activeSkill, activeSkillEffect, target, ref lethalityOfSkill, ref disruptionOfSkill, ref supportValueOfSkill, futureTile, true);
            }
        }

        // Each component is capped at 1 before weighting, so the effect part is at most 2;
        // components have no lower cap. Lethality 1.3, disruption 0.4 and support 0 give 1 + 0.2 =
        // 1.2.
        if (lethalityOfSkill > 1)
        {
            lethalityOfSkill = 1;
        }
        if (disruptionOfSkill > 1)
        {
            disruptionOfSkill = 1;
        }
        if (supportValueOfSkill > 1)
        {
            supportValueOfSkill = 1;
        }
        points += lethalityOfSkill + disruptionOfSkill * 0.5f + supportValueOfSkill * 0.5f;

        // Adds 10 for the taunter and 5 for the envy target when the skill has positive lethality.
        if (target.GetBattleCharacter() != null)
        {
            var tauntEffect = BattleCharacter.GetSimpleStatusEffect(SimpleStatusEffect.SimpleStatusEffectTypes.TAUNTED);
            if (tauntEffect != null)
            {
                if (tauntEffect.GetSource() == target.GetBattleCharacter())
                {

                    points += 10;

                }
            }
        }
        if (BattleCharacter.GetEnvyTarget() != null && target.GetBattleCharacter() == BattleCharacter.GetEnvyTarget())
        {
            if (lethalityOfSkill > 0)
            {
                points += 5;
            }
        }
        CachedSkillEvaluationStruct cachedSkillEvaluationStruct = new CachedSkillEvaluationStruct();
        cachedSkillEvaluationStruct.SetValues(activeSkill, target, futureTile, rotation, points);
        CachedSkillEvaluations.Add(activeSkill.ID + target.Location.ToString() + futureTile.Location.ToString() + rotation.ToString(), cachedSkillEvaluationStruct);
        return points;

    }
    /// <summary>
    /// Adds one effect's expected impact to the three running totals, branching on the exact
    /// runtime type of baseEffect, so types not named here add nothing. The affected character is
    /// the owner for self effects and the tile's occupant otherwise. A trigger multiplier sets the
    /// sign, usually positive for harming enemies or helping allies and negative for the reverse.
    /// Position changes recurse into their end-of-move effects.
    /// </summary>
    private void EvaluateEffectOfSkill(ActiveSkill activeSkill, BaseEffect baseEffect, BattleMapTile target, ref float lethalityOfSkill, ref float disruptionOfSkill, ref float supportValueOfSkill, BattleMapTile futureTile, bool self)
    {
        BattleManagerV2 battleManager = BattleCharacter.BattleManager;
        float weight = 2;
        float negativeTrigger = -1;
        BattleCharacter battleCharacter = null;
        if (self)
        {
            battleCharacter = BattleCharacter;
        }
        else
        {
            battleCharacter = target.GetBattleCharacter();
        }

        if (baseEffect.GetType() == typeof(DamageEffect) || baseEffect.GetType() == typeof(SlayEffect) || baseEffect.GetType() == typeof(LifestealEffect))
        {
            DamageEffect damageEffect = baseEffect as DamageEffect;
            if (battleCharacter != null)
            {
                // Damage weighs 2 against non-allies and -1 against allies; a SUICIDAL owner
                // hitting itself weighs 0.
                float triggerMultiplier = weight;
                if (battleManager.AreAllies(BattleCharacter, battleCharacter))
                {
                    triggerMultiplier = negativeTrigger;
                }
                if (Personality == Personalities.SUICIDAL && BattleCharacter == battleCharacter)
                {
                    triggerMultiplier = 0;
                }
                bool collided = false;
                // Expected damage: damage with the HIGHEST variance times the hit chance from the
                // tiles the owner would occupy on futureTile.
                float damage = calculateDamage(BattleCharacter, battleCharacter, new List<Damage> { damageEffect.Damage }, 1, GetDamageMultiplier(BattleCharacter, battleCharacter, activeSkill), ref collided, DamageVariances.HIGHEST) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true) / 100f);

                // Share of current HP removed: 30 expected damage against 40 HP gives 0.75.
                // Overkill is capped at 1.
                float lethalityPoints = 1 - (((battleCharacter.GetCurrentHitPoints()) - (damage)) / battleCharacter.GetCurrentHitPoints());
                if (lethalityPoints == 0)
                {
                    lethalityPoints = 0.00001f; //So even the last bit of lethality is counted, not the cleanest solution, but its not a big deal. The issue is a lethal final blow followed up by a counterhit, which would kill the AI.
                }
                if (lethalityPoints > 1)
                {
                    lethalityPoints = 1;
                }

                lethalityOfSkill += lethalityPoints * triggerMultiplier;

                if (baseEffect.GetType() == typeof(LifestealEffect))
                {
                    LifestealEffect skillLifestealEffect = baseEffect as LifestealEffect;
                    int possibleHeal = Mathf.RoundToInt(damage * skillLifestealEffect.LifestealPercentage);
                    if (possibleHeal + BattleCharacter.GetCurrentHitPoints() > BattleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS))
                    {
                        possibleHeal = BattleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS) - BattleCharacter.GetCurrentHitPoints();
                    }
                    float actualHeal = (float)possibleHeal / (float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS);
                    actualHeal += 1 - (((float)battleCharacter.GetCurrentHitPoints()) / ((float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS)));
                    if (actualHeal > 1)
                    {
                        actualHeal = 1;
                    }
                    supportValueOfSkill += actualHeal * triggerMultiplier;
                }
            }
        }
        else if (baseEffect.GetType() == typeof(RestoreEffect))
        {
            RestoreEffect restoreEffect = baseEffect as RestoreEffect;
            if (battleCharacter != null)
            {
                // Heals count +1 on allies and -2 on non-allies, with the sign flipped for undead
                // unless IgnoreUndead is set.
                float triggerMultiplier = 1;
                if (!battleManager.AreAllies(BattleCharacter, battleCharacter))
                {
                    triggerMultiplier = -2;
                }
                if (!restoreEffect.IgnoreUndead && battleCharacter.GetBaseCharacter().HasTag(BaseCharacter.Tags.UNDEAD))
                {
                    triggerMultiplier *= -1;
                }
                // The value is the healed share of max HP (limited to the missing HP) plus the
                // target's missing share, capped at 1. A target at 40 of 100 HP healed for 30
                // gives 0.3 + 0.6 = 0.9.
                int possibleHeal = CalculateRestoration(BattleCharacter.GetCurrentBattleStat(BattleStats.MAGICAL_DAMAGE), restoreEffect.Restoration, battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS), BattleCharacter.GetCurrentHealMultiplier(battleCharacter), DamageVariances.HIGHEST);
                if (possibleHeal + battleCharacter.GetCurrentHitPoints() > battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS))
                {
                    possibleHeal = battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS) - battleCharacter.GetCurrentHitPoints();
                }
                float actualHeal = (float)possibleHeal / (float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS);
                actualHeal += 1 - (((float)battleCharacter.GetCurrentHitPoints()) / ((float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS)));
                if (actualHeal > 1)
                {
                    actualHeal = 1;
                }
                supportValueOfSkill += actualHeal * triggerMultiplier;

            }
        }
        else if (baseEffect.GetType() == typeof(BarrierEffect))
        {
            if (battleCharacter != null)
            {
                BarrierEffect barrierEffect = baseEffect as BarrierEffect;
                float triggerMultiplier = 1;
                if (!battleManager.AreAllies(BattleCharacter, battleCharacter))
                {
                    triggerMultiplier = -2;
                }
                int battleCharacterMaxHealth = battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS);

                float barrierMission = (1-(((float)battleCharacter.GetCurrentHitPoints()) / (float)battleCharacterMaxHealth));
                if(barrierMission > 0)
                {
                    barrierMission += (float)barrierEffect.BaseAmount / (float)battleCharacterMaxHealth;
                }
                barrierMission += 1 - (((float)battleCharacter.GetCurrentHitPoints()) / ((float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS)));
                if (barrierMission > 1)
                {
                    barrierMission = 1;
                }
                supportValueOfSkill += barrierMission * triggerMultiplier;

            }
        }
        else if (baseEffect.GetType() == typeof(ExecutionEffect))
        {
            // Adds 1 only if effects evaluated earlier already pushed lethality to 1, so the
            // execution effect's place in the effect list matters.
            if (lethalityOfSkill >= 1)
            {
                lethalityOfSkill += 1;
            }
        }
        else
        {
            //Evaluate other effects
            if (baseEffect.GetType() == typeof(DebuffEffect))
            {
                if (battleCharacter != null)
                {
                    DebuffEffect debuffEffect = baseEffect as DebuffEffect;
                    float triggerMultiplier = 1;
                    if (battleManager.AreAllies(BattleCharacter, battleCharacter))
                    {
                        triggerMultiplier = negativeTrigger;
                    }
                    // Each stat debuff adds 0.2 plus the current stat divided by a level-based
                    // reference, with the ratio clamped to 0 to 0.8. ACCURACY 25 at level 5 uses 5
                    // + 10 = 15; the ratio 1.67 clamps to 0.8, giving 1.0 times the sign.
                    foreach (StatusEffect statusEffect in debuffEffect.StatusEffects)
                    {
                        switch (statusEffect.GetStatusEffectType())
                        {
                            case StatusEffect.StatusEffectTypes.BUFF:
                                StatusEffectBuff statusEffectBuff = statusEffect as StatusEffectBuff;
                                if (statusEffectBuff.Debuff)
                                {
                                    int currentStat = battleCharacter.GetCurrentBattleStat(statusEffectBuff.AffectedStat);
                                    float savedDebuffChanceFromEnemy;
                                    switch (statusEffectBuff.AffectedStat)
                                    {
                                        case BattleStats.ACCURACY:
                                            savedDebuffChanceFromEnemy = 5 + 2 * battleCharacter.GetBaseCharacter().GetLevel();
                                            break;

                                        case BattleStats.CRITCHANCE:
                                            savedDebuffChanceFromEnemy = 3 + battleCharacter.GetBaseCharacter().GetLevel();
                                            break;
                                        case BattleStats.PHYSICAL_DAMAGE:
                                        case BattleStats.MAGICAL_DAMAGE:
                                            savedDebuffChanceFromEnemy = 5 + 2 * battleCharacter.GetBaseCharacter().GetLevel();
                                            break;

                                        case BattleStats.MOVEMENT:
                                            savedDebuffChanceFromEnemy = 5;
                                            break;

                                        case BattleStats.PHYSICAL_RESISTANCE:
                                            savedDebuffChanceFromEnemy = 10 + 10 * battleCharacter.GetBaseCharacter().GetLevel();
                                            break;

                                        default:
                                            savedDebuffChanceFromEnemy = 1 + 5 * battleCharacter.GetBaseCharacter().GetLevel();
                                            break;

                                    }
                                    float disDivider = (float)currentStat / savedDebuffChanceFromEnemy;

                                    if (disDivider > 0.8)
                                    {
                                        disDivider = 0.8f;
                                    }
                                    else if (disDivider < 0)
                                    {
                                        disDivider = 0;
                                    }
                                    disruptionOfSkill += (0.2f + disDivider) * triggerMultiplier;
                                }

                                break;
                            case StatusEffect.StatusEffectTypes.DOT:

                                // Instantiate works on a copy, so SetSource does not alter the
                                // skill's own status effect. Expected damage is stacks × duration
                                // × debuff chance × hit chance, and lethality is 1 minus (current
                                // - damage) / max HP: 20 damage on a target at 50 of 100 gives
                                // 0.7.
                                StatusEffectDot statusEffectDot = (UnityEngine.Object.Instantiate(statusEffect) as StatusEffectDot);
                                statusEffectDot.SetSource(BattleCharacter);
                                int damageTaken = Mathf.RoundToInt(statusEffectDot.GetStackAmount() * statusEffectDot.GetDuration() * (battleCharacter.GetDebuffChance(statusEffectDot) / 100f) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true) / 100f));
                                float actualDamage = (1 - (((float)battleCharacter.GetCurrentHitPoints()) - ((float)damageTaken)) / (float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS)) * triggerMultiplier;
                                lethalityOfSkill += actualDamage;


                                break;
                            case StatusEffect.StatusEffectTypes.SIMPLE:

                                SimpleStatusEffect simpleStatusEffect = (UnityEngine.Object.Instantiate(statusEffect) as SimpleStatusEffect);

                                // Simple effects are scored only if the target lacks that type or
                                // the effect stacks.
                                if (battleCharacter.GetSimpleStatusEffect(simpleStatusEffect.SimpleStatusEffectType) == null || simpleStatusEffect.IsStackable())
                                {
                                    simpleStatusEffect.SetSource(BattleCharacter);
                                    switch (simpleStatusEffect.SimpleStatusEffectType)
                                    {

                                        case SimpleStatusEffect.SimpleStatusEffectTypes.BLIND:
                                            if (battleCharacter.CurrentHostileInfluenceRange > 1)
                                            {
                                                disruptionOfSkill = (2) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true)/100f) * triggerMultiplier;
                                            }
                                            else
                                            {
                                                disruptionOfSkill = (1) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true)/100f) * triggerMultiplier;
                                            }

                                            break;

                                        case SimpleStatusEffect.SimpleStatusEffectTypes.EXPOSED:
                                            // Compares the target's better of BLOCK and DODGE with
                                            // the rounded average ACCURACY of the owner's side.
                                            // Each 50 points of surplus is worth 1, and the result
                                            // is floored at 0 after the sign: defense 60 against
                                            // accuracy 35 gives 0.5.
                                            int enemyDefense = 0;

                                            int enemyBlock = battleCharacter.GetCurrentBattleStat(BattleStats.BLOCK);
                                            int enemyDodge = battleCharacter.GetCurrentBattleStat(BattleStats.DODGE);
                                            if (enemyBlock > enemyDodge)
                                            {
                                                enemyDefense = enemyBlock;
                                            }
                                            else
                                            {
                                                enemyDefense = enemyDodge;
                                            }

                                            int ownAccuracy = 0;
                                            int groupMemberAmount = 0;

                                            foreach (BattleCharacter ally in BattleCharacter.BattleManager.GetAllies(BattleCharacter, true))
                                            {
                                                groupMemberAmount++;
                                                ownAccuracy += ally.GetCurrentBattleStat(BattleStats.ACCURACY);

                                            }

                                            if (groupMemberAmount > 0)
                                            {
                                                ownAccuracy = (Mathf.RoundToInt(((float)ownAccuracy / (float)groupMemberAmount)));
                                            }

                                            float exposedFormulaScore = ((enemyDefense - ownAccuracy) / 50f) * triggerMultiplier;
                                            if (exposedFormulaScore < 0)
                                            {
                                                exposedFormulaScore = 0;
                                            }
                                            disruptionOfSkill += exposedFormulaScore;
                                            break;
                                        case SimpleStatusEffect.SimpleStatusEffectTypes.SLEEP:
                                            // Sleep adds a fixed 0.5, signed by the trigger
                                            // multiplier.
                                            disruptionOfSkill += 0.5f * triggerMultiplier;
                                            break;


                                        default:
                                            // Other simple effects add debuff chance times hit
                                            // chance, both as fractions, signed.
                                            disruptionOfSkill += (battleCharacter.GetDebuffChance(simpleStatusEffect) / 100f) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true)/100f) * triggerMultiplier;
                                            break;

                                    }
                                }
                                break;

                        }
                    }
                }
            }
            else if (baseEffect.GetType() == typeof(BuffEffect))
            {
                if (battleCharacter != null)
                {
                    BuffEffect buffEffect = baseEffect as BuffEffect;
                    float triggerMultiplier = 1;
                    if (!battleManager.AreAllies(BattleCharacter, battleCharacter))
                    {
                        triggerMultiplier = negativeTrigger;
                    }
                    foreach (StatusEffect statusEffect in buffEffect.StatusEffects)
                    {
                        switch (statusEffect.GetStatusEffectType())
                        {
                            case StatusEffect.StatusEffectTypes.BUFF:

                                StatusEffectBuff statusEffectBuff = statusEffect as StatusEffectBuff;
                                // Stat buffs count only on engaged characters. The value is the
                                // new stat over the current stat: 20 with +5 and +10% gives (20 +
                                // 5 + 2) / 20 = 1.35 before the sign.
                                if (!statusEffectBuff.Debuff && battleCharacter.IsEnganged())
                                {
                                    int currentStat = battleCharacter.GetCurrentBattleStat(statusEffectBuff.AffectedStat);
                                    supportValueOfSkill += (((float)currentStat + (statusEffectBuff.BuffAmount + statusEffectBuff.BuffPercentile / 100f * (currentStat))) / ((float)currentStat)) * triggerMultiplier;
                                }
                                break;
                            case StatusEffect.StatusEffectTypes.REGENERATION:
                                RegenerationEffect regenerationEffect = statusEffect as RegenerationEffect;
                                int missingHP = battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS) - battleCharacter.GetCurrentHitPoints();
                                int possibleHeal = CalculateRestoration(BattleCharacter.GetCurrentBattleStat(BattleStats.MAGICAL_DAMAGE), regenerationEffect.Restoration, battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS), BattleCharacter.GetCurrentHealMultiplier(BattleCharacter), DamageVariances.HIGHEST);

                                if (possibleHeal > missingHP)
                                {
                                    possibleHeal = missingHP;
                                }
                                supportValueOfSkill = (float)possibleHeal / (float)battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS) * triggerMultiplier;
                                break;
                            case StatusEffect.StatusEffectTypes.SIMPLE:
                                SimpleStatusEffect simpleStatusEffect = (UnityEngine.Object.Instantiate(statusEffect) as SimpleStatusEffect);
                                if (battleCharacter.GetSimpleStatusEffect(simpleStatusEffect.SimpleStatusEffectType) != null && !simpleStatusEffect.IsStackable())
                                {
                                    supportValueOfSkill -= 2;
                                    //For example, Hidden cannot be applied twice. Applying again to the same target will not change anything but cost action points - we want them to use other buffs.

                                }
                                else
                                {
                                    switch (simpleStatusEffect.SimpleStatusEffectType)
                                    {
                                        case SimpleStatusEffect.SimpleStatusEffectTypes.HIDDEN:
                                            //Only Handling Hostile cases for now, otherwise we just dont look into that. handled in rule

                                            if (triggerMultiplier == negativeTrigger)
                                            {
                                                supportValueOfSkill = battleCharacter.BattleMapTiles[0].GetHostileInfluence(BattleCharacter);
                                            }
                                            break;
                                        // Extended range adds 0.1 per stack.
                                        case SimpleStatusEffect.SimpleStatusEffectTypes.EXTENDED_RANGE:
                                            supportValueOfSkill += 0.1f * simpleStatusEffect.GetStackAmount(battleCharacter);
                                            break;



                                    }
                                }
                                break;


                        }
                    }
                }
            }
            else if (baseEffect.GetType() == typeof(PositionChangeEffect))
            {

                PositionChangeEffect positionChangeEffect = baseEffect as PositionChangeEffect;
                switch (positionChangeEffect.PositionChangeType)
                {
                    // Pulling a character whose distance is more than 1 adds 0.5 to disruption and
                    // 0.5 to support.
                    case PositionChangeEffect.PositionChangeTypes.PULL_TOWARDS_CASTER:
                        //Check if not already in range
                        if (battleCharacter != null)
                        {
                            if (GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacter.BattleMapTiles, BattleCharacter.BattleMapTiles, out _) > 1)
                            {
                                disruptionOfSkill += 0.5f;
                                supportValueOfSkill += 0.5f;
                            }
                        }
                        break;
                    case PositionChangeEffect.PositionChangeTypes.TARGETED_TELEPORT:
                    case PositionChangeEffect.PositionChangeTypes.TARGETED_JUMP:
                        //if not the target itself, check if target is as a tile to jump to better than the Current
                        if (futureTile != target)
                        {
                            supportValueOfSkill += EvaluatePositionChangeEffect(target);
                        }
                        break;
                    case PositionChangeEffect.PositionChangeTypes.KIDNAP:
                        if (target.GetBattleCharacter() != null)
                        {
                            disruptionOfSkill += BattleCharacterTargetInformations[0].SkillImpact;
                        }
                        break;
                    // Traces the straight line from the owner's first tile toward the target and
                    // values the tile where it stops, unless that is futureTile.
                    case PositionChangeEffect.PositionChangeTypes.TARGETED_STRAIGHT:

                        int range = 0;
                        BattleMap.Directions direction = BattleMap.Directions.BOTTOM;
                        bool collided = false;
                        int distance = 0;
                        UtilityClass.GetRangeAndDirectionBetweenTwoTiles(target, BattleCharacter.BattleMapTiles, out range, out direction);
                        BattleMapTile finalTargetTile = UtilityClass.GetStraightPathUntilGoalOrInterrupted(BattleCharacter, BattleCharacter.BattleMapTiles[0], range, direction, out collided, out _, out _, out _, out distance);

                        if (finalTargetTile != futureTile)
                        {
                            supportValueOfSkill += EvaluatePositionChangeEffect(finalTargetTile);
                        }
                        break;
                }
                // End-of-move effects are evaluated recursively with the same target, future tile
                // and self flag.
                foreach (BaseEffect triggeredEffect in positionChangeEffect.EffectsToTriggerInTheEnd)
                {
                    EvaluateEffectOfSkill(activeSkill, triggeredEffect, target, ref lethalityOfSkill, ref disruptionOfSkill, ref supportValueOfSkill, futureTile, self);
                }
            }
            else if (baseEffect.GetType() == typeof(SummonEffect))
            {
                // Values a summon by how well the summoned unit's AI could reach its preferred
                // ranges from the target tile. For hostile reach, each enemy counts 1 within
                // range, or 1 over the excess squared beyond it, averaged over enemies: range 2
                // and distance 5 give 1/9. Support reach to allies is scored similarly, and the
                // two parts are averaged when both apply.
                SummonEffect summonEffect = baseEffect as SummonEffect;

                float enemyGroupWorth = 0;
                float enemyGroupWeight = 0;

                //Only consider stats and stuff in the influence rating if its not JUST an additional target
                if (summonEffect.Enemy.AI.PreferredHostileEngangementRange > 0)
                {
                    enemyGroupWeight = 1;
                    List<BattleCharacter> allies = battleManager.GetAllies(BattleCharacter, false);
                    foreach (BattleCharacter enemy in battleManager.GetEnemies(BattleCharacter))
                    {
                        List<BattleCharacter> battleCharactersToIgnore = new List<BattleCharacter>();
                        battleCharactersToIgnore.AddRange(allies);
                        battleCharactersToIgnore.Add(enemy);

                        int distance = 0;
                        List<BattleMapTile> path = null;
                        // Units without movement, or without a found path, fall back to air
                        // distance from the summon's size footprint on the target tile.
                        if (summonEffect.Enemy.GetBattleStat(BattleStats.MOVEMENT) > 0)
                        {
                            path = battleManager.FindPathBetween(null, summonEffect.Enemy.Size, target, summonEffect.Enemy.GetBattleStat(BattleStats.MOVEMENT), enemy.BattleMapTiles[0], battleCharactersToIgnore, summonEffect.Enemy.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FLYER) != null);
                        }
                        if (path == null)
                        {
                            distance = GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(enemy.BattleMapTiles, GetRelatedTilesForCharacterSize(summonEffect.Enemy.Size, target), out _); //assuming it cant walk AT ALL
                        }
                        else
                        {
                            distance = path.Count;
                        }

                        if (distance <= summonEffect.Enemy.AI.PreferredHostileEngangementRange)
                        {
                            enemyGroupWorth += 1;
                        }
                        else
                        {
                            enemyGroupWorth += 1 / (float)System.Math.Pow((distance - summonEffect.Enemy.AI.PreferredHostileEngangementRange), 2);
                        }
                    }
                    enemyGroupWorth /= battleManager.GetEnemies(BattleCharacter).Count();
                }
                float enemySupportGroupWorth = 0;
                float enemySupportGroupWeight = 0;
                if (summonEffect.Enemy.AI.PreferredSupportEngangementRange > 0)
                {
                    enemySupportGroupWeight = 1;
                    List<BattleCharacter> battleCharactersToIgnore = BattleCharacter.GetBattleCharactersTheyCanPassThrough(false);
                    foreach (BattleCharacter ally in battleManager.GetAllies(BattleCharacter, true))
                    {
                        int movement = summonEffect.Enemy.GetBattleStat(BattleStats.MOVEMENT);
                        List<BattleMapTile> path = null;
                        if (movement > 0)
                        {
                             path = battleManager.FindPathBetween(null, summonEffect.Enemy.Size, target, summonEffect.Enemy.GetBattleStat(BattleStats.MOVEMENT), ally.BattleMapTiles[0], battleCharactersToIgnore, summonEffect.Enemy.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FLYER) != null);
                        }

                        if (path != null)
                        {
                            if (path.Count <= summonEffect.Enemy.AI.PreferredSupportEngangementRange)
                            {
                                enemySupportGroupWorth++;
                            }
                            else
                            {
                                enemySupportGroupWorth += 1 / (float)System.Math.Pow((path.Count - summonEffect.Enemy.AI.PreferredHostileEngangementRange), 2);
                            }
                        }


                    }
                    enemySupportGroupWorth /= battleManager.GetAllies(BattleCharacter, true).Count();
                }
                if (enemyGroupWeight + enemySupportGroupWeight > 0)
                {
                    supportValueOfSkill += ((enemySupportGroupWorth * enemySupportGroupWeight) + (enemyGroupWorth * enemyGroupWeight)) / (enemyGroupWeight + enemySupportGroupWeight);
                }


            }
            else if (baseEffect.GetType() == typeof(SpecialEffect))
            {
                SpecialEffect specialEffect = baseEffect as SpecialEffect;
                if (specialEffect.SpecialEffectType == SpecialEffect.SpecialEffectTypes.HELL_SEEKERS)
                {
                    TargetInformations targetInfos = activeSkill.GetTargetInformations(BattleCharacter);
                    if (battleCharacter != null)
                    {
                        List<BattleMapTile> battleMapTiles = GetAffectedTiles(BattleCharacter, targetInfos, getRelatedTargets(BattleCharacter.Size, BattleCharacter.BattleMapTiles, targetInfos, target, 0), activeSkill.TagRestrictions);
                        if (battleMapTiles.Count > 0)
                        {

                            float triggerMultiplier = 1;
                            bool collided = false;
                            if (battleManager.AreAllies(BattleCharacter, battleCharacter))
                            {
                                triggerMultiplier = negativeTrigger;
                            }
                            if (Personality != Personalities.SUICIDAL && BattleCharacter == battleCharacter)
                            {
                                triggerMultiplier = 0;
                            }
                            // Expected damage is tripled and split evenly over the affected tiles,
                            // so three affected tiles get one full hit's worth each.
                            float damage = calculateDamage(BattleCharacter, battleCharacter, new List<Damage> { specialEffect.SpecialEffectDamageEffect.Damage }, 1, GetDamageMultiplier(BattleCharacter, battleCharacter, activeSkill), ref collided, DamageVariances.HIGHEST) * (battleCharacter.GetHitChance(BattleCharacter, GetRelatedTilesForCharacterSize(BattleCharacter.Size, futureTile), activeSkill, true) / 100f) * 3f / battleMapTiles.Count;
                            float actualLethality = 1 - (((battleCharacter.GetCurrentHitPoints()) - (damage)) / battleCharacter.GetCurrentBattleStat(BattleStats.HITPOINTS));
                            lethalityOfSkill += actualLethality * triggerMultiplier;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns all equipped active skills, except when CHARMED. A charmed AI expands
    /// multiple-choice skills into their choices and keeps only skills whose selection type is ALLY
    /// or ENEMY.
    /// </summary>
    public List<ActiveSkill> GetAllUsableSkills()
    {
        if (Personality != Personalities.CHARMED)
        {
            return BattleCharacter.GetAllActiveEquippedSkills();
        }
        List<ActiveSkill> usableSkills = new List<ActiveSkill>();
        foreach (ActiveSkill activeSkill in BattleCharacter.GetAllActiveEquippedSkills())
        {
            List<ActiveSkill> skillsToCheck = new List<ActiveSkill>();
            if (activeSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                ActiveSkillMultipleChoice multipleChoiceSkill = activeSkill as ActiveSkillMultipleChoice;
                skillsToCheck.AddRange(multipleChoiceSkill.SkillChoices);
            }
            else
            {
                skillsToCheck.Add(activeSkill);
            }
            foreach (ActiveSkill skill in skillsToCheck)
            {
                ActiveSkill.TargetTypes selectionType = skill.SelectionType;
                if (selectionType == ActiveSkill.TargetTypes.ALLY || selectionType == ActiveSkill.TargetTypes.ENEMY)
                {
                    usableSkills.Add(skill);
                }
            }
        }
        return usableSkills;
    }
}
