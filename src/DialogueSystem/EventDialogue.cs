/*
 * Event dialogue asset tying a dialogue to a source NPC, a location and a priority.
 * RequirementsFullfilled decides whether it is available for the current state, ShouldBeRemoved
 * decides whether it should be dropped, and LoadAssets forwards asset loading to the dialogue's
 * NPCs.
 */
using UnityEngine;

    [CreateAssetMenu(fileName = "New EventDialogue", menuName = "DialogueSystem/EventDialogues")]
    public class EventDialogue : BaseScriptableObject
    {
        public NPC NPCSource;
        public Dialogue Dialogue;
        public ObjectRequirements ObjectRequirements;
        public bool CanBeRemoved;
        public ObjectRequirements.ObjectRequirementStruct RemoveObjectRequirements;
        public int Priority;
        public Locations Location;

        public override BaseScriptableObject GetNewInstance()
        {
            return Instantiate(this);
        }

        public bool RequirementsFullfilled(HubManager hubManager)
        {
            // Without a requirement asset, the dialogue counts as available in every state.
            if (ObjectRequirements == null)
                return true;
            
            return ObjectRequirements.DoesStateFulfillRequirements(hubManager.Database);
        }

        public bool ShouldBeRemoved(Database database)
        {
            // Removal rules apply only when CanBeRemoved is set. Otherwise the removal struct is
            // never consulted.
            if (!CanBeRemoved)
                return false;
            else
                return RemoveObjectRequirements.DoesStateFulfillRequirements(database);
        }

        private void OnValidate()
        {
        }

        public void LoadAssets(GlobalSceneManager globalSceneManager)
        {
            Dialogue.LoadAssets(globalSceneManager);
        }

        public enum Locations
        {
            ALCHEMIST,
            TAVERN,
            BLACKSMITH,
            TRAININGSGROUND,
            MARKETPLACE,
            MEMORIAL,
            CHURCH,
            MANDATORY,
            DORMITORY
        }
    }
