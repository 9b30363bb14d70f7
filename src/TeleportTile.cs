/*
 * Runs a skill-check tile. On success it teleports the adventurer figure Length tiles in
 * Direction; on failure it applies the chosen penalty, which is damage, vigor loss or nothing for
 * NONE. Both a result and a cancel release this tile's lock on the quest map manager.
 */
using System.Collections.Generic;
using MyBox;
using UnityEngine;
using UnityEngine.Localization;
using Kryz.CharacterStats;

public class TeleportTile : SkillcheckTile
{
    public enum FailResults
    {
        NONE,
        RECEIVE_DAMAGE,
        LOSE_VIGOR,
    }

    /// <summary>
    /// ConditionalField shows each penalty amount in the inspector only when FailResult selects it.
    /// </summary>
    [ConditionalField(nameof(FailResult), false, FailResults.LOSE_VIGOR)] public int VigorLoss;
    [ConditionalField(nameof(FailResult), false, FailResults.RECEIVE_DAMAGE)] public float Damage;

    public FailResults FailResult;
    public int Length;
    public AdventurerFigure.Directions Direction;

    public override void HandleResult(bool success, List<Character> characters)
    {
        if (success)
        {
            AdventurerFigure.TeleportTo(Length, Direction);
        }
        else
        {
            switch (FailResult)
            {
                case FailResults.RECEIVE_DAMAGE:
                    AdventurerFigure.DamageFigure(Damage);
                    break;
                case FailResults.LOSE_VIGOR:
                    AdventurerFigure.DungeonV2.QuestMapManager.ReduceVigor(VigorLoss);
                    break;
            }
        }
        // The lock is released after every outcome, the NONE failure included.
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    public override void SkillCheckTileHandleCancel()
    {
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }
}
