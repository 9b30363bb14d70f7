/*
 * A dialogue outcome that records reaching a story point in the database and then broadcasts
 * UPDATE_UI so the UI refreshes.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New EventDialogueOutcomeStory", menuName = "DialogueSystem/EventDialogueOutcomeStory")]
public class EventDialogueOutcomeStory : EventDialogueOutcome
{
    public StoryManager.StoryPoints StoryPoint;

    public override BaseScriptableObject GetNewInstance()
    {
        return UnityEngine.Object.Instantiate(this);
    }

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.STORYPOINT;
    }

    public override void HandleOutCome(Database database, EventManager eventManager, TextManager textManager)
    {
        database.OnStoryPointReached(StoryPoint);
        // The payload here is null, while EventManager.UpdateUI sends an empty list, so UPDATE_UI
        // handlers must accept both.
        eventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
    }
}
