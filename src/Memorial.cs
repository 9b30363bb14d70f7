/*
 * Memorial location that lists dead characters and lets the player inspect them and revive them
 * with a revive potion. A fixed pool of DeadAdventurerLineUI rows is filled through the
 * OptimizedGridlayout handler callbacks, which page through Database.DeadCharacters by a lower
 * index. Rows report presses back here, where the single current selection, the information panel
 * and the view button are kept in step. After a revive the row calls OnReviveAdventurer, which
 * uses up one potion and updates the revive button of every visible row.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Memorial : Location, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;

    public AdventurerInformationUI AdventurerInformationUI;
    public List<DeadAdventurerLineUI> DeadAdventurerLineUIs;
    public Transform DeadAdventurersGroup;
    public List<TextMeshProUGUI> DeadAdventurerNames;
    public GameObject AdventurerUIPrefab;
    public DeadAdventurerLineUI CurrentSelectedDeadAdventurer;
    public BaseItem RevivePotion;
    public HubEffectScreenUI HubEffectScreenUI;
    public GeneralButtonUI ViewButton;
    public ControllerPrompt ViewPrompt;
    public OptimizedGridlayout OptimizedGridlayout;
    public ControllerPrompt RevivePrompt;

    /// <summary>
    /// Every row has to be given this Memorial before any press or revive, since rows call back
    /// into it.
    /// </summary>
    public override void CustomInit()
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        foreach (DeadAdventurerLineUI deadAdventurerLineUI in DeadAdventurerLineUIs)
        {
            deadAdventurerLineUI.Init(this);
        }
    }

    public void OpenCharacterInfo()
    {
        HubManager.AdventurerOverviewUI.InitWindow(CurrentSelectedDeadAdventurer.GetCharacter());
    }

    public override void OnNewGameSkip()
    {
    }

    /// <summary>
    /// Clears the selection, then hides the info panel and disables viewing in every case, even
    /// when nothing was selected.
    /// </summary>
    public void UnselectCurrentSelectedDeadAdventurer()
    {
        if (CurrentSelectedDeadAdventurer != null)
        {
            CurrentSelectedDeadAdventurer.UnSelect();
            CurrentSelectedDeadAdventurer = null;
        }
        AdventurerInformationUI.gameObject.SetActive(false);
        ViewButton.Button.interactable = false;
        ViewPrompt.UpdateUI();
    }
    
    /// <summary>
    /// Fills the fixed name labels in DeadCharacters order and blanks the rest; with 3 dead and 5
    /// labels, labels 3 and 4 are emptied. Dead characters beyond the label count get no label.
    /// </summary>
    public override void CustomOnPress()
    {
        UnselectCurrentSelectedDeadAdventurer();
        var i = 0;
        foreach (Character deadCharacter in HubManager.Database.DeadCharacters)
        {
            if(i<DeadAdventurerNames.Count)
                DeadAdventurerNames[i].text = deadCharacter.GetName(TextManager);
            i++;
        }

        for (int j = i; j < DeadAdventurerNames.Count; j++)
        {
            DeadAdventurerNames[j].text = "";
        }
        OptimizedGridlayout.Init();
    }

    public override void CustomOnDisable()
    {
        AdventurerInformationUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// The row calls this after the character has left DeadCharacters. It removes one potion and
    /// then checks the stock again, so using the last potion hides every remaining revive button
    /// and the prompt.
    /// </summary>
    public void OnReviveAdventurer(Character character)
    {
        HubEffectScreenUI.TriggerCharacterRevived(character,TextManager);
        HubManager.RemoveItemStackless(RevivePotion);
        bool anymoreReviveAvailable = HubManager.GetItemAmount(RevivePotion) > 0;
        foreach (DeadAdventurerLineUI deadAdventurerLineUI in DeadAdventurerLineUIs)
        {
            if (deadAdventurerLineUI.gameObject.activeSelf)
            {
                deadAdventurerLineUI.UpdateReviveOption(anymoreReviveAvailable);
            }
        }
        RevivePrompt.gameObject.SetActive(anymoreReviveAvailable);
    }
    
    /// <summary>
    /// The info panel is filled from the character of the row's portrait circle. The previous row
    /// is unselected before the new one becomes current, so that no more than one row stays
    /// selected.
    /// </summary>
    public void OnPressAdventurer(DeadAdventurerLineUI deadAdventurerLineUI)
    {
        AdventurerInformationUI.SetCharacter(deadAdventurerLineUI.AdventurerUICircle.Character, TextManager,HubManager.Database);
        AdventurerInformationUI.gameObject.SetActive(true);
        if (CurrentSelectedDeadAdventurer != null)
        {
            CurrentSelectedDeadAdventurer.UnSelect();
        }
        CurrentSelectedDeadAdventurer = deadAdventurerLineUI;
        ViewButton.Button.interactable = true;
        ViewPrompt.UpdateUI();
    }
    
    #region OptimizedGridlayoutHandler

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return HubManager.Database.DeadCharacters.Count;
    }

    /// <summary>
    /// Row i shows DeadCharacters[lowerIndex + i] and is hidden past the end. With 4 rows, 6 dead
    /// and lowerIndex 3, rows 0 to 2 show entries 3 to 5 and row 3 is hidden. Potion stock is read
    /// once for all rows.
    /// </summary>
    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        var anymoreReviveAvailable = HubManager.GetItemAmount(RevivePotion) > 0;
        for (int i = 0; i < DeadAdventurerLineUIs.Count; i++)
        {
            if (lowerIndex + i < HubManager.Database.DeadCharacters.Count)
            {
                DeadAdventurerLineUIs[i].gameObject.SetActive(true);
                DeadAdventurerLineUIs[i].SetCharacter(HubManager.Database.DeadCharacters[lowerIndex+i], HubManager.TextManager, HubManager.Database, HubManager.GlobalSoundManager, anymoreReviveAvailable);
            }
            else
            {
                DeadAdventurerLineUIs[i].gameObject.SetActive(false);
            }
        }
        RevivePrompt.gameObject.SetActive(anymoreReviveAvailable);
    }

    /// <summary>
    /// Maps a pool row index to the position of that row's character in DeadCharacters. A negative
    /// index gives -1, as does a character that is not in the list.
    /// </summary>
    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0) return -1;
        return HubManager.Database.DeadCharacters.IndexOf(DeadAdventurerLineUIs[index].GetCharacter());
    }

    #endregion
    
    #region ControllerInput
    
    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    /// <summary>
    /// East is the only controller button this location handles, and it leaves the location.
    /// </summary>
    public void OnEastButton()
    {
        ExitLocation();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }

    #endregion

}
