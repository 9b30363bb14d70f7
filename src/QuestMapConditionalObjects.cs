/*
 * Shows or hides a quest-map object depending on quest state, and sets the draw order of its
 * sprites. With an EventTile assigned, the object is visible only while that tile has a next
 * possible event, and the tile's cells are retyped to match. Without one, it is visible only when
 * the quest holds every value in NeededValues.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class QuestmapConditionalObjects : MonoBehaviour
{
    public List<SpecialQuest.QuestValues> NeededValues = new List<SpecialQuest.QuestValues>();
    public EventTile EventTile;
    public List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();
    public TileV2.TilesTypes TilesType;
    public SortingGroup SortingGroup;

    /// <summary>
    /// Returns false at the first needed value the quest lacks, so every value is required and an
    /// empty NeededValues list yields true.
    /// </summary>
    private bool ConditionFullfilled(SpecialQuest specialQuest)
    {
        foreach (SpecialQuest.QuestValues questValue in NeededValues)
        {
            if (!specialQuest.HasQuestValue(questValue))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Without a SortingGroup, each renderer gets the base order plus its list index, so order 10
    /// with three renderers gives 10, 11 and 12. With a group, only the group's order is set.
    /// </summary>
    public void ChangeSpriteOrder(int order)
    {
        if (SortingGroup == null)
        {
            for (int i = 0; i < SpriteRenderers.Count; i++)
            {
                SpriteRenderer spriteRenderer = SpriteRenderers[i];
                spriteRenderer.sortingOrder = order + i;
            }
        }
        else
        {
            SortingGroup.sortingOrder = order;
        }
    }

    public void CheckCondition(SpecialQuest specialQuest, QuestMapManager questMapManager)
    {
        if(EventTile != null)
        {
            // When an EventTile is set but not interactable, neither the object's active state nor
            // its tiles are changed.
            if (EventTile.Interactable)
            {
                bool isActive = EventTile.GetNextPossibleEvent(questMapManager) != null && EventTile.Interactable;
                gameObject.SetActive(isActive);
                // Hidden events free their tiles, and visible ones mark them as points of
                // interest.
                foreach (TileV2 tile in EventTile.TileV2s)
                {
                    if (!isActive)
                    {
                        tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
                    }
                    else
                    {
                        tile.ChangeTilesType(TileV2.TilesTypes.POINT_OF_INTEREST_TILE);
                    }
                }
            }
        }
        else
        {
            if (ConditionFullfilled(specialQuest))
            {
                gameObject.SetActive(true);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }
}
