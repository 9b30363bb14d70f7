/*
 * Dialogue outcome of type EVENT: when handled, it triggers its configured event type through the
 * EventManager and leaves the database and text manager untouched.
 */
using UnityEngine;

    [CreateAssetMenu(fileName = "New DialogueOutcomeTriggerEvent", menuName = "DialogueSystem/DialogueOutcomeTriggerEvent")]
    public class DialogueOutcomeTriggerEvent : EventDialogueOutcome
    {
        public Event.EventTypes EventType;
        public override BaseScriptableObject GetNewInstance()
        {
            return Instantiate(this);
        }

        public override OutcomeTypes GetOutcomeType() {
            return OutcomeTypes.EVENT;
        }

        public override void HandleOutCome(Database database, EventManager eventManager, TextManager textManager)
        {
            eventManager.triggerEvent(EventType);
        }
    }
