/*
 * Battle window that lists the party's consumables. OpenWindow makes this the controller handler,
 * disables the use button until an item is chosen and fills rows from the party inventory. Rows
 * are pooled and linked top to bottom for controller navigation. Selecting a row enables use only
 * if the acting character has enough action points. Using an item passes its stack to the battle
 * manager and hides the window. Closing by Escape, by the east button or through CloseWindow turns
 * the radial action ring back on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleInventoryUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public List<BattleItemUI> BattleItemUIs;
    public GameObject BattleItemUIPrefab;
    public BattleItemUI CurrentSelectedItemUI;
    public GameMenu GameMenu;
    public Transform ItemGroup;
    public BattleManagerV2 BattleManager;
    public Button UseButton;
    public ControllerPrompt UsePrompt;
    public SimpleToolTipUIV2 NotEnoughAPTooltip;
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    public void OpenWindow()
    {
        ControllerInputWindow.SetHandler(this);
        // The tooltip component is enabled only when the acting character's action pool is below
        // the AP cost of using an item.
        NotEnoughAPTooltip.enabled = BattleManager.GetCurrentActingCharacter().GetCurrentActionPool(true) < UtilityClass.GetUseItemAPCost(BattleManager.GetCurrentActingCharacter());
        UseButton.interactable = false;
        UsePrompt.UpdateUI();
        LoadConsumables();
        this.gameObject.SetActive(true);
    }

    private void OnEnable()
    {
        GameMenu.AddGameMenuLocks(this.gameObject);
    }

    private void OnDisable()
    {
        GameMenu.RemoveGameMnuLock(this.gameObject);
    }

    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Escape))
        {
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            CloseWindow();
        }
    }

    /// <summary>
    /// Clears any selection, then fills one row per CONSUMABLE stack in inventory order and skips
    /// other item types. For example, inventory [potion, sword, bomb] gives row 0 potion and row 1
    /// bomb, so i counts consumables only.
    /// </summary>
    public void LoadConsumables()
    {
        if (CurrentSelectedItemUI != null)
        {
            CurrentSelectedItemUI.UnSelect();
        }
        CurrentSelectedItemUI = null;

        int i = 0;
        foreach(ItemStack itemStack in BattleManager.PartyInventory.Items)
        {
            if(itemStack.BaseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
            {
                BattleItemUI currentBattleItem = null;

                if(i < BattleItemUIs.Count)
                {
                    currentBattleItem = BattleItemUIs[i];
                    // BottomNeighbor is cleared on each row that gets filled, so the last row
                    // keeps no stale link from an earlier, longer list. The next consumable sets
                    // the link again.
                    currentBattleItem.ControllerSelectable.BottomNeighbor = null;
                    BattleItemUIs[i].SetItem(itemStack, this);
                    BattleItemUIs[i].gameObject.SetActive(true);
                }
                else
                {
                    currentBattleItem = Instantiate(BattleItemUIPrefab, ItemGroup).GetComponent<BattleItemUI>();
                    currentBattleItem.ControllerSelectable.BottomNeighbor = null;
                    ControllerInputWindow.AddControllerSelectable(currentBattleItem.ControllerSelectable);
                    ControllerScrollviewSupport.AddControllerSelectable(currentBattleItem.ControllerSelectable);
                    currentBattleItem.SetItem(itemStack, this);
                    BattleItemUIs.Add(currentBattleItem);
                }
                if(currentBattleItem != null && i > 0)
                {
                    currentBattleItem.ControllerSelectable.TopNeighbor = BattleItemUIs[i - 1].ControllerSelectable;
                    BattleItemUIs[i - 1].ControllerSelectable.BottomNeighbor = currentBattleItem.ControllerSelectable;
                }
                i++;
            }
        }

        // Surplus rows are hidden, not destroyed, and stay in the list for reuse.
        if(i < BattleItemUIs.Count)
        {
            for(int j = i; j< BattleItemUIs.Count; j++)
            {
                BattleItemUIs[j].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// The previous row is unselected before the new one is stored. The button is interactable when
    /// the action pool is at least the cost, so an exact match is enough. This is the reverse of
    /// the tooltip test in OpenWindow.
    /// </summary>
    public void OnSelectItem(BattleItemUI battleItemUI)
    {
        if(CurrentSelectedItemUI != null)
        {
            CurrentSelectedItemUI.UnSelect();
        }
        CurrentSelectedItemUI = battleItemUI;
        UseButton.interactable = BattleManager.GetCurrentActingCharacter().GetCurrentActionPool(true) >= UtilityClass.GetUseItemAPCost(BattleManager.GetCurrentActingCharacter());
        UsePrompt.UpdateUI();
    }

    public void OnUseItem()
    {
        // UseButton starts non-interactable in OpenWindow and is enabled in OnSelectItem, which
        // also stores the row read here.
        BattleManager.OnSelectConsumable(CurrentSelectedItemUI.ItemUI.ItemStack);
        this.gameObject.SetActive(false);
    }

    public void CloseWindow()
    {
        this.gameObject.SetActive(false);
        BattleManager.RadialActionMenu.SetActionRingActive(true);
    }

    /// <summary>
    /// These handler methods do nothing. Of the handler inputs, only the south and east buttons
    /// act.
    /// </summary>
    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    /// <summary>
    /// The south button uses the item only when UseButton is interactable, which applies the same
    /// AP check as a click.
    /// </summary>
    public void OnSouthButton()
    {
        if (UseButton.interactable)
        {
            OnUseItem();
        }
    }

    public void OnEastButton()
    {
        CloseWindow();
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

    public void OnMoveUp()
    {
        
    }

    public void OnMoveDown()
    {
        
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        
    }
}
