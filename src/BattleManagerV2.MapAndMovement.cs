/*
 * Sets up a battle from an enemy encounter and moves characters around its map. SetUpMap builds
 * the map from the encounter's generation type and places the neutral, hero, allied and enemy
 * characters. It then adds obstacles, exhaustion, boss and relationship data and sets the camera.
 * It finishes by calling LoadBattleMapEffects and InitWaveEncounter, which rely on that map and
 * those characters. Path movement runs through MovePath, which queues LeanTween steps at growing
 * delays and places the character on each tile as its step completes. Teleport, jump and
 * move-towards calls all start the MoveToPositionDirectly coroutine, waiting first for an optional
 * start effect.
 */
using static DialogueSystem;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler, IMessageBoxHandler
{
    /// <summary>
    /// Gathers effects from quest map effects, the difficulty setting, the map and the source
    /// encounter into BattleMapEffects. It then applies each effect's flags, lighting, spawns or
    /// skills and fills the effect UI slots. The flags are reset first, so weather and wave state
    /// come only from the effects found on this call. Spider eggs need free tiles and the skill
    /// effect needs Heroes, so SetUpMap calls this only after characters are placed.
    /// </summary>
    private void LoadBattleMapEffects()
    {
        MeteorEffect.SetActive(false);
        TimeLimit = false;
        IsNightTime = false;
        EndlessWaves = false;
        IsRaining = false;
        IsSnowing = false;

        //Get Questmap effects
        foreach (QuestMapEffect qme in GlobalDatabase.CurrentQuestMapEffects)
        {
            // Only quest map effects that carry a battle effect are taken, and the list receives
            // the object GetNewInstance returns.
            if (qme.HasBattleMapEffect && !BattleMapEffects.Contains(qme.BattleMapEffect))
            {
                BattleMapEffects.Add(qme.BattleMapEffect.GetNewInstance() as BattleMapEffect);
            }
        }

        // With no permadeath, a NON_LETHAL effect is added unless one was already collected from
        // the quest map, so it appears at most once from these two sources.
        if (GlobalDatabase.CurrentDifficultySetting.NoPermaDeath)
        {
            if (GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.NON_LETHAL) == null)
            {
                BattleMapEffects.Add(NonLethalBattleEffect.GetNewInstance() as BattleMapEffect);
            }
        }


        //Get BattleMap effects
        BattleMapEffects.AddRange(BattleMap.BattleMapEffects);

        //Get SourceEncounter effects
        if (SourceEncounter.BattleMapEffects != null)
        {
            // Encounter effects are skipped when the same object is already in the list; the map's
            // own effects added just above go in without that check.
            foreach (BattleMapEffect effect in SourceEncounter.BattleMapEffects)
            {
                if (!BattleMapEffects.Contains(effect))
                {
                    BattleMapEffects.Add(effect);
                }
            }
        }

        // Counts every effect processed and also serves as the index of the next UI slot. Effects
        // beyond QuestMapEffectUIs.Count are still applied but get no slot.
        int BattleMapEffectsLoaded = 0;

        //Instantiate and init effect prefabs

        foreach (BattleMapEffect battleMapEffect in BattleMapEffects)
        {
            // Prefabs are created under EffectsPool; SetUpMap deactivates every child of
            // EffectsPool after this method returns.
            battleMapEffect.InstantiatePrefabs(EffectsPool);

            //Init BattleMapEffects
            switch (battleMapEffect.BattleMapEffectType)
            {
                // A time limit reuses the wave panel: WaveText shows IntValue and the wave label
                // is hidden. InitWaveEncounter runs afterwards and, if a follow encounter exists,
                // shows the label again and overwrites WaveText.
                case BattleMapEffect.BattleMapEffectTypes.TIME_LIMIT:
                    TimeLimit = true;
                    TimeLimitTimer = battleMapEffect.IntValue;
                    WaveEncounter.SetActive(true);
                    WaveText.text = TimeLimitTimer.ToString();
                    WaveTimerText.text = UtilityClass.GetLocalizedStringTextWithVariables(TimeLimitGameTextKey, TimeLimitGameText);
                    WaveLabel.SetActive(false);
                    break;
                case BattleMapEffect.BattleMapEffectTypes.REINFORCING_BATTLES:
                    EndlessWaves = true;
                    break;
                case BattleMapEffect.BattleMapEffectTypes.NIGHTTIME:
                    IsNightTime = true;
                    BattleLight.color = QuestMapManager.NightColor;
                    break;
                case BattleMapEffect.BattleMapEffectTypes.RAINING:
                    // Rain, snowstorm and thunderstorm all dim the light to 0.8. Thunderstorm sets
                    // IsRaining, so it shows the rain object.
                    BattleLight.intensity = 0.8f;
                    IsRaining = true;
                    break;
                case BattleMapEffect.BattleMapEffectTypes.SNOWSTORM:
                    BattleLight.intensity = 0.8f;
                    IsSnowing = true;
                    break;
                case BattleMapEffect.BattleMapEffectTypes.THUNDERSTORM:
                    BattleLight.intensity = 0.8f;
                    IsRaining = true;
                    break;
                case BattleMapEffect.BattleMapEffectTypes.SPIDER_INFESTATION:
                    // Eggs go only on tiles that were unoccupied when this list was built. Each
                    // chosen tile is removed from the list so no two eggs share one. If IntValue
                    // is larger than the number of free tiles, the extra eggs are skipped.
                    List<BattleMapTile> battleMapTiles = BattleMap.BattleMapTiles.Where(tile => !tile.IsOccupied()).ToList();
                    for (int i = 0; i < battleMapEffect.IntValue; i++)
                    {
                        if (battleMapTiles.Count > 0)
                        {
                            BattleMapTile spawnTile = battleMapTiles[UnityEngine.Random.Range(0, battleMapTiles.Count)];
                            BaseNonPlayableCharacter spawnedEnemy = Instantiate(battleMapEffect.SpiderEgg);
                            // Egg level is half the appropriate level for the quest difficulty
                            // with integer division, so a level of 7 gives 3.
                            spawnedEnemy.InitWithLevel(spawnedEnemy.GetApproriateLevel(GlobalDatabase.CurrentQuest.Difficulty)/2, GlobalDatabase);
                            TimeLineUI.AddCharacter(SetUpEnemy(spawnedEnemy, null, spawnTile));
                            battleMapTiles.Remove(spawnTile);
                        }
                    }
                    break;
                case BattleMapEffect.BattleMapEffectTypes.ADD_SKILL_TO_ADVENTURER:
                    // Each hero receives its own skill instance from GetNewInstance.
                    foreach (BattleCharacter heroBattleCharacter in Heroes)
                    {
                        heroBattleCharacter.AddSkill(battleMapEffect.RelatedSkill.GetNewInstance() as BaseSkill);
                    }
                    break;
            }

            //Init BattleMapEffect UI
            if (BattleMapEffectsLoaded < QuestMapEffectUIs.Count)
            {
                QuestMapEffectUIs[BattleMapEffectsLoaded].SetBattleMapEffect(battleMapEffect, TextManager);
                QuestMapEffectUIs[BattleMapEffectsLoaded].gameObject.SetActive(true);
            }
            BattleMapEffectsLoaded++;
        }

        // Hides unused slots; for example, 2 effects and 5 slots hide slots 2, 3 and 4.
        for (int i = BattleMapEffectsLoaded; i < QuestMapEffectUIs.Count; i++)
        {
            QuestMapEffectUIs[i].gameObject.SetActive(false);
        }

        //Disable weather effects that are not needed.
        SnowEffect.SetActive(IsSnowing);
        // The weather objects follow the flags set above, so a thunderstorm turns on the rain
        // object.
        RainEffect.SetActive(IsRaining);

        // Called after the effect list and UI slots are complete.
        UpdateViewBattleMapEffectPrompts();
    }

    /// <summary>
    /// Sets the reinforcement timer from the enemy count: 3 for up to 10 enemies, 4 for 11 to 15,
    /// and 5 for 16 or more. For example, 12 enemies give 4.
    /// </summary>
    private int CalculateEndlessWaveTimer(int enemyAmount)
    {
        int timer = 3;
        if (enemyAmount > 15)
        {
            timer = 5;
        }
        else if (enemyAmount > 10)
        {
            timer = 4;
        }
        return timer;
    }


    /// <summary>
    /// Finds the first undefeated encounter in the chain that starts at SourceEncounter. If that
    /// encounter has a follow encounter, it stores it as NextEncounterToLoad and shows the wave
    /// count and timer. With EndlessWaves, a new random encounter is first attached as the follow,
    /// so the chain keeps growing while an undefeated encounter remains.
    /// </summary>
    public void InitWaveEncounter()
    {
        EnemyEncounter sourcePointer = SourceEncounter;
        // If every encounter in the chain is defeated, sourcePointer ends as null and no wave is
        // set up.
        while(sourcePointer != null && sourcePointer.IsDefeated())
        {
            sourcePointer = sourcePointer.FollowEncounter;
        }

        if (EndlessWaves && sourcePointer != null)
        {
            // Reinforcement strength is the encounter points times
            // EndlessReinforcementStrengthMultiplier, rounded; 40 points at 1.5 give 60. This
            // overwrites any follow encounter already linked.
            sourcePointer.FollowEncounter = GlobalDatabase.CurrentQuest.QuestLocation.GetRandomEnemyEncounter(GlobalDatabase.CurrentQuest.EnemyRank, GlobalDatabase.CurrentQuest.Difficulty, Mathf.RoundToInt(QuestMapManager.GetEnemyEncounterPoints() * GlobalVariableTable.GetInstance().EndlessReinforcementStrengthMultiplier), QuestMapManager.GetEnemyLevelModifier());
            // The current and the new encounter get the same timer, based on Enemies.Count at the
            // moment of this call.
            sourcePointer.FollowEncounter.FollowEncounterTimer = sourcePointer.FollowEncounterTimer = CalculateEndlessWaveTimer(Enemies.Count);
        }

        if (sourcePointer != null && sourcePointer.FollowEncounter != null)
        {
            NextEncounterToLoad = sourcePointer.FollowEncounter;

            // Counts the waves that remain, starting at the follow encounter. For chain A→B→C with
            // A current, the loop runs for B and C and gives 2.
            int waveNumber = 0;
            EnemyEncounter findSize = sourcePointer.FollowEncounter;
            while (findSize != null)
            {
                findSize = findSize.FollowEncounter;
                waveNumber++;
            }

            WaveEncounter.SetActive(true);
            WaveLabel.SetActive(true);
            if (!EndlessWaves)
            {
                WaveText.text = waveNumber.ToString();
            }
            else
            {
                // Endless waves show "-" because the chain is extended on every call.
                WaveText.text = "-";
            }
            // The same FollowEncounterTimer is used as the countdown and as the #AMOUNT shown in
            // WaveTimerText.
            NextEncounterTimer = sourcePointer.FollowEncounterTimer;
            WaveTimerText.text = UtilityClass.GetLocalizedStringTextWithVariables(WaveTimerGameTextKey, WaveTimerGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", sourcePointer.FollowEncounterTimer.ToString()) });
        }
    }

    /// <summary>
    /// Builds the whole battle for enemyEncounter, which must not be null because it is read on the
    /// first lines. The order matters: map instance, StaticInit and Init, then layout generation,
    /// then characters. Obstacles and interactables come after the characters and are sized by the
    /// encounter's largest unit. The effects and waves are handled last.
    /// </summary>
    public void SetUpMap(
        MonsterFigure monsterFigure,
        List<BaseNonPlayableCharacter> allies,
        List<Character> characters,
        EnemyEncounter enemyEncounter,
        QuestLocation questLocation,
        QuestMapManager.ExhaustionPhases exhaustion,
        BattleMap.GenericMapSizes genericMapSize,
        BattleStarts battleStart,
        Inventory partyInventory,
        List<ItemStack> additionalRewards,
        QuestBaseEvent winEvent,
        QuestBaseEvent fleeEvent)
    {
        BaseInit();

        DialogueToPlay = enemyEncounter.BeginningDialogue;
        WinEvent = winEvent;
        FleeEvent = fleeEvent;

        this.MonsterFigure = monsterFigure;

        this.MonsterFigure = monsterFigure;
        BattleStart = battleStart;
        PartyInventory = partyInventory;

        GameObject spawnedBattleMap;
        // RANDOM_OVERRIDDEN_PARAMETER takes a standard map of the encounter's MapSize from the
        // location. Both STATIC kinds use the encounter's own prefab. Any other type, RANDOM
        // included, takes a random location map of genericMapSize. Every branch parents the map
        // under BattleScene and calls StaticInit.
        switch (enemyEncounter.MapGenerationType)
        {
            case EnemyEncounter.MapGenerationTypes.RANDOM_OVERRIDDEN_PARAMETER:
                spawnedBattleMap = Instantiate(questLocation.GetPossibleStandardMap(enemyEncounter.MapSize), BattleScene.transform);
                BattleMap = spawnedBattleMap.GetComponent<BattleMap>();
                BattleMap.StaticInit(this);
                break;
            case EnemyEncounter.MapGenerationTypes.STATIC:
                spawnedBattleMap = Instantiate(enemyEncounter.GetStaticMapPrefab(), BattleScene.transform);
                BattleMap = spawnedBattleMap.GetComponent<BattleMap>();
                BattleMap.StaticInit(this);
                break;
            case EnemyEncounter.MapGenerationTypes.STATIC_RANDOM_GENERATE:
                spawnedBattleMap = Instantiate(enemyEncounter.GetStaticMapPrefab(), BattleScene.transform);
                BattleMap = spawnedBattleMap.GetComponent<BattleMap>();
                BattleMap.StaticInit(this);
                break;
            default:
                spawnedBattleMap = Instantiate(questLocation.GetPossibleRandomMap(genericMapSize), BattleScene.transform);
                BattleMap = spawnedBattleMap.GetComponent<BattleMap>();
                BattleMap.StaticInit(this);
                break;
        }
        BattleMap.Init(this, questLocation);
        SourceEncounter = enemyEncounter;
        if (SourceEncounter != null)
        {
            BGMRules.AddRange(SourceEncounter.BGMRules);
        }

        // RANDOM and STATIC_RANDOM_GENERATE generate a layout with default amounts, and
        // RANDOM_OVERRIDDEN_PARAMETER passes the encounter's obstacle and interactable counts.
        // STATIC keeps the prefab layout and is the only type that skips the randomizers below.
        switch (enemyEncounter.MapGenerationType)
        {
            case EnemyEncounter.MapGenerationTypes.RANDOM:
            case EnemyEncounter.MapGenerationTypes.STATIC_RANDOM_GENERATE:
                BattleMap.CreateARandomMap();
                break;
            case EnemyEncounter.MapGenerationTypes.RANDOM_OVERRIDDEN_PARAMETER:
                BattleMap.CreateARandomMap(enemyEncounter.ObstacleAmount, enemyEncounter.InteractableTilesAmount);
                break;
        }
        if (enemyEncounter.MapGenerationType != EnemyEncounter.MapGenerationTypes.STATIC)
        {
            BattleMap.RandomizeBattleMapInteractableTileRandomizers();
        }
        SetUpNeutralCharacters();
        SetUpCharacters(characters);
        SetUpAlliedCharacters(allies);
        SetUpEnemies(enemyEncounter);
        // These generators run after all characters are placed and receive the largest unit size
        // the encounter holds.
        if (enemyEncounter.MapGenerationType != EnemyEncounter.MapGenerationTypes.STATIC)
        {
            int maxUnitSize = enemyEncounter.GetMaxUnitSize();
            BattleMap.GenerateObstacles(maxUnitSize);
            BattleMap.GenerateInteractableTiles(maxUnitSize);
        }

        // The timeline gets the full character list once every group has been set up.
        TimeLineUI.SetCharacters(AllBattleCharacters);

        GlobalVariableTable globalVarTable = GlobalVariableTable.GetInstance();

        // Only the EXHAUSTED phase applies exhaustion: each hero gets a separate instance of the
        // status with itself as the source.
        if (exhaustion == QuestMapManager.ExhaustionPhases.EXHAUSTED)
        {
            foreach (BattleCharacter hero in Heroes)
            {
                List<StatusEffect> effects = new List<StatusEffect>();
                StatusEffect effectInstance = Instantiate(globalVarTable.ExhaustionStatusEffect);
                effectInstance.SetSource(hero);
                effects.Add(effectInstance);
                hero.AddEffects(effects, false, true);
            }
        }

        BattleStart = battleStart;
        if (BattleStart == BattleStarts.AMBUSH)
        {
            BattleStartText.text = UtilityClass.GetLocalizedStringTextWithVariables(BattleStartEnemyAmbushTextKey, BattleStartEnemyAmbushText);
        }
        else
        {
            BattleStartText.text = UtilityClass.GetLocalizedStringTextWithVariables(BattleStartNormalTextKey, BattleStartNormalText);
        }

        PostBattleLoot = additionalRewards;


        // This is an exact type comparison, so a subclass of BossEncounter would not match. Every
        // enemy whose ID differs from the boss's is marked BattleIrrelevant on the BaseEnemy
        // object the encounter references.
        if (enemyEncounter.GetType() == typeof(BossEncounter))
        {
            BossEncounter bossEncounter = enemyEncounter as BossEncounter;

            foreach (EnemyEncounter.Enemy enemy in bossEncounter.Enemies)
            {
                if (enemy.BaseEnemy.GetID() != bossEncounter.Boss.BaseEnemy.GetID())
                {
                    enemy.BaseEnemy.BattleIrrelevant = true;
                }
            }
        }


        PartyInventory = partyInventory;

        //Set up relationships between adventurers
        RelationShipsOfHeroes.Clear();
        // Visits each unordered pair of heroes once, because j starts at i + 1; 4 heroes give 6
        // pairs. Only hero i's relationship toward hero j is looked up.
        for (int i = 0; i < Heroes.Count; i++)
        {
            for (int j = i + 1; j < Heroes.Count; j++)
            {
                Character character1 = Heroes[i].GetBaseCharacter() as Character;
                Character character2 = Heroes[j].GetBaseCharacter() as Character;
                RelationShip relation = character1.GetRelationshipTo(character2);
                if (relation != null)
                {
                    RelationshipBattleCharacter relationBattleCharacter = new RelationshipBattleCharacter();
                    relationBattleCharacter.Partner1 = Heroes[i];
                    relationBattleCharacter.Partner2 = Heroes[j];
                    relationBattleCharacter.RelationShip = relation;
                    RelationShipsOfHeroes.Add(relationBattleCharacter);

                }
            }
        }


        // Looks for the map's centre tile at MapSize / 2 plus the lowest coordinate, using integer
        // division; a width of 9 with LowestX of -4 gives x = 0.
        BattleMapTile cameraTile = BattleMap.BattleMapTiles.FirstOrDefault(tile => tile.Location.x == BattleMap.MapSize.x / 2 + BattleMap.LowestX && tile.Location.y == BattleMap.MapSize.y / 2 + BattleMap.LowestY);

        if (cameraTile == null)
        {
            // If no tile sits at the centre, the camera falls back to an adventurer starting tile.
            // If neither exists, the camera is not moved.
            cameraTile = BattleMap.BattleMapTiles.FirstOrDefault(tile => tile.TilesType == BattleMapTile.TilesTypes.ADVENTURERS_STARTING_POINT_TILE);
        }

        if (cameraTile != null)
        {
            SetCameraFollow(cameraTile.transform, true);
        }
        if (SourceEncounter != null)
        {
            // An initial custom camera behaviour overrides the follow: the camera stops following
            // and jumps to the first behaviour's tile, keeping NormalCamera's z depth.
            if (SourceEncounter.InitialCustomCameraBehaviour && SourceEncounter.CameraBehaviours.Value.Length > 0)
            {
                SetCameraFollow(null, true);
                EnemyEncounter.CameraBehaviour cameraBehaviour = SourceEncounter.CameraBehaviours.Value[0];
                Vector3 cameraTilePosition = BattleMap.GetBattleMapTile(cameraBehaviour.TileLocation).transform.position;
                CameraBehaviour.CurrentCamera.transform.position = new Vector3(cameraTilePosition.x, cameraTilePosition.y, CameraBehaviour.NormalCamera.transform.position.z);
            }
        }

        LoadBattleMapEffects();

        InitWaveEncounter();
        BattleMap.CheckOcclusion();

        // Hides every pooled effect object, including the prefabs LoadBattleMapEffects just
        // created.
        for (int i = 0; i < EffectsPool.childCount; i++)
        {
            EffectsPool.GetChild(i).gameObject.SetActive(false);
        }

        // With the New Game Plus bodyguard setting, the boss gains the bodyguard skill, but not in
        // endless-wave battles.
        if (GlobalDatabase.NGPSetting.BodyGuards && BossBattleCharacter != null)
        {
            if (!EndlessWaves)
            {
                BossBattleCharacter.AddSkill(GlobalDatabase.SkillsDB.BodyguardSkill.GetNewInstance() as BaseSkill);
            }
        }
    }


    #region Selection Methods

    /// <summary>
    /// Shifts the visible height by diff, then copies the map's resulting height into the slider so
    /// both agree.
    /// </summary>
    public void ChangeVisibleHeight(int diff)
    {
        BattleMap.ChangeVisibleHeight(diff);
        VisibilitySlider.value = BattleMap.VisibleHeight;
    }

    /// <summary>
    /// The slider gives an absolute height while the map takes a change, so the cast value is
    /// turned into a difference; 3.7 becomes 3.
    /// </summary>
    public void OnVisibiltySlider(float value)
    {
        int intValue = (int)value;
        BattleMap.ChangeVisibleHeight(intValue - BattleMap.VisibleHeight);
    }

    /// <summary>
    /// The previous skill UI is reset and any selected item is dropped before the new skill is
    /// stored. Multiple-choice skills, matched by exact type, do not enter selection mode here.
    /// </summary>
    public void SelectSkill(SkillUI skillUI)
    {
        if (SelectedSkillUI != null)
        {
            SelectedSkillUI.ResetSkill();
        }
        UnselectItem();

        SelectedSkillUI = skillUI;
        if (skillUI.Skill.GetType() != typeof(ActiveSkillMultipleChoice))
        {
            StartSelectionMode(SelectionType.SKILL_SELECTION, skillUI.Skill.GetTargetInformations(CurrentCharacter), skillUI.Skill.TagRestrictions);
        }
    }

    public void TriggerAttackOfOpportunity()
    {
    }

    #endregion

    #region Movement methods
    /// <summary>
    /// Player-facing entry to movement: occupied tiles are respected when the character is placed.
    /// </summary>
    public void StartMovePath(BattleCharacter battleCharacter, List<BattleMapTile> path)
    {
        MovePath(battleCharacter, path, false);
    }

    /// <summary>
    /// Animates a character along path with LeanTween moves, each scheduled by a running delay. As
    /// each step completes, the character is placed on that tile. The character is lifted 0.5 on y
    /// for 0.15 s, takes 0.1 s per tile, then drops back for 0.15 s. For 3 tiles the steps start at
    /// 0.15, 0.25 and 0.35, and the drop runs from 0.45 to 0.6. The animation timer is extended to
    /// 0.8.
    /// </summary>
    public void MovePath(BattleCharacter battleCharacter, List<BattleMapTile> path, bool ignoreOccupied)
    {
        SetCameraFollow(battleCharacter.transform);

        // The first tile of the character's footprint is the reference for working out the facing
        // on the first step.
        BattleMapTile startingTile = battleCharacter.BattleMapTiles[0];

        ExtendAnimationTimer(0.2f);

        LTDescr moveAnim = null;
        float secondsAnimated = 0;
        Vector3 sizeOffset = Vector3.zero;

        sizeOffset.y = 0.5f;
        moveAnim = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.transform.parent.transform.position + sizeOffset, 0.15f);
        secondsAnimated += 0.15f;
        ExtendAnimationTimer(secondsAnimated + 0.1f);
        BattleMapTile lastTile = null;

        int moveCount = 0;
        foreach (BattleMapTile tileInPath in path)
        {
            moveCount++;
            lastTile = tileInPath;
            // Facing comes from the previous tile. If it was the tile's bottom or left neighbour,
            // the character faces right. If it was the top or right neighbour, it faces left.
            // Otherwise the current facing is kept.
            BattleCharacter.Directions direction = battleCharacter.GetCurrentDirection();

            if (startingTile != tileInPath)
            {
                if (startingTile == tileInPath.BottomNeighbor || startingTile == tileInPath.LeftNeighbor)
                {
                    direction = BattleCharacter.Directions.RIGHT;
                }
                else if (startingTile == tileInPath.TopNeighbor || startingTile == tileInPath.RightNeighbor)
                {
                    direction = BattleCharacter.Directions.LEFT;
                }
            }

            // The sorting order is read now and applied when the step starts, but only when
            // higher, so during a move it is only ever raised.
            int sortingOrder = tileInPath.GetOrderForBattleCharacter(battleCharacter);

            moveAnim = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(tileInPath) + sizeOffset, 0.1f).setDelay(secondsAnimated).setOnStart(() =>
            {
                if (sortingOrder > battleCharacter.SortingGroup.sortingOrder)
                {
                    battleCharacter.ChangeSortingOrder(sortingOrder);
                }
                if (direction != battleCharacter.GetCurrentDirection())
                {
                    battleCharacter.ChangeDirection(direction);
                }

            }).setOnComplete(() =>
            {
                // The character is placed on the tile only if the tile is empty, already its own,
                // or ignoreOccupied is set. Otherwise it passes over the tile visually without
                // being placed.
                if (tileInPath.GetBattleCharacter() == null || tileInPath.GetBattleCharacter() == battleCharacter | ignoreOccupied)
                {
                    battleCharacter.SetPosition(tileInPath);
                }
            });
            secondsAnimated += 0.1f;
            ExtendAnimationTimer(secondsAnimated + 0.3f);
            startingTile = tileInPath;

            bool moveInterrupted = false;
            // Every tile under the character's footprint at this step is checked, so large
            // characters can trigger several tiles.
            foreach (BattleMapTile battleMapTile in UtilityClass.GetRelatedTilesForCharacterSize(battleCharacter.Size, tileInPath))
            {
                // Flying characters pass over pass-through triggers. When a trigger fires, the
                // step's completion callback is replaced by one that places the character and then
                // triggers the tile.
                if (battleMapTile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED) || battleMapTile.HasTriggerableTileType(BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND))
                {
                    if (!battleCharacter.Flying)
                    {

                        if (battleMapTile.InteractableTileTriggered())
                        {
                            moveAnim.setOnComplete(() =>
                            {
                                battleCharacter.SetPosition(tileInPath);
                                battleMapTile.TriggerInteractableTile(battleCharacter, new List<BattleMapTileInteractable.InteractableTypes>() { BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND, BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED });
                            });

                            if (battleMapTile.InterruptsMovement(battleCharacter))
                            {
                                // THis Variable is setting when a tile interrupts movement and the loop breaks
                                moveInterrupted = true;
                            }
                            // Once a tile has fired, the move can no longer be cancelled. The
                            // continue skips the attack-of-opportunity check for this footprint
                            // tile.
                            HasCancelableMovement = false;
                            CancelPrompt.SetActive(false);
                            continue;
                        }
                    }
                }

                // Attacks of opportunity are checked on every step except the last tile of the
                // path, and stop once the move is interrupted. IndexOf returns the first position
                // of the tile.
                if (path.IndexOf(tileInPath) < path.Count - 1 && !moveInterrupted)
                {
                    BattleCharacter attackOfOpportunityCharacter;
                    BattleCharacter.AttackResults attackResult;
                    // A stop replaces the step's completion callback so the attack plays after the
                    // character lands. The interruption ends the outer loop once the remaining
                    // footprint tiles have been checked.
                    moveInterrupted = battleMapTile.StoppedByAttackOfOpportunity(battleCharacter, false, out attackResult, out attackOfOpportunityCharacter);
                    if (moveInterrupted)
                    {
                        moveAnim.setOnComplete(() =>
                        {
                            battleCharacter.SetPosition(tileInPath);
                            attackOfOpportunityCharacter.TriggerAttackOfOpportunity(battleCharacter, attackResult);
                        });
                    }
                }
            }

            if (moveInterrupted)
            {
                break;
            }
        }
        // sizeOffset was set to 0.5 above, so this lowering always runs. It lands on the last tile
        // reached, which after an interruption is the tile where the move stopped.
        if (sizeOffset != Vector3.zero)
        {
            moveAnim = LeanTween.move(battleCharacter.transform.parent.gameObject, battleCharacter.GetTransformPosition(lastTile), 0.15f).setDelay(secondsAnimated);
            secondsAnimated += 0.15f;
            ExtendAnimationTimer(secondsAnimated + 0.2f);
        }
        // Run and Bow adds damage stacks equal to the number of tiles visited, but only while the
        // stacks already added are below the skill's Magnitude. The stacks added here are also
        // capped so the total reaches at most 5. With 3 stacks already added and 4 tiles moved, 2
        // stacks are added.
        SimplePassiveSkill runAndBow = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.RUN_AND_BOW);
        int amountOfDamageStacksInRunAndBow = 0;
        foreach (SimpleStatusEffect effect in RunAndBowDamageStacksAdded)
        {
            amountOfDamageStacksInRunAndBow += effect.GetStackAmount(CurrentCharacter);
        }
        if (runAndBow != null && moveCount > 0 && amountOfDamageStacksInRunAndBow < runAndBow.Magnitude)
        {
            SimpleStatusEffect damageStacks = Instantiate(GlobalVariableTable.GetInstance().DamageStackStatusEffect);
            if (amountOfDamageStacksInRunAndBow + moveCount <= 5)
            {
                damageStacks.SetStackAmount(moveCount);
            }
            else
            {
                damageStacks.SetStackAmount(5 - amountOfDamageStacksInRunAndBow);
            }
            RunAndBowDamageStacksAdded.Add(damageStacks);
            battleCharacter.AddEffects(new List<StatusEffect>() { damageStacks }, false, false);
        }
    }

    /// <summary>
    /// Finds a path that may pass through the allowed characters, then moves with ignoreOccupied,
    /// so the character is placed on each step's tile even if it is occupied.
    /// </summary>
    public void MoveToTile(BattleCharacter battleCharacter, BattleMapTile battleMapTile)
    {
        SetCameraFollow(battleCharacter.transform);

        List<BattleCharacter> allowedPassThroughs = battleCharacter.GetBattleCharactersTheyCanPassThrough(true);
        List<BattleMapTile> path = FindPathBetween(battleCharacter, battleCharacter.BattleMapTiles[0], battleMapTile, allowedPassThroughs, true);
        MovePath(battleCharacter, path, true);
    }

    /// <summary>
    /// Overload that uses the goal tile as the origin of the end effects.
    /// </summary>
    public void TeleportBattleCharacter(BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, string animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd,
        List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
        TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect, bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd, float effectsExecutionTime,
        ActiveSkill relatedSkill)
    {
        TeleportBattleCharacter(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, teleportStartEffect, endEffect, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, effectsExecutionTime, relatedSkill);
    }

    /// <summary>
    /// Without a start effect, the coroutine starts with no delay. With one, the effect is placed
    /// and scaled on the character, given its caster, sound manager and target, then played. Its
    /// AnimationTime is passed as the delay, so the character moves after the effect.
    /// </summary>
    public void TeleportBattleCharacter(BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, BattleMapTile effectOriginTile, string animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd,
        List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
        TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect, bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd, float effectsExecutionTime,
        ActiveSkill relatedSkill)
    {
        SetCameraFollow(battleCharacter.transform);
        if (teleportStartEffect == null)
        {
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, 0, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.TELEPORT, effectsExecutionTime, relatedSkill));
        }
        else
        {
            teleportStartEffect.transform.position = battleCharacter.transform.position;
            teleportStartEffect.transform.localScale = battleCharacter.transform.localScale;
            teleportStartEffect.Caster = source;
            teleportStartEffect.SetGlobalSoundManager(GlobalSoundManager);
            teleportStartEffect.SetTarget(battleCharacter);
            teleportStartEffect.gameObject.SetActive(true);
            teleportStartEffect.PlayTeleportationEffect();
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, effectOriginTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, teleportStartEffect.AnimationTime, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.TELEPORT, effectsExecutionTime, relatedSkill));
        }
    }


    /// <summary>
    /// Stores moveSpeed and the start effect in fields before the coroutine starts. It runs with
    /// targetOneAtATime off and a trigger delay and execution time of 0.
    /// </summary>
    public void MoveBattleCharacterTowards(BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, string animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd,
        List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
        TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect, bool shakeCharacterInTheEnd, ActiveSkill relatedSkill, float moveSpeed)
    {
        SetCameraFollow(battleCharacter.transform);
        MoveSpeed = moveSpeed;
        MoveTowardsParticleEffect = teleportStartEffect;
        if (teleportStartEffect == null)
        {
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, 0, false, 0, shakeCharacterInTheEnd, TeleportTypes.MOVE_TOWARDS,0, relatedSkill));
        }
        else
        {
            teleportStartEffect.transform.position = battleCharacter.transform.position;
            teleportStartEffect.transform.localScale = battleCharacter.transform.localScale;
            teleportStartEffect.Caster = source;
            teleportStartEffect.SetGlobalSoundManager(GlobalSoundManager);
            teleportStartEffect.SetTarget(battleCharacter);
            teleportStartEffect.gameObject.SetActive(true);
            teleportStartEffect.PlayTeleportationEffect();
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, teleportStartEffect.AnimationTime, false, 0, shakeCharacterInTheEnd, TeleportTypes.MOVE_TOWARDS, 0, relatedSkill));
        }
    }

    /// <summary>
    /// Works like the teleport but uses the JUMP type and, unlike the teleport, does not move the
    /// camera to follow the character.
    /// </summary>
    public void JumpBattleCharacter(BattleCharacter source, BattleCharacter battleCharacter, BattleMapTile goalTile, string animationToPlayAtEnd, List<BaseEffect> effectsToTriggerInTheEnd,
        List<ParticleEffectScript> castEffect, ParticleEffectScript selfCastEffect, TargetInformations effectTargetInformations, bool shakeCamera,
        TeleportParticleEffectScript teleportStartEffect, TeleportParticleEffectScript endEffect, bool targetOneAtATime, float effectsTriggerDelay, bool shakeCharacterInTheEnd, float effectsExecutionTime,
        ActiveSkill relatedSkill)
    {
        if (teleportStartEffect == null)
        {
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, 0, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.JUMP, effectsExecutionTime, relatedSkill));
        }
        else
        {
            teleportStartEffect.transform.position = battleCharacter.transform.position;
            teleportStartEffect.transform.localScale = battleCharacter.transform.localScale;
            teleportStartEffect.Caster = source;
            teleportStartEffect.SetGlobalSoundManager(GlobalSoundManager);
            teleportStartEffect.SetTarget(battleCharacter);

            teleportStartEffect.gameObject.SetActive(true);
            teleportStartEffect.PlayTeleportationEffect();
            StartCoroutine(MoveToPositionDirectly(source, battleCharacter, goalTile, goalTile, animationToPlayAtEnd, effectsToTriggerInTheEnd, castEffect, selfCastEffect, effectTargetInformations, shakeCamera, endEffect, teleportStartEffect.AnimationTime, targetOneAtATime, effectsTriggerDelay, shakeCharacterInTheEnd, TeleportTypes.JUMP, effectsExecutionTime, relatedSkill));
        }
    }
    #endregion
}
