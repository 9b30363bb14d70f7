/*
 * Lists the characters that HubManager reports as injured in a scrolling heal window, and pays for
 * forced healing. InitWindow takes a snapshot of that list and clears the record of healed
 * characters, so both hold for one opening. Healed characters stay listed, and their rows show as
 * resting. Init must register this window with the grid layout and the input window before
 * InitWindow runs. The layout binds the HealLineUI rows in the pool through SetItems.
 */
using System.Collections.Generic;
using UnityEngine;

public class HealWindow : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    public Church Church;
    public HubManager HubManager;
    public Transform HealTable;
    public GameObject HealLinePrefab;
    public List<HealLineUI> HealLineUIs = new List<HealLineUI>();
    private List<Character> InjuredCharacters = new List<Character>();
    private List<Character> HealedCharacters = new List<Character>();
    public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;

    public void Init()
    {
        foreach (HealLineUI healLineUI in HealLineUIs)
        {
            healLineUI.ControllerInit();
        }
        OptimizedGridlayout.SetHandler(this);
        ControllerInputWindow.SetHandler(this);
    }

    public void InitWindow()
    {
        InjuredCharacters.Clear();
        // AddRange copies the references into this window's own list, so a character healed during
        // this opening keeps the same index and the row positions stay stable while scrolling.
        InjuredCharacters.AddRange(HubManager.GetInjuredCharacters());
        HealedCharacters.Clear();
        LoadInjureds();
        gameObject.SetActive(true);
    }

    public void LoadInjureds()
    {
        OptimizedGridlayout.Init();
    }

    public void HealCharacter(Character character)
    {
        // Callers gate this call: HealLineUI only reaches it through an interactable button, which
        // requires gold at least ForcedHealingCost.
        HubManager.RemoveGold(GlobalVariableTable.GetInstance().ForcedHealingCost);
        character.HealInjuries(1000f);
        // The mood change is skipped for characters that carry the trait with this id.
        if (character.GetTrait("98ce0eb1-3ce6-49a3-b890-337133cc29e1") == null)
            character.AddMoodChange(GlobalVariableTable.GetInstance().ForcedHealingMoodChange);
        // Recorded so that SetItems can pass healed as true when this character's row is rebound.
        HealedCharacters.Add(character);
    }

    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
        // East leaves the church; the other window-level input handlers in this class are empty.
        Church.ControllerExitLocation();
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

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return InjuredCharacters.Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        for (int i = 0; i < HealLineUIs.Count; i++)
        {
            // With 4 injured characters, 3 rows and lowerIndex 2, rows 0 and 1 show characters 2
            // and 3, and row 2 is hidden.
            if (lowerIndex + i < InjuredCharacters.Count)
            { 
                HealLineUIs[i].gameObject.SetActive(true);
                HealLineUIs[i].SetCharacter(InjuredCharacters[lowerIndex + i], this, 
                        HealedCharacters.Contains(InjuredCharacters[lowerIndex + i]));
            }
            else
            {
                HealLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        // A negative index means no row is selected. Otherwise the row's character is looked up in
        // the snapshot, and IndexOf gives -1 if it is absent.
        if (index < 0) return -1;
        return InjuredCharacters.IndexOf(HealLineUIs[index].Character);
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
}
