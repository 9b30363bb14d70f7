/*
 * Shows the party inventory during a quest: a row of character portraits and a fixed pool of item
 * slot widgets filled from an Inventory. Init registers for UPDATE_UI events, and each such event
 * reloads the slots and the stat window while the window is active. InitializeInventory must
 * create the slot pool before LoadInventory runs, and InitWindow needs at least one portrait
 * because it selects the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class QuestInventoryUI : MonoBehaviour, IListener
{

    public List<InventoryPortraitUI> InventoryPortraitUIs;
    public InventoryPortraitUI CurrentSelected;
    /// <summary>
    /// Pool of slot widgets created by InitializeInventory; its size caps how many stacks can be
    /// shown.
    /// </summary>
    public List<ItemUI> QuestInventoryItems;
    public Inventory Inventory;
    public Transform InventoryTransform;
    public GameObject InventorySlot;
    public StatWindowUI StatWindowUI;
    public EquipmentWindowUI EquipmentWindowUI;
    public Button InventoryButton;
    public ContextMenuUI ContextMenuUI;
    public AmountSliderUI AmountSliderUI;

    private EventManager EventManager;
    public GlobalSoundManager GlobalSoundManager;
    public TextManager TextManager;
    private QuestMapManager QuestMapManager;

    public void Init(EventManager eventManager, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        EventManager = eventManager;
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        EventManager.addListener(this, Event.EventTypes.UPDATE_UI);
    }

    public void InitWindow(Inventory inventory, List<Character> characters, QuestMapManager questMapManager)
    {
        QuestMapManager = questMapManager;
        // Moving the window to the last sibling draws it above its siblings in the UI.
        transform.SetAsLastSibling();
        Inventory = inventory;
        SetCharacters(characters);
        SelectCharacter(InventoryPortraitUIs[0]);

        LoadInventory();
    }

    /// <summary>
    /// Fills portraits in order and hides the unused tail; characters beyond the portrait count are
    /// skipped, so 5 characters with 4 portraits shows 4.
    /// </summary>
    public void SetCharacters(List<Character> characters)
    {
        int index = 0;
        foreach (Character character in characters)
        {
            if (index < InventoryPortraitUIs.Count)
            {
                InventoryPortraitUIs[index].SetCharacter(character);
                InventoryPortraitUIs[index].gameObject.SetActive(true);
            }
            index += 1;
        }
        if (index < InventoryPortraitUIs.Count)
        {
            for (int i = index; i < InventoryPortraitUIs.Count; i++)
            {
                InventoryPortraitUIs[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Same pattern for items: stacks beyond the pool are not shown and spare slots are hidden.
    /// Each slot receives CurrentSelected's character, so CurrentSelected must be set first.
    /// </summary>
    public void LoadInventory()
    {
        int index = 0;
        foreach (ItemStack itemStack in Inventory.Items)
        {
            if (index < QuestInventoryItems.Count)
            {
                QuestInventoryItems[index].SetItem(itemStack, EquipmentWindowUI, CurrentSelected.Character, TextManager);
                QuestInventoryItems[index].gameObject.SetActive(true);
            }
            index += 1;
        }
        if (index < QuestInventoryItems.Count)
        {
            for (int i = index; i < QuestInventoryItems.Count; i++)
            {
                QuestInventoryItems[i].gameObject.SetActive(false);
            }
        }
    }

    public void SelectCharacter(InventoryPortraitUI inventoryPortraitUI)
    {
    }

    /// <summary>
    /// One item is removed before the effect is applied to the selected character; the UPDATE_UI
    /// broadcast then reloads the slots a second time through handleEvent when the window is
    /// active.
    /// </summary>
    public void ConsumeItem(ItemStack itemStack)
    {
        Inventory.removeItem(itemStack, 1);
        (itemStack.BaseItem as Consumable).Consume(CurrentSelected.Character);
        LoadInventory();

        FireRefreshUI();
    }

    public void FireRefreshUI()
    {
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
    }

    public void CloseWindow()
    {
        InventoryButton.interactable = true;
        gameObject.SetActive(false);
    }

    public void RemoveItem(ItemStack itemStack, int amount)
    {
        Inventory.removeItem(itemStack, amount);
        LoadInventory();
    }

    /// <summary>
    /// Does nothing while the window is hidden, so hidden windows ignore UPDATE_UI.
    /// </summary>
    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf == true)
        {
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        LoadInventory();
        StatWindowUI.PublicUpdateUI();
    }

    /// <summary>
    /// Creates one slot per InventoryLimit and appends it to QuestInventoryItems, so a second call
    /// adds a second set.
    /// </summary>
    public void InitializeInventory(Inventory inventory)
    {
        for (int i = 0; i < inventory.InventoryLimit; i++)
        {
            // The ItemUI sits on the first child of each instantiated slot prefab, not on its
            // root.
            ItemUI itemUI = Instantiate(InventorySlot, InventoryTransform).transform.GetChild(0).gameObject.GetComponent<ItemUI>();
            QuestInventoryItems.Add(itemUI);

        }
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {

            PublicUpdateUI();
        }
    }
}
