/*
 * Forwards UI drop events to a DropAreaHandler and tints its image while a drag hovers over it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class DropAreaUI : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public DropAreaHandler DropAreaHandler;
    public Image Image;
    public Color OriginalColor;
    public Color HighlightColor;

    private void Awake()
    {
        Image.color = OriginalColor;
    }

    public void OnDrop(PointerEventData eventData)
    {
        DropAreaHandler.OnDrop();
    }

    /// <summary>
    /// Highlights only when the handler reports a drag in progress. Pointer exit always restores
    /// the original color, even when no highlight was applied.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (DropAreaHandler.IsDragging())
        {
            Image.color = HighlightColor;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Image.color = OriginalColor;
    }
}
