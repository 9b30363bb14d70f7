/*
 * A dungeon tile holding the current collect quest's item, which the party picks up by interacting
 * with it. Both init overloads copy the item from the current quest only when that quest is a
 * normal collect quest; otherwise QuestItem keeps whatever it held. OnInteract locks the quest
 * map, frees the tile's cells and plays a Collect animation; RemoveQuestItem then hides the tile,
 * previews one copy of the item for the party and releases the lock.
 */
using System.Collections.Generic;
using UnityEngine;
using Kryz.CharacterStats;

public class QuestItemTile : InteractableTile
{
    public BaseItem QuestItem;
    public Animator Animator;

    [System.Serializable]
    public class QuestItemTileInformation : InteractableTileInformation
    {
    }

    /// <summary>
    /// Saves only the interactable and active flags; QuestItem is read again from the current quest
    /// when the tile is restored.
    /// </summary>
    public override InteractableTileInformation GetInteractableTileInformation()
    {
        return new QuestItemTileInformation
        {
            Interactable = Interactable,
            GameObjectActive = this.gameObject.activeSelf
        };
    }

    public override void InitInteractableTile(TileV2 tileV2, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactionEffect);
        var quest = tileV2.DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest;
        if (quest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            var normal = quest as NormalQuest;
            if (normal.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                var collect = normal as CollectQuest;
                QuestItem = collect.QuestItem;
            }
        }
   
    }


    /// <summary>
    /// The restoring overload, which gets saved state, resolves QuestItem the same way as the fresh
    /// one.
    /// </summary>
    public override void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
        var quest = tileV2.DungeonV2.QuestMapManager.GlobalDatabase.CurrentQuest;
        if (quest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            var normal = quest as NormalQuest;
            if (normal.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                var collect = normal as CollectQuest;
                QuestItem = collect.QuestItem;
            }

        }
    }

    /// <summary>
    /// The map lock taken here is held through the animation until RemoveQuestItem or OnDisable
    /// releases it.
    /// </summary>
    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        AdventurerFigure = adventurerFigure;
        AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        
        // Every tile this object covers becomes a free tile, so the spot stays walkable once the
        // item is gone.
        foreach(var tile in TileV2s)
        {
            tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }
        SetInteractable(false);
        Animator.Play("Collect");
    }

    public void RemoveQuestItem()
    {
        gameObject.SetActive(false);
        // Creates a fresh one-item stack for the collected item, looking up the ItemStack
        // ScriptableObject type by name.
        ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        itemStack.InitItemStack(QuestItem, 1);
        AdventurerFigure.DungeonV2.QuestMapManager.AddItemsPreview(new List<ItemStack> { itemStack });
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Deactivating in RemoveQuestItem also triggers this, so RemoveLock runs here as well as at
    /// its end; the null checks cover a tile that was never interacted with.
    /// </summary>
    private void OnDisable()
    {
        if(AdventurerFigure != null && AdventurerFigure.DungeonV2 != null && AdventurerFigure.DungeonV2.QuestMapManager != null)
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

}
