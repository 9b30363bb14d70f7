/*
 * Keeps a grid of battle tiles and handles tile lookup, height-based visibility, occlusion hiding,
 * random placement of obstacles and interactable tiles, round-end triggers and a per-tile
 * influence map. Init stores the quest location and manager, and builds the row-major tile array
 * that GetBattleMapTile reads. Init must therefore run before CreateARandomMap, GenerateObstacles
 * or GenerateInteractableTiles, because those read QuestLocation. CreateARandomMap sets the counts
 * that the two Generate methods use. Each candidate tile is checked against the cycle and wall
 * rules, which walk the obstacle tiles connected to it. Every object spawned here goes into
 * AdditionalObjectsToClean, and CleanUp destroys them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;

public class BattleMap : MonoBehaviour
{
	public enum GenericMapSizes
	{
		SMALL,
		MEDIUM,
		BIG,
		SURVIVAL_MAP
	}

	public enum Directions
	{
		TOP,
		LEFT,
		RIGHT,
		BOTTOM
	}

	/// <summary>
	/// Latch for FixedUpdate, so that hiding runs once when the key or toggle turns on and
	/// re-checking runs once when both turn off, not every step.
	/// </summary>
	private bool AlwaysHideOcclusion;

	public List<BattleMapInteractableTileRandomizer> BattleMapInteractableTileRandomizers = new List<BattleMapInteractableTileRandomizer>();

	public List<BattleMapTile> DedicatedReinforcementTiles = new List<BattleMapTile>();

	public List<BattleMapTile> BattleMapTiles = new List<BattleMapTile>();

	public List<BattleCharacter> NeutralBattleCharacters = new List<BattleCharacter>();

	public List<BattleMapEffect> BattleMapEffects = new List<BattleMapEffect>();

	[SerializeField]
	private List<BattleMapTileInteractable> BattleMapTileInteractables = new List<BattleMapTileInteractable>();

	public List<GameObject> AdditionalObjectsToClean = new List<GameObject>();

	public Light2D BattleLight;

	public BattleManagerV2 BattleManager;

	/// <summary>
	/// Grid width (x) and height (y) in tiles; it sizes SortedBattleMapTileArray and bounds
	/// IsCoordinateValid.
	/// </summary>
	public Vector2Int MapSize;

	[SerializeField]
	private List<BattleMapSimpleObstacle> BattleMapSimpleObstacle = new List<BattleMapSimpleObstacle>();

	public Image BattleMapBackground;

	/// <summary>
	/// World-space bounds of the tile positions; StaticInit only widens them from their serialized
	/// values, and OnValidate treats both X bounds at zero as an unconfigured map.
	/// </summary>
	public float LowestXCoordinate;

	public float LowestYCoordinate;

	public float HighestXCoordinate;

	public float HighestYCoordinate;

	/// <summary>
	/// Grid coordinates of the bottom-left tile, which are subtracted to turn a tile location into
	/// a zero-based array index.
	/// </summary>
	public int LowestX;

	public int LowestY;

	[SerializeField]
	private int ObstacleAmount;

	[SerializeField]
	private int InteractableTilesAmount;

	/// <summary>
	/// Bounds passed to the int form of Random.Range, so the y value is exclusive: (2, 5) yields 2,
	/// 3 or 4.
	/// </summary>
	public Vector2Int PossibleAdditionalObstacleAmount;

	public Vector2Int PossibleAdditionalInteractableTilesAmount;

	private QuestLocation QuestLocation;

	private bool VisibilityToogle;

	/// <summary>
	/// Tiles and obstacles higher than this are hidden; it stays within 0 to MaxVisibleHeight.
	/// </summary>
	public int VisibleHeight;

	public int MaxVisibleHeight;

	/// <summary>
	/// One slot per grid cell, ordered row by row from (LowestX, LowestY); a slot stays null where
	/// no tile has that location.
	/// </summary>
	private BattleMapTile[] SortedBattleMapTileArray;

	private KeyCode AlwaysHideOcclusionKeycode;

	private Coroutine ChangeHeightRoutine;

	/// <summary>
	/// Setup order matters: the tile array must be filled before anything calls GetBattleMapTile by
	/// location, and the slider is set from the maximum height found while filling it.
	/// </summary>
	public void Init(BattleManagerV2 battleManagerV2, QuestLocation questLocation)
	{
		GlobalVariableTable.HotKeyStandardKey standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.BATTLE_KEYHIDE_OCCLUSION);
		// The saved hotkey wins over the table default; the PlayerPrefs key joins "HOTKEY" with
		// the enum name.
		AlwaysHideOcclusionKeycode = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + GlobalVariableTable.Hotkeys.BATTLE_KEYHIDE_OCCLUSION.ToString(), (int)standardKey.StandardKeycode);
		QuestLocation = questLocation;
		BattleManager = battleManagerV2;
		// A map with its own light turns the manager's light off and its own on; otherwise the
		// manager's light is used and stored here, so BattleLight is never left null.
		if (BattleLight != null && BattleLight != BattleManager.BattleLight)
		{
			BattleManager.BattleLight.gameObject.SetActive(value: false);
			BattleLight.gameObject.SetActive(value: true);
		}
		else
		{
			BattleManager.BattleLight.gameObject.SetActive(value: true);
			BattleLight = BattleManager.BattleLight;
		}
		BattleMapBackground = BattleManager.BattleMapBackground;
		BattleMapBackground.material = null;
		BattleMapBackground.sprite = QuestLocation.BattleBackgroundSprites;
		BattleMapBackground.transform.position = base.transform.position;
		MaxVisibleHeight = 0;
		SortedBattleMapTileArray = new BattleMapTile[MapSize.x * MapSize.y];
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.UnmarkForReinforcement();
			if (MaxVisibleHeight < battleMapTile.Height)
			{
				MaxVisibleHeight = battleMapTile.Height;
			}
			SortedBattleMapTileArray[GetIndexForNativeBattleMapArray(battleMapTile.Location)] = battleMapTile;
		}
		VisibleHeight = MaxVisibleHeight;
		BattleManager.UpdateHeightText();
		BattleManager.VisibilitySlider.value = VisibleHeight;
		BattleManager.VisibilitySlider.maxValue = MaxVisibleHeight;
		// With every tile at height 0 there is nothing to peel away, so the slider is disabled.
		BattleManager.VisibilitySlider.interactable = MaxVisibleHeight > 0;
	}

	/// <summary>
	/// Either the held key or the global toggle keeps occlusion sprites hidden. Once both are off,
	/// the obstacles re-run their own occlusion check, except while the manager is in selection
	/// mode.
	/// </summary>
	private void FixedUpdate()
	{
		if (Input.GetKey(AlwaysHideOcclusionKeycode) || BattleManager.GlobalDatabase.OcclusionToggle)
		{
			if (!AlwaysHideOcclusion)
			{
				AlwaysHideOcclusion = true;
				HideOcclusionSprites();
			}
		}
		else if (!Input.GetKey(AlwaysHideOcclusionKeycode) && !BattleManager.GlobalDatabase.OcclusionToggle && AlwaysHideOcclusion)
		{
			AlwaysHideOcclusion = false;
			if (!BattleManager.SelectionMode)
			{
				CheckOcclusion();
			}
		}
	}

	private void OnValidate()
	{
		if (LowestXCoordinate == 0f && HighestXCoordinate == 0f)
		{
			Debug.LogError(base.name + ":Map not configured", this);
		}
	}

	/// <summary>
	/// Row-major index with no bounds check; call IsCoordinateValid first. Example: LowestX -2,
	/// LowestY 1, MapSize.x 5, location (0,3) gives 0+2 + 5*(3-1) = 12.
	/// </summary>
	public int GetIndexForNativeBattleMapArray(Vector2Int location)
	{
		return location.x - LowestX + MapSize.x * (location.y - LowestY);
	}

	public int GetIndexForNativeBattleMapArray(int x, int y)
	{
		return x - LowestX + MapSize.x * (y - LowestY);
	}

	/// <summary>
	/// Half-open ranges: x is valid from LowestX up to but not including LowestX + MapSize.x, and
	/// likewise for y.
	/// </summary>
	public bool IsCoordinateValid(int x, int y)
	{
		if (LowestX <= x && x < LowestX + MapSize.x && LowestY <= y)
		{
			return y < LowestY + MapSize.y;
		}
		return false;
	}

	/// <summary>
	/// A change that would take the height below 0 or above MaxVisibleHeight is ignored completely,
	/// not clamped.
	/// </summary>
	public void ChangeVisibleHeight(int diff)
	{
		if (VisibleHeight + diff <= MaxVisibleHeight && VisibleHeight + diff >= 0)
		{
			VisibleHeight += diff;
			BattleManager.UpdateHeightText();
			if (ChangeHeightRoutine != null)
			{
				StopCoroutine(ChangeHeightRoutine);
			}
			else
			{
				StartCoroutine(UpdateVisibleHeight());
			}
		}
	}

	public void RemoveInteractableTile(BattleMapTileInteractable battleMapTileInteractable)
	{
		BattleMapTileInteractables.Remove(battleMapTileInteractable);
	}

	/// <summary>
	/// Obstacles are toggled at once, and tiles are updated in batches. Time.deltaTime is added per
	/// tile, and the routine waits a fixed step once the sum passes 0.2. At a deltaTime of 0.016,
	/// thirteen tiles bring it to 0.208, and the wait comes before the fourteenth. VisibleHeight is
	/// read on each pass, so tiles not yet reached pick up a newer value.
	/// </summary>
	private IEnumerator UpdateVisibleHeight()
	{
		float elapsedTime = 0f;
		foreach (BattleMapSimpleObstacle battleMapSimpleObstacle in BattleMapSimpleObstacle)
		{
			if (battleMapSimpleObstacle.BattleMapTile.Height > VisibleHeight)
			{
				battleMapSimpleObstacle.gameObject.SetActive(value: false);
			}
			else
			{
				battleMapSimpleObstacle.gameObject.SetActive(value: true);
			}
		}
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			if (elapsedTime > 0.2f)
			{
				yield return new WaitForFixedUpdate();
				elapsedTime = 0f;
			}
			else
			{
				elapsedTime += Time.deltaTime;
			}
			battleMapTile.SetVisibleHeight(VisibleHeight);
		}
	}

	/// <summary>
	/// Before Init has built the array, this falls back to a linear search of BattleMapTiles. After
	/// that, locations outside the grid return null, and so do cells that hold no tile.
	/// </summary>
	public BattleMapTile GetBattleMapTile(Vector2Int location)
	{
		if (SortedBattleMapTileArray == null || SortedBattleMapTileArray.Length == 0)
		{
			return BattleMapTiles.FirstOrDefault((BattleMapTile tile) => tile.Location == location);
		}
		if (IsCoordinateValid(location.x, location.y))
		{
			return SortedBattleMapTileArray[GetIndexForNativeBattleMapArray(location)];
		}
		return null;
	}

	/// <summary>
	/// Raw array access: the index must come from GetIndexForNativeBattleMapArray on a valid
	/// coordinate, or this throws.
	/// </summary>
	public BattleMapTile GetBattleMapTile(int index)
	{
		return SortedBattleMapTileArray[index];
	}

	public void CheckOcclusion()
	{
		// When the global occlusion toggle is on, sprites stay hidden, so the per-obstacle checks
		// are skipped.
		if (!BattleManager.GlobalDatabase.OcclusionToggle)
		{
			foreach (BattleMapSimpleObstacle obstacle in BattleMapSimpleObstacle)
			{
				obstacle.CheckOcclusion();
			}
		}
	}

	public void UnhighlightAllTilesSimple()
	{
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.UnhighlightTileSimple();
		}
	}

	/// <summary>
	/// Sets up tiles for a static map and records the world bounds and highest tile height. Unlike
	/// Init, it does not build the lookup array or set VisibleHeight.
	/// </summary>
	public void StaticInit(BattleManagerV2 battleManagerV2)
	{
		MaxVisibleHeight = 0;
		int tileCount = MapSize.y * MapSize.x;
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.Init(battleManagerV2, staticMap: true);
			// Sorting order is (tileCount - y*MapSize.x + x) * 10, so higher rows draw behind
			// lower ones. On a 10x8 map, tile (3,2) gets (80 - 20 + 3) * 10 = 630. The gap of 10
			// leaves room for the +1 used for obstacles in GenerateObstacles.
			battleMapTile.ChangeOrder((tileCount - battleMapTile.Location.y * MapSize.x + battleMapTile.Location.x) * 10);
			if (HighestXCoordinate < battleMapTile.transform.position.x)
			{
				HighestXCoordinate = battleMapTile.transform.position.x;
			}
			if (LowestXCoordinate > battleMapTile.transform.position.x)
			{
				LowestXCoordinate = battleMapTile.transform.position.x;
			}
			if (HighestYCoordinate < battleMapTile.transform.position.y)
			{
				HighestYCoordinate = battleMapTile.transform.position.y;
			}
			if (LowestYCoordinate > battleMapTile.transform.position.y)
			{
				LowestYCoordinate = battleMapTile.transform.position.y;
			}
			if (MaxVisibleHeight < battleMapTile.Height)
			{
				MaxVisibleHeight = battleMapTile.Height;
			}
		}
		foreach (BattleMapSimpleObstacle obstacle in BattleMapSimpleObstacle)
		{
			obstacle.Init();
		}
	}

	public void DeactivateAllInteractableTilesWithTag(BattleMapTileInteractable.Tags tag)
	{
		// Works on a snapshot, because enumerating a List that changes during deactivation would
		// throw.
		List<BattleMapTileInteractable> interactablesCopy = new List<BattleMapTileInteractable>();
		interactablesCopy.AddRange(BattleMapTileInteractables);
		foreach (BattleMapTileInteractable interactable in interactablesCopy)
		{
			if (!interactable.HasAlreadyTriggered() && interactable.TileTags.Contains(tag))
			{
				interactable.DeactivateInteractableTile();
			}
		}
	}

	public void HideOcclusionSprites()
	{
		foreach (BattleMapSimpleObstacle obstacle in BattleMapSimpleObstacle)
		{
			obstacle.HideOclussonSprite(true);
		}
	}

	/// <summary>
	/// Rolls the obstacle and interactable counts from the configured ranges, with each upper bound
	/// exclusive.
	/// </summary>
	public void CreateARandomMap()
	{
		ObstacleAmount = UnityEngine.Random.Range(PossibleAdditionalObstacleAmount.x, PossibleAdditionalObstacleAmount.y);
		InteractableTilesAmount = UnityEngine.Random.Range(PossibleAdditionalInteractableTilesAmount.x, PossibleAdditionalInteractableTilesAmount.y);
		BattleMapBackground.sprite = QuestLocation.BattleBackgroundSprites;
	}

	/// <summary>
	/// Sets exact counts for the Generate methods, skipping the random roll and the background
	/// change.
	/// </summary>
	public void CreateARandomMap(int obstacleAmount, int interactableTilesAmount)
	{
		ObstacleAmount = obstacleAmount;
		InteractableTilesAmount = interactableTilesAmount;
	}

	/// <summary>
	/// Each pass picks a random unoccupied tile and removes it from the candidates whether or not
	/// it is used. The loop ends when the target count is reached, the candidates run out, or 1000
	/// passes are done. A tile is accepted only if the obstacle group it would join forms no cycle
	/// and does not reach two map edges.
	/// </summary>
	public void GenerateObstacles(int maxUnitSize)
	{
		if (ObstacleAmount <= 0)
		{
			return;
		}
		List<BattleMapTile> candidateTiles = BattleMapTiles.Where((BattleMapTile tile) => !tile.IsOccupied(null)).ToList();
		int maxAttempts = 1000;
		int attempts = 0;
		int placedObstacles = 0;
		List<GameObject> battleMapSimpleObstacles = QuestLocation.GetBattleMapSimpleObstacles();
		while (attempts < maxAttempts && placedObstacles < ObstacleAmount && candidateTiles.Count > 0)
		{
			BattleMapTile battleMapTile = candidateTiles[UnityEngine.Random.Range(0, candidateTiles.Count)];
			if (!TileWouldCauseCycle(battleMapTile, maxUnitSize) && !TileWouldCauseWall(battleMapTile, maxUnitSize))
			{
				// Marking the tile obstructed after the checks means later candidates see this
				// obstacle as part of the connected group.
				battleMapTile.TilesType = BattleMapTile.TilesTypes.OBSTRUCTED;
				GameObject obstacleObject = UnityEngine.Object.Instantiate(battleMapSimpleObstacles[UnityEngine.Random.Range(0, battleMapSimpleObstacles.Count)], base.transform);
				BattleMapSimpleObstacle obstacle = obstacleObject.GetComponent<BattleMapSimpleObstacle>();
				if (obstacle != null)
				{
					obstacle.Init(battleMapTile);
					BattleMapSimpleObstacle.Add(obstacle);
				}
				// The spawned object is tracked for CleanUp even when the prefab lacks a
				// BattleMapSimpleObstacle component.
				AdditionalObjectsToClean.Add(obstacleObject);
				obstacleObject.transform.position = battleMapTile.transform.position;
				// One above the tile's order, so the obstacle draws over its own tile but below
				// the next tile's band of 10.
				obstacleObject.GetComponent<SortingGroup>().sortingOrder = battleMapTile.GetOrder() + 1;
				placedObstacles++;
			}
			candidateTiles.Remove(battleMapTile);
			attempts++;
		}
	}

	public void AddAdditionalObjectToClean(GameObject gameObjectToClean)
	{
		AdditionalObjectsToClean.Add(gameObjectToClean);
	}

	/// <summary>
	/// Only free, unoccupied tiles qualify. Interactables whose prefab is NotObstructing skip the
	/// cycle and wall checks, because they do not block movement. Each pass removes its tile from
	/// the candidates, so the loop runs at most once per candidate.
	/// </summary>
	public void GenerateInteractableTiles(int maxUnitSize)
	{
		if (InteractableTilesAmount <= 0)
		{
			return;
		}
		List<BattleMapTile> candidateTiles = BattleMapTiles.Where((BattleMapTile tile) => !tile.IsOccupied(null) && tile.TilesType == BattleMapTile.TilesTypes.FREE).ToList();
		List<GameObject> battleMapInteractableTiles = QuestLocation.GetBattleMapInteractableTiles();
		if (battleMapInteractableTiles.Count <= 0 || candidateTiles.Count <= 0)
		{
			return;
		}
		int maxAttempts = 1000;
		int attempts = 0;
		int placedInteractables = 0;
		while (attempts < maxAttempts && placedInteractables < InteractableTilesAmount && candidateTiles.Count > 0)
		{
			BattleMapTile battleMapTile = candidateTiles[UnityEngine.Random.Range(0, candidateTiles.Count)];
			GameObject interactablePrefab = battleMapInteractableTiles[UnityEngine.Random.Range(0, battleMapInteractableTiles.Count)];
			if (interactablePrefab.GetComponent<BattleMapTileInteractable>().NotObstructing || (!TileWouldCauseCycle(battleMapTile, maxUnitSize) && !TileWouldCauseWall(battleMapTile, maxUnitSize)))
			{
				// Spawned with no parent, so destroying the map does not remove it;
				// AdditionalObjectsToClean covers that.
				GameObject interactableObject = UnityEngine.Object.Instantiate(interactablePrefab, battleMapTile.transform.position, Quaternion.identity);
				AdditionalObjectsToClean.Add(interactableObject);
				battleMapTile.SetInteractableTile(interactableObject.GetComponent<BattleMapTileInteractable>());
				placedInteractables++;
			}
			candidateTiles.Remove(battleMapTile);
		}
	}

	/// <summary>
	/// Each randomizer puts exactly one of its prefabs, chosen at random, on its own tile and is
	/// then deactivated, so running this again skips the already-placed ones only if they are also
	/// removed from the list.
	/// </summary>
	public void RandomizeBattleMapInteractableTileRandomizers()
	{
		if (BattleMapInteractableTileRandomizers.Count <= 0)
		{
			return;
		}
		foreach (BattleMapInteractableTileRandomizer battleMapInteractableTileRandomizer in BattleMapInteractableTileRandomizers)
		{
			BattleMapTile battleMapTile = battleMapInteractableTileRandomizer.BattleMapTile;
			GameObject interactableObject = UnityEngine.Object.Instantiate(battleMapInteractableTileRandomizer.BattleMapTileInteractables[UnityEngine.Random.Range(0, battleMapInteractableTileRandomizer.BattleMapTileInteractables.Count)], battleMapTile.transform.position, Quaternion.identity);
			AdditionalObjectsToClean.Add(interactableObject);
			battleMapTile.SetInteractableTile(interactableObject.GetComponent<BattleMapTileInteractable>());
			battleMapInteractableTileRandomizer.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Ignores duplicates, so one interactable cannot be triggered or have its duration reduced
	/// twice in a single round.
	/// </summary>
	public void AddBattleMapTileInteractable(BattleMapTileInteractable battleMapTileInteractable)
	{
		if (!BattleMapTileInteractables.Contains(battleMapTileInteractable))
		{
			BattleMapTileInteractables.Add(battleMapTileInteractable);
		}
	}

	public void CheckAreaOfEffectTiles()
	{
		foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
		{
			if (battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.AREA_OF_EFFECT)
			{
				battleMapTileInteractable.CheckAreaOfEffect();
			}
		}
	}

	public void AddBattlemapSimpleObstacle(BattleMapSimpleObstacle battleMapSimpleObstacle)
	{
		BattleMapSimpleObstacle.Add(battleMapSimpleObstacle);
	}

	public void RemoveBattlemapSimpleObstacle(BattleMapSimpleObstacle battleMapSimpleObstacle)
	{
		BattleMapSimpleObstacle.Remove(battleMapSimpleObstacle);
	}

	public List<BattleMapSimpleObstacle> GetBattlemapSimpleObstacles()
	{
		return BattleMapSimpleObstacle;
	}

	public void ClearBattleMapSimpleObstacles()
	{
		BattleMapSimpleObstacle.Clear();
	}

	public void ShowTileValues(BattleCharacter battleCharacter)
	{
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.ShowValueText(battleCharacter);
		}
	}

	public void OnRoundEnd()
	{
		foreach (BattleMapTileInteractable battleMapTileInteractable in BattleMapTileInteractables)
		{
			// The random-chance type rolls TileTriggered only when it is that type, because of
			// short-circuiting. Every trigger also needs a character standing on the tile.
			if ((battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_AT_ROUNDEND || battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_WHEN_PASSED_AND_ENDROUND || (battleMapTileInteractable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_AT_ROUNDEND_RANDOMCHANCE && battleMapTileInteractable.TileTriggered())) && battleMapTileInteractable.BattleMapTile.GetBattleCharacter() != null)
			{
				battleMapTileInteractable.Trigger(battleMapTileInteractable.BattleMapTile.GetBattleCharacter());
			}
			// Duration goes down whether or not the tile triggered this round.
			if (battleMapTileInteractable.TimeLimit)
			{
				battleMapTileInteractable.DecreaseDuration();
			}
		}
	}

	public void CloseTileValues()
	{
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.CloseValueText();
		}
	}

	/// <summary>
	/// For each tile, each side's influence is the average over that side's characters, using
	/// Manhattan distance to each character's first tile. A hero adds 1 within its
	/// CurrentHostileInfluenceRange and 1/d² beyond it. Enemies and neutrals add 1 only on their
	/// own tile and 1/d² elsewhere. Characters with no tile add nothing but still count in the
	/// divisor.
	/// </summary>
	public void UpdateInfluenceMap()
	{
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.SetHeroesInfluence(0f);
			if (BattleManager.GetAdventurerSideCharacters().Count > 0)
			{
				foreach (BattleCharacter adventurerSideCharacter in BattleManager.GetAdventurerSideCharacters())
				{
					if (adventurerSideCharacter.BattleMapTiles.Count <= 0)
					{
						continue;
					}
					Vector2Int location = adventurerSideCharacter.BattleMapTiles[0].Location;
					Vector2Int offset = battleMapTile.Location - location;
					int distance = Mathf.Abs(offset.x) + Mathf.Abs(offset.y);
					if (distance <= adventurerSideCharacter.CurrentHostileInfluenceRange)
					{
						battleMapTile.SetHeroesInfluence(battleMapTile.GetHeroesInfluence() + 1f);
					}
					else
					{
						battleMapTile.SetHeroesInfluence(battleMapTile.GetHeroesInfluence() + 1f / Mathf.Pow(distance, 2f));
					}
				}
				// Example: two heroes, one in range (adds 1) and one at distance 4 out of range
				// (adds 1/16), give 1.0625 / 2 = 0.53125.
				battleMapTile.SetHeroesInfluence(battleMapTile.GetHeroesInfluence() / BattleManager.GetAdventurerSideCharacters().Count);
			}
			battleMapTile.SetEnemyInfluence(0f);
			if (BattleManager.GetMainEnemies().Count > 0)
			{
				foreach (BattleCharacter mainEnemy in BattleManager.GetMainEnemies())
				{
					if (mainEnemy.BattleMapTiles.Count <= 0)
					{
						continue;
					}
					Vector2Int location = mainEnemy.BattleMapTiles[0].Location;
					Vector2Int offset = battleMapTile.Location - location;
					int distance = Mathf.Abs(offset.x) + Mathf.Abs(offset.y);
					if (distance <= 0)
					{
						battleMapTile.SetEnemyInfluence(battleMapTile.GetEnemyInfluence() + 1f);
					}
					else
					{
						battleMapTile.SetEnemyInfluence(battleMapTile.GetEnemyInfluence() + 1f / Mathf.Pow(distance, 2f));
					}
				}
				battleMapTile.SetEnemyInfluence(battleMapTile.GetEnemyInfluence() / BattleManager.GetMainEnemies().Count);
			}
			battleMapTile.SetNeutralInfluence(0f);
			// Skipping when there are no neutrals avoids dividing 0 by a count of 0.
			if (BattleManager.GetNeutralCharacters().Count <= 0)
			{
				continue;
			}
			foreach (BattleCharacter neutralCharacter in BattleManager.GetNeutralCharacters())
			{
				if (neutralCharacter.BattleMapTiles.Count > 0)
				{
					Vector2Int location = neutralCharacter.BattleMapTiles[0].Location;
					Vector2Int offset = battleMapTile.Location - location;
					int distance = Mathf.Abs(offset.x) + Mathf.Abs(offset.y);
					if (distance <= 0)
					{
						battleMapTile.SetNeutralInfluence(battleMapTile.GetNeutralInfluence() + 1f);
					}
					else
					{
						battleMapTile.SetNeutralInfluence(battleMapTile.GetNeutralInfluence() + 1f / Mathf.Pow(distance, 2f));
					}
				}
			}
			battleMapTile.SetNeutralInfluence(battleMapTile.GetNeutralInfluence() / BattleManager.GetNeutralCharacters().Count);
		}
	}

	/// <summary>
	/// Depth-first search over the obstacle tiles connected to the candidate; any loop in that
	/// group makes the candidate invalid.
	/// </summary>
	public bool TileWouldCauseCycle(BattleMapTile battleMapTile, int maxUnitSize)
	{
		List<BattleMapTile> visitedTiles = new List<BattleMapTile>();
		return TilesWouldCauseCycleRecursive(visitedTiles, null, battleMapTile, maxUnitSize);
	}

	/// <summary>
	/// True when any neighbor of the tile would be left with no other walkable exit. An exit is an
	/// unobstructed neighbor at most one height step away.
	/// </summary>
	public bool TileWouldCauseTrapped(BattleMapTile battleMapTile)
	{
		List<BattleMapTile> neighbors = battleMapTile.GetNeighbors();
		foreach (BattleMapTile neighbor in neighbors)
		{
			if (IsTileTrapped(neighbor, battleMapTile))
			{
				return true;
			}
		}
		return false;
	}

	private bool IsTileTrapped(BattleMapTile battleMapTile, BattleMapTile tileToIgnore)
	{
		battleMapTile.GetNeighbors();
		foreach (BattleMapTile neighbor in battleMapTile.GetNeighbors())
		{
			if (neighbor != tileToIgnore && !neighbor.IsObstructedTilesType() && Mathf.Abs(neighbor.Height - battleMapTile.Height) <= 1)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The parent is passed down so that the edge just walked is not counted as a loop. The visited
	/// list is shared across branches, so a tile already reached through another branch and seen
	/// again from a different tile reports a cycle.
	/// </summary>
	private bool TilesWouldCauseCycleRecursive(List<BattleMapTile> visitedTiles, BattleMapTile parentTile, BattleMapTile currentTile, int maxUnitSize)
	{
		visitedTiles.Add(currentTile);
		foreach (BattleMapTile connectedTile in GetConnectedObstacleTiles(currentTile, maxUnitSize))
		{
			if (!visitedTiles.Contains(connectedTile))
			{
				if (!TilesWouldCauseCycleRecursive(visitedTiles, currentTile, connectedTile, maxUnitSize))
				{
					continue;
				}
				return true;
			}
			if (connectedTile != parentTile)
			{
				return true;
			}
		}
		return false;
	}

	private void Update()
	{
		// Debug-only shortcut: hold Left Alt and release Space to toggle influence text on every
		// tile.
		if (BattleManager != null && BattleManager.GlobalDatabase.Debugging && Input.GetKey(KeyCode.LeftAlt) && Input.GetKeyUp(KeyCode.Space))
		{
			ToggleInfluenceMap();
		}
	}

	public void ToggleInfluenceMap()
	{
		foreach (BattleMapTile battleMapTile in BattleMapTiles)
		{
			battleMapTile.ToggleInfluenceText();
		}
	}

	/// <summary>
	/// True when the obstacle group connected to the candidate includes two or more border tiles,
	/// meaning it would run from one edge of the map to another.
	/// </summary>
	public bool TileWouldCauseWall(BattleMapTile battleMapTile, int maxUnitSize)
	{
		List<BattleMapTile> visitedTiles = new List<BattleMapTile>();
		List<BattleMapTile> edgeTiles = new List<BattleMapTile>();
		return TileWouldCauseWallRecursive(visitedTiles, edgeTiles, battleMapTile, maxUnitSize);
	}

	private bool TileWouldCauseWallRecursive(List<BattleMapTile> visitedTiles, List<BattleMapTile> edgeTiles, BattleMapTile currentTile, int maxUnitSize)
	{
		visitedTiles.Add(currentTile);
		// A tile missing any of its four neighbors lies on the map border.
		if (currentTile.TopNeighbor == null || currentTile.LeftNeighbor == null || currentTile.RightNeighbor == null || currentTile.BottomNeighbor == null)
		{
			edgeTiles.Add(currentTile);
		}
		// The check runs right after adding, so the search stops as soon as a second border tile
		// is found, with no need to finish the walk.
		if (edgeTiles.Count >= 2)
		{
			return true;
		}
		foreach (BattleMapTile connectedTile in GetConnectedObstacleTiles(currentTile, maxUnitSize))
		{
			if (!visitedTiles.Contains(connectedTile) && TileWouldCauseWallRecursive(visitedTiles, edgeTiles, connectedTile, maxUnitSize))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Destroys the spawned obstacles and interactables; Unity carries out Object.Destroy at the
	/// end of the frame, not immediately.
	/// </summary>
	public void CleanUp()
	{
		foreach (GameObject objectToClean in AdditionalObjectsToClean)
		{
			UnityEngine.Object.Destroy(objectToClean);
		}
	}

	/// <summary>
	/// Narrows the tiles UtilityClass returns for this depth to those that hold an obstacle or have
	/// a neighbor too high or low to reach. The cycle and wall searches treat these as blocking.
	/// </summary>
	private List<BattleMapTile> GetConnectedObstacleTiles(BattleMapTile battleMapTile, int depth)
	{
		return UtilityClass.GetConnectedTiles(battleMapTile, depth).Where((BattleMapTile tile) => tile.HasObstacleConsiderSize(0) || tile.HasNonReachableHeightNeighbor()).ToList();
	}
}
