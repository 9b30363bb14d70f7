/*
 * Drives one adventurer's panel in the loot transfer window: the loadout circle, plus health, mana
 * and morale bars. Equipment and usable consumables move between this character and the window's
 * loot list or party inventory. Slot actions come in through IEquipmentSlotUIHandler. Drag state
 * and item lists live in LootTransferWindowUI, and this class forwards to it. Mouse drops arrive
 * in OnDrop, while controller presses in OnPress reroute to OnDrop or to a slot's OnDrop with null
 * event data. SetCharacter must run before the other methods, since they read Character and
 * LootTransferWindowUI.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

public class LootTransferAdventurerUI : MonoBehaviour, IEquipmentSlotUIHandler, ControllerSelectable.IControllerSelectableHandler, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;
    
    
    public AdventurerUICircle AdventurerUICircle;

    public LootTransferWindowUI LootTransferWindowUI;
    /// <summary>
    /// Assigned only in SetCharacter and may be null. When it is null, the bars are not initialised
    /// and OnDrop and OnPress do nothing.
    /// </summary>
    private Character Character;

    public BarUI HealthBar;
    public BarUI ManaBar;
    public BarUI MoraleBar;
    public UnityEngine.UI.Image HighlightImage;

    private void Awake()
    {
        // Registers this component as the handler, so OnSelect, OnPress and the other controller
        // callbacks are delivered here.
        ControllerSelectable.Init(this);
    }

    public void SetCharacter(Character character, GlobalSoundManager globalSoundManager, LootTransferWindowUI lootTransferWindowUI)
    {
        Character = character;
        LootTransferWindowUI = lootTransferWindowUI;
        // The loadout gets this component as its handler, so its slots call the Equip and UnEquip
        // methods below.
        AdventurerUICircle.EquipmentLoadout.Init(this, globalSoundManager);
        AdventurerUICircle.SetCharacter(character, lootTransferWindowUI.QuestMapManager.TextManager, null,null);
        if(Character !=null)
        {
            // SetCharacter seeds the bars with InitValues. Later refreshes in UpdateUI go through
            // UpdateBarNewValue instead.
            HealthBar.InitValues(Character.getCurrentHitpoints(), Character.getHitpoints());
            ManaBar.InitValues(Character.GetCurrentMana(), Character.GetMaxMana());
            MoraleBar.InitValues(Character.GetCurrentMorale(), Character.GetMaxMorale());
        }
    }
    
    public void UpdateUI()
    {
        AdventurerUICircle.SetCharacter(Character, LootTransferWindowUI.QuestMapManager.TextManager, null,null);
        if(Character !=null)
        {
            HealthBar.UpdateBarNewValue(Character.getCurrentHitpoints(), Character.getHitpoints());
            ManaBar.UpdateBarNewValue(Character.GetCurrentMana(), Character.GetMaxMana());
            MoraleBar.UpdateBarNewValue(Character.GetCurrentMorale(), Character.GetMaxMorale());
        }
    }

    /// <summary>
    /// The panel's own highlight turns on only for consumables usable outside combat, which are the
    /// only ones OnDrop accepts. Highlighting for equipment is left to the loadout.
    /// </summary>
    public void Highlight(BaseItem baseItem)
    {
        
        if (baseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE && (baseItem as Consumable).UsableOutsideCombat)
        {
            HighlightImage.gameObject.SetActive(true);
        }
        
        AdventurerUICircle.EquipmentLoadout.EnableHighlightImage(baseItem);
    }
    public void UnHighlight()
    {
        HighlightImage.gameObject.SetActive(false);
        AdventurerUICircle.EquipmentLoadout.DisableHighlightImage();
    }
    
    public GameObject GetCurrentlyDraggedItem()
    {
        return LootTransferWindowUI.GetCurrentlyDraggedItem();
    }
    /// <summary>
    /// When the party inventory lacks room, the armor goes to the window's loot list and the slot
    /// is nulled first. Character.UnEquipArmor then runs with no armor equipped.
    /// </summary>
    public void UnEquipArmor()
    {
        
        if (Character.EquippedArmor != null)
        {

            BaseItem tempItem = Character.EquippedArmor;
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.EquippedArmor = null;
      
            }

            Character.UnEquipArmor();

     
           
            // Re-syncs the loadout slots with the character after the armor change.
            AdventurerUICircle.EquipmentLoadout.SetCharacter(Character, LootTransferWindowUI.QuestMapManager.TextManager);
          
        }
    }

  

    public bool EnoughSpaceForUnequip()
    {
        // Asks the party inventory, obtained through QuestMapManager, whether one more piece of
        // equipment fits.
        return LootTransferWindowUI.QuestMapManager.GetPartyInventory().EnoughSpaceForOneEquipment();
    }

    /// <summary>
    /// Same pattern as UnEquipArmor, applied to Accessoir1.
    /// </summary>
    public void UnEquipAccessoirA()
    {
        if (Character.Accessoir1 != null)
        {
            BaseItem tempItem = Character.Accessoir1;
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.Accessoir1 = null;

            }
            
            Character.UnEquipAccessoirA();
        }
    }
    /// <summary>
    /// Same pattern as UnEquipArmor, applied to Accessoir2.
    /// </summary>
    public void UnEquipAccessoirB()
    {
        if (Character.Accessoir2 != null)
        {
            BaseItem tempItem = Character.Accessoir2;
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.Accessoir2 = null;

            }
            
            Character.UnEquipAccessoirB();
        }
    }

    public void UnEquipItemA()
    {
        
    }

    public void UnEquipItemB()
    {
        
    }

    /// <summary>
    /// Same overflow-to-loot pattern as UnEquipArmor, applied to the weapon. No loadout refresh is
    /// done here.
    /// </summary>
    public void UnEquipWeapon()
    {
        
        if (Character.EquippedWeapon != null)
        {
            BaseItem tempItem = Character.EquippedWeapon;
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.EquippedWeapon = null;

            }
            Character.UnEquipWeapon();
           
        }
        
    }


    /// <summary>
    /// If the stack comes from the loot list, one item is removed from it; stacks from elsewhere
    /// are passed on untouched. The old armor moves to the loot list only when the party inventory
    /// has no room, and its slot is nulled so Character.EquipArmor finds it empty. The window is
    /// refreshed afterwards.
    /// </summary>
    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {
        if (LootTransferWindowUI.Loots.Contains(itemStack))
        {
            LootTransferWindowUI.RemoveLoot(itemStack, 1);

        }
        BaseItem tempItem = Character.EquippedArmor;
        if (tempItem != null)
        {
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.EquippedArmor = null;
          
            }
        }
 
        
        Character.EquipArmor(baseArmor, itemStack);
        LootTransferWindowUI.UpdateUI();
 
    
    }

    /// <summary>
    /// Same flow as EquipArmor, applied to the weapon slot.
    /// </summary>
    public void EquipWeapon(BaseWeapon baseWeapon,ItemStack itemStack)
    {
        if (LootTransferWindowUI.Loots.Contains(itemStack))
        {
            LootTransferWindowUI.RemoveLoot(itemStack, 1);

        }
        BaseItem tempItem = Character.EquippedWeapon;
        if (tempItem != null)
        {
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.EquippedWeapon = null;
                
            }
        }
        
        
        Character.EquipWeapon(baseWeapon, itemStack);
        LootTransferWindowUI.UpdateUI();

    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {
        
    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {
        
    }

    /// <summary>
    /// Same flow as EquipArmor, applied to Accessoir1.
    /// </summary>
    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack)
    {
        if (LootTransferWindowUI.Loots.Contains(itemStack))
        {
            LootTransferWindowUI.RemoveLoot(itemStack, 1);

        }
        
        BaseItem tempItem = Character.Accessoir1;
        if (tempItem != null)
        {
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.Accessoir1 = null;

            }
        }

        
        Character.EquipAccessoirA(accessoir, itemStack);
        LootTransferWindowUI.UpdateUI();
    }
    /// <summary>
    /// Same flow as EquipArmor, applied to Accessoir2.
    /// </summary>
    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack)
    {
        if (LootTransferWindowUI.Loots.Contains(itemStack))
        {
            LootTransferWindowUI.RemoveLoot(itemStack, 1);

        }
        
        BaseItem tempItem = Character.Accessoir2;
        if (tempItem != null)
        {
            if (!LootTransferWindowUI.PartyInventory.EnoughSpaceForItem(tempItem, 1))
            {
                LootTransferWindowUI.AddLoot(tempItem, 1);
                Character.Accessoir2 = null;

            }
        }

        
        Character.EquipAccessoirB(accessoir, itemStack);
        LootTransferWindowUI.UpdateUI();
    }
    
    
    public void OnEndDrag()
    {
        LootTransferWindowUI.OnEndDrag();
    }

    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
        LootTransferWindowUI.OnDragItem(gameObject, itemStack);
    }

    public bool IsCurrentlyDragging()
    {
        return LootTransferWindowUI.IsCurrentlyDragging();
    }

    /// <summary>
    /// Only consumables usable outside combat are handled: the item is consumed on this character,
    /// then one is removed from the loot list if the stack is there, or from the party inventory
    /// otherwise. eventData is never read, which is why OnPress can call this with null.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {

        if (Character != null && LootTransferWindowUI.GetCurrentlyDraggedItem() != null)
        {
            
            ItemUI itemUI = LootTransferWindowUI.GetCurrentlyDraggedItem().GetComponent<ItemUI>();
            BaseItem baseItem = itemUI.ItemStack.BaseItem;
            if (baseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
            {
                Consumable consumable = baseItem as Consumable;
                if (consumable.UsableOutsideCombat)
                {
                    consumable.Consume(Character);
                
                    if (LootTransferWindowUI.Loots.Contains(itemUI.ItemStack))
                    {
                        LootTransferWindowUI.RemoveLoot(itemUI.ItemStack, 1);
                        
                
                    }
                    else
                    {
                        LootTransferWindowUI.PartyInventory.removeItem(itemUI.ItemStack, 1);
                    }

                    // Returns the dragged item's visual to its place and refreshes the event UI to
                    // match the changed counts.
                    itemUI.ResetPosition();
                    LootTransferWindowUI.QuestMapManager.EventManager.UpdateUI();
                }
                
            }
        }
    }

    /// <summary>
    /// HighlightImage is active only while Highlight has accepted the dragged consumable. Entering
    /// then punches the dragged item's scale from 1 toward 1.2 over 0.2 seconds, plays a hover
    /// sound and raises the highlight alpha to 0.4.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (HighlightImage.gameObject.activeSelf)
        {
            // The scale is reset before tweening, so repeated enters start from 1 instead of
            // compounding.
            LootTransferWindowUI.GetCurrentlyDraggedItem().transform.localScale = Vector3.one;
            LeanTween.scale(LootTransferWindowUI.GetCurrentlyDraggedItem(), 1.2f * Vector3.one  , 0.2f).setEasePunch();
            LootTransferWindowUI.QuestMapManager.GlobalSoundManager.PlayHoverOverSound();
      
            HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.4f);
        }
    }

    /// <summary>
    /// Lowers the alpha back to 0.2 without checking whether the highlight is active.
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        HighlightImage.color = new Color(HighlightImage.color.r, HighlightImage.color.g, HighlightImage.color.b, 0.2f);
    }

    public void UpdateUIAfterSwap()
    {
        UpdateUI();
        
    }


    public void ShowTooltipController()
    {
        
    }

    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {

        // Lets a controller act as a drop target. Consumables go through OnDrop, while equipment
        // the character can wear is routed to the matching loadout slot's OnDrop. Controller input
        // for the target window is stopped after each handled case.
        if (Character != null && LootTransferWindowUI.GetCurrentlyDraggedItem() != null)
        {
         
            ItemUI itemUI = LootTransferWindowUI.GetCurrentlyDraggedItem().GetComponent<ItemUI>();
            BaseItem baseItem = itemUI.ItemStack.BaseItem;
            if (baseItem.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
            {
                OnDrop(null);
                LootTransferWindowUI.SelectTargetInputWindow.StopControllerInput();
            }
            else if (baseItem.IsEquipment())
            {
                BaseEquipment baseEquipment = baseItem as BaseEquipment;
                if (baseEquipment.CanEquip(Character))
                {
                    switch (baseEquipment.GetItemType())
                    {
                        // Equipment types without a case do nothing, and controller input is not
                        // stopped for them.
                        default:
                            break;

                        case BaseItem.ItemTypes.ARMOR:
                            AdventurerUICircle.EquipmentLoadout.ArmorSlot.OnDrop(null);
                            LootTransferWindowUI.SelectTargetInputWindow.StopControllerInput();
                            break;
                        case BaseItem.ItemTypes.WEAPON:
                            AdventurerUICircle.EquipmentLoadout.WeaponSlot.OnDrop(null);
                            LootTransferWindowUI.SelectTargetInputWindow.StopControllerInput();
                            break;
                        case BaseItem.ItemTypes.ACCESSOIR:
                            // An accessory goes to slot 1 when that slot is empty, and otherwise
                            // to slot 2, whether or not slot 2 is occupied.
                            if (Character.Accessoir1 == null)
                            {
                                AdventurerUICircle.EquipmentLoadout.AccessoirSlot1.OnDrop(null);
                    
                            }
                            else
                            {
                                AdventurerUICircle.EquipmentLoadout.AccessoirSlot2.OnDrop(null);
                   
                            }
                            LootTransferWindowUI.SelectTargetInputWindow.StopControllerInput();
                            break;
                    }
                    
                }
            }
        }
    }

    /// <summary>
    /// The controller highlight is hidden on both connect and disconnect.
    /// </summary>
    public void OnControllerStateChanged(bool connected)
    {
        ControllerHighlightImage.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }

    /// <summary>
    /// This panel can always take controller selection.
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


    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {
     
    }

    /// <summary>
    /// Builds a new list with loot stacks first, then party inventory stacks. Adding to or removing
    /// from it does not touch either source list.
    /// </summary>
    public List<ItemStack> GetItemStacks()
    {
        List<ItemStack> entries = new List<ItemStack>();
        entries.AddRange(LootTransferWindowUI.Loots);
        entries.AddRange(LootTransferWindowUI.PartyInventory.Items);
        return entries;
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
    {
    }
}
