/*
 * One row in the enhancement gem picker. It shows a gem stack with the descriptions of its
 * equipment bonuses, and reports pointer clicks or controller focus to its
 * EnhancementGemSelectionWindowUI through OnLineSelected. The Selected flag, set by the window
 * through OnSelect and UnSelect, colours the background and suppresses hover highlighting and
 * repeat clicks. SetEnhancementGem has to run before any input, since the handlers use the window
 * reference it stores.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class EnhancementGemSelectionLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    [SerializeField] public ControllerSelectable ControllerSelectable;
    [SerializeField] public GameObject ControllerHighlightImage;
    [SerializeField] public ItemUI ItemUI;
    [SerializeField] public TextMeshProUGUI EffectText;
    public EnhancementGem EnhancementGem;
    private EnhancementGemSelectionWindowUI EnhancementGemSelectionWindowUI;
    public Image BackGround;
    public GameObject HighlightImage;
    public AudioClipScript AudioClipScript;
    private bool Selected;
    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }
    public void SetEnhancementGem(ItemStack itemStack, TextManager textManager, EnhancementGemSelectionWindowUI enhancementGemSelectionWindowUI)
    {
        Selected = false;
        EnhancementGemSelectionWindowUI = enhancementGemSelectionWindowUI;
        EffectText.text = "";
        ItemUI.SetItem(itemStack, null, null, textManager);
        if (itemStack.BaseItem.GetType() == typeof(EnhancementGem))
        {
            EnhancementGem enhancementGem = itemStack.BaseItem as EnhancementGem;
            EnhancementGem = enhancementGem;
            foreach (EquipmentBonus equipmentBonus in enhancementGem.EquipmentBonus)
            {
                if (EffectText.text != "")
                {
                    EffectText.text += "\n";
                }
                EffectText.text += equipmentBonus.GetDescription(textManager, true);
            }
        }
    }
    public void OnSelect()
    {
        Selected = true;
        UpdateUI();
    }
    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    public void UpdateUI()
    {
        if (Selected)
        {
            BackGround.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
        }
        else
        {
            BackGround.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.SetActive(false);
            AudioClipScript.PlaySound();
            EnhancementGemSelectionWindowUI.OnLineSelected(this);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.SetActive(false);
        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
        EnhancementGemSelectionWindowUI.OnLineSelected(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        if (EnhancementGemSelectionWindowUI.ConfirmButton.interactable)
        {
            EnhancementGemSelectionWindowUI.Confirm();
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
    }

    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        // The tooltip is anchored to this row's transform before it is shown.
        ItemUI.ToolTip.ControllerPosition = transform;
        ItemUI.ShowTooltip();
    }
}
