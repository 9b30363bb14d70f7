/*
 * One row in an item transfer list. SetItem binds a stack and enables the transfer button only
 * when the handler allows a positive amount for this row's TransferTarget. A transfer by mouse or
 * controller plays a sound, then either moves one unit at once or opens the shared amount slider.
 * The slider's accept comes back through HandleAmountSliderAccept. Every transfer and every limit
 * query passes TransferTarget to the handler.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.InputSystem;

public class TransferItemUI : MonoBehaviour, IAmountSliderHandler, ControllerSelectable.IControllerSelectableHandler
{
	public ControllerSelectable ControllerSelectable;
	public GameObject ControllerHighlightImage;
	public ItemUI ItemUI;
	public Button TransferButton;
	public ITransferItemHandler TransferItemHandler;
	public AmountSliderUI AmountSliderUI;
	public AudioClip TransferSound;
	TextManager TextManager;
	GlobalSoundManager GlobalSoundManager;
	public TransferTargets TransferTarget;
	/// <summary>
	/// Registers this row as the handler of its ControllerSelectable. The caller does this
	/// explicitly, where TutorialLineUI does it in Awake.
	/// </summary>
	public void ControllerInit()
	{
		this.ControllerSelectable.Init(this);
	}
	public virtual void SetItem(ItemStack itemStack, ITransferItemHandler transferItemHandler, IEquipmentSlotUIHandler equipmentSlotUIHandler, AmountSliderUI amountSliderUI, TextManager textManager, GlobalSoundManager globalSoundManager)
	{
		this.TextManager = textManager;
		this.GlobalSoundManager = globalSoundManager;
		this.ItemUI.SetItem(itemStack, equipmentSlotUIHandler, null, this.TextManager);
		TransferItemHandler = transferItemHandler;
		this.AmountSliderUI = amountSliderUI;
		if(TransferItemHandler.OnGetMaxTransferrableAmount(itemStack, TransferTarget) > 0)
		{
			TransferButton.interactable = true;
		}
		else
		{
			TransferButton.interactable = false;
		}
	}

	public void UpdateUI()
	{
		this.ItemUI.UpdateUI();
	}

	public void OnTransferItem()
	{
		this.GlobalSoundManager.PlayEffectSound(TransferSound);
		// Stacks of 5 or more open the slider, capped at the handler's maximum for this target;
		// smaller stacks move a single unit. For example, a stack of 3 transfers 1 per press,
		// while a stack of 10 opens the slider.
		if(this.ItemUI.ItemStack.Amount >= 5)
		{
			this.AmountSliderUI.InitWindow(TransferItemHandler.OnGetMaxTransferrableAmount(ItemUI.ItemStack, TransferTarget), ItemUI.ItemStack, this);
			this.AmountSliderUI.gameObject.SetActive(true);
		}
		else
		{
			TransferItemHandler.OnTransferItem(ItemUI.ItemStack, 1, TransferTarget);
		}
	}

	public void HandleAmountSliderAccept(ItemStack itemStack, int amount)
	{
		TransferItemHandler.OnTransferItem(itemStack, amount, TransferTarget);
	}
	public void OnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(true);
		this.TransferItemHandler.OnControllerSelect(this);
	}
	public void OnPress(ControllerSelectable controllerSelectable)
	{
		// Controller presses obey the same interactable flag that SetItem set, so a row with
		// nothing transferable ignores them.
		if(this.TransferButton.interactable)
		{
			this.OnTransferItem();
		}
	}
	public void OnControllerStateChanged(bool connected)
	{
	}
	public void UnSelect(ControllerSelectable controllerSelectable)
	{
		ControllerHighlightImage.SetActive(false);
	}

	public bool CanBeSelected()
	{
		return true;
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
	public void OnButtonNorth()
	{
	}
	public void OnButtonWest()
	{
		this.TransferItemHandler.OnControllerButtonWest(this);
	}
	public bool HasTooltip()
	{
		return true;
	}
	public void ShowTooltipController()
	{
		// Points the tooltip's controller position at the tooltip's own transform before showing
		// it through ItemUI.
		this.ItemUI.ToolTip.ControllerPosition = this.ItemUI.ToolTip.transform;
		this.ItemUI.ShowTooltip();
	}

	public enum TransferTargets
	{
		TARGET1, TARGET2
	}
}
