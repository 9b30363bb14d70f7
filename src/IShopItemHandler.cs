/// <summary>
/// Shop behind a ShopItemUI: the gold available and the buying and selling.
/// </summary>
public interface IShopItemHandler
{
    int GetAvailableGold();
    void OnBuy(ShopItemUI shopItemUI, int amount);
    void OnSell(ShopItemUI shopItemUI, int amount);
    void OnControllerSelect(ShopItemUI shopItemUI);
}
