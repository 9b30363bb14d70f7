/// <summary>
/// Provides battle-stat values that come from one specific object.
/// </summary>
public interface IStatObject
{
    /// <summary>
    /// Fetches the value of a BattleStat. Use an empty StatObject if the specific values should not be accounted for.
    /// </summary>
    public int GetBattleStatValue(UtilityClass.BattleStats battleStat);

    /// <summary>
    /// A Empty StatObject for when you don't need any object-unique stat enhancements. 
    /// </summary>
    public class EmptyStatObject : IStatObject
    {
        /// <summary>
        /// Always returns 0, so adding this object's values changes no stat.
        /// </summary>
        public int GetBattleStatValue(UtilityClass.BattleStats battleStat)
        {
            return 0;
        }
    }
}
