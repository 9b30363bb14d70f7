/*
 * Scrolls the adventurers overview by Steps every frame while the left mouse button is held with
 * the pointer over this button, unless a drag is under way. The image colour shows the state:
 * light grey on hover, darker grey while pressed, white once the pointer leaves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableAdventurersMoveButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public Image ButtonImage;
    public float Steps;
    private bool MoveButton = false;
    private bool MouseInside = false;
    public DraggableAdventurersOverview DraggableAdventurersOverview;



    public void OnPointerClick(PointerEventData eventData)
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ButtonImage.color = new Color(0.75f, 0.75f, 0.75f, 1.0f);

        MouseInside = true;

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ButtonImage.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        MouseInside = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (!DraggableAdventurersOverview.IsDragging)
        {
            // Releasing the mouse or leaving the button ends the press, and the pressed grey
            // returns to hover grey; after leaving, the colour is already white from OnPointerExit
            // and stays so.
            if ((!Input.GetMouseButton(0)) || MouseInside == false)
            {
                if (MoveButton)
                {
                    MoveButton = false;
                    if (ButtonImage.color == new Color(0.5f, 0.5f, 0.5f, 1.0f))
                        ButtonImage.color = new Color(0.75f, 0.75f, 0.75f, 1.0f);
                }
            }
            else if (Input.GetMouseButton(0) && MouseInside == true)
            {
                DraggableAdventurersOverview.Scroll(Steps);
                // The click sound and pressed colour are applied once per press, not on every
                // frame the scroll repeats.
                if (!MoveButton)
                {
                    DraggableAdventurersOverview.GlobalSoundManager.PlayButtonClickedSound();
                    ButtonImage.color = new Color(0.5f, 0.5f, 0.5f, 1.0f);
                    MoveButton = true;
                }
            }
        }
    }
}
