using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Handles the current NPC that is displayed in front of a location.
/// </summary>
public class LocationNPC : MonoBehaviour
{
    public NPC NPC;
    public Image NPCImage;
    public SpeechBubble SpeechBubble;
    private TextManager TextManager;
    public void SetNPC(NPC npc, TextManager textManager)
    {
        TextManager = textManager;
        NPC = npc;
        // The NPC must be non-null, since its sprite is read immediately.
        NPCImage.sprite = NPC.StandardSprite;

    }

    /// <summary>
    /// Call SetNPC first; this uses the stored NPC and text manager.
    /// </summary>
    public void SpeakLocationLine()
    {
        SpeechBubble.SpeakLine(NPC.GetLocationDialogueLine(TextManager));
    }
}
