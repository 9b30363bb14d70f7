/*
 * Dialogue scene asset made of spoken lines, player options, outcomes and presentation settings.
 * Scenes link to further scenes through NextScene, InputNextScene and each option's NextScene, so
 * together they form a graph that can loop back on itself. OnValidate reports incomplete authoring
 * in the editor. AddNPCToList walks the graph depth-first to collect each distinct NPC, and a
 * shared visited list lets the walk end on cycles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using UnityEngine.Localization;
using static DialogueSystem;

    [CreateAssetMenu(fileName = "New DialogueScene", menuName = "DialogueSystem/DialogueScenes")]
    public class DialogueScene : BaseScriptableObject
    {
        [SerializeField]
        public List<DialogueOption> DialogueOptions = new List<DialogueOption>();
        [SerializeField]
        public List<DialogueSceneDialogue> DialogueSceneDialogues = new List<DialogueSceneDialogue>();
        public List<EventDialogueOutcome> EventDialogueOutcomes = new List<EventDialogueOutcome>();
        public Sprite Background;
        public bool GradualBackgroundChange;
        public DialogueScene NextScene;
        public AudioClip BGMToChangeTo;
        public bool Repeatable;
        public bool StopMusic;
        public float MusicTransitionTime;
        public bool GetInput;
        /// <summary>
        /// The inspector shows this field depending on GetInput, and AddNPCToList follows it only
        /// while GetInput is set.
        /// </summary>
        [ConditionalField("GetInput", false)]
        public DialogueScene InputNextScene;

        public override BaseScriptableObject GetNewInstance()
        {
            return Instantiate(this);
        }


        private void OnValidate()
        {
            foreach(DialogueOption option in DialogueOptions)
            {
                if(option.NextScene == null) {
                    Debug.LogError(name + ": A dialogue option is missing next scene", this);
                }

                if(option.DialogueOptionTextKey.IsEmpty)
                {
                    Debug.LogError(name + ": missing Text", this);
                }
            }

            if(DialogueSceneDialogues.Count == 0)
            {
                Debug.LogError(name + ": No dialogues", this);
            }

            // Returns at the first line without text, so at most one such error is logged per
            // validation.
            foreach  (DialogueSceneDialogue dialogueScene in DialogueSceneDialogues)
            {
                if (string.IsNullOrEmpty(dialogueScene.Dialogue.Text))
                {
                    Debug.LogError(name + ": A dialogue is missing text", this);
                    return;
                }
            }
        }

        public void AddNPCToList(ref List<NPC> npcs, ref List<DialogueScene> dialogueScenesVisited)
        {
            // The visited list is shared across the whole walk. Without this check, a scene
            // leading back to an earlier one would recurse forever.
            if (dialogueScenesVisited.Contains(this))
                return;

            dialogueScenesVisited.Add(this);

            foreach (DialogueSceneDialogue dialogueSceneDialogue in DialogueSceneDialogues)
            {
                // Each NPC is added once, even if it speaks in many lines or scenes.
                if (!npcs.Contains(dialogueSceneDialogue.NPC))
                    npcs.Add(dialogueSceneDialogue.NPC);
            }

            // Option targets are walked before NextScene and InputNextScene, which fixes the order
            // NPCs appear in the result.
            foreach (DialogueOption option in DialogueOptions)
            {
                option.NextScene.AddNPCToList(ref npcs, ref dialogueScenesVisited);
            }

            if (NextScene != null)
                NextScene.AddNPCToList(ref npcs, ref dialogueScenesVisited);

            // An assigned InputNextScene is ignored while GetInput is false.
            if (GetInput && InputNextScene != null)
                InputNextScene.AddNPCToList(ref npcs, ref dialogueScenesVisited);
        }
          


        public enum SceneEffects
        {
            NONE,
            SHAKE,
            NPC_INTRODUCTION,
            NPC_FADEOUT,
            WHITE_FLASH,
            SMOKE_BOMB,
            INTERACT_KEY_REPLACER
        }

        /// <summary>
        /// One spoken line: the speaker, their emotion and text, plus an optional scene effect and
        /// sound, and flags to hide the NPC or continue automatically.
        /// </summary>
        [Serializable]
        public struct DialogueSceneDialogue
        {
            public NPC NPC;
            public bool NPCTalking;
            public Emotions NPCEmotion;
            public LocalizedString DialogueKey;
            public GameText.GameTextStruct Dialogue;
            public SceneEffects SceneEffect;
            public AudioClip AudioClip;
            public bool HideNPC;
            public bool AutoContinue;
        }
    }
