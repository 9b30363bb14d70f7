/*
 * Status effect that, while a carrier holds it, copies a set of status effects onto characters
 * around it and can mirror debuffs onto the carrier as buffs. OnAddAura records the carrier,
 * starts an empty tracking list and runs CheckAuraEffect. CheckAuraEffect is the refresh step: it
 * drops tracked characters who left range, died or are no longer candidates, and applies copies to
 * newly reached ones. Each tracked entry records the copies given and the buffs stolen, which
 * OnRemove uses to undo them. GetAffectedTiles computes the covered tiles around Source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New AuraEffect", menuName = "Effects/AuraEffect")]
public class AuraEffect : StatusEffect
{
    public Color AuraColor;

    /// <summary>
    /// One entry per character holding this aura's copies. It is private and not serialized, so it
    /// stays null until OnAddAura creates it. CheckAuraEffect, ApplyAuraEffectOn and OnRemove all
    /// need that call first.
    /// </summary>
    private List<AuraEffect.SharedStatusEffectsStruct> SharedStatusEffects;

    /// <summary>
    /// Templates for what the aura shares. Each affected character receives its own instantiated
    /// copies, never these objects.
    /// </summary>
    public List<StatusEffect> StatusEffects;

    public LocalizedString PopupTextKey;

    public GameText.GameTextStruct PopupText;

    public bool SelfIncluded;

    public bool MapWide;

    public AuraEffect.AuraTargetTypes AuraTargetType;

    /// <summary>
    /// When set, every template of exact type StatusEffectBuff marked Debuff also gives the carrier
    /// a copy turned into a buff.
    /// </summary>
    public bool StealStats;

    /// <summary>
    /// MyBox ConditionalField with inverse true: Range shows in the inspector only while MapWide is
    /// off.
    /// </summary>
    [UnityEngine.SerializeField]
    [ConditionalField("MapWide", true, new object[]
    {
    })]
    protected int Range;

    /// <summary>
    /// Character holding the aura, set by OnAddAura. Stolen buffs are added to and removed from it,
    /// while the range bonus and GetAffectedTiles use Source.
    /// </summary>
    private BattleCharacter Carrier;

    public override void ApplyEffect(BattleCharacter battleCharacter)
    {
    }

    public override void ApplyEffect(Character character)
    {
    }

    public override StatusEffect.EffectReductionTypes GetEffectReductionType()
    {
        return StatusEffect.EffectReductionTypes.END_OF_TURN;
    }

    public override string GetSimpleTooltipDescription(TextManager textManager)
    {
        BaseCharacter baseCharacter = null;
        if (Source != null)
        {
            baseCharacter = Source.GetBaseCharacter();
        }
        return textManager.GetStatusTypeDescription(this, baseCharacter);
    }

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        if (baseCharacter == null && battleCharacter != null)
        {
            baseCharacter = battleCharacter.GetBaseCharacter();
        }
        return textManager.GetAuraEffectStatusTypeDescription(this, " " + GetDurationText(textManager), baseCharacter);
    }

    public override StatusEffect.StatusEffectTypes GetStatusEffectType()
    {
        return StatusEffectTypes.AURA;
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        AuraEffect.SaveDataAuraEffect saveDataAuraEffect = saveDataType as AuraEffect.SaveDataAuraEffect;
        LoadSaveStatusEffectData(saveDataAuraEffect, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        AuraEffect.SaveDataAuraEffect saveDataAuraEffect = saveDataType as AuraEffect.SaveDataAuraEffect;
        LoadSaveStatusEffectReferences(saveDataAuraEffect, globalDatabase);
    }

    /// <summary>
    /// Removes shared copies from living holders and stolen copies from the carrier.
    /// </summary>
    public override void OnRemove(BattleCharacter battleCharacter)
    {
        // Only the effects recorded in each entry are removed; the tracking list itself is left as
        // it is.
        using (List<AuraEffect.SharedStatusEffectsStruct>.Enumerator enumerator = SharedStatusEffects.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                AuraEffect.SharedStatusEffectsStruct sharedStatusEffectsStruct = enumerator.Current;
                // Dead holders are skipped for shared copies, but stolen buffs are taken back from
                // the carrier for every entry.
                if (!sharedStatusEffectsStruct.BattleCharacter.IsDead())
                {
                    foreach (StatusEffect statusEffect in sharedStatusEffectsStruct.SharedEffects)
                    {
                        sharedStatusEffectsStruct.BattleCharacter.RemoveStatusEffect(statusEffect, true, true);
                    }
                }
                foreach (StatusEffect stolenEffect in sharedStatusEffectsStruct.StolenEffects)
                {
                    Carrier.RemoveStatusEffect(stolenEffect, true, true);
                }
            }
        }
        battleCharacter.UpdateAuraEffect();
    }

    public void OnAddAura(BattleCharacter battleCharacter)
    {
        Carrier = battleCharacter;
        SharedStatusEffects = new List<AuraEffect.SharedStatusEffectsStruct>();
        CheckAuraEffect();
    }

    public int GetAuraRange(BaseCharacter baseCharacter)
    {
        // Example: Range 2 with an AURA_IMPROVEMENT passive of magnitude 1 gives 3. A null
        // character, or one without that passive, gives plain Range.
        if (baseCharacter != null)
		{
			SimplePassiveSkill simplePassiveSkill = baseCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.AURA_IMPROVEMENT);
			if (simplePassiveSkill != null)
			{
				return Range + simplePassiveSkill.Magnitude;
			}
		}
		return Range;
    }


    public void CheckAuraEffect()
    {
        // Loops over a snapshot so entries can be removed from SharedStatusEffects inside the
        // loop.
        List<AuraEffect.SharedStatusEffectsStruct> trackedEntries = new List<AuraEffect.SharedStatusEffectsStruct>();
        trackedEntries.AddRange(SharedStatusEffects);
        List<BattleCharacter> candidates = new List<BattleCharacter>();
        switch (AuraTargetType)
        {
            // ALL passes false as the second argument of GetAllies, where ALLIES passes
            // SelfIncluded.
            case AuraEffect.AuraTargetTypes.ALL:
                candidates.AddRange(Carrier.BattleManager.GetEnemies(Carrier));
                candidates.AddRange(Carrier.BattleManager.GetAllies(Carrier, false));
                break;
            case AuraEffect.AuraTargetTypes.ENEMIES:
                candidates = Carrier.BattleManager.GetEnemies(Carrier);
                break;
            case AuraEffect.AuraTargetTypes.ALLIES:
                candidates = Carrier.BattleManager.GetAllies(Carrier, SelfIncluded);
                break;
        }
        // Range comes from the source's base character, so an AURA_IMPROVEMENT passive on the
        // source widens the aura.
        BaseCharacter baseCharacter = null;
        if (Source != null)
        {
            baseCharacter = Source.GetBaseCharacter();
        }
        foreach (AuraEffect.SharedStatusEffectsStruct sharedStatusEffectsStruct in trackedEntries)
        {
            // A map-wide aura never drops tracked entries here, even for dead characters.
            if (!MapWide)
            {
                // The range test is per axis on the closest offset between the two characters'
                // tile groups, so the covered area is a square. Example: with range 3, an offset
                // of (3, -2) stays in range and (4, 0) drops out.
                UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(sharedStatusEffectsStruct.BattleCharacter.BattleMapTiles, Carrier.BattleMapTiles, out var offset);
                if (Mathf.Abs(offset.x) > GetAuraRange(baseCharacter) || Mathf.Abs(offset.y) > GetAuraRange(baseCharacter) || sharedStatusEffectsStruct.BattleCharacter.IsDead() || !candidates.Contains(sharedStatusEffectsStruct.BattleCharacter))
                {
                    if (!sharedStatusEffectsStruct.BattleCharacter.IsDead())
                    {
                        foreach (StatusEffect statusEffect in sharedStatusEffectsStruct.SharedEffects)
                        {
                            sharedStatusEffectsStruct.BattleCharacter.RemoveStatusEffect(statusEffect, true, true);
                        }
                        sharedStatusEffectsStruct.BattleCharacter.FloatingBarsUI.updateUI();
                    }
                    foreach (StatusEffect stolenEffect in sharedStatusEffectsStruct.StolenEffects)
                    {
                        Carrier.RemoveStatusEffect(stolenEffect, true, true);
                    }
                    SharedStatusEffects.Remove(sharedStatusEffectsStruct);
                }
            }
            // Every tracked character, kept or dropped, is removed from the candidates. The loop
            // below therefore reaches only characters not tracked when this call began.
            candidates.Remove(sharedStatusEffectsStruct.BattleCharacter);
            sharedStatusEffectsStruct.BattleCharacter.FloatingBarsUI.updateUI();
        }
        foreach (BattleCharacter battleCharacter in candidates)
        {
            // Equivalent to SelfIncluded || battleCharacter != Carrier: the carrier receives its
            // own aura only when SelfIncluded is set.
            if ((SelfIncluded || (!SelfIncluded && battleCharacter != Carrier)))
            {
                UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(battleCharacter.BattleMapTiles, Carrier.BattleMapTiles, out var offset);
                if (MapWide || (Mathf.Abs(offset.x) <= GetAuraRange(baseCharacter) && Mathf.Abs(offset.y) <= GetAuraRange(baseCharacter)))
                {
                    ApplyAuraEffectOn(battleCharacter);
                    battleCharacter.FloatingBarsUI.updateUI();
                }
            }
        }
    }

    public void ApplyAuraEffectOn(BattleCharacter battleCharacter)
    {
        List<StatusEffect> sharedEffects = new List<StatusEffect>();
        List<StatusEffect> stolenEffects = new List<StatusEffect>();
        // SharedStatusEffectsStruct is a class, so FirstOrDefault returns null when no entry
        // matches. A character already tracked gets nothing new, which keeps copies from stacking.
        if (SharedStatusEffects.FirstOrDefault((SharedStatusEffectsStruct effect) => effect.BattleCharacter == battleCharacter) == null)
        {
            foreach (StatusEffect statusEffect in StatusEffects)
            {
                StatusEffect sharedCopy = UnityEngine.Object.Instantiate(statusEffect);
                sharedCopy.SetSource(Source);
                sharedEffects.Add(sharedCopy);
                // The GetType equality excludes subclasses of StatusEffectBuff. A second instance
                // is made because the first copy goes to the target.
                if (StealStats && statusEffect.GetType() == typeof(StatusEffectBuff))
                {
                    StatusEffectBuff statusEffectBuff = UnityEngine.Object.Instantiate(statusEffect) as StatusEffectBuff;
                    // Only debuff templates are mirrored. The carrier's copy is flipped to a buff
                    // with the global buff sprite, so each such debuff on a target is matched by a
                    // buff on the carrier.
                    if (statusEffectBuff.Debuff)
                    {
                        statusEffectBuff.Debuff = false;
                        statusEffectBuff.Sprite = GlobalVariableTable.GetInstance().BuffSprite;
                        statusEffectBuff.SetSource(Source);
                        stolenEffects.Add(statusEffectBuff);
                    }
                }
            }
            // add stolen buffs
            if (Carrier != null && stolenEffects.Count > 0)
            {
                // Stolen buffs go onto the carrier before the shared copies reach the target.
                Carrier.AddEffects(stolenEffects, false, true);
            }

            battleCharacter.AddEffects(sharedEffects, false, true);
            // The entry keeps the exact instances added, which CheckAuraEffect and OnRemove later
            // pass to RemoveStatusEffect.
            SharedStatusEffects.Add(new AuraEffect.SharedStatusEffectsStruct
            {
                BattleCharacter = battleCharacter,
                SharedEffects = sharedEffects,
                StolenEffects = stolenEffects
            });
            
        }
    }

    public override SaveDataType SaveData()
    {
        // Only base status data is saved. Carrier and the tracking list are not written, and
        // LoadData restores only the base data.
        return base.SaveStatusEffectData(new AuraEffect.SaveDataAuraEffect());
    }

    public List<BattleMapTile> GetAffectedTiles()
    {
        List<BattleMapTile> affectedTiles = new List<BattleMapTile>();
        // Tiles are measured from Source, not Carrier. With no source the list is empty.
        if (Source != null)
        {
            if (!MapWide)
            {
                foreach (BattleMapTile battleMapTile in Source.BattleMapTiles)
                {
                    // Expands from each tile the source occupies. The shared list collects the
                    // union without duplicates.
                    GetAffectedTileRecursive(battleMapTile, GetAuraRange(Source.GetBaseCharacter()), affectedTiles);
                }
            }
            else
            {
                affectedTiles.AddRange(Source.BattleManager.BattleMap.BattleMapTiles);
            }
        }
        return affectedTiles;
    }

    /// <summary>
    /// With range above zero, each call adds the four orthogonal neighbours and one diagonal per
    /// side, then recurses into each with one less range, covering a square of that radius.
    /// Example: range 1 on an open map gives the 8 surrounding tiles but not the start tile. From
    /// range 2 on, the start tile returns as a neighbour's neighbour. Range 0 adds nothing.
    /// </summary>
    private void GetAffectedTileRecursive(BattleMapTile startingTile, int remainingRange, List<BattleMapTile> affectedTiles)
    {
        if (remainingRange > 0)
        {
            if (startingTile.TopNeighbor != null)
            {
                if (!affectedTiles.Contains(startingTile.TopNeighbor))
                {
                    affectedTiles.Add(startingTile.TopNeighbor);
                }
                GetAffectedTileRecursive(startingTile.TopNeighbor, remainingRange - 1, affectedTiles);
                if (startingTile.TopNeighbor.RightNeighbor != null)
                {
                    if (!affectedTiles.Contains(startingTile.TopNeighbor.RightNeighbor))
                    {
                        affectedTiles.Add(startingTile.TopNeighbor.RightNeighbor);
                    }
                    GetAffectedTileRecursive(startingTile.TopNeighbor.RightNeighbor, remainingRange - 1, affectedTiles);
                }
            }
            if (startingTile.RightNeighbor != null)
            {
                if (!affectedTiles.Contains(startingTile.RightNeighbor))
                {
                    affectedTiles.Add(startingTile.RightNeighbor);
                }
                GetAffectedTileRecursive(startingTile.RightNeighbor, remainingRange - 1, affectedTiles);
                if (startingTile.RightNeighbor.BottomNeighbor != null)
                {
                    if (!affectedTiles.Contains(startingTile.RightNeighbor.BottomNeighbor))
                    {
                        affectedTiles.Add(startingTile.RightNeighbor.BottomNeighbor);
                    }
                    GetAffectedTileRecursive(startingTile.RightNeighbor.BottomNeighbor, remainingRange - 1, affectedTiles);
                }
            }
            if (startingTile.BottomNeighbor != null)
            {
                if (!affectedTiles.Contains(startingTile.BottomNeighbor))
                {
                    affectedTiles.Add(startingTile.BottomNeighbor);
                }
                GetAffectedTileRecursive(startingTile.BottomNeighbor, remainingRange - 1, affectedTiles);
                if (startingTile.BottomNeighbor.LeftNeighbor != null)
                {
                    if (!affectedTiles.Contains(startingTile.BottomNeighbor.LeftNeighbor))
                    {
                        affectedTiles.Add(startingTile.BottomNeighbor.LeftNeighbor);
                    }
                    GetAffectedTileRecursive(startingTile.BottomNeighbor.LeftNeighbor, remainingRange - 1, affectedTiles);
                }
            }
            if (startingTile.LeftNeighbor != null)
            {
                if (!affectedTiles.Contains(startingTile.LeftNeighbor))
                {
                    affectedTiles.Add(startingTile.LeftNeighbor);
                }
                this.GetAffectedTileRecursive(startingTile.LeftNeighbor, remainingRange - 1, affectedTiles);
                if (startingTile.LeftNeighbor.TopNeighbor != null)
                {
                    if (!affectedTiles.Contains(startingTile.LeftNeighbor.TopNeighbor))
                    {
                        affectedTiles.Add(startingTile.LeftNeighbor.TopNeighbor);
                    }
                    this.GetAffectedTileRecursive(startingTile.LeftNeighbor.TopNeighbor, remainingRange - 1, affectedTiles);
                }
            }
        }
    }

    public override bool IsNegative()
    {
        return false;
    }

    [Serializable]
    public class SaveDataAuraEffect : StatusEffect.SaveDataStatusEffect
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            AuraEffect auraEffect = ScriptableObject.CreateInstance("AuraEffect") as AuraEffect;
            auraEffect.LoadData(this, globalDatabase);
            return auraEffect;
        }
    }

    public enum AuraTargetTypes
    {
        ALL,
        ALLIES,
        ENEMIES
    }

    private class SharedStatusEffectsStruct
    {
        public BattleCharacter BattleCharacter;

        public List<StatusEffect> SharedEffects;

        public List<StatusEffect> StolenEffects; // for stat stealing
    }
}
