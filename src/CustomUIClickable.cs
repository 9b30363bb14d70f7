/*
 * Passes pointer events from a UI element with no Button to the handler given in Init, along with
 * the element itself, so one handler can serve many elements. Only left and right clicks are
 * passed on. Init must run first, because each callback calls Handler directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// MonoBehaviour to react to clicks and Pointer to Items that dont have button Components
/// </summary>
public class CustomUIClickable : MonoBehaviour, IPointerClickHandler , IPointerEnterHandler, IPointerExitHandler
{
    public ICustomUIClickableHandler Handler;

    public void Init( ICustomUIClickableHandler handler )
    {
        Handler = handler;
    }

    public void OnPointerClick( PointerEventData eventData )
    {
        switch ( eventData.button )
        {
            case PointerEventData.InputButton.Left:
                Handler.HandleLeftClicked(this);
                break;
            case PointerEventData.InputButton.Right:
                Handler.HandleRightClicked(this);
                break;
        }
    }

    public void OnPointerEnter( PointerEventData eventData )
    {
        Handler.HandlePointerEnter(this);
    }

    public void OnPointerExit( PointerEventData eventData )
    {
        Handler.HandlePointerExit(this);
    }
}
