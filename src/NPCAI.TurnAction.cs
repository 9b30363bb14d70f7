/*
 * One candidate action: a skill (null for a plain move) with its rotation, the selected tiles and
 * a score. CompareTo orders higher PointValue first, so List.Sort places the best action at index
 * 0.
 */
using System;
using System.Collections.Generic;
public partial class NPCAI
{
    [System.Serializable]
    public class TurnAction : IComparable
    {
        public ActiveSkill ActiveSkill;
        public int SkillRotation;
        public List<BattleMapTile> SelectedTiles;
        public float PointValue;


        public int CompareTo(object obj)
        {
            TurnAction action = obj as TurnAction;
            if(PointValue > action.PointValue)
            {
                return -1;
            }
            else if(PointValue < action.PointValue)
            {
                return 1;
            }
            return 0;
        }
    }
}
