/*
 * Service panel that opens the trading window directly on the stored market stock; its
 * special-offer and animation hooks do nothing.
 */
using UnityEngine;

public class MarketplaceServices : LocationServices
{

    public TradingWindowUI TradingWindowUI;
    public Marketplace Marketplace;
    public HubManager HubManager;
    
    #region PublicMethods

    public void OpenTradeWindow()
    {
        TradingWindowUI.InitWindow(HubManager.Database.MarketCurrentMerchandise, HubManager.TextManager);
    }

    public void OpenSpecialOfferWindow()
    {
        
    }
    
    #endregion

    public override void HandleServiceAnimationDone()
    {
        
    }

}
