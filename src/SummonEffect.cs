/*
 * A battle effect that creates copies of a non-playable character template on chosen tiles.
 * TriggerEffect picks tiles by summon type: the given targets, a free map-edge tile, or free tiles
 * near the caster, optionally moving the caster as well. It then instantiates and levels one copy
 * per tile, chooses its side, and either queues it with the battle manager or summons it at once
 * and centers the camera. Summon VFX objects come from a reusable pool that InstantiateItemPool
 * fills ahead of time and GetFreeSummonEffectObject draws from or grows. A caster-less
 * TriggerEffect overload handles only selected-position and reinforcement summons.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New SummonEffect", menuName = "Effects/SummonEffect")]
public class SummonEffect : BaseEffect
{
    public BaseNonPlayableCharacter Enemy;
    public GameObject SummonVFXEffect;
    public bool SummonImmediate;
    public bool OverrideSummonSide;
    public bool ActImmediately;
    public bool SummonAtCasterLevel;
    public bool PlayerControl;
    public bool SummonAsClone;
    /// <summary>
    /// VFX instances reused across summons; an entry is marked InUse when handed out.
    /// </summary>
    private List<SummonVfxEffect> InstantiatedSummonEffects = new List<SummonVfxEffect>();

    [ConditionalField(nameof(OverrideSummonSide))]
    public BattleManagerV2.SummonSides SummonSide;

    public enum SummonTypes
    {
        SUMMON_AT_SELECTED_POSITION,
        SUMMON_REINFORCEMENT,
        SUMMON_AT_RANDOM_POSITION_CLOSETO_SUMMONER,
        SUMMON_AND_SHUFFLE
    }

    public SummonTypes SummonType;

    [ConditionalField(nameof(SummonType), false, SummonTypes.SUMMON_AT_RANDOM_POSITION_CLOSETO_SUMMONER, SummonTypes.SUMMON_AND_SHUFFLE)]
    public int MaxDistanceToSummoner;

    [ConditionalField(nameof(SummonType), false, SummonTypes.SUMMON_AT_RANDOM_POSITION_CLOSETO_SUMMONER, SummonTypes.SUMMON_AND_SHUFFLE)]
    public int SummonAmount;

    #region Non-Battle
    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(baseCharacter, null, textManager);
    }

    /// <summary>
    /// Both characters are ignored; the text only names the summoned unit.
    /// </summary>
    public string GetDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.SummonsText, new List<VariableReplacer>() {
            new VariableReplacer("#UNIT", Enemy.GetName(textManager)),
        });
    }

    public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.SUMMON;
    }
    #endregion

    #region Battle
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // An empty target list means no summon, even for types that pick their own tiles.
        if (targets.Count == 0) {
            return;
        }
        BattleCharacter originalbattleCharacter = null;
        // Only the immediate-summon path passes this on as the original character.
        if (this.SummonAsClone) {
            originalbattleCharacter = Caster;
        }
        List<BattleMapTile> selectedSummonTiles = new List<BattleMapTile>();
        if (this.SummonType == SummonTypes.SUMMON_AT_SELECTED_POSITION)
        {
            // The target list itself is used, not a copy.
            selectedSummonTiles = targets;
        } else if (this.SummonType == SummonTypes.SUMMON_REINFORCEMENT)
        {
            BattleMap battleMap = Caster.BattleManager.BattleMap;
            // Candidates are border tiles, where x or y is 0 or map size minus one, that are still
            // free for summoning. On a 10 by 8 map that means x of 0 or 9, or y of 0 or 7. One
            // candidate is picked at random, and nothing is summoned if all are taken.
            List<BattleMapTile> edgeMapTiles = battleMap.BattleMapTiles.Where(tile => (tile.Location.x == 0 || tile.Location.x == battleMap.MapSize.x - 1 ||
                                   tile.Location.y == 0 || tile.Location.y == battleMap.MapSize.y - 1) && !Caster.BattleManager.SummoningSpotIsAlreadyOccupied(tile)).ToList();
            if (edgeMapTiles.Count > 0)
            {
                selectedSummonTiles.Add(edgeMapTiles[UnityEngine.Random.Range(0, edgeMapTiles.Count)]);
            }
        } else if (SummonType == SummonTypes.SUMMON_AT_RANDOM_POSITION_CLOSETO_SUMMONER ||
            SummonType == SummonTypes.SUMMON_AND_SHUFFLE)
        {
            // Keeps unoccupied tiles whose air distance to the caster's tiles is within
            // MaxDistanceToSummoner. Each tile is wrapped in a one-item list to fit the
            // group-to-group distance helper.
            List<BattleMapTile> filteredmapTiles = Caster.BattleManager.BattleMap.BattleMapTiles.Where(tile => {
                List<BattleMapTile> tiles = new List<BattleMapTile>();
                tiles.Add(tile);
                Vector2Int unused;
                return UtilityClass.GetClosestAirDistanceBetweenGroupOfTilesToGroupOfTile(tiles, Caster.BattleMapTiles, out unused) <= this.MaxDistanceToSummoner &&
                    !Caster.BattleManager.SummoningSpotIsAlreadyOccupied(tile);
            }).ToList();
            // Picks without replacement, so the chosen tiles are distinct; SummonAmount 3 with 2
            // candidates gives 2 summons.
            for (int i = 0; i < this.SummonAmount; i++)
            {
                if (filteredmapTiles.Count > 0)
                {
                    BattleMapTile selectedTile = filteredmapTiles[UnityEngine.Random.Range(0, filteredmapTiles.Count)];
                    selectedSummonTiles.Add(selectedTile);
                    filteredmapTiles.Remove(selectedTile);
                }
            }
            // Shuffling moves the caster to one more random candidate left after the summon picks,
            // so it never lands on a summon tile; with no candidate left, the caster stays put.
            // The unit marker is hidden and the caster's group deactivated before the move.
            if (SummonType == SummonTypes.SUMMON_AND_SHUFFLE && filteredmapTiles.Count > 0) {
                Caster.BattleManager.UnitMarker.gameObject.SetActive(false);
                BattleMapTile selectedTile = filteredmapTiles[UnityEngine.Random.Range(0, filteredmapTiles.Count)];
                Caster.SetActiveGroup(false);
                Caster.SetPosition(selectedTile);
                // The caster's parent object is moved to the tile's world position, in addition to
                // setting its tile.
                Caster.transform.parent.position = Caster.GetTransformPosition(selectedTile);
                // The VFX plays on the caster itself, which is set as both the summoner and the
                // summoned character.
                SummonVfxEffect summonEffect = GetFreeSummonEffectObject(Caster.BattleManager.EffectsPool);
                if (summonEffect != null)
                {
                    summonEffect.transform.position = Caster.transform.position;
                    summonEffect.transform.localScale = Caster.transform.localScale;
                    summonEffect.SummonedCharacter = Caster;
                    summonEffect.Caster = Caster;
                    summonEffect.gameObject.SetActive(true);
                }
            }
        }
        //If there is a tile that the summon shall be placed ontop of
        if (selectedSummonTiles.Count > 0) {
            foreach (BattleMapTile battleMapTile in selectedSummonTiles) {
                //instantiate character
                BaseNonPlayableCharacter instEnemy = UnityEngine.Object.Instantiate(this.Enemy);
                // A SHADOW-tagged summon from a caster with SHADOW_MASTERY_I receives the caster's
                // full skill list.
                if (instEnemy.HasTag(BaseCharacter.Tags.SHADOW) && 
                    Caster.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SHADOW_MASTERY_I) != null)
                {
                    List<BaseSkill> skillsOfCaster = Caster.GetBaseCharacter().GetAllSkills();
                    instEnemy.SetSkills(skillsOfCaster);
                }

                // Unless SummonAtCasterLevel is set, summons get half the caster's level rounded
                // up: level 7 gives 4, and level 1 gives 1.
                int instCaseterLevel = Caster.GetBaseCharacter().GetLevel();
                if (!this.SummonAtCasterLevel)
                {
                    instCaseterLevel = Mathf.CeilToInt((float)instCaseterLevel / 2);
                }
                instEnemy.InitWithLevel(instCaseterLevel, Caster.BattleManager.GlobalDatabase);

                // Side precedence is the override first, then the side the caster belongs to, and
                // neutral otherwise.
                BattleManagerV2.SummonSides summomSideNew = BattleManagerV2.SummonSides.NEUTRAL_SIDE;
                if (this.OverrideSummonSide) {
                    summomSideNew = this.SummonSide;
                } else if (Caster.BattleManager.GetAdventurerSideCharacters().Contains(Caster)) {
                    summomSideNew = BattleManagerV2.SummonSides.HEROES_SIDE;
                } else if (Caster.BattleManager.GetMainEnemies().Contains(Caster))
                {
                    summomSideNew = BattleManagerV2.SummonSides.ENEMY_SIDE;
                }
                // One VFX object is taken per summon; it may be null when no VFX prefab is set.
                SummonVfxEffect freeSummonEffect = GetFreeSummonEffectObject(Caster.BattleManager.EffectsPool);
                if (freeSummonEffect != null)
                {
                    freeSummonEffect.Caster = Caster;
                }
                // Queued summons go through AddSummon, which takes no original-character argument;
                // only immediate summons pass the clone source.
                if (!SummonImmediate) {
                    Caster.BattleManager.AddSummon(instEnemy, //cast type
                    summomSideNew,                              //side owner
                    freeSummonEffect,               //summoning effect
                    battleMapTile,                              //position summon
                    ActImmediately,                             //act immediately
                    Caster,                                      //Summoner
                    PlayerControl);                            //controlled by player
                } else {
                    //instantly summon the battle character
                    Caster.BattleManager.SummonBattleCharacter(new BattleManagerV2.SummonInformation() {
                        BaseEnemy = instEnemy,                                          //cast type
                        SummonSide = summomSideNew,                                      //side owner
                        SummonVFXEffect = freeSummonEffect,                             //summoning effect
                        TargetCircle = battleMapTile,                                   //position summon
                        ActImmediately = ActImmediately,                                //act immediately
                        Summoner = Caster,                                              //Summoner
                        PlayerControl = PlayerControl,                                 //controlled by player
                        OriginalBattleCharacter = originalbattleCharacter,              //if goal was clone
                    });
                }
            }
            // The camera moves to the average world position of the summon tiles, e.g. tiles at
            // (0,0,0) and (2,0,4) give (1,0,2). The count is at least one here, so the division is
            // safe from zero.
            if (SummonImmediate) {
                Vector3 summonPoint = new Vector3();
                float countTiles = 0f;
                foreach (BattleMapTile battleMapTile in selectedSummonTiles) {
                    summonPoint += battleMapTile.transform.position;
                    countTiles += 1f;
                }
                summonPoint /= countTiles;
                Caster.BattleManager.SetCameraTargetLocation(summonPoint, false);
            }
        }
    }

    public override void InstantiateItemPool(Transform transform)
    {
        // Each call first drops entries whose objects were destroyed, then adds one inactive VFX
        // instance under the given parent and preloads the summoned unit's assets.
        if (this.InstantiatedSummonEffects == null)
        {
            this.InstantiatedSummonEffects = new List<SummonVfxEffect>();
        }
        this.InstantiatedSummonEffects.RemoveAll(effect => effect == null); //removing Destroyed objects
        if (this.SummonVFXEffect != null)
        {
            GameObject instbattleCharacter = Object.Instantiate(this.SummonVFXEffect, transform);
            instbattleCharacter.SetActive(false);
            SummonVfxEffect instItem = instbattleCharacter.GetComponent<SummonVfxEffect>();
            this.InstantiatedSummonEffects.Add(instItem);
        }
        this.Enemy.PreLoadAsset();
    }

    /// <summary>
    /// Returns the first pooled VFX not in use, clearing its old caster and marking it in use. If
    /// none is free and a prefab exists, it creates a new inactive one under the given parent and
    /// adds it to the pool. It returns null only when no prefab is set and no pooled entry is free.
    /// </summary>
    private SummonVfxEffect GetFreeSummonEffectObject(Transform transform)
    {
        SummonVfxEffect returnedSummonEffect = null;
        foreach (SummonVfxEffect summonEffect in this.InstantiatedSummonEffects) {
            if (summonEffect != null && !summonEffect.InUse) {
                summonEffect.Caster = null;
                summonEffect.InUse = true;
                returnedSummonEffect = summonEffect;
                break;
            }
        }
        if (returnedSummonEffect == null && this.SummonVFXEffect != null) {
            GameObject instbattleCharacter = Object.Instantiate(this.SummonVFXEffect, transform);
            instbattleCharacter.SetActive(false);
            returnedSummonEffect = instbattleCharacter.GetComponent<SummonVfxEffect>();
            returnedSummonEffect.InUse = true;
            this.InstantiatedSummonEffects.Add(returnedSummonEffect);
        }
        return returnedSummonEffect;
    }

    #endregion

    #region Not Supported in this effect
    public override void TriggerEffect(Character character, bool potion)
    {

    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        return GetDescription(null, battleCharacter, textManager);
    }

    public override bool IsCritRelevant()
    {
        return false;
    }

    public override void HandleMultisizeTargets()
    {
        
    }

    /// <summary>
    /// The caster-less variant takes the battle manager from the first target tile. Only the
    /// selected-position and reinforcement types produce summons here; the near-summoner and
    /// shuffle types do nothing.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        //First target that is the target circle of the ActionView
        BattleManagerV2 battleManager = null;
        if (targets.Count > 0) {
            battleManager = targets[0].GetBattleManager();
        } else {
            return;
        }
		if (battleManager == null) {
            return;
        }
		List<BattleMapTile> selectedSummonTiles = new List<BattleMapTile>();
		if (this.SummonType == SummonTypes.SUMMON_AT_SELECTED_POSITION)
		{
			selectedSummonTiles = targets;
		}
		else if (this.SummonType == SummonTypes.SUMMON_REINFORCEMENT)
		{
            BattleMap battleMap = battleManager.BattleMap;
            List<BattleMapTile> edgeMapTiles = battleMap.BattleMapTiles.Where(tile => (tile.Location.x == 0 || tile.Location.x == battleMap.MapSize.x - 1 ||
                                   tile.Location.y == 0 || tile.Location.y == battleMap.MapSize.y - 1) && !battleManager.SummoningSpotIsAlreadyOccupied(tile)).ToList();
			if (edgeMapTiles.Count > 0)
			{
				selectedSummonTiles.Add(edgeMapTiles[UnityEngine.Random.Range(0, edgeMapTiles.Count)]);
			}
		}
		if (selectedSummonTiles.Count > 0)
		{
			foreach (BattleMapTile battleMapTile in selectedSummonTiles)
			{
				//instantiate character
				BaseNonPlayableCharacter instEnemy = UnityEngine.Object.Instantiate(this.Enemy);

				// Without a caster, the summon keeps the template's own level.
				instEnemy.InitWithLevel(instEnemy.GetLevel(), battleManager.GlobalDatabase);
                // Without an override, the side stays neutral, as there is no caster to take it
                // from.
                BattleManagerV2.SummonSides summonSideNew = BattleManagerV2.SummonSides.NEUTRAL_SIDE;
                if (this.OverrideSummonSide)
                {
                    summonSideNew = this.SummonSide;
                }
				if (!SummonImmediate)
				{
					// A VFX object is drawn per summon, and the summoner is null in both paths.
					battleMapTile.GetBattleManager().AddSummon(instEnemy, //cast type
					summonSideNew,                              //side owner
					GetFreeSummonEffectObject(battleMapTile.GetBattleManager().EffectsPool),               //summoning effect
					battleMapTile,                              //position summon
					ActImmediately,                             //act immediately
					null,                                       //Summoner
					PlayerControl);                            //controlled by player
				}
				else
				{
					//instantly summon the battle character
					battleMapTile.GetBattleManager().SummonBattleCharacter(new BattleManagerV2.SummonInformation() {
						BaseEnemy = instEnemy,                                          //cast type
						SummonSide = summonSideNew,                                     //side owner
						SummonVFXEffect = GetFreeSummonEffectObject(battleMapTile.GetBattleManager().EffectsPool),                       //summoning effect
						TargetCircle = battleMapTile,                                   //position summon
						ActImmediately = ActImmediately,                                //act immediately
						PlayerControl = PlayerControl,                                 //controlled by player
					});
				}
			}
		}
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        // Summons carry no status effects, deal no damage and add nothing to damage previews.
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

    public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

    #endregion
}
