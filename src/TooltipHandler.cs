/*
 * Base for hover tooltips. Pointer enter starts a timer, and Update advances it with unscaled
 * time. Once the timer reaches the database TooltipDelay, Update calls the subclass's ShowTooltip.
 * Pointer exit, disabling or ResetTooltip clear the timer and hide the shared ToolTip.
 * DisableTooltipBehaviour switches all of this off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public abstract class TooltipHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public bool DisableTooltipBehaviour;
	public ToolTip ToolTip;
	protected bool CursorInside;
	protected float Timer;
	public bool ShowingTooltip;
	public void OnDisable()
	{
		// Routed through OnPointerExit so that disabling the object mid-hover hides any tooltip it
		// showed and clears its state.
		this.OnPointerExit(null);
		OnCustomDisable();
	}

	public virtual void OnCustomDisable()
	{

	}

	void Update()
	{
		if(!DisableTooltipBehaviour)
		{
			if(ToolTip == null)
			{
				UtilityClass.FindToolTip(ref ToolTip);
			}

			if(CursorInside && !ShowingTooltip)
			{
				// ShowTooltip runs on every frame past the delay until ShowingTooltip becomes
				// true.
				if(Timer >= UtilityClass.GetDatabaseInstance().TooltipDelay)
				{
					ShowTooltip();
				}
				else
				{
					Timer += Time.unscaledDeltaTime;
				}
			}
			CustomUpdate();
		}
	}

	public virtual void CustomUpdate()
	{
	}
	public virtual void OnPointerEnter(PointerEventData eventData)
	{
		if(!DisableTooltipBehaviour)
		{
			CursorInside = true;
			Timer = 0;
			CustomOnPointerEnter();
		}
	}

	public virtual void OnPointerExit(PointerEventData eventData)
	{
		if(!DisableTooltipBehaviour)
		{
			CursorInside = false;
			Timer = 0;
			ShowingTooltip = false;
			if(ToolTip != null)
			{
				ToolTip.HideToolTip();
			}
			CustomOnPointerExit();
		}
	}

	public void ResetTooltip()
	{
		if(!DisableTooltipBehaviour)
		{
			Timer = 0;
			ShowingTooltip = false;
			ToolTip.HideToolTip();
		}
	}

	public virtual void CustomOnPointerEnter()
	{

	}

	public virtual void CustomOnPointerExit()
	{
	}

	public abstract void ShowTooltip();
}
