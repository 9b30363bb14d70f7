/*
 * Shop entry that shows an item stack with its price and a buy or sell button, and passes buy and
 * sell requests with an amount to a shop handler. In selling mode the price shown is the item
 * value times SellModifier, rounded, and the button stays enabled. In buying mode the button is
 * enabled only while stock remains and the handler's gold covers one unit, and a sold-out overlay
 * appears when stock is empty. Holding left shift, or the controller's left back shoulder button,
 * raises the amount per action up to 10.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using AeLa.EasyFeedback;

public class ShopItemUI : MonoBehaviour, ControllerSelectable.IControllerSelectableHandler {
    public ControllerSelectable ControllerSelectable;

    public GameObject ControllerHighlightImage;

    public ItemUI ItemUI;

    public Button BuyButton;

    public IShopItemHandler ShopItemHandler;

    public float SellModifier;

    public TextMeshProUGUI ValueText;

    /// <summary>
    /// Read on every price and button update, so it has to be set before SetItem.
    /// </summary>
    public bool Selling = false;

    public Image SoldOutItem;

    public void ControllerInit() {
        ControllerSelectable.Init(this);
    }

    public void SetItem(ItemStack itemStack, IShopItemHandler shopItemHandler, TextManager textManager) {
        ItemUI.SetItem(itemStack, null, null, textManager);
        ShopItemHandler = shopItemHandler;
        float modifier = 1f;
        if(Selling) {
            modifier = SellModifier;
        } else {

        }
        // Example: a value of 15 with SellModifier 0.5 displays 8, since Mathf.RoundToInt rounds
        // 7.5 to the even 8; in buy mode the same item displays 15.
        int valueToDisplay = Mathf.RoundToInt(itemStack.BaseItem.Value * modifier);

        SoldOutItem.gameObject.SetActive(false);
        ValueText.text = valueToDisplay.ToString();

        if(!Selling) {
            // Affordability is checked against the unmodified value of a single unit.
            if(itemStack.BaseItem.Value <= ShopItemHandler.GetAvailableGold() && ItemUI.ItemStack.Amount > 0) {
                BuyButton.interactable = true;
            } else {
                BuyButton.interactable = false;
                if(ItemUI.ItemStack.Amount <= 0) {
                    SoldOutItem.transform.localScale = Vector3.one;
                    SoldOutItem.gameObject.SetActive(true);
                }
            }
        } else {
            BuyButton.interactable = true;
        }
    }

    public int GetValue() {
        float modifier = 1f;
        if(Selling) {
            modifier = SellModifier;
        } else {

        }
        return Mathf.RoundToInt(ItemUI.ItemStack.BaseItem.Value * modifier);
    }

    public void Buy() {
        int amount = 1;
        if(Input.GetKey(KeyCode.LeftShift)) {
            // Example: with a value of 30, 200 gold and 12 in stock, the amount grows while
            // (amount+1)*30 fits within 200, and stops at 6 because 7*30 is 210.
            while(amount < ItemUI.ItemStack.Amount && ((amount + 1) * ItemUI.ItemStack.BaseItem.Value <= ShopItemHandler.GetAvailableGold()) && amount<10) {
                amount++;
            }
        }
        Buy(amount);
    }

    private void Buy(int amount) {
        ShopItemHandler.OnBuy(this, amount);
        // Gold is read again after the handler has processed the purchase, so the button is
        // disabled once another unit is unaffordable.
        if(ShopItemHandler.GetAvailableGold() < ItemUI.ItemStack.BaseItem.Value) {
            BuyButton.interactable = false;
        }
        // Only stackable items get the animated sold-out overlay here, which grows from zero
        // scale.
        if(ItemUI.ItemStack.BaseItem.IsStackable() && ItemUI.ItemStack.Amount==0) {
            SoldOutItem.transform.localScale = Vector3.zero;
            SoldOutItem.gameObject.SetActive(true);
            LeanTween.scale(SoldOutItem.gameObject, Vector3.one, 0.5f).setEaseOutBack();
            BuyButton.interactable = false;

        }
        ItemUI.ResetTooltip();
    }

    public void Sell() {
        int amount = 1;
        Sell(amount);
    }

    /// <summary>
    /// Selling with shift takes up to 10 units, never more than the stack holds, with no gold
    /// check.
    /// </summary>
    private void Sell(int amount) {
        if(Input.GetKey(KeyCode.LeftShift)) {
            while(amount < ItemUI.ItemStack.Amount && (amount<10)) {
                amount++;
            }
        }
        ShopItemHandler.OnSell(this, amount);
        ItemUI.ResetTooltip();

    }

    public void UpdateUI() {
        ItemUI.UpdateUI();
        float modifier = 1f;
        if(Selling) {
            modifier = SellModifier;
        }
        int valueToDisplay = Mathf.RoundToInt(ItemUI.ItemStack.BaseItem.Value * modifier);

        ValueText.text = valueToDisplay.ToString();
        if(!Selling) {
            if(ItemUI.ItemStack.BaseItem.Value <= ShopItemHandler.GetAvailableGold() && ItemUI.ItemStack.Amount > 0) {
                SoldOutItem.gameObject.SetActive(false);
                BuyButton.interactable = true;
            } else {
                BuyButton.interactable = false;
                // The sold-out overlay appears only for empty stock; an item that is merely
                // unaffordable just gets a disabled button.
                SoldOutItem.gameObject.SetActive(ItemUI.ItemStack.Amount <= 0);
            }
        } else {
            BuyButton.interactable = true;

        }
    }

    public void OnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightImage.SetActive(true);
        ShopItemHandler.OnControllerSelect(this);
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        int amount = 1;
        if(controllerSelectable.ControllerInputManager.ButtonIsBeingHold(ControllerInputManager.ControllerButtons.LEFTSHOULDERBACK_BUTTON)) {
            if(Selling) {
                while(amount < ItemUI.ItemStack.Amount && (amount < 10)) {
                    amount++;
                }
            } else {
                while(amount < ItemUI.ItemStack.Amount && ((amount + 1) * ItemUI.ItemStack.BaseItem.Value <= ShopItemHandler.GetAvailableGold()) && amount < 10) {
                    amount++;
                }
            }

        }
        // The button's interactable state gates controller presses the same way it gates clicks.
        if(Selling) {
            if(BuyButton.interactable) {
                Sell(amount);
            }
        } else {
            if(BuyButton.interactable) {
                Buy(amount);
            }
        }
    }

    public void OnControllerStateChanged(bool connected) {
    }

    public void UnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected() {
        return true;
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable) {
    }

    public void OnButtonNorth() {

    }

    public void OnButtonWest() {

    }

    public bool HasTooltip() {
        return true;
    }

    public void ShowTooltipController() {
        // The tooltip is anchored to the item icon rather than to this entry.
        ItemUI.ToolTip.ControllerPosition = ItemUI.transform;
        ItemUI.ShowTooltip();
    }
}
