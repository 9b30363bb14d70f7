/*
 * Runs the central tile of a room-by-room dungeon sequence: SetRoomType dresses the room as a
 * statue start, a monster fight or a treasure chest, and the three portal tiles are given the
 * types of the next rooms. Interacting with the statue or opening the chest plays a tween while
 * holding a QuestMapManager lock, and then ActivateAllPortals rolls a weighted room type for each
 * portal. In fight rooms, handleEvent reopens the portals once every monster figure is defeated.
 * Moving on goes through TeleportToNextRoom, which stores the chosen type and starts a scene
 * blend; HandleSwitchPart1Done applies that type mid-blend, and HandleSwitchPart2Done releases the
 * lock. Saved state is a TOWKCenterTileInformation carrying the current room type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kryz.CharacterStats;

public class TOWKCenterTile : InteractableTile, IQuestMapSceneHandler, IListener
{
    /// <summary>
    /// Tile that the adventurer figure is teleported onto when HandleSwitchPart1Done sets up the
    /// next room.
    /// </summary>
    public TileV2 StartTile;
    /// <summary>
    /// SetRoomType deactivates the three portal tiles, and ActivateAllPortals gives each one an
    /// independently rolled TOKTeleportType before activating it.
    /// </summary>
    public TileV2 RedPortalTile;
    public TileV2 GreenPortalTile;
    public TileV2 BluePortalTile;
    public AudioClip EffectSound;
    public DungeonV2 DungeonV2;
    public GameObject WizardKingStatue;
    public Material StandardMaterial;
    public Material OutlineMaterial;
    /// <summary>
    /// SetRoomType gives this renderer OutlineMaterial at thickness 0.05; the START interaction
    /// fades the outline away and then swaps in StandardMaterial.
    /// </summary>
    public SpriteRenderer StatueSpriteRenderer;
    public GameObject ParticleEffect;
    /// <summary>
    /// Chosen in SetRoomType; it picks the sprites in InitChest and the loot settings in
    /// GetChestContent.
    /// </summary>
    public UtilityClass.Tiers ChestTier;

    public GameObject ChestObject;
    public GameObject ChestParticleEffect;
    public SpriteRenderer ChestSpriteRenderer;
    /// <summary>
    /// Open-chest sprite matching ChestTier, chosen by InitChest and shown when OnInteract opens
    /// the chest.
    /// </summary>
    private Sprite ChestUnlockedSprite;
    public Animator Animator;
    public AudioClipScript AudioClipScript;
    public bool Static;

    /// <summary>
    /// True once the chest in the current treasure room is opened; SetRoomType clears it before
    /// InitChest, so a new chest starts closed.
    /// </summary>
    private bool ChestUnlocked = false;

    /// <summary>
    /// Its ValueLimit is the base reward value in GetChestContent.
    /// </summary>
    public LootTableValueDriven LootChestTable;

    public Sprite CommonChest;
    public Sprite UncommonChest;
    public Sprite RareChest;
    public Sprite EpicChest;
    public Sprite LegendaryChest;
    public Sprite UnlockedCommonChest;
    public Sprite UnlockedUncommonChest;
    public Sprite UnlockedRareChest;
    public Sprite UnlockedEpicChest;
    public Sprite UnlockedLegendaryChest;

    /// <summary>
    /// Selects the OnInteract branch, and decides whether monster defeats reopen the portals.
    /// </summary>
    public TileV2.TOKRoomTypeTypes CurrentTOKRoomType;
    /// <summary>
    /// Set in TeleportToNextRoom and held until HandleSwitchPart1Done applies it mid-transition.
    /// </summary>
    private TileV2.TOKRoomTypeTypes NextRoomType;
    [Serializable]
    public class TOWKCenterTileInformation : InteractableTile.InteractableTileInformation
    {
        /// <summary>
        /// GetInteractableTileInformation fills only RoomType here besides the base fields, so
        /// Unlocked and Tier keep their defaults in saved data.
        /// </summary>
        public TileV2.TOKRoomTypeTypes RoomType;
        public bool Unlocked = false;
        public UtilityClass.Tiers Tier;
    }

    private void Awake()
    {
        // Looks the dungeon up by the scene object name "DungeonV2" and replaces any inspector
        // value; if no such object exists, the GetComponent call on null throws.
        GameObject dungeonV2 = GameObject.Find("DungeonV2");
        DungeonV2 = dungeonV2.GetComponent<DungeonV2>();
    }

    public override InteractableTileInformation GetInteractableTileInformation()
    {
        TOWKCenterTileInformation towkCenterTileInformation = new TOWKCenterTileInformation();
        towkCenterTileInformation.Interactable = base.Interactable;
        towkCenterTileInformation.GameObjectActive = gameObject.activeSelf;
        towkCenterTileInformation.RoomType = CurrentTOKRoomType;
        return towkCenterTileInformation;
    }

    public override void InitInteractableTile(TileV2 tileV2, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactionEffect);
        // Subscribes handleEvent to monster-defeat events, so a cleared fight room can reopen its
        // portals.
        DungeonV2.QuestMapManager.EventManager.addListener(this, Event.EventTypes.AFTER_MONSTER_DEFEAT);
    }

    /// <summary>
    /// Hides the chest effect, the statue and the chest, so each room type can then enable only
    /// what it needs.
    /// </summary>
    public void ResetTile()
    {
        ChestParticleEffect.SetActive(false);
        WizardKingStatue.SetActive(false);
        ChestObject.SetActive(false);
    }

    /// <summary>
    /// Restored tiles also listen for monster defeats so the portals can reopen once a fight room
    /// is cleared.
    /// </summary>
    public override void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
        DungeonV2.QuestMapManager.EventManager.addListener(this, Event.EventTypes.AFTER_MONSTER_DEFEAT);
        // Expects the TOWKCenterTileInformation built by GetInteractableTileInformation; any other
        // type makes the cast null, and the next line throws.
        TOWKCenterTileInformation towkCenterTileInformation = interactableTileInformation as TOWKCenterTileInformation;
        CurrentTOKRoomType = towkCenterTileInformation.RoomType;
        // Hides the statue and chest before LoadRoomType runs, so no object left from the previous
        // state stays visible.
        ResetTile();
        LoadRoomType();
    }

    /// <summary>
    /// Relative odds for each portal roll. The weights 1, 0, 0.3 and 0.3 sum to 1.6, so a normal
    /// battle comes up 62.5% of the time and elite and treasure 18.75% each. A boss battle never
    /// comes up, because weight 0 gives an empty range.
    /// </summary>
    private List<TeleportTypeWeightStruct> GetTeleportTypeWeights()
    {
        return new List<TeleportTypeWeightStruct>() {
            new TeleportTypeWeightStruct() {Weight = 1, TeleportType = TileV2.TOKRoomTypeTypes.NORMAL_BATTLE},
            new TeleportTypeWeightStruct() {Weight = 0, TeleportType = TileV2.TOKRoomTypeTypes.BOSS_BATTLE},
            new TeleportTypeWeightStruct() {Weight = 0.3f, TeleportType = TileV2.TOKRoomTypeTypes.ELITE_BATTLE},
            new TeleportTypeWeightStruct() {Weight = 0.3f, TeleportType = TileV2.TOKRoomTypeTypes.TREASURE}
        };
    }

    /// <summary>
    /// Weighted pick: each entry gets the half-open range [running sum, running sum + weight), and
    /// one uniform roll over the total selects the entry whose range holds it. With the default
    /// weights the ranges are normal [0,1), boss [1,1), elite [1,1.3) and treasure [1.3,1.6), so a
    /// roll of 1.2 gives ELITE_BATTLE.
    /// </summary>
    private TileV2.TOKRoomTypeTypes GetRandomTeleportType(List<TeleportTypeWeightStruct> teleportTypeWeightStructs)
    {
        float sumWeights = 0;
        List<TeleportTypeWeightStruct> teleportTypeWeightStructsWithRange = new List<TeleportTypeWeightStruct>();
        foreach (TeleportTypeWeightStruct teleportTypeWeightStruct in teleportTypeWeightStructs)
        {
            Vector2 range = new Vector2(sumWeights, sumWeights + teleportTypeWeightStruct.Weight);
            sumWeights += teleportTypeWeightStruct.Weight;
            teleportTypeWeightStructsWithRange.Add(new TeleportTypeWeightStruct() { TeleportType = teleportTypeWeightStruct.TeleportType, Weight = teleportTypeWeightStruct.Weight, Range = range });
        }

        float roll = UnityEngine.Random.Range(0, sumWeights);

        TOWKCenterTile.TeleportTypeWeightStruct current = teleportTypeWeightStructsWithRange.FirstOrDefault(teleport => teleport.Range.x <= roll && teleport.Range.y > roll);

        return current.TeleportType;
    }

    /// <summary>
    /// Rolls each portal separately, so two or all three portals may lead to the same room type;
    /// all types are assigned before any portal is activated.
    /// </summary>
    public void ActivateAllPortals()
    {
        List<TeleportTypeWeightStruct> teleportTypeWeightStructs = GetTeleportTypeWeights();
        RedPortalTile.TOKTeleportType = GetRandomTeleportType(teleportTypeWeightStructs);
        GreenPortalTile.TOKTeleportType = GetRandomTeleportType(teleportTypeWeightStructs);
        BluePortalTile.TOKTeleportType = GetRandomTeleportType(teleportTypeWeightStructs);
        RedPortalTile.ActivatePortal();
        GreenPortalTile.ActivatePortal();
        BluePortalTile.ActivatePortal();
    }

    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        // Kept on the tile; the TREASURE branch and its tween callback reach the quest map manager
        // through this field.
        AdventurerFigure = adventurerFigure;
        switch (CurrentTOKRoomType)
        {
            case TileV2.TOKRoomTypeTypes.START:
                // This GameObject holds the lock for the whole one-second fade; only the tween's
                // completion callback releases it, right before the portals open.
                adventurerFigure.DungeonV2.QuestMapManager.AddLock(this.gameObject);
                ParticleEffect.SetActive(true);
                // Play sound
                adventurerFigure.DungeonV2.QuestMapManager.GlobalSoundManager.PlayEffectSound(EffectSound);
                SetInteractable(false);
                ButtonPrompt.SetActive(false, base.TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
                // Fades the outline thickness from 0.1 down to 0 over one second; at value 0.5 the
                // thickness is 0.05.
                LeanTween.value(1f, 0f, 1f).setOnUpdate((float value) => {
                    StatueSpriteRenderer.material.SetFloat("OutlineThickness", 0.1f*value);
                }).setOnComplete(() => {
                    StatueSpriteRenderer.material = StandardMaterial;
                    adventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this.gameObject);
                    ActivateAllPortals();
                });
                break;
            case TileV2.TOKRoomTypeTypes.TREASURE:
                // Shows the open sprite that InitChest chose for ChestTier; interaction is then
                // turned off so the chest opens only once.
                ChestSpriteRenderer.sprite = ChestUnlockedSprite;
                ChestUnlocked = true;
                SetInteractable(false);
                AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this.gameObject);
                ChestParticleEffect.SetActive(true);
                // The particle starts at local height 0.3 and rises to 1 over one second; loot is
                // granted and the portals open only when that movement finishes.
                ChestParticleEffect.transform.localPosition = new Vector3(0, 0.3f, 0);
                LeanTween.moveLocalY(ChestParticleEffect, 1f, 1f).setOnComplete(() => {
                    AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this.gameObject);
                    GetChestContent();
                    ActivateAllPortals();
                    ChestParticleEffect.SetActive(false);
                });
                break;
        }



    }

    public void LoadRoomType()
    {

    }

    /// <summary>
    /// Clears the room and closes all three portals, then builds the requested type. Interactable
    /// is set true first and only the battle branch turns it off, so START and TREASURE rooms can
    /// be interacted with while fight rooms wait for the monster defeat.
    /// </summary>
    public void SetRoomType(TileV2.TOKRoomTypeTypes tOKRoomTypeType)
    {
        Interactable = true;
        ResetTile();
        RedPortalTile.DeactivatePortal();
        BluePortalTile.DeactivatePortal();
        GreenPortalTile.DeactivatePortal();
        CurrentTOKRoomType = tOKRoomTypeType;
        switch (tOKRoomTypeType)
        {
            case TileV2.TOKRoomTypeTypes.START:
                WizardKingStatue.SetActive(true);
                ParticleEffect.SetActive(false);
                StatueSpriteRenderer.material = OutlineMaterial;
                // The outline starts at 0.05 here, while the fade in the START interaction begins
                // at 0.1.
                StatueSpriteRenderer.material.SetFloat("OutlineThickness", 0.05f);
                break;

            case TileV2.TOKRoomTypeTypes.NORMAL_BATTLE:
            case TileV2.TOKRoomTypeTypes.ELITE_BATTLE:
                // Frees every tile of this room before spawning the monster on the first one.
                foreach (TileV2 tile in TileV2s)
                {
                    tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
                }
                Interactable = false;
                GameObject monsterFigureGameObject = Instantiate(DungeonV2.MonsterFigurePrefab, DungeonV2.QuestMapManager.QuestMapscene.transform);
                monsterFigureGameObject.transform.position = TileV2s[0].transform.position;
                MonsterFigure monsterFigure = monsterFigureGameObject.GetComponent<MonsterFigure>();
                // The last argument asks for an elite encounter only when the room type is
                // ELITE_BATTLE; normal and elite fights share this spawn path.
                EnemyEncounter enemyEncounter = DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest.QuestLocation.GetRandomTOWKEnemyEncounter(0, DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, DungeonV2.QuestMapManager.GetEnemyEncounterPoints(), DungeonV2.QuestMapManager.GetEnemyLevelModifier(), tOKRoomTypeType == TileV2.TOKRoomTypeTypes.ELITE_BATTLE);
                monsterFigure.Init(TileV2s[0], TileV2s[0], 0, 0, enemyEncounter, DungeonV2, false, DungeonV2.QuestMapManager);
                // Adds the figure to the dungeon-wide list that handleEvent scans to decide
                // whether every monster is defeated.
                DungeonV2.MonsterFigures.Add(monsterFigure);
                break;
            case TileV2.TOKRoomTypeTypes.TREASURE:
                ChestObject.SetActive(true);
                foreach (TileV2 tile in TileV2s)
                {
                    tile.ChangeTilesType(TileV2.TilesTypes.CHEST_TILE);
                }
                // Cleared before InitChest so that the closed sprite for the new tier is shown
                // rather than the open one.
                ChestUnlocked = false;
                ChestTier = GetChestRandomChestTier();
                InitChest();


                break;
            case TileV2.TOKRoomTypeTypes.MERCHANT:
                break;
        }
    }

    /// <summary>
    /// Returns COMMON on every call, so chests built by SetRoomType are always common.
    /// </summary>
    public UtilityClass.Tiers GetChestRandomChestTier()
    {
        return UtilityClass.Tiers.COMMON;
    }


    /// <summary>
    /// Builds the reward roll from ChestTier. Higher tiers add guaranteed rarities, exclude COMMON,
    /// raise the tier cap and add a value bonus on top of LootChestTable.ValueLimit. A COMMON chest
    /// keeps the defaults: no guarantees, COMMON excluded, a cap of UNCOMMON and the plain
    /// ValueLimit. The value is then scaled by the quest's loot modifier and rounded, so a limit of
    /// 100 with modifier 1.25 rolls for 125. The items go to the quest map preview, and the tile
    /// UIs are refreshed afterwards.
    /// </summary>
    public void GetChestContent()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        QuestMapManager questMapManager = DungeonV2.QuestMapManager;
        UtilityClass.Tiers tierToExclude = UtilityClass.Tiers.COMMON;
        UtilityClass.Tiers maxTier = UtilityClass.Tiers.UNCOMMON;
        List<LootTableBase.GuaranteedRarityAmountStruct> guaranteedRarityAmountStructs = new List<LootTableBase.GuaranteedRarityAmountStruct>();
        int bonusValue = LootChestTable.ValueLimit;
        switch (ChestTier)
        {
            case UtilityClass.Tiers.COMMON:
                break;
            case UtilityClass.Tiers.UNCOMMON:
                guaranteedRarityAmountStructs.AddRange(globalVariableTable.UncommonGuaranteedRarities);
                tierToExclude = UtilityClass.Tiers.COMMON;
                maxTier = UtilityClass.Tiers.UNCOMMON;
                bonusValue += globalVariableTable.UncommonChestValueModifier;
                break;
            case UtilityClass.Tiers.RARE:
                guaranteedRarityAmountStructs.AddRange(globalVariableTable.RareGuaranteedRarities);
                tierToExclude = UtilityClass.Tiers.COMMON;
                maxTier = UtilityClass.Tiers.RARE;
                bonusValue += globalVariableTable.RareChestValueModifier;
                break;
            case UtilityClass.Tiers.EPIC:
                guaranteedRarityAmountStructs.AddRange(globalVariableTable.EpicGuaranteedRarities);
                tierToExclude = UtilityClass.Tiers.COMMON;
                maxTier = UtilityClass.Tiers.EPIC;
                bonusValue += globalVariableTable.EpicChestValueModifier;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                guaranteedRarityAmountStructs.AddRange(globalVariableTable.LegendaryGuaranteedRarities);
                tierToExclude = UtilityClass.Tiers.COMMON;
                maxTier = UtilityClass.Tiers.LEGENDARY;
                bonusValue += globalVariableTable.LegendaryChestValueModifier;
                break;
        }

        List<ItemStack> items = LootChestTable.GetRandomRewardsWithValue(Mathf.RoundToInt(bonusValue * questMapManager.GetLootModifier()), maxTier, tierToExclude, guaranteedRarityAmountStructs);
        DungeonV2.QuestMapManager.AddItemsPreview(items);
        DungeonV2.QuestMapManager.RemoveLock(this);
        foreach (TileV2 tileV2 in TileV2s)
        {
            tileV2.QuestMapTileUI.UpdateUI();
        }
    }

    /// <summary>
    /// Picks the closed and open sprites for ChestTier; a tier outside the five cases leaves both
    /// unchanged. If ChestUnlocked is already true, the open sprite is shown at once.
    /// </summary>
    public void InitChest()
    {
        switch (ChestTier)
        {
            case UtilityClass.Tiers.COMMON:
                ChestSpriteRenderer.sprite = CommonChest;
                ChestUnlockedSprite = UnlockedCommonChest;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                ChestSpriteRenderer.sprite = UncommonChest;
                ChestUnlockedSprite = UnlockedUncommonChest;
                break;
            case UtilityClass.Tiers.RARE:
                ChestSpriteRenderer.sprite = RareChest;
                ChestUnlockedSprite = UnlockedRareChest;
                break;
            case UtilityClass.Tiers.EPIC:
                ChestSpriteRenderer.sprite = EpicChest;
                ChestUnlockedSprite = UnlockedEpicChest;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                ChestSpriteRenderer.sprite = LegendaryChest;
                ChestUnlockedSprite = UnlockedLegendaryChest;
                break;
        }

        if (ChestUnlocked)
        {
            ChestSpriteRenderer.sprite = ChestUnlockedSprite;
        }
    }

    /// <summary>
    /// NextRoomType must be stored before the scene switcher calls HandleSwitchPart1Done, which
    /// reads it.
    /// </summary>
    public void TeleportToNextRoom(TileV2.TOKRoomTypeTypes tOKRoomTypeType)
    {
        NextRoomType = tOKRoomTypeType;
        DungeonV2.AdventurerFigure.PlayTeleportEffect();
        DungeonV2.QuestMapManager.SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
    }

    /// <summary>
    /// Runs between the two halves of the blend. Only when origin is true does it lock the quest
    /// map, move the adventurer to StartTile and rebuild the room as NextRoomType; it then starts
    /// the second half. The lock stays until HandleSwitchPart2Done.
    /// </summary>
    public void HandleSwitchPart1Done(bool origin)
    {
        if (origin)
        {
            DungeonV2.QuestMapManager.AddLock(this.gameObject);
            DungeonV2.AdventurerFigure.TeleportToTilePortal(StartTile);
            SetRoomType(NextRoomType);
            DungeonV2.QuestMapManager.SceneSwitcher.StartSwitchPart2();
        }
    }

    public void HandleSwitchPart2Done(bool origin)
    {
        // Releases the lock taken in HandleSwitchPart1Done, under the same origin condition.
        if (origin) {
            DungeonV2.QuestMapManager.RemoveLock(this.gameObject);
        }
    }

    /// <summary>
    /// Only battle rooms react to monster defeats. The portals reopen when the red portal reports
    /// it was already triggered and no figure in DungeonV2.MonsterFigures is undefeated. The scan
    /// covers the whole shared list, not just the monster that SetRoomType spawned.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.AFTER_MONSTER_DEFEAT)
        {
            switch (CurrentTOKRoomType)
            {
                case TileV2.TOKRoomTypeTypes.NORMAL_BATTLE:
                case TileV2.TOKRoomTypeTypes.BOSS_BATTLE:
                case TileV2.TOKRoomTypeTypes.ELITE_BATTLE:
                    if (RedPortalTile.IsAlreadyTriggered())
                    {
                        bool all = true;
                        foreach (MonsterFigure monsterFigure in DungeonV2.MonsterFigures)
                        {
                            if (!monsterFigure.IsDefeated())
                            {
                                all = false;
                                break;
                            }
                        }
                        if (all)
                        {
                            ActivateAllPortals();
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Entry for GetRandomTeleportType; Range is filled only in the copies built there and holds
    /// the [start, end) slice of the total weight.
    /// </summary>
    private struct TeleportTypeWeightStruct
    {
        public float Weight;
        public TileV2.TOKRoomTypeTypes TeleportType;
        public Vector2 Range;
    }

}
