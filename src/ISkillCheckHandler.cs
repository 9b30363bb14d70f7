using System.Collections.Generic;

/// <summary>
/// Receives the dice results of a skill check, or its cancellation.
/// </summary>
public interface ISkillCheckHandler
{
    public struct DiceResultStruct
    {
        public Character Character;
        public bool Success;
    }

    void HandleSkillCheckResult(List<DiceResultStruct> diceResults);
    void HandleCancel();
}
