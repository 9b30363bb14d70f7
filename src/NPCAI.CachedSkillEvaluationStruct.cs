public partial class NPCAI
{
    /// <summary>
    /// Memo entry for EvaluateSkillAgainstTarget, stored under a string key of skill ID, target
    /// location, future-tile location and rotation; only Points is read back.
    /// </summary>
    private struct CachedSkillEvaluationStruct
    {
        public ActiveSkill ActiveSkill;
        public BattleMapTile Target;
        public BattleMapTile FutureTile;
        public int Rotation;
        public float Points;

        public void SetValues(ActiveSkill activeSkill, BattleMapTile target, BattleMapTile futureTile, int rotation, float points)
        {
            ActiveSkill = activeSkill;
            Target = target;
            FutureTile = futureTile;
            Rotation = rotation;
            Points = points;
        }
    }
}
