/*
 * One row in the title list. It shows a title's name at the chosen character's stage, together
 * with the holder's portrait and party background, and colours itself by selection state. Mouse
 * clicks and controller presses both end in OnPressButton, which selects the row and reports it to
 * the TavernSpreadingNameGroup passed in SetCharacter. Hovering shows a highlight only on
 * unselected rows.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.InputSystem;

public class TitleLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ControllerSelectable.IControllerSelectableHandler
{
    private bool Selected;
    public PortraitUI PortraitUI;
    public AdventurerTitle Title;
    public Image BackGround;
    public Image HighlightImage;
    public TextMeshProUGUI TitleNameText;
    public PartyBackgroundUI PartyBackgroundUI;

    private TavernSpreadingNameGroup TavernSpreadingNameGroup;

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightObject;

    /// <summary>
    /// Binds the row to a title and resets its selection; the portrait is shown only when the title
    /// has a holder. The group's CurrentSelectedAdventurerLineUI must already be set, because
    /// UpdateUI reads its character.
    /// </summary>
    public void SetCharacter(AdventurerTitle adventurerTitle, TavernSpreadingNameGroup tavernSpreadingNameGroup)
    {
        TavernSpreadingNameGroup = tavernSpreadingNameGroup;
        Selected = false;
        Title = adventurerTitle;
        if (Title.GetAssignedCharacter() != null)
        {
            PortraitUI.setCharacter(Title.GetAssignedCharacter());
            PortraitUI.gameObject.SetActive(true);
        }
        else
        {
            PortraitUI.gameObject.SetActive(false);
        }
        UpdateUI();
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void OnSelect()
    {
        // The hover highlight is hidden here because, once the row is selected, pointer exit no
        // longer clears it.
        Selected = true;
        HighlightImage.gameObject.SetActive(false);
        UpdateUI();
    }

    public void UnSelect()
    {
        Selected = false;
        UpdateUI();
    }

    public void UpdateUI()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        if (Selected)
        {
            BackGround.color = globalVariableTable.GenericLineSelectedColor;
        }
        else
        {
            BackGround.color = globalVariableTable.GenericLineUnselectedColor;
        }

        // The name uses the selected adventurer's own fame stage for this title, not the stage
        // being browsed in the overview.
        TitleNameText.text = Title.GetTitleNameText(TavernSpreadingNameGroup.TextManager, TavernSpreadingNameGroup.CurrentSelectedAdventurerLineUI.Character, Title.GetFameStage(TavernSpreadingNameGroup.CurrentSelectedAdventurerLineUI.Character));
        PartyBackgroundUI.SetCharacter(Title.GetAssignedCharacter());

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnPressButton();
        }
    }

    private void OnPressButton()
    {
        TavernSpreadingNameGroup.GlobalSoundManager.PlayButtonClickedSound();
        OnSelect();
        TavernSpreadingNameGroup.OnSelect(this);
    }

    /// <summary>
    /// Controller focus only highlights the row; the group is informed only on press, through
    /// OnPressButton.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        TavernSpreadingNameGroup.GlobalSoundManager.PlayButtonClickedSound();
        OnPressButton();
    }

    public void OnControllerStateChanged(bool connected)
    {
 
    }

  

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }

    /// <summary>
    /// Every row can always take controller focus.
    /// </summary>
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
        return false;
    }

    public void ShowTooltipController()
    {
        
    }
}
