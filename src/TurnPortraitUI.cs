/*
 * Shows one turn portrait in the timeline, bound to one battle character. Mouse and controller
 * input share the same paths: hover or selection enlarges it and shows the unit marker during the
 * allies' turn, leaving shrinks it, and clicks or the north button open character info or move the
 * camera. OutOfTimeline, set by the timeline, decides whether a controller may select it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class TurnPortraitUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler,
    ControllerSelectable.IControllerSelectableHandler

{
    public ControllerSelectable ControllerSelectable;
    public bool OutOfTimeline = false;
    public Canvas Canvas;
    public PortraitUI PortraitUI;
    public BattleCharacter BattleCharacter;
    private BattleCharacterInfoUI BattleCharacterInfoUI;
    public RectTransform RectTransform;
    public Color AdventurerColor;
    public Color AllyColor;
    public Color EnemyColor;
    public Color NeutralColor;
    public Image BackgroundImage;

    public bool Temporary;
    private void OnDisable()
    {
        StopAllCoroutines();
    }

    private void Awake()
    {
        // Binds the selectable to this handler so controller callbacks reach it.
        ControllerSelectable.Init(this);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // A right click opens the info panel and a left click makes the camera follow the
        // character; other buttons do nothing.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            BattleCharacterInfoUI.OpenInfo(BattleCharacter);
        }
        else
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                BattleCharacter.BattleManager.SetCameraFollow(BattleCharacter.transform, true);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Debug view of tile values, shown only for characters with enemy AI.
        if (BattleCharacter.BattleManager.GlobalDatabase.Debugging && BattleCharacter.EnemyAI != null)
        {
            BattleCharacter.BattleManager.BattleMap.ShowTileValues(BattleCharacter);
        }

        if (BattleCharacter.BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.ALLY_TURN)
        {
            Enlarge();
            BattleCharacter.BattleManager.UnitMarkerSimple.SetBattleCharacter(BattleCharacter);
            BattleCharacter.BattleManager.UnitMarkerSimple.gameObject.SetActive(true);
        }
    }

    public void Enlarge()
    {
        LeanTween.scale(gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.1f);
        // Sorting order comes from the x position plus 100 when enlarged and plus 10 otherwise, so
        // the hovered portrait draws over its neighbours; at x 5.5 that is 106 against 16.
        Canvas.sortingOrder = Mathf.RoundToInt(RectTransform.anchoredPosition.x + 100);
        Canvas.overrideSorting = true;
    }

    public void Shrink()
    {
        LeanTween.scale(gameObject, new Vector3(1f, 1f, 1f), 0.1f);
        Canvas.sortingOrder = Mathf.RoundToInt(RectTransform.anchoredPosition.x + 10);
        Canvas.overrideSorting = false;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Exit always hides the marker and shrinks the portrait, even outside the allies' turn
        // where enter did not enlarge it.
        if (BattleCharacter.BattleManager.GlobalDatabase.Debugging)
        {
            BattleCharacter.BattleManager.BattleMap.CloseTileValues();
        }

        BattleCharacter.BattleManager.UnitMarkerSimple.gameObject.SetActive(false);

        Shrink();
    }

    public void SetBattleCharacter(BattleCharacter battleCharacter, TextManager textManager,
        BattleCharacterInfoUI battleCharacterInfoUI)
    {
        Canvas.overrideSorting = false;
        BattleCharacterInfoUI = battleCharacterInfoUI;
        BattleCharacter = battleCharacter;
        PortraitUI.setBaseCharacter(battleCharacter.GetBaseCharacter(), textManager);
        BackgroundImage.color = UtilityClass.GetBackgroundColorForBattleCharacter(battleCharacter);
        UpdateUI();
    }

    public void UpdateUI()
    {
        // Clears any scale left over from Enlarge and restores the default sorting.
        if (transform.localScale != Vector3.one)
        {
            transform.localScale = Vector3.one;
        }

        Canvas.sortingOrder = Mathf.RoundToInt(RectTransform.anchoredPosition.x + 10);
        Canvas.overrideSorting = false;
    }

    public void MoveToXPosition(float xPosition, float animationTime)
    {
        // Stopping all coroutines cancels a move that is still running, so only the newest target
        // applies.
        StopAllCoroutines();
        StartCoroutine(MoveToXPositionCoroutine(xPosition, animationTime));
    }

    

    public void MoveToYPosition(float yPosition, float animationTime)
    {
        StopAllCoroutines();
        StartCoroutine(MoveToYPositionCoroutine(yPosition, animationTime));
    }

    public IEnumerator MoveToXPositionCoroutine(float xPosition, float animationTime)
    {
        float timer = 0;
        // Moves linearly over animationTime: going from x 0 to 60 in 0.3 s, the portrait is at 30
        // once 0.15 s has passed. Steps advance by Time.deltaTime and wait for a fixed update
        // between them; a zero or negative time skips the loop and snaps to the target.
        float distance = xPosition - RectTransform.anchoredPosition.x;
        Vector2 currentPosition = RectTransform.anchoredPosition;
        while (timer < animationTime)
        {
            RectTransform.anchoredPosition = currentPosition + new Vector2(distance * (timer / animationTime),0);
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        // Snaps to the exact target and keeps the starting y.
        RectTransform.anchoredPosition = new Vector2(xPosition, currentPosition.y);
        yield return null;
    }

    public IEnumerator MoveToYPositionCoroutine(float yPosition, float animationTime)
    {
        float timer = 0;
        float distance = yPosition - RectTransform.anchoredPosition.y;
        Vector2 currentPosition = RectTransform.anchoredPosition;
        while (timer < animationTime)
        {
            RectTransform.anchoredPosition = currentPosition + new Vector2(0,distance * (timer / animationTime));
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        // Ends at the starting x and the target y, so only the vertical position changes after a
        // vertical move.
        RectTransform.anchoredPosition = new Vector2(currentPosition.x, yPosition);
        yield return null;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        // Controller selection reuses the hover path and also makes the camera follow the
        // character.
        OnPointerEnter(null);
        BattleCharacter.BattleManager.SetCameraFollow(BattleCharacter.transform, true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
            
    }

    public void OnControllerStateChanged(bool connected)
    {
        
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        OnPointerExit(null);
    }

    /// <summary>
    /// Portraits moved out of the timeline cannot be selected by controller.
    /// </summary>
    public bool CanBeSelected()
    {
        return !OutOfTimeline;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    /// <summary>
    /// Controller counterpart of the right-click info panel.
    /// </summary>
    public void OnButtonNorth()
    {
        BattleCharacterInfoUI.OpenInfo(BattleCharacter);
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
}
