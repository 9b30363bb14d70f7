/// <summary>
/// Told when a TrainerButtonUI is pressed.
/// </summary>
public interface ITrainerButtonUIHandler
{
    void HandleTrainerButtonPressed(TrainerButtonUI trainerButtonUI);
}
