/*
 * Applies an item from the guild inventory to the character shown in the adventurer overview, by
 * right mouse click or by controller press. Equippable items and skill or class books go through
 * one switch that equips or reads them. Consumables usable in the hub are consumed, and anything
 * else plays an error sound. SetContextMenu must supply the overview before any click or press,
 * since both paths ask it for the character and the sound manager. Controller callbacks toggle a
 * highlight and show the item's tooltip, and the overloads taking a ControllerSelectable forward
 * to the parameterless ones.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;

public class GuildInventoryContextMenuHandler : MonoBehaviour, IContextMenuHandler, IPointerClickHandler,
    ControllerSelectable.IControllerSelectableHandler
{
    ContextMenuUI ContextMenuUI;
    public ItemUI ItemUI;
    public AdventurerOverviewEquipment AdventurerOverviewEquipment;

    public GameObject ControllerHighlight;
    public GameText EquipText;
    public GameText UseText;

    public GlobalSoundManager GlobalSoundManager;
    public ControllerSelectable ControllerSelectable;

    void Awake()
    {
        // Registers this object as the selectable's handler so controller callbacks arrive here.
        ControllerSelectable.Init(this);
    }


    public void HandleButton(int index)
    {
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        Character character = AdventurerOverviewEquipment.GetCharacter();
        BaseItem item = ItemUI.ItemStack.BaseItem;
        // Only a right click takes the equip/read path, and only for an item the character can
        // equip or any skill or class book. Books bypass IsEquipabble and get their own usability
        // test inside the switch.
        if (eventData.button == PointerEventData.InputButton.Right && (character.IsEquipabble(item) || item.GetItemType() == BaseItem.ItemTypes.SKILLBOOK || item.GetItemType() == BaseItem.ItemTypes.CLASSBOOK))
        {
            switch (ItemUI.ItemStack.BaseItem.GetItemType())
            {
                case BaseItem.ItemTypes.ACCESSOIR:
                    // Accessories fill slot A first, then slot B. When both are occupied the new
                    // item goes to slot B, so slot A keeps its accessory.
                    if (character.Accessoir1 == null)
                    {
                        character.EquipAccessoirA(item as BaseAccessoir, ItemUI.ItemStack);
                    }
                    else if (character.Accessoir2 == null)
                    {
                        character.EquipAccessoirB(item as BaseAccessoir, ItemUI.ItemStack);
                    }
                    else
                    {
                        character.EquipAccessoirB(item as BaseAccessoir, ItemUI.ItemStack);
                    }

                    break;
                case BaseItem.ItemTypes.ARMOR: character.EquipArmor(item as BaseArmor, ItemUI.ItemStack); break;
                case BaseItem.ItemTypes.WEAPON: character.EquipWeapon(item as BaseWeapon, ItemUI.ItemStack); break;
                case BaseItem.ItemTypes.SKILLBOOK:
                    // A book the character can't use is skipped silently. UPDATE_UI still fires
                    // and the method still returns, so no error sound plays.
                    if (character.UsableSkillbook(item as SkillBook))
                    {
                        character.ReadSkillbook(item as SkillBook, ItemUI.ItemStack);
                    }

                    break;
                case BaseItem.ItemTypes.CLASSBOOK:
                    if (character.UsableClassbook(item as ClassBook))
                    {
                        character.ReadClassbook(item as ClassBook, ItemUI.ItemStack);
                    }

                    break;
            }

            // UPDATE_UI fires after every switch branch so the overview redraws, and the return
            // keeps the consumable branch from also running.
            character.FireEvent(Event.EventTypes.UPDATE_UI, null);
            return;
        }

        // Reached by any non-right click and by a right click on an item that failed the equip
        // test. A left click on a weapon therefore ends in the error sound, while a left click on
        // a hub-usable consumable consumes it.
        if (item.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
        {
            Consumable consumable = item as Consumable;
            if (consumable.UsableInHub)
            {
                consumable.Consume(character);
                // The consumed stack is wrapped as the single ITEM entry of the info list sent
                // with EQUIP_ITEM, and then UPDATE_UI redraws.
                InfoObject itemInfoObject = new InfoObject(InfoObject.InfoTypes.ITEM, ItemUI.ItemStack);
                List<InfoObject> itemConsumedEventInfo = new List<InfoObject>();
                itemConsumedEventInfo.Add(itemInfoObject);
                character.FireEvent(Event.EventTypes.EQUIP_ITEM, itemConsumedEventInfo);
                character.FireEvent(Event.EventTypes.UPDATE_UI, null);
            }
            else
            {
                AdventurerOverviewEquipment.GlobalSoundManager.PlayErrorSound();
            }
        }
        else
        {
            AdventurerOverviewEquipment.GlobalSoundManager.PlayErrorSound();
        }
    }

    public void SetContextMenu(ContextMenuUI contextMenuUI,
        AdventurerOverviewEquipment adventurerOverviewEquipment)
    {
        ContextMenuUI = contextMenuUI;
        AdventurerOverviewEquipment = adventurerOverviewEquipment;
    }

    public void OnSelect()
    {
        ControllerHighlight.SetActive(true);
    }

    /// <summary>
    /// Runs the same steps as the right-click path of OnPointerClick with no button check, so any
    /// controller press on an equippable item or book equips or reads it.
    /// </summary>
    public void OnPress()
    {
        Character character = AdventurerOverviewEquipment.GetCharacter();
        BaseItem item = ItemUI.ItemStack.BaseItem;
        if (character.IsEquipabble(item) || item.GetItemType() == BaseItem.ItemTypes.SKILLBOOK || item.GetItemType() == BaseItem.ItemTypes.CLASSBOOK)
        {
            switch (ItemUI.ItemStack.BaseItem.GetItemType())
            {
                case BaseItem.ItemTypes.ACCESSOIR:
                    if (character.Accessoir1 == null)
                    {
                        character.EquipAccessoirA(item as BaseAccessoir, ItemUI.ItemStack);
                    }
                    else if (character.Accessoir2 == null)
                    {
                        character.EquipAccessoirB(item as BaseAccessoir, ItemUI.ItemStack);
                    }
                    else
                    {
                        character.EquipAccessoirB(item as BaseAccessoir, ItemUI.ItemStack);
                    }

                    break;
                case BaseItem.ItemTypes.ARMOR: character.EquipArmor(item as BaseArmor, ItemUI.ItemStack); break;
                case BaseItem.ItemTypes.WEAPON: character.EquipWeapon(item as BaseWeapon, ItemUI.ItemStack); break;
                case BaseItem.ItemTypes.SKILLBOOK:
                    if (character.UsableSkillbook(item as SkillBook))
                    {
                        character.ReadSkillbook(item as SkillBook, ItemUI.ItemStack);
                    }

                    break;
                case BaseItem.ItemTypes.CLASSBOOK:
                    if (character.UsableClassbook(item as ClassBook))
                    {
                        character.ReadClassbook(item as ClassBook, ItemUI.ItemStack);
                    }

                    break;
            }

            character.FireEvent(Event.EventTypes.UPDATE_UI, null);
            return;
        }

        if (item.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
        {
            Consumable consumable = item as Consumable;
            if (consumable.UsableInHub)
            {
                consumable.Consume(character);
                InfoObject itemInfoObject = new InfoObject(InfoObject.InfoTypes.ITEM, ItemUI.ItemStack);
                List<InfoObject> itemConsumedEventInfo = new List<InfoObject>();
                itemConsumedEventInfo.Add(itemInfoObject);
                character.FireEvent(Event.EventTypes.EQUIP_ITEM, itemConsumedEventInfo);
                character.FireEvent(Event.EventTypes.UPDATE_UI, null);
            }
            else
            {
                AdventurerOverviewEquipment.GlobalSoundManager.PlayErrorSound();
            }
        }
        else
        {
            AdventurerOverviewEquipment.GlobalSoundManager.PlayErrorSound();
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
        // Only a disconnect clears the highlight; a reconnect leaves it unchanged.
        if (!connected)
        {
            ControllerHighlight.SetActive(false);
        }
    }

    public void UnSelect()
    {
        ControllerHighlight.SetActive(false);
    }

    public bool CanBeSelected()
    {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context,
        ControllerSelectable controllerSelectable)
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
        // Anchors the item's tooltip at the ItemUI's transform before asking the ItemUI to show
        // it.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }

    /// <summary>
    /// These interface overloads ignore the selectable argument and forward, so the behavior lives
    /// in the parameterless methods.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        OnSelect();
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
        OnPress();
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        UnSelect();
    }
}
