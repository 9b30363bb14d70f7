/*
 * Declares the nested enums and structs that BattleCharacter uses to classify characters, to
 * record attack outcomes and to carry grouped battle data. The types hold data only and have no
 * behaviour of their own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleCharacter : MonoBehaviour, IInfoObject, IListener, IComparable, IStatObject
{
    public enum BattleCharacterTypes
    {
        ADVENTURER,
        ALLY,
        ENEMY,
        NEUTRAL
    }

    public enum BattleStates
    {
        ALIVE,
        DEAD
    }

    public enum AttackResults
    {
        CRIT,
        HIT,
        DODGE,
        BLOCK,
        NONE,
        GLANCING_BLOW
    }

    public enum Directions
    {
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Groups the affected map tiles by attack outcome. Because this is a struct of list
    /// references, a copy shares the same lists as the original, so changes made through the copy
    /// also show in the original.
    /// </summary>
    public struct Targets
    {
        public List<BattleMapTile> TargetsHit;
        public List<BattleMapTile> TargetsGlancingBlow;
        public List<BattleMapTile> TargetsCrit;
        public List<BattleMapTile> TargetsDodge;
        public List<BattleMapTile> TargetsBlock;
        public List<BattleMapTile> SecondarySelections;
        public List<BattleMapTile> OriginalTargets;
        public List<BattleMapTile> TargetedTile;
        public List<BattleMapTile> TargetedTilesRelated;
        public List<BattleCharacter> TargetSneakAttack;
    }

    public struct StatusEffectsPopupInformation
    {
        public StatusEffect StatusEffect;
        public bool Resisted;
    }

    /// <summary>
    /// NeedReset marks that a reset is pending; the other fields keep the earlier AI and lists next
    /// to the current list.
    /// </summary>
    public struct CharmedPreviousAllegianceStruct
    {
        public bool NeedReset;
        public NPCAI OriginalAI;
        public List<BattleCharacter> OriginalList;
        public List<BattleCharacter> CurrentList;
    }

    /// <summary>
    /// Only this partial class can see this type. Active marks whether the stored target, source,
    /// excess damage and particle effect are in use.
    /// </summary>
    private struct AnnihilationEffectStruct
    {
        public bool Active;
        public BattleManagerV2.TargetInformations TargetInformation;
        public BattleCharacter Source;
        public int ExcessDamage;
        public ParticleEffectScript ParticleEffect;
    }
}
