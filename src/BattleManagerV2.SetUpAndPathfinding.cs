/*
 * Places the non-player characters of a battle on the map and finds tile paths for movement.
 * Allies and enemies go either onto tiles marked for them in a static map or into a two-row band
 * whose anchor comes from the map size: below the centre for allies and above it for enemies.
 * Neutral characters take their placeholder's tile. Every placement runs through BaseSetUpNPC and
 * setUpCharacter, which add the character to its team list and to AllBattleCharacters.
 * FindPathBetween is an A* search over four-way neighbours, and the team lists Heroes,
 * AlliedCharacters, Enemies and NeutralCharacters answer the ally and enemy queries.
 */
using System.Collections.Generic;
using System.Linq;
using static DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public partial class BattleManagerV2 : MonoBehaviour, IListener, IQuestMapSceneHandler, IDialogueSystemHandler,IMessageBoxHandler
{
    /// <summary>
    /// For each neutral placeholder on the map, this spawns a levelled copy of its base character
    /// on the placeholder's first tile and then hides the placeholder. Each placeholder must have
    /// at least one entry in BattleMapTiles.
    /// </summary>
    public void SetUpNeutralCharacters()
    {
        foreach (var battleCharacter in BattleMap.NeutralBattleCharacters)
        {
            // Instantiate clones the base character, so the InitWithLevel call below changes the
            // copy and not the shared asset.
            var baseNeutralCharacter = Instantiate(battleCharacter.GetBaseCharacter()) as BaseNonPlayableCharacter;
            baseNeutralCharacter.InitWithLevel(baseNeutralCharacter.GetApproriateLevel(GlobalDatabase.CurrentQuest.Difficulty), GlobalDatabase);
            SetUpNeutralCharacter(baseNeutralCharacter, null, battleCharacter.BattleMapTiles[0],null,null);
            // The placeholder is deactivated only after its character has been spawned, so only
            // the spawned character stays visible.
            battleCharacter.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Places allies. A static map that has ally starting tiles gives each ally a random tile of
    /// its kind. Otherwise allies are spread over the free tiles of the allies' band, and any ally
    /// left without a tile is not spawned.
    /// </summary>
    public void SetUpAlliedCharacters(List<BaseNonPlayableCharacter> allies)
    {
        // Stays true unless static placement actually ran, and it selects the band fallback below.
        var unstatic = true;
        
        if (SourceEncounter.MapGenerationType == EnemyEncounter.MapGenerationTypes.STATIC)
        {
            var alliesTiles = BattleMap.BattleMapTiles
                .Where(tile => tile.TilesType == BattleMapTile.TilesTypes.ALLIES_STARTING_TILE).ToList();

            var proctectionTileFound =  BattleMap.BattleMapTiles
                .Where(tile => tile.TilesType == BattleMapTile.TilesTypes.PROTECTION_TARGET_TILE).ToList();

            // A static map with no ally starting tiles skips static placement entirely, even when
            // protection tiles exist, and falls back to the band.
            if (alliesTiles.Count > 0)
            {
                foreach (var ally in allies)
                {
                    var spawnTile = (BattleMapTile) null;

                    if (ally.ProtectionTarget && proctectionTileFound.Count > 0)
                    {
                        // A protection target takes a random protection tile while any remain.
                        // Removing the chosen tile keeps two allies from sharing it.
                        spawnTile = proctectionTileFound[Random.Range(0, proctectionTileFound.Count)];
                        proctectionTileFound.Remove(spawnTile);
                    }
                    else if (alliesTiles.Count > 0)
                    {
                        // Ordinary allies land here, and so do protection targets once the
                        // protection tiles run out.
                        spawnTile = alliesTiles[Random.Range(0, alliesTiles.Count)];
                        alliesTiles.Remove(spawnTile);
                    }
                    
                    // When both tile lists are used up, the remaining allies are skipped.
                    if (spawnTile != null)
                        SetUpAlly(ally, null, spawnTile,null,null);
                }

                unstatic = false;
            }
        }

        if (unstatic)
        {
            // Free tiles are read once before the loop. Tiles taken during the loop are tracked by
            // removing each pick, not by checking occupancy again.
            var availablePosition = GetFreeAlliesBandTiles(out _);

            foreach (var ally in allies)
            {
                
                // Allies beyond the band's capacity are not placed.
                if (availablePosition.Count > 0)
                {
                    var emtpyTile = availablePosition[Random.Range(0, availablePosition.Count)];
                    SetUpAlly(ally, null, emtpyTile,null,null);
                    availablePosition.Remove(emtpyTile);
                }
            }
        }
    }
    
    /// <summary>
    /// The free tiles of the allies' two-row band, which heroes share.
    /// </summary>
    private List<BattleMapTile> GetFreeAlliesBandTiles(out Vector2Int middlePoint)
    {
        // The anchor x is round(width/2) and the anchor y is floor(height/2) - 4. For a 10x12 map
        // the anchor is (5,2). Columns i run from -5 to 4 and rows j from 0 to 1, which covers
        // locations x 0..9 at y 2 and 3.
        var anchor = new Vector2Int(
                Mathf.RoundToInt(BattleMap.MapSize.x / 2f), 
                Mathf.FloorToInt(BattleMap.MapSize.y / 2f)-4);
        // The anchor is returned through the out parameter. SetUpAlliedCharacters discards it.
        middlePoint = anchor;
        var availablePosition = new List<BattleMapTile>();


        for (var i = -Mathf.FloorToInt(BattleMap.MapSize.x / 2f); i < Mathf.CeilToInt(BattleMap.MapSize.x / 2f); i++)
        {
            for (int j = 0; j < 2; j++)
            {
                // Each band cell scans the whole tile list. A cell with no tile, or with an
                // occupied tile, is left out.
                var tile = BattleMap.BattleMapTiles.FirstOrDefault(tile => 
                    tile.Location == (anchor + new Vector2Int(i, j)) && !tile.IsOccupied());

                if (tile != null)
                {
                    availablePosition.Add(tile);
                }
            }
        }

        return availablePosition;
    }

    public BattleMapEffect GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes battleMapEffectType)
    {
        // Returns null when no effect of that type is active, and OnMove depends on that null.
        return BattleMapEffects.FirstOrDefault(effect => effect.BattleMapEffectType == battleMapEffectType);
    }

    /// <summary>
    /// Places enemies. On a static map with enemy starting tiles, the boss prefers boss tiles. With
    /// no starting tiles but StaticPosition set, each enemy goes to the tile at its own Position.
    /// In every other case BattleStart picks between border placement and the enemies' band.
    /// </summary>
    public void SetUpEnemies(EnemyEncounter enemyEncounter)
    {
        var unstatic = true;
        
        if (SourceEncounter.MapGenerationType == EnemyEncounter.MapGenerationTypes.STATIC)
        {
            var enemiesTiles = BattleMap.BattleMapTiles
                .Where(tile => tile.TilesType == BattleMapTile.TilesTypes.ENEMIES_STARTING_TILE).ToList();

            var enemyBossTiles = BattleMap.BattleMapTiles
                .Where(tile => tile.TilesType == BattleMapTile.TilesTypes.ENEMY_BOSS_TILE).ToList();

            if (enemiesTiles.Count > 0)
            {
                var bossId = "";

                // This is an exact type comparison, so only an encounter whose runtime type is
                // BossEncounter itself supplies a boss ID.
                if (SourceEncounter.GetType() == typeof(BossEncounter))
                {
                    bossId = ((SourceEncounter as BossEncounter)!).Boss.BaseEnemy.GetID();
                }

                foreach (var enemy in enemyEncounter.GetEnemies())
                {
                    var spawnTile = (BattleMapTile) null;

                    // Every enemy whose ID matches the boss ID takes a boss tile while any remain.
                    // After that it falls back to the enemy tiles.
                    if (enemy.GetID() == bossId && enemyBossTiles.Count > 0)
                    {
                        spawnTile = enemyBossTiles[Random.Range(0, enemyBossTiles.Count)];
                        enemyBossTiles.Remove(spawnTile);
                    }
                    else if (enemiesTiles.Count > 0)
                    {
                        spawnTile = enemiesTiles[Random.Range(0, enemiesTiles.Count)];
                        enemiesTiles.Remove(spawnTile);
                    }
                    
                    if (spawnTile != null)
                        SetUpEnemy(enemy, null, spawnTile, null, null);
                }

                unstatic = false;
            }
            else if(SourceEncounter.StaticPosition)
            {
                foreach (var enemy in enemyEncounter.GetEnemies())
                {
                    // Here Position is an absolute map location. In the band placement below it is
                    // an offset from the enemies' anchor.
                    var tileToPlace = BattleMap.GetBattleMapTile(enemy.Position);
                    if(tileToPlace != null)
                        SetUpEnemy(enemy, null, tileToPlace, null, null);
                }
                // Enemies whose Position has no tile are skipped, and the band fallback is still
                // suppressed.
                unstatic = false;
            }
        }

        if (unstatic)
        {
            switch (BattleStart)
            {
                case BattleStarts.BROKEN_FORMATION:
                case BattleStarts.AMBUSH:
                {
                    // Only free border tiles qualify: x equal to LowestX or LowestX + width - 1,
                    // or the same test on y. With LowestX 0 and width 10, columns 0 and 9 qualify.
                    var availableMapTile = BattleMap.BattleMapTiles.Where(tile => 
                            (tile.Location.x == BattleMap.LowestX || tile.Location.x == BattleMap.MapSize.x + BattleMap.LowestX - 1 ||
                            tile.Location.y == BattleMap.LowestY || tile.Location.y == BattleMap.MapSize.y + BattleMap.LowestY - 1) &&
                            !tile.IsOccupied()
                    ).ToList();

                    foreach (var enemy in enemyEncounter.GetEnemies())
                    {
                        var emtpyTile = availableMapTile[Random.Range(0, availableMapTile.Count)];
                        availableMapTile.Remove(emtpyTile);
                        SetUpEnemy(enemy, null, emtpyTile,null,null);
                    }

                    break;
                }
                default:
                    // This list holds offsets (i,j), not tiles. The map location is anchor -
                    // offset, with anchor (round(w/2), floor(h/2) + 4). For a 10x12 map the anchor
                    // is (5,10), so offset (-5,0) maps to (10,10) and offset (4,1) maps to (1,9).
                    var availablePosition = new List<Vector2Int>();

                    for (var i = -Mathf.FloorToInt(BattleMap.MapSize.x / 2f); i < Mathf.CeilToInt(BattleMap.MapSize.x / 2f); i++)
                    {
                        for (int j = 0; j < 2; j++)
                        {
                            var middlePoint = new Vector2Int(
                                Mathf.RoundToInt(BattleMap.MapSize.x / 2f), 
                                Mathf.FloorToInt(BattleMap.MapSize.y / 2f) + 4);

                            var tile = BattleMap.GetBattleMapTile(middlePoint - new Vector2Int(i, j));

                            if (tile != null && !tile.IsOccupied())
                            {
                                availablePosition.Add(new Vector2Int(i, j));
                            }
                        }
                    }

                    foreach (var enemy in enemyEncounter.GetEnemies())
                    {
                        // For a Static encounter the enemy's own Position is used as the offset
                        // unchanged, without checking availability.
                        var tempPos = enemy.Position;
                        
                        if (!enemyEncounter.Static)
                        {
                            if (enemy.Size > 0)
                            {
                                var sizedPosition = new List<Vector2Int>();
                                sizedPosition.AddRange(availablePosition);

                                // Sized enemies may only start from row j = 1, and their footprint
                                // grows from there.
                                sizedPosition.RemoveAll(pos => pos.y == 0);
                        
                                var tileFound = false;
                                var iterationCount = 0;
                                var middlePoint = new Vector2Int(
                                    Mathf.RoundToInt(BattleMap.MapSize.x / 2f), 
                                    Mathf.FloorToInt(BattleMap.MapSize.y / 2f) + 4);
                                // Random candidates are tried and discarded until CanPass accepts
                                // the enemy's size on that tile, or until the candidates run out.
                                while (!tileFound && sizedPosition.Count > 0)
                                {
                                    tempPos = sizedPosition[Random.Range(0, sizedPosition.Count)];
                                    var tile = BattleMap.GetBattleMapTile(middlePoint - tempPos);
                                    
                                    tileFound = UtilityClass.CanPass(enemy.Size,
                                        tile,
                                        null,
                                        tile);
                                    
                                    iterationCount += 1;
                                    sizedPosition.Remove(tempPos);
                                }

                                if (!tileFound)
                                {
                                    // An enemy that no candidate can fit is not spawned.
                                    continue;
                                }
                        
                                // This reserves a (Size+1) by (Size+1) block of offsets. For Size
                                // 1 at offset (2,1) it removes (2,1), (3,1), (2,0) and (3,0), so
                                // later enemies cannot start inside the footprint.
                                for (int i = 0; i <= enemy.Size; i++)
                                {
                                    for (int j = 0; j <= enemy.Size; j++)
                                    {
                                        availablePosition.Remove(tempPos+i*Vector2Int.down+j*Vector2Int.right);
                                    }
                                }
                            }
                            else
                            {
                                if (availablePosition.Count <= 0)
                                {
                                    // An unsized enemy is skipped once no free offset remains.
                                    continue;
                                }

                                tempPos = availablePosition[Random.Range(0, availablePosition.Count)];
                                availablePosition.Remove(tempPos);
                            }
                        }

                        // The offset overload turns tempPos into a map tile through the enemies'
                        // anchor.
                        SetUpEnemy(enemy, null, tempPos,null,null);
                    }

                    break;
            }
        }
    }

    /// <summary>
    /// Converts a band offset to the tile at anchor - position and returns null when no such tile
    /// exists. On a 10x12 map, offset (0,0) maps to tile (5,10).
    /// </summary>
    public BattleCharacter SetUpEnemy(BaseNonPlayableCharacter baseEnemy, BattleCharacter originalBattleCharacter, Vector2Int position, GameObject hiddenBattleCharacterPortrait = null, GameObject simpleBattleCharacterPortrait = null)
    {
        var middlePoint = new Vector2Int(
            Mathf.RoundToInt(BattleMap.MapSize.x / 2f), 
            Mathf.FloorToInt(BattleMap.MapSize.y / 2f) + 4);

        var tile = BattleMap.BattleMapTiles.FirstOrDefault(tile => tile.Location == (middlePoint - position));

        if (tile != null)
        {
            return SetUpEnemy(baseEnemy, originalBattleCharacter, tile,hiddenBattleCharacterPortrait,simpleBattleCharacterPortrait);
        }

        return null;
    }

    BattleCharacter BaseSetUpNPC(BaseNonPlayableCharacter baseEnemy, BattleCharacter originalBattleCharacter,
        BattleMapTile battleMapTile, List<BattleCharacter> teamToInsert, BattleCharacter.BattleCharacterTypes battleCharacterType,
        GameObject hiddenBattleCharacterPortrait, GameObject simpleBattleCharacterPortrait)
    {
        // Instantiates the character prefab, adds it to the given team list, binds its base and
        // original character, then finishes the shared setup in setUpCharacter.
        var enemyObject = Instantiate(baseEnemy.GetPrefab());
        var enemy = enemyObject.GetComponent<BattleCharacter>();
        teamToInsert.Add(enemy);
        enemy.setCharacter(baseEnemy, this);
        enemy.SetOriginalCharacter(originalBattleCharacter);
        // setUpCharacter fetches the same BattleCharacter component again, so the reassignment
        // keeps the same object.
        enemy = setUpCharacter(enemyObject, battleMapTile,
            battleCharacterType,hiddenBattleCharacterPortrait, simpleBattleCharacterPortrait);
            
        return enemy;
    }
    
    public BattleCharacter SetUpEnemy(BaseNonPlayableCharacter baseEnemy, BattleCharacter originalBattleCharacter, BattleMapTile battleMapTile, GameObject hiddenCharacterBattlePortrait = null, GameObject simpleBattleCharacterPortrait = null)
    {
        // If the spawned enemy's base ID matches the boss's, it is recorded as
        // BossBattleCharacter. When several enemies match, the last one placed wins.
        var enemy  = BaseSetUpNPC(baseEnemy, originalBattleCharacter, battleMapTile, Enemies, BattleCharacter.BattleCharacterTypes.ENEMY,hiddenCharacterBattlePortrait,
            simpleBattleCharacterPortrait);

        if (SourceEncounter.GetType() == typeof(BossEncounter))
        {
            var bossEncounter = SourceEncounter as BossEncounter;
            if (baseEnemy.GetID() == bossEncounter!.Boss.BaseEnemy.GetID())
            {
                BossBattleCharacter = enemy;
            }
        }

        return enemy;
    }

    public BattleCharacter SetUpAlly(BaseNonPlayableCharacter baseEnemy, BattleCharacter originalBattleCharacter, BattleMapTile battleMapTile, GameObject hiddenBattleCharacterPortrait, GameObject simpleBattleCharacterPortrait)
    {
        // This is the ally wrapper: it inserts into AlliedCharacters with type ALLY.
        return BaseSetUpNPC(baseEnemy, originalBattleCharacter, battleMapTile, AlliedCharacters, BattleCharacter.BattleCharacterTypes.ALLY,hiddenBattleCharacterPortrait,simpleBattleCharacterPortrait);
    }
    
    public BattleCharacter SetUpNeutralCharacter(BaseNonPlayableCharacter baseEnemy, BattleCharacter originalBattleCharacter, BattleMapTile battleMapTile, GameObject hiddenBattleCharacterPortrait, GameObject simpleBattleCharacterPortrait)
    {
        // This is the neutral wrapper: it inserts into NeutralCharacters with type NEUTRAL.
        return BaseSetUpNPC(baseEnemy, originalBattleCharacter, battleMapTile, NeutralCharacters, BattleCharacter.BattleCharacterTypes.NEUTRAL,hiddenBattleCharacterPortrait, simpleBattleCharacterPortrait);
    }
    
    BattleCharacter setUpCharacter(GameObject CharacterObject, BattleMapTile StartPosition, BattleCharacter.BattleCharacterTypes battleCharacterType, GameObject hiddenCharacterPortrait, GameObject simpleCharacterPortrait)
    {
        BattleCharacter character = CharacterObject.GetComponent<BattleCharacter>();

        // The world position comes from the character's own GetTransformPosition for the tile, so
        // size-dependent offsets stay inside BattleCharacter.
        CharacterObject.transform.position = character.GetTransformPosition(StartPosition);
        
        GameObject floatingBar = Instantiate(FloatingUIBar, character.FloatingBarPosition.position, Quaternion.identity);
        floatingBar.GetComponent<FloatingBarsUI>().setCharacter(character, TextManager, GlobalSoundManager,this);

        GameObject popupController = Instantiate(PopupController, character.FloatingBarPosition.position, Quaternion.identity);
        popupController.GetComponent<PopupController>().Init(character,TextManager,GlobalSoundManager);

        // The speech bubble sits 3 units up and 1 unit right of the tile and starts inactive.
        GameObject speechBubble = Instantiate(SpeechBubbleObject, StartPosition.gameObject.transform.position + Vector3.up*3+Vector3.right, Quaternion.identity);
        speechBubble.SetActive(false);
        
        GameObject hiddenBattlePortrait;

        // A supplied hidden portrait is reused and deactivated instead of being duplicated.
        if (hiddenCharacterPortrait == null)
        {
            hiddenBattlePortrait = Instantiate(HiddenCharacterPortrait,
                StartPosition.gameObject.transform.position, Quaternion.identity);
        }
        else
        {
            hiddenBattlePortrait = hiddenCharacterPortrait;
        }
        
        hiddenBattlePortrait.SetActive(false);

        character.Init(floatingBar.GetComponent<FloatingBarsUI>(), hiddenBattlePortrait.GetComponent<HiddenCharacterBattlePortrait>(), EventManager,GlobalSoundManager,TextManager,speechBubble.GetComponent<SpeechBubbleBattlescene>(),GlobalDatabase,battleCharacterType);

        // The parent is created at the character's already-moved position. SetParent keeps world
        // positions by default, so the bar, popup and bubble stay where they were spawned. The
        // hidden portrait is not parented here.
        GameObject parentObject = new GameObject(character.GetBaseCharacter().GetName(TextManager));
        parentObject.transform.position = character.transform.position;
        character.transform.SetParent(parentObject.transform);
        floatingBar.transform.SetParent(parentObject.transform);
        popupController.transform.SetParent(parentObject.transform);
        speechBubble.transform.SetParent(parentObject.transform);
        // SetPosition binds the character to its start tile once all UI pieces exist.
        character.SetPosition(StartPosition);

        AllBattleCharacters.Add(character);

        return character;
    }

    public List<BattleMapTile> FindPathBetween(BattleCharacter battleCharacter, 
        BattleMapTile startTileV2, BattleMapTile goalTile, List<BattleCharacter> battleCharactersToIgnore, bool ignoreDangerousTile = false)
    {
        // With no character, the search assumes a walking, size-0 mover with int.MaxValue
        // movement. With that movement CalculateGCost's range penalty can never apply.
        var flying = false;
        var size = 0;
        var movement = int.MaxValue;
        
        if (battleCharacter != null)
        {
            flying = battleCharacter.Flying;
            size = battleCharacter.Size;
            movement = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT);
        }
        
        return FindPathBetween(battleCharacter, size, startTileV2, movement, goalTile,
            battleCharactersToIgnore, flying, ignoreDangerousTile);
    }

    public List<BattleMapTile> FindPathBetween(BattleCharacter battleCharacter, int size, BattleMapTile startTileV2,
        int movement, BattleMapTile goalTile, List<BattleCharacter> battleCharactersToIgnore, bool flying,
        bool ignoreDangerousTile = false)
    {
        // This is A* with traveledNodes as the open list. It returns the tiles from the first step
        // to the goal, an empty list when start equals goal, or null when the goal is unreachable.
        var startNode = new TileCost {Tile = startTileV2, GCost = 0};
        startNode.HCost = CalculateHCost(startNode.Tile, goalTile);
        startNode.CalculateFCost();
        var traveledNodes = new List<TileCost> {startNode};
        var closedList = new List<TileCost>();
        while (traveledNodes.Count > 0)
        {
            // On equal FCost, the later entry in the open list is chosen.
            var currentTileCost = GetLowestFCostTile(traveledNodes);

            if (currentTileCost.Tile == goalTile)
            {
                var path = CalculatePath(currentTileCost);
                path.Reverse();
                // The start tile is removed so the path begins with the first tile to step onto.
                path.Remove(startTileV2);
                return path;
            }

            traveledNodes.Remove(currentTileCost);
            closedList.Add(currentTileCost);
            foreach (var neighbourCost in GetNeighbours(currentTileCost))
            {
                // Lookups compare tiles, not TileCost objects, because GetNeighbours builds fresh
                // TileCost instances on each expansion.
                var foundNeigbour = closedList.FirstOrDefault(tile => tile.Tile == neighbourCost.Tile);
                if (foundNeigbour != null) continue;

                if (!flying && !UtilityClass.CanPass(size, neighbourCost.Tile, battleCharactersToIgnore, currentTileCost.Tile))
                {
                    // A blocked tile is closed for good only when no character is moving or
                    // another character occupies it. Otherwise it stays open, because CanPass also
                    // depends on the tile it is entered from.
                    if (battleCharacter == null || neighbourCost.Tile.IsOccupied(battleCharactersToIgnore))
                    {
                        closedList.Add(neighbourCost);
                    }
                }
                else
                {
                    // Fresh neighbours start at GCost int.MaxValue, so the first real cost to
                    // reach them always counts as an improvement.
                    var tentativeGCost = currentTileCost.GCost +
                                         CalculateGCost(battleCharacter, currentTileCost.Tile, neighbourCost.Tile,
                                             startTileV2, movement,ignoreDangerousTile);
                    if (tentativeGCost < neighbourCost.GCost)
                    {
                        neighbourCost.CameFrom = currentTileCost;
                        neighbourCost.GCost = tentativeGCost;
                        neighbourCost.HCost = CalculateHCost(neighbourCost.Tile, goalTile);
                        neighbourCost.CalculateFCost();

                        // If the tile is already open, its existing entry is updated in place when
                        // the new route gives a lower FCost.
                        foundNeigbour = traveledNodes.FirstOrDefault(tile => tile.Tile == neighbourCost.Tile);
                        if (foundNeigbour == null)
                            traveledNodes.Add(neighbourCost);
                        else if (foundNeigbour.FCost > neighbourCost.FCost)
                        {
                            foundNeigbour.CameFrom = neighbourCost.CameFrom;
                            foundNeigbour.GCost = neighbourCost.GCost;
                            foundNeigbour.HCost = neighbourCost.HCost;
                            foundNeigbour.FCost = neighbourCost.FCost;
                        }
                    }
                }
            }
        }

        // The open list ran out without reaching the goal.
        return null;
    }
    
    public List<BattleCharacter> GetMainAllies()
    {
        return AlliedCharacters;
    }

    /// <summary>
    /// Heroes and allied characters form one side. Enemies and neutrals are each allied only with
    /// their own list. A character found in no list is nobody's ally.
    /// </summary>
    public bool AreAllies(BattleCharacter battleCharacter1, BattleCharacter battleCharacter2)
    {
        if ((Heroes.Contains(battleCharacter1) || AlliedCharacters.Contains(battleCharacter1)) &&
            (Heroes.Contains(battleCharacter2) || AlliedCharacters.Contains(battleCharacter2)))
        {
            return true;
        }

        if ((Enemies.Contains(battleCharacter1)) && (Enemies.Contains(battleCharacter2)))
        {
            return true;
        }
        
        if ((NeutralCharacters.Contains(battleCharacter1)) && (NeutralCharacters.Contains(battleCharacter2)))
        {
            return true;
        }

        return false;
    }

    public List<BattleCharacter> GetAllLivingBattleCharacters()
    {
        // Concatenates the four team lists in the order heroes, allies, enemies, neutrals.
        var allLivingCharacters = new List<BattleCharacter>();
        allLivingCharacters.AddRange(Heroes);
        allLivingCharacters.AddRange(AlliedCharacters);
        allLivingCharacters.AddRange(Enemies);
        allLivingCharacters.AddRange(NeutralCharacters);
        return allLivingCharacters;
    }

    /// <summary>
    /// The side is chosen by the first list the character appears in. Heroes and allied characters
    /// share a side. An unknown character gets an empty list.
    /// </summary>
    public List<BattleCharacter> GetAllies(BattleCharacter battleCharacter, bool includeSelf = true)
    {
        var allies = new List<BattleCharacter>();
        if (Heroes.Contains(battleCharacter) || AlliedCharacters.Contains(battleCharacter))
        {
            allies.AddRange(Heroes);
            allies.AddRange(AlliedCharacters);
        }
        else if (Enemies.Contains(battleCharacter))
        {
            allies.AddRange(Enemies);
        }else if (NeutralCharacters.Contains(battleCharacter))
        {
            allies.AddRange(NeutralCharacters);
        }

        if (!includeSelf)
        {
            allies.Remove(battleCharacter);
        }

        return allies;
    }

    public List<BattleCharacter> GetEnemies(BattleCharacter battleCharacter)
    {
        // Neutral characters count as hostile to both other sides. Heroes with allies and enemies
        // are each other's foes. An unknown character gets an empty list.
        var enemies = new List<BattleCharacter>();
        if (Heroes.Contains(battleCharacter) || AlliedCharacters.Contains(battleCharacter))
        {
            enemies.AddRange(Enemies);
            enemies.AddRange(NeutralCharacters);
        }
        else if (Enemies.Contains(battleCharacter))
        {
            enemies.AddRange(Heroes);
            enemies.AddRange(AlliedCharacters);
            enemies.AddRange(NeutralCharacters);
        }
        else if (NeutralCharacters.Contains(battleCharacter))
        {
            enemies.AddRange(Heroes);
            enemies.AddRange(AlliedCharacters);
            enemies.AddRange(Enemies);
        }

        return enemies;
    }

    public void OnMove()
    {
        // Hides the rotate hint and drops any selected skill. While the current character owns the
        // Shadow Realm, movement uses that skill's targeting instead of normal movement.
        var shadowRealm = GetBattleMapEffect(BattleMapEffect.BattleMapEffectTypes.SHADOW_REALM);
        RotateHint.gameObject.SetActive(false);
        if (SelectedSkillUI != null)
        {
            SelectedSkillUI.UnSelectSkill();
        }

        if (shadowRealm != null && shadowRealm.GetSource() == CurrentCharacter)
        {
            var ShadowRealmMovementToShadow =
                (shadowRealm.RelatedSkill as ActiveSkill).GetTargetInformations(CurrentCharacter);
            
            StartSelectionMode(BattleManagerV2.SelectionType.SHADOW_REALM_MOVESELECTION, ShadowRealmMovementToShadow,
                new List<BaseCharacter.Tags>());

            return;
        }
        
        // Normal movement is a free-position selection within the current MOVEMENT stat. It
        // ignores size and height differences up to 99, and is obstructable unless the character
        // flies.
        var targetInformation = new TargetInformations
        {
            ActionCost = 0, TargetType = ActiveSkill.TargetTypes.FREE_POSITION,
            Range = CurrentCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.MOVEMENT),
            RelatedTargets = new List<Vector2Int>(),
            SelectionType = ActiveSkill.TargetTypes.FREE_POSITION, IsSkill = false, IgnoreSize = true, IsMovement = true,
            MaxHeightDiffRelevant = 99, CanBeObstructed = !CurrentCharacter.Flying
        };
            
        StartSelectionMode(BattleManagerV2.SelectionType.MOVE_SELECTION, targetInformation, new List<BaseCharacter.Tags>());
    }

    public void StartExecuteSkillEffect()
    {
        // Each queued round-end effect fires on the stored tiles as a HIT. The source-less
        // overload is used when no source was recorded.
        foreach (var ba in BattleMapCurrentEffectsToExecuteOnRoundEnd.EffectsToExecute)
        {
            if (BattleMapCurrentEffectsToExecuteOnRoundEnd.Source == null)
            {
                ba.TriggerEffect(
                    BattleMapCurrentEffectsToExecuteOnRoundEnd.AffectedTiles,
                    BattleCharacter.AttackResults.HIT, false);
            }
            else
            {
                ba.TriggerEffect(
                    BattleMapCurrentEffectsToExecuteOnRoundEnd.Source,
                    BattleMapCurrentEffectsToExecuteOnRoundEnd.AffectedTiles, BattleCharacter.AttackResults.HIT, false);
            }
        }
    }

    public BattleCharacter GetBoss()
    {
        // Stays null until a boss encounter's boss has been placed through SetUpEnemy.
        return BossBattleCharacter;
    }
    
    /// <summary>
    /// Follows the CameFrom links back to the start, so the list runs from goal to start.
    /// FindPathBetween reverses it.
    /// </summary>
    private List<BattleMapTile> CalculatePath(TileCost endTile)
    {
        var path = new List<BattleMapTile> {endTile.Tile};
        var tempEndTile = endTile;
        while (tempEndTile.CameFrom != null)
        {
            path.Add(tempEndTile.CameFrom.Tile);
            tempEndTile = tempEndTile.CameFrom;
        }

        return path;
    }

    /// <summary>
    /// The list must not be empty, because index 0 seeds the scan. Using &lt;= makes the last tied
    /// entry win.
    /// </summary>
    public TileCost GetLowestFCostTile(List<TileCost> tileCosts)
    {
        var lowestFCostTile = tileCosts[0];
        foreach (var tileCost in tileCosts)
        {
            if (tileCost.FCost <= lowestFCostTile.FCost)
            {
                lowestFCostTile = tileCost;
            }
        }

        return lowestFCostTile;
    }

    /// <summary>
    /// Only orthogonal neighbours that exist are returned, so paths never move diagonally. Each one
    /// starts at GCost int.MaxValue for the caller to lower.
    /// </summary>
    private List<TileCost> GetNeighbours(TileCost tileCost)
    {
        var neighbourTiles = new List<TileCost>();
        if (tileCost.Tile.TopNeighbor != null)
        {
            var newTileCost = new TileCost() {Tile = tileCost.Tile.TopNeighbor, GCost = int.MaxValue};
            newTileCost.CalculateFCost();
            neighbourTiles.Add(newTileCost);
        }

        if (tileCost.Tile.BottomNeighbor != null)
        {
            var newTileCost = new TileCost() {Tile = tileCost.Tile.BottomNeighbor, GCost = int.MaxValue};
            newTileCost.CalculateFCost();
            neighbourTiles.Add(newTileCost);
        }

        if (tileCost.Tile.LeftNeighbor != null)
        {
            var newTileCost = new TileCost() {Tile = tileCost.Tile.LeftNeighbor, GCost = int.MaxValue};
            newTileCost.CalculateFCost();
            neighbourTiles.Add(newTileCost);
        }

        if (tileCost.Tile.RightNeighbor != null)
        {
            var newTileCost = new TileCost() {Tile = tileCost.Tile.RightNeighbor, GCost = int.MaxValue};
            newTileCost.CalculateFCost();
            neighbourTiles.Add(newTileCost);
        }

        return neighbourTiles;
    }

    public int CalculateHCost(BattleMapTile startTile, BattleMapTile goalTile)
    {
        // This is Manhattan distance: from (2,3) to (5,1) the cost is 3 + 2 = 5.
        var distance = goalTile.Location - startTile.Location;

        return Mathf.Abs(distance.x) + Mathf.Abs(distance.y);
    }

    public int CalculateGCost(BattleCharacter battleCharacter, BattleMapTile previousTile, BattleMapTile currentTile,
        BattleMapTile startTile, int movement, bool ignoreTraps)
    {
        // An entered tile costs 1. It costs 4 when it is occupied and its Manhattan distance from
        // the start is at least the movement value. Unless traps are ignored, the tile's danger
        // for the mover, times 10 and rounded, is added: danger 0.3 on a free tile gives 1 + 3 =
        // 4.
        var distance = currentTile.Location - startTile.Location;

        var movementPower = 1;
        if (Mathf.Abs(distance.x) + Mathf.Abs(distance.y) >= movement)
        {
            if (currentTile.IsOccupied())
            {
                movementPower = 4;
            }
        }

        if (battleCharacter != null && !ignoreTraps)
        {
            movementPower += Mathf.RoundToInt(currentTile.GetDangerValue(battleCharacter) * 10);
        }

        return movementPower;
    }

    /// <summary>
    /// Dialogue end events are accepted here with no effect on the battle.
    /// </summary>
    public void HandleOnEndEventDialogue(EventDialogue eventDialogue)
    {
     
    }
    
    /// <summary>
    /// Dialogue outcomes are accepted here with no effect on the battle.
    /// </summary>
    public void HandleDialogueOutcome(EventDialogueOutcome eventDialogueOutcome)
    {
        
    }
}
