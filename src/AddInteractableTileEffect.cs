/*
 * Places copies of an interactable tile prefab onto battle map tiles and describes the effects
 * that prefab triggers. InstantiateItemPool fills a reusable pool first. The caster overload of
 * TriggerEffect then replaces any earlier copy of the same prefab on each open tile, taking
 * inactive pool entries before it instantiates extra copies. The caster-less overload skips the
 * pool and makes a fresh copy per tile. Both description overloads render the prefab's own
 * EffectsToTrigger list into the #EFFECTS variable of a localized text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New AddInteractableTileEffect", menuName = "Effects/AddInteractableTileEffect")]
public class AddInteractableTileEffect : BaseEffect
{
    /// <summary>
    /// Pool filled by InstantiateItemPool and drawn from by the caster overload of TriggerEffect.
    /// It is private and not serialized, so it holds only what InstantiateItemPool adds.
    /// </summary>
    List<BattleMapTileInteractable> InstantiatedEffects = new List<BattleMapTileInteractable>();

    public GameObject InteractableTile;

    public LocalizedString DescriptionKey;

    public GameText.GameTextStruct Description;

    /// <summary>
    /// Number of copies InstantiateItemPool creates. Zero or a negative value leaves the pool
    /// empty, so every caster trigger instantiates new copies.
    /// </summary>
    public int InitialItempoolAmount;


    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override void InstantiateItemPool(Transform transform)
    {
        // Clearing first makes a repeated call replace the pool list rather than grow it. Copies
        // made by earlier calls are no longer tracked.
        InstantiatedEffects.Clear();
        for (int i = 0; i < InitialItempoolAmount; i++)
        {
            GameObject interactableObject = Instantiate(InteractableTile, transform);
            InstantiatedEffects.Add(interactableObject.GetComponent<BattleMapTileInteractable>());
        }
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string effectsText = "";
        // The prefab component's EffectsToTrigger.Value is copied into a new list before
        // enumeration, and each entry's description is rendered with the same character, potion
        // flag and skill.
        List<BaseEffect>.Enumerator enumerator = new List<BaseEffect>(InteractableTile.GetComponent<BattleMapTileInteractable>().EffectsToTrigger.Value).GetEnumerator();
        while (enumerator.MoveNext())
        {
            // The newline goes only between entries, so an empty effect list leaves just the empty
            // color tags in #EFFECTS.
            if (effectsText != "")
            {
                effectsText += "\n";
            }
            effectsText += enumerator.Current.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }
        effectsText = "<color=#ffbf69>" + effectsText + "</color>";
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>
        {
            new VariableReplacer("#EFFECTS", effectsText)
        });
    }

	public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string effectsText = "";
        List<BaseEffect>.Enumerator enumerator = new List<BaseEffect>(InteractableTile.GetComponent<BattleMapTileInteractable>().EffectsToTrigger.Value).GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (effectsText != "")
            {
                effectsText += "\n";
            }
            effectsText += enumerator.Current.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
        }
        effectsText = "<color=#ffbf69>" + effectsText + "</color>";
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>
        {
            new VariableReplacer("#EFFECTS", effectsText)
        });
    }

	public override UtilityClass.EffectTypes GetEffectType()
    {
        return UtilityClass.EffectTypes.ADD_TILE_EFFECT;
    }

	public override int GetPossibleDamage(UtilityClass.DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        return 0;
    }

	public override void HandleMultisizeTargets()
    {
    }

	public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return false;
    }

	public override bool IsCritRelevant()
    {
        return false;
    }

	public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Forward-only cursor into InstantiatedEffects for this call. Each pool entry is handed
        // out at most once per trigger, and later tiles resume the search after the last entry
        // taken.
        int nextPoolIndex = 0;
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                // Obstructed tiles get nothing; they are skipped before any lookup or pool use.
                if (!battleMapTile.IsObstructedTilesType())
                {
                    BattleMapTileInteractable existingInteractable = null;
                    using (List<BattleMapTileInteractable>.Enumerator interactableEnumerator = battleMapTile.GetBattleMapTileInteractables().GetEnumerator())
                    {
                        while (interactableEnumerator.MoveNext())
                        {
                            BattleMapTileInteractable interactable = interactableEnumerator.Current;
                            // Unity names an instantiated object after its prefab with "(Clone)"
                            // appended. This match therefore finds a copy of this same prefab
                            // already on the tile, and only the first match is used.
                            if (interactable.gameObject.name == InteractableTile.name + "(Clone)")
                            {
                                existingInteractable = interactable;
                                break;
                            }
                        }
                    }
                    if (existingInteractable != null)
                    {
                        // The earlier copy is deactivated before the new one is attached, so
                        // casting again on a tile replaces this interactable rather than stacking
                        // it.
                        existingInteractable.DeactivateInteractableTile();
                    }
                    BattleMapTileInteractable pooledInteractable = null;
                    // Takes the first entry not active in the hierarchy. Example: with three
                    // pooled copies where entry 1 is in use, the first tile takes entry 0, the
                    // second takes entry 2, and the third falls through to instantiation.
                    for (int i = nextPoolIndex; i < InstantiatedEffects.Count; i++)
                    {
                        if (!InstantiatedEffects[i].gameObject.activeInHierarchy)
                        {
                            pooledInteractable = InstantiatedEffects[i];
                            nextPoolIndex = i + 1;
                            break;
                        }
                    }
                    if (pooledInteractable == null)
                    {
                        // Fallback copies are parented under the battle manager's EffectsPool but
                        // are not added to InstantiatedEffects, so later triggers never reach them
                        // through the pool scan.
                        pooledInteractable = Instantiate(InteractableTile, battleMapTile.GetBattleManager().EffectsPool).GetComponent<BattleMapTileInteractable>();
                    }
                    pooledInteractable.transform.position = battleMapTile.transform.position;
                    battleMapTile.SetInteractableTile(pooledInteractable);
                    pooledInteractable.SetSource(Caster);
                    pooledInteractable.gameObject.SetActive(true);
                }
            }
        }
    }

	public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
	{
		using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BattleMapTile battleMapTile = enumerator.Current;
				// No obstruction check, pool or source here: each target tile gets a new copy at
				// its position, registered through the battle map's AddAdditionalObjectToClean.
				GameObject interactableObject = UnityEngine.Object.Instantiate<GameObject>(this.InteractableTile, battleMapTile.GetPosition(), Quaternion.identity);
				battleMapTile.GetBattleManager().BattleMap.AddAdditionalObjectToClean(interactableObject);
				BattleMapTileInteractable interactable = interactableObject.GetComponent<BattleMapTileInteractable>();
				battleMapTile.SetInteractableTile(interactable);
			}
		}
	}

	public override void TriggerEffect(Character character, bool potion)
	{
	}
}
