/*
 * Pages through its result texts, closes the popup, then moves the adventurer figure either
 * directly or behind a blended scene switch. A direct move passes NextEvent to the teleport call.
 * A blended move teleports between the two switch halves, reported back through the
 * IQuestMapSceneHandler callbacks. It then starts NextEvent itself after a one-second delay. The
 * target is either a relative offset (Length steps in Direction) or an absolute tile at Location,
 * chosen by SpecificLocation.
 */
using UnityEngine;
using MyBox;
using Object = System.Object;
using Kryz.CharacterStats;


[CreateAssetMenu(fileName = "New DecisionTeleportResult", menuName = "WorldEvent/DecisionTeleportResult")]
public class DecisionTeleportResult : EventDecisionResult, IQuestMapSceneHandler
{
    /// <summary>
    /// False means a relative move using Length and Direction; true means a jump to the tile at
    /// Location.
    /// </summary>
    public bool SpecificLocation = false;

    /// <summary>
    /// Chooses a blended scene switch instead of an immediate teleport.
    /// </summary>
    public bool Blend;

    /// <summary>
    /// Read only when SpecificLocation is false.
    /// </summary>
    [ConditionalField("SpecificLocation", true)] 
    public int Length;

    [ConditionalField("SpecificLocation", true)] 
    public AdventurerFigure.Directions Direction;


    /// <summary>
    /// Read only when SpecificLocation is true, and looked up through Dungeon.GetTile.
    /// </summary>
    [ConditionalField("SpecificLocation")]
    public Vector2Int Location;
    
    public override void HandleNextPage()
    {

        if (NextIndex < ResultText.Count)
        {
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex],ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex++;
        }
        else
        {
           // The popup is closed before either path, so the blended switch starts with no popup
           // open.
           EventPopup.CloseEventPopup(PreserveEventTile);
           
           if (this.Blend)
           {
               // This object is passed as both handler arguments, so both switch callbacks below
               // come back here.
               EventPopup.QuestMapManager.SceneSwitcher.StartSwitchPart1(this, this, QuestMapSceneSwitcher.Switches.BLEND);
           }
           else
           {
               // True hands NextEvent to the figure's teleport call, so the follow event starts
               // from there.
               TeleportAdventurers(true);
           }
        }
        
        
    }

    void TeleportAdventurers(bool triggerNextEvent)
    {
        AdventurerFigure adventurerFigure = EventPopup.QuestMapManager.Dungeon.AdventurerFigure;
     
        // CloseEventPopup runs again here, after HandleNextPage already called it. The
        // specific-location branch does not repeat it.
        if (!SpecificLocation)
        {
            EventPopup.CloseEventPopup(PreserveEventTile);
            if (triggerNextEvent)
            {
                adventurerFigure.TeleportTo(Length, Direction, NextEvent);
            }
            else
            {
                adventurerFigure.TeleportTo(Length, Direction);
            }
        }
        else
        {
            TileV2 tile = EventPopup.QuestMapManager.Dungeon.GetTile(Location);
            // If no tile exists at Location, nothing moves, and NextEvent is not passed on either.
            if (tile != null)
            {
                if (triggerNextEvent)
                {
                    adventurerFigure.TeleportToTile(tile, NextEvent);
                }
                else
                {
                    adventurerFigure.TeleportToTile(tile);
                }
            }
            
        }
        
    }
    
    /// <summary>
    /// Runs at the midpoint of the blended switch. The teleport happens without the next event,
    /// which is instead started in HandleSwitchPart2Done.
    /// </summary>
    public void HandleSwitchPart1Done(bool origin)
    {
        if (origin)
        {
            TeleportAdventurers(false);
            EventPopup.QuestMapManager.SceneSwitcher.StartSwitchPart2();
        }
    }

    public void HandleSwitchPart2Done(bool origin)
    {
        if (origin)
        {
            // The QuestMapManager lock is taken with this object before the delayed start. The
            // same object is passed to StartEventDelayed.
            if (NextEvent != null)
            {
                EventPopup.QuestMapManager.AddLock(this);
                EventPopup.QuestMapManager.StartCoroutine(EventPopup.QuestMapManager.WorldEventManager.StartEventDelayed(NextEvent,EventPopup.QuestMapManager, EventPopup.QuestMapManager.TextManager, null, 1f, this));
            }
        }
    }
}
