/*
 * Abstract base for clickable panels that signal state through PanelImage's alpha: 0.25 on hover,
 * 0.5 when selected, 0 otherwise. Subclasses supply the click handling and may override the hover
 * and selection hooks. Only the alpha channel changes; the panel's colour is kept.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public abstract class SelectionScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    public Image PanelImage;
    public bool Selected;
    public abstract void OnPointerClick(PointerEventData eventData);
    public void Start()
    {
        // Start resets Selected, so a value set before Start is overwritten.
        Selected = false;
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        CustomOnPointer(eventData);
    }

    public virtual void CustomOnPointer(PointerEventData pointerEventData)
    {
        PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0.25f);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        CustomOnPointerExit(eventData);
    }

    public virtual void CustomOnPointerExit(PointerEventData eventData)
    {
        // A selected panel is not cleared when the pointer leaves; only UnSelect resets it to 0.
        if (!Selected)
        {
            PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0);
        }
    }

    public virtual void UnSelect()
    {
        Selected = false;
        PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0);
    }

    public virtual void Select()
    {
        Selected = true;
        PanelImage.color = new Color(PanelImage.color.r, PanelImage.color.g, PanelImage.color.b, 0.5f);
    }
}
