/*
 * Checks every frame whether the post-battle screen is open after a won battle. If the linked
 * interactable tile has not triggered and still has duration left, it records a true "GIRL_SAVED"
 * quest value on the current special quest for this dungeon. It also queues the
 * DIVINEHUNT_GIRL_SAVED story point to be added when the quest completes. The Done flag limits
 * this to once per component.
 */
using System.Collections.Generic;
using UnityEngine;

public class IcefangBossBattlemapSpecialLogic : MonoBehaviour
{
    public BattleMapTileInteractable BattleMapTileInteractable;
    public BattleMap BattleMap;
    
    /// <summary>
    /// Set only once the inner conditions hold. While the screen is open after a loss, or with the
    /// tile already triggered, the checks simply repeat every frame.
    /// </summary>
    private bool Done;

    private void Update()
    {
        if (!Done && BattleMap != null && BattleMap.BattleManager != null && BattleMap.BattleManager.PostBattleScreenUI.gameObject.activeSelf)
        {
            if (!BattleMapTileInteractable.HasAlreadyTriggered() && BattleMapTileInteractable.CurrentDuration > 0 && BattleMap.BattleManager.BattleOutcome == BattleManagerV2.BattleOutcomes.BATTLE_WON)
            {
                // Done is set before the quest check, so when the current quest is missing or not
                // SPECIAL, nothing is recorded and the check is never retried.
                Done = true;
                if (BattleMap.BattleManager.GlobalDatabase.CurrentQuest != null && BattleMap.BattleManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                {
                    SpecialQuest specialQuest = BattleMap.BattleManager.GlobalDatabase.CurrentQuest as SpecialQuest;
                    specialQuest.AddQuestValues(new List<SpecialQuest.QuestValues>()
                    {
                        new SpecialQuest.QuestValues()
                        {
                            BoolValue = true,
                            Identifier = "GIRL_SAVED"
                        }
                    }, BattleMap.BattleManager.QuestMapManager.Dungeon);
                    specialQuest.AdditionalStoryPointsToAddOnComplete.Add(StoryManager.StoryPoints.DIVINEHUNT_GIRL_SAVED);
                   
                    
         
                }
            }
            
            
        }
    }
}
