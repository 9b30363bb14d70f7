/*
 * Per-target record rebuilt each turn: the target, its summed skill score, and every engagement
 * path found toward it.
 */
using System.Collections.Generic;
public partial class NPCAI
{
    public class BattleCharacterTargetInformation
    {
        public BattleCharacter BattleCharacter;
        public float SkillImpact;
        public List<List<BattleMapTile>> AllEngangementPaths = new List<List<BattleMapTile>>();

    }
}
