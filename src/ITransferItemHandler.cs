/// <summary>
/// Window that moves items between two sides for its TransferItemUIs.
/// </summary>
public interface ITransferItemHandler
{
    int OnGetMaxTransferrableAmount(ItemStack itemStack, TransferItemUI.TransferTargets transferTarget);
    void OnTransferItem(ItemStack itemStack, int amount, TransferItemUI.TransferTargets transferTarget);
    void OnControllerSelect(TransferItemUI transferItemUI);
    void OnControllerButtonWest(TransferItemUI transferItemUI);
}
