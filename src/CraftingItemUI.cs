/*
 * Shows one craftable recipe as a selectable entry: its item icon, a gold-cost slot followed by
 * ingredient slots, and how many of that item the hub reports. Mouse clicks and controller
 * selection both go through OnSelect, which marks the entry selected, reports it to
 * CraftingWindowUI and refreshes the slots and colours. Each ingredient slot is passed the
 * window's Amount, so UpdateUI must run again to reflect a new amount. The entry implements the
 * equipment-slot handler interface and passes itself to ItemUI as the handler of the displayed
 * stack.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
 
public class CraftingItemUI : MonoBehaviour, IEquipmentSlotUIHandler , IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable; 
    public GameObject ControllerHighlightImage; 
    public ItemUI ItemUI; 
    public CraftingRecipe CraftingRecipe; 
    public CraftingWindowUI CraftingWindowUI;
    public List<IngredientUI> IngredientUIs; 
    /// <summary>
    /// The flag is true while this entry is the chosen recipe. While it is set, hovering shows no
    /// highlight and UpdateUI keeps the selected colours.
    /// </summary>
    bool Selected = false; 

    public Image NameBackGround;
    public Color NameBackGroundColorUnselected, NameBackGroundColorSelected;
    public Image IngredientBackGround;
    public Color IngredientGroundColorUnselected, IngredientGroundColorSelected;  
    public Image HighlightImage;  
    public AudioClipScript AudioClipScript;
    public TextMeshProUGUI CurrentAmountText; 

    public void ControllerInit()
    {
        ControllerSelectable.Init(this); 
    }

    public void SetRecipe(CraftingRecipe craftingRecipe, CraftingWindowUI craftingWindowUI)
    {
        CraftingWindowUI = craftingWindowUI; 
        CraftingRecipe = craftingRecipe; 
        // A one-item stack is created only so that ItemUI can display the recipe's result. It is
        // not placed in any inventory here.
        ItemStack itemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack; 
        itemStack.InitItemStack(craftingRecipe.baseItem, 1);
        ItemUI.SetItem(itemStack, this, null,CraftingWindowUI.TextManager);
        UpdateUI();
    }

    public bool EnoughSpaceForUnequip()
    {
        return true; 
    }

    

    /// <summary>
    /// Select sets the flag before UpdateUI runs, so the refresh keeps the selected colours instead
    /// of resetting them.
    /// </summary>
    public void OnSelect()
    {  
        Select(); 
        CraftingWindowUI.Select(this); 
        UpdateUI();
    }
    public void Select()
    {
        Selected = true;
        // The hover highlight is hidden because the selected colours take its place.
        HighlightImage.gameObject.SetActive(false);
        IngredientBackGround.color = IngredientGroundColorSelected; 
        NameBackGround.color = NameBackGroundColorSelected; 
    }

    public void UnSelect()
    {
        // Clearing the flag and running UpdateUI again restores the unselected colours, and the
        // hover highlight stays off until the pointer enters again.
        Selected = false; 
        UpdateUI();
    }

     

    public void UpdateUI()
    {
        if(CraftingRecipe != null)
        {
            if(Selected)
            {  
                IngredientBackGround.color = IngredientGroundColorSelected; 
                NameBackGround.color = NameBackGroundColorSelected; 
            }
            else
            { 
                IngredientBackGround.color = IngredientGroundColorUnselected; 
                NameBackGround.color = NameBackGroundColorUnselected; 
            }
            
            // The gold cost is shown as a made-up ingredient built from the global gold item, so
            // slot 0 always shows gold, even when GoldCost is 0.
            CraftingIngredient goldIngredient = new CraftingIngredient(); 
            goldIngredient.Amount= CraftingRecipe.GoldCost;
            goldIngredient.Ingredient = GlobalVariableTable.GetInstance().GoldItem; 
            IngredientUIs[0].SetIngredient(goldIngredient, CraftingWindowUI.HubManager, CraftingWindowUI.Amount);
            // Slot i shows recipe ingredient i-1 because slot 0 holds gold. For example, with 4
            // slots and 2 ingredients, slots 1 and 2 show the ingredients and slot 3 is hidden.
            // Ingredients beyond the available slots are never displayed.
            for(int i = 1; i < IngredientUIs.Count; i++)
            {    
                if(i-1 < CraftingRecipe.Ingredients.Count)
                {
                    IngredientUIs[i].gameObject.SetActive(true);                
                    IngredientUIs[i].SetIngredient(CraftingRecipe.Ingredients[i-1], CraftingWindowUI.HubManager, CraftingWindowUI.Amount);
                }
                else
                {
                    
                    IngredientUIs[i].gameObject.SetActive(false);                
                }                 
            }
            // This shows how much of the crafted item the hub currently reports, not the window's
            // Amount.
            CurrentAmountText.text = CraftingWindowUI.HubManager.GetItemAmount(CraftingRecipe.baseItem).ToString(); 
        }        
    }

    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack)
    {
    }

    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack)
    {
    }

    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {
    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {
    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {
    }

    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack)
    {
    }

    public GameObject GetCurrentlyDraggedItem()
    {
        return null; 
    }

    public bool IsCurrentlyDragging()
    {
        return false; 
    }

    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
    }

    public void OnEndDrag()
    {
    }

    public void UnEquipAccessoirA()
    {
    }

    public void UnEquipAccessoirB()
    {
    }

    public void UnEquipArmor()
    {
    }

    public void UnEquipItemA()
    {
    }

    public void UnEquipItemB()
    {
    }

    public void UnEquipWeapon()
    {
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(!Selected)
            HighlightImage.gameObject.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(!Selected)
            HighlightImage.gameObject.SetActive(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button plays the click sound and selects the entry.
        if(eventData.button == PointerEventData.InputButton.Left)
        {  
            AudioClipScript.PlaySound();
            OnSelect(); 
        }        
    }

    public void UpdateUIAfterSwap()
    {
    }

    /// <summary>
    /// Controller selection turns on the controller highlight and then follows the same path as a
    /// mouse click.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {   
        ControllerHighlightImage.SetActive(true); 
        OnSelect();
    }

    /// <summary>
    /// Unlike OnSelect, this marks the entry as selected without notifying the window or refreshing
    /// the ingredient slots.
    /// </summary>
    public void ControllerSelect()
    {
        ControllerHighlightImage.SetActive(true);  
        Select();
    }

    /// <summary>
    /// A controller press crafts only while the window's craft button is interactable, so it
    /// follows the same enable state as the button.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    { 
        if(CraftingWindowUI.CraftButton.interactable)
        {
            CraftingWindowUI.CraftItem();  
        }
    }
    public void OnControllerStateChanged(bool connected)
    {
    }

    /// <summary>
    /// Only the controller highlight is removed; the Selected flag and the colours stay as they
    /// are.
    /// </summary>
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
        // The tooltip is anchored to the item's transform, because a controller gives no pointer
        // position to place it.
        ItemUI.ToolTip.ControllerPosition = this.ItemUI.transform;
        ItemUI.ShowTooltip();
    }

    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {
        
    }

    public List<ItemStack> GetItemStacks()
    {
        // The item stacks come from the guild inventory held in the hub's database.
        return CraftingWindowUI.HubManager.Database.GuildInventory;
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
    {
    }
}
