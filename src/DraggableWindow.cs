/*
 * Moves a UI window while it is dragged by adding each pointer movement delta to the RectTransform
 * position cached in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggableWindow : MonoBehaviour, IDragHandler {

	private RectTransform rectTransform;

	void Start()
	{
		rectTransform = GetComponent<RectTransform>();
	}

    public void OnDrag(PointerEventData eventData)
    {
        rectTransform.position += (Vector3)eventData.delta;
    }
}
