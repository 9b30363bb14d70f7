/// <summary>
/// Receives the amount accepted in an AmountSliderUI.
/// </summary>
public interface IAmountSliderHandler
{
    void HandleAmountSliderAccept(ItemStack itemStack, int amount);
}
