/*
 * Clickable NPC marker on a location that starts its event dialogue when pressed and grows while
 * hovered. SetEventDialogue must run before any press or hover, because it supplies the dialogue,
 * the hub manager and the NPC icon.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class LocationNPCDialogueMarkerUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Canvas Canvas;

    private EventDialogue EventDialogue;

    private TextManager TextManager;

    public Image NpcIcon;

    private HubManager HubManager;

    public void SetEventDialogue(EventDialogue eventDialogue, TextManager textManager, HubManager hubManager) {
        EventDialogue = eventDialogue;
        TextManager = textManager;
        HubManager = hubManager;
        NpcIcon.sprite = eventDialogue.NPCSource.StandardSprite;
    }

    /// <summary>
    /// The marker hides itself and resets its hover scale and sorting, then adds a UI lock on the
    /// hub before the dialogue opens.
    /// </summary>
    public void OnPress() {
        Canvas.overrideSorting = false;
        transform.localScale = Vector3.one;
        this.gameObject.SetActive(false);
        HubManager.AddUILock(HubManager.gameObject);
        HubManager.DialogueSystem.InitWindow(EventDialogue, HubManager);
    }

    public void OnPointerEnter(PointerEventData eventData) {
        Canvas.overrideSorting = true;
        HubManager.GlobalSoundManager.PlayHoverOverSoundAlternate(HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState());

        // Running tweens are cancelled first so that enter and exit tweens do not fight over the
        // scale.
        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject, Vector3.one*1.2f, 0.3f).setEaseOutBack();

    }

    public void OnPointerExit(PointerEventData eventData) {
        Canvas.overrideSorting = false;
        LeanTween.cancel(this.gameObject);
        LeanTween.scale(this.gameObject, Vector3.one, 0.3f).setEaseOutBack();

    }
}
