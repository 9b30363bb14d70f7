/*
 * Asset, created from the editor's asset menu, holding a serialized list of NPC emotion sprite
 * sets for dialogue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "NPCDialogueEmotions", menuName = "DialogueSystem/NPCDialogueEmotions")]
public class NPCDialogueEmotions : ScriptableObject
{
    [SerializeField] public List<NPC.EmotionSprites> DialogueSprites = new List<NPC.EmotionSprites>();
}
