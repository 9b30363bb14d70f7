/*
 * Drives a gatherable resource tile: interacting locks the quest map and plays a gather animation,
 * and AddRessources then rolls loot for every covered tile, frees those tiles and releases the
 * lock. AddRessources reads the AdventurerFigure stored by OnInteract, so OnInteract must run
 * first, and the lock it adds is removed only in AddRessources.
 */
using System.Collections.Generic;
using UnityEngine;
using Kryz.CharacterStats;

public class RessourceTile : InteractableTile
{
    public Animator Animator;
    public RessourceTypes RessourceType;

    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        this.SetInteractable(false);
        ButtonPrompt.SetActive(false, TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
        AdventurerFigure = adventurerFigure;
        AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        // The global flag triples the playback speed of the gather animation; otherwise the speed
        // is set back to 1 so an earlier value does not carry over.
        if (AdventurerFigure.DungeonV2.QuestMapManager.GlobalDatabase.RessourceFastAnimationSpeed)
        {
            this.Animator.speed = 3f;
        }
        else
        {
            this.Animator.speed = 1f;
        }
        this.Animator.Play("GatherRessource");
    }

    public void AddRessources()
    {
        QuestMapManager questMapManager = AdventurerFigure.DungeonV2.QuestMapManager;

        List<ItemStack> itemStacks = new();

        foreach (var tileV2 in TileV2s)
        {
            var lootTable = questMapManager.GetRessourceLootTable(RessourceType);
            // Each tile rolls with the loot modifier plus 0.3 per quest difficulty level, so a
            // modifier of 1 at difficulty 2 rolls with 1.6; no guaranteed rarities are requested.
            itemStacks.AddRange(lootTable.GetRandomRewards(questMapManager.GetLootModifier() + (0.3f * questMapManager.GlobalDatabase.CurrentQuest.Difficulty), questMapManager.GetLootMaxTier(), questMapManager.GetLootMinTier(), new System.Collections.Generic.List<LootTableBase.GuaranteedRarityAmountStruct>()));
            tileV2.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);

        }
        // Releases the lock taken in OnInteract, then sends the rewards of all tiles to one
        // preview.
        questMapManager.RemoveLock(this);
        questMapManager.AddItemsPreview(itemStacks);
    }

    public override void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
        // A tile that is not interactable after base setup is hidden and its grid tile is turned
        // free, so the grid treats it as free ground.
        if (!Interactable)
        {
            gameObject.SetActive(false);
            tileV2.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }
    }

    public void RemoveRessource()
    {
        gameObject.SetActive(false);
    }

    public enum RessourceTypes
    {
        ORE,
        WOOD,
        HERBS
    }
}
