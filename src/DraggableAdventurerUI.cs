/*
 * A draggable list row for one adventurer. It can be dropped onto a drop area, or placed on the
 * first free one by AutoAssign. Starting a drag plays a sound and registers the row with the
 * shared overview, which highlights the active drop areas. The row then narrows and stops blocking
 * raycasts, so the area under the pointer can receive the drop. Ending a drag resets the row and
 * raises a UI update event, then has the overview clear highlights and refresh row statuses.
 * SetCharacter or Init must run first, because they supply the overview and event manager these
 * handlers use.
 */
using Kryz.CharacterStats;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class DraggableAdventurerUI : DraggableAdventurerBaseUI
{
	public override void OnBeginDrag(PointerEventData eventData)
	{
		if(CantBeDragged)
			return;
		DraggableAdventurersOverview.GlobalSoundManager.PlayDragSound();

		DraggableAdventurersOverview.OnDrag(this);

		OriginalPosition = transform.position;
		Canvas.overrideSorting = true;

		CanvasGroup.interactable = false;
		CanvasGroup.blocksRaycasts = false;

		if(InfoBox != null)
		{
			InfoBox.SetActive(false);
			// Tweens the width from OriginalWidth down to 48 over 0.1 seconds and keeps the
			// current height.
			LeanTween.value(OriginalWidth,48,0.1f).setOnUpdate((float value)=>{RectTransform.sizeDelta = new Vector2(value,RectTransform.sizeDelta.y);});
		}

		if(Handler != null)
		{
			Handler.HandleOnBeginDrag(this);
		}
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		ResetPosition();

		EventManager.triggerEvent(Event.EventTypes.UPDATE_UI,null);
		DraggableAdventurersOverview.OnEndDrag();
		DraggableAdventurersOverview.UpdateDraggableStatuses();
	}

	public void SetCharacter(Character character, HubManager hubManager, DraggableAdventurersOverview draggableAdventurersOverview, AdventurerOverviewUI AdventurerOverviewUI)
	{
		DraggableAdventurersOverview = draggableAdventurersOverview;
		EventManager = hubManager.EventManager;
        AdventurerUICircle.SetCharacter(character, hubManager.TextManager, hubManager,AdventurerOverviewUI);
	}

	public void Init(HubManager hubManager, DraggableAdventurersOverview draggableAdventurersOverview)
	{
		DraggableAdventurersOverview = draggableAdventurersOverview;
		EventManager = hubManager.EventManager;
	}

	public override void AutoAssign()
	{
		if(DraggableAdventurersOverview.DropAdventurerAreaUIs != null)
		{
			DraggableAdventurersOverview.OnDrag(this);

			foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DraggableAdventurersOverview.DropAdventurerAreaUIs)
			{
				if(dropAdventurerAreaUI.gameObject.activeSelf && dropAdventurerAreaUI.Character == null)
				{
					if(dropAdventurerAreaUI.IsDroppable())
					{
						dropAdventurerAreaUI.SimpleDrop();
						break;
					}
				}
			}
			// The dragged row is cleared before OnDropAdventurer, because SortAdventurers skips
			// the current dragged row and would otherwise leave this row out of the layout.
			DraggableAdventurersOverview.CurrentDraggedAdventurerUI = null;
			DraggableAdventurersOverview.OnEndDrag();
			DraggableAdventurersOverview.OnDropAdventurer();
		}
	}
}
