/*
 * Abstract base for transfer windows: it forwards the two ITransferItemHandler callbacks to
 * abstract methods that each subclass implements, and gives the controller callbacks empty
 * defaults to override.
 */
using UnityEngine;

public abstract class ItemTransferWindowUI : MonoBehaviour, ITransferItemHandler
{
    public int OnGetMaxTransferrableAmount(ItemStack itemStack, TransferItemUI.TransferTargets transferTarget)
    {
        return this.GetMaxTransferrableAmount(itemStack, transferTarget);
    }

    public abstract int GetMaxTransferrableAmount(ItemStack itemStack, TransferItemUI.TransferTargets transferTarget);

    public void OnTransferItem(ItemStack itemStack, int amount, TransferItemUI.TransferTargets transferTarget)
    {
        this.TransferItem(itemStack, amount, transferTarget);
    }

    public abstract void TransferItem(ItemStack itemStack, int amount, TransferItemUI.TransferTargets transferTarget);

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void OnControllerButtonWest(TransferItemUI transferItemUI)
    {

    }

    public virtual void OnControllerSelect(TransferItemUI transferItemUI)
    {

    }
}
