/*
 * Dialogue asset holding the entry scene, background, music and end-of-dialogue settings. It finds
 * every NPC reachable from the first scene by passing a fresh NPC list and an empty visited-scene
 * list to DialogueScene.AddNPCToList. LoadAssets then asks each of those NPCs to load its assets
 * through the given GlobalSceneManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

    [CreateAssetMenu(fileName = "New Dialogue", menuName = "DialogueSystem/Dialogues")]
    public class Dialogue : BaseScriptableObject
    {
        public AudioClip BGMToPlay;
        public DialogueScene FirstScene;
        public Sprite BackGround;
        public EventDialogueOutcome EventDialogueOutcome;
        public bool RemoveBackgroundShade;
        public OnDialogueEndEffects OnDialogueEndEffect;

        public override BaseScriptableObject GetNewInstance()
        {
            return Instantiate(this);
        }

        /// <summary>
        /// This check runs only in the editor. It logs an error when no first scene is set, because
        /// GetAllParticipaticipatingNPCs dereferences FirstScene without a null check.
        /// </summary>
        private void OnValidate()
        {
            if(FirstScene == null)
            {
                Debug.LogError(name + " is missing a scene");
                return;
            }         
        }

        public List<NPC> GetAllParticipaticipatingNPCs()
        {
            List<NPC> npcs = new List<NPC>();
            List<DialogueScene> dialogueScenes = new List<DialogueScene>();

            FirstScene.AddNPCToList(ref npcs, ref dialogueScenes);

            return npcs;
        }

        public void LoadAssets(GlobalSceneManager globalSceneManager)
        {
            foreach(NPC npc in GetAllParticipaticipatingNPCs())
            {
                npc.LoadAssets(globalSceneManager);
            }
        }

        public enum OnDialogueEndEffects
        {
            NONE,
            BLEND_TO_DARK,
            END_GAME
        }
    }
