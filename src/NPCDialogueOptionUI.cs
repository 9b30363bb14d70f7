/*
 * One NPC portrait in the dialogue list. SetNPC binds the NPC and the services it needs, and
 * enables the button only when the NPC has a talking dialogue. It also shows a bobbing speech
 * bubble while the NPC has new dialogue options. Pressing the button opens that dialogue.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class NPCDialogueOptionUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IListener
{
    public Image NpcImage;

    public RectTransform SpeechBubble;

    private NPC NPC;

    private DialogueSystem DialogueSystem;

    private TextManager TextManager;

    private HubManager HubManager;

    public Button ButtonPart;

    public void SetNPC(NPC npc, DialogueSystem dialogueSystem, TextManager textManager, HubManager hubManager, Database database, EventManager eventManager)
    {
        // addListener ignores a second registration of the same listener, so reusing this slot in
        // a later Init does not make it handle UPDATE_UI twice.
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        HubManager = hubManager;
        TextManager = textManager;
        NPC = npc;
        DialogueSystem = dialogueSystem;
        NpcImage.sprite = NPC.StandardSprite;
        ButtonPart.interactable = NPC.TalkingDialogue != null;
        UpdateUI();
        ResetScale();
    }

    public void UpdateUI()
    {
        SpeechBubble.gameObject.SetActive(NPC.HasNewDialogueOptions(HubManager.Database));
    }

    private void OnEnable()
    {
        // The bubble's y is -6.5 + -3 * |value| as value sweeps from -1 to 1 and back, one second
        // per leg. It sits at -9.5 at both ends and -6.5 at zero, so it bobs twice per sweep.
        LeanTween.value(gameObject, -1, 1, 1).setOnUpdate(value => SpeechBubble.anchoredPosition = new Vector2(-9.5f,-6.5f + (-3 * Mathf.Abs(value)))).setLoopPingPong();
    }

    private void OnDisable()
    {
        LeanTween.cancel(gameObject);
    }

    public void ResetScale()
    {
        transform.localScale = Vector3.one;
    }

    public void OnPressButton()
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        ResetScale();
        DialogueSystem.InitWindow(NPC.TalkingDialogue, HubManager);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }

    public void OnPointerExit(PointerEventData eventData)
    {
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Hidden slots skip the refresh, and the payload is never read, so a null payload is fine.
        if(eventType == Event.EventTypes.UPDATE_UI && gameObject.activeInHierarchy)
        {
            UpdateUI();
        }
    }
}
