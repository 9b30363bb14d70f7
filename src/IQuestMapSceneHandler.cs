/// <summary>
/// Told by QuestMapSceneSwitcher when each half of a scene switch is done; origin is true for the
/// side that is switched away from.
/// </summary>
public interface IQuestMapSceneHandler
{
    void HandleSwitchPart1Done(bool origin);
    void HandleSwitchPart2Done(bool origin);
}
