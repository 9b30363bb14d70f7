using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New AddInteractableTileEffect", menuName = "Effects/AddInteractableTileEffect")]
public class AddInteractableTileEffect : BaseEffect
{
    /// <summary>
    /// Pool of instances created by InstantiateItemPool; inactive entries count as free for reuse.
    /// </summary>
    List<BattleMapTileInteractable> InstantiatedEffects = new List<BattleMapTileInteractable>();

    public GameObject InteractableTile;

    public LocalizedString DescriptionKey;

    public GameText.GameTextStruct Description;

    public int InitialItempoolAmount;


    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    /// <summary>
    /// Clears the pool list before refilling, so calling this again drops references to earlier
    /// instances without destroying them.
    /// </summary>
    public override void InstantiateItemPool(Transform transform)
    {
        InstantiatedEffects.Clear();
        for (int i = 0; i < InitialItempoolAmount; i++)
        {
            GameObject gameObject = Instantiate(InteractableTile, transform);
            InstantiatedEffects.Add(gameObject.GetComponent<BattleMapTileInteractable>());
        }
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string text = "";
        // Reads the effects from the prefab rather than a placed instance, so the text is the same
        // whatever tile it lands on.
        List<BaseEffect>.Enumerator enumerator = new List<BaseEffect>(InteractableTile.GetComponent<BattleMapTileInteractable>().EffectsToTrigger.Value).GetEnumerator();
        while (enumerator.MoveNext())
        {
            // Joins the nested descriptions with newlines; with no nested effects the placeholder
            // gets only the empty color tags.
            if (text != "")
            {
                text += "\n";
            }
            text += enumerator.Current.GetEffectDescription(baseCharacter, potion, textManager, activeSkill);
        }
        text = "<color=#ffbf69>" + text + "</color>";
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>
        {
            new VariableReplacer("#EFFECTS", text)
        });
    }

	public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        string text = "";
        List<BaseEffect>.Enumerator enumerator = new List<BaseEffect>(InteractableTile.GetComponent<BattleMapTileInteractable>().EffectsToTrigger.Value).GetEnumerator();
        while (enumerator.MoveNext())
        {
            if (text != "")
            {
                text += "\n";
            }
            text += enumerator.Current.GetEffectDescription(battleCharacter, potion, textManager, activeSkill);
        }
        text = "<color=#ffbf69>" + text + "</color>";
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description, new List<VariableReplacer>
        {
            new VariableReplacer("#EFFECTS", text)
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

	/// <summary>
	/// Per target tile: an existing object of the same prefab is switched off first, so a tile
	/// never holds two copies of it.
	/// </summary>
	public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
    {
        // Index of the next pool slot to check, so tiles in one call never share a slot even
        // before activation.
        int num = 0;
        using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                BattleMapTile battleMapTile = enumerator.Current;
                // Obstructed tiles receive nothing.
                if (!battleMapTile.IsObstructedTilesType())
                {
                    BattleMapTileInteractable battleMapTileInteractable = null;
                    using (List<BattleMapTileInteractable>.Enumerator enumerator2 = battleMapTile.GetBattleMapTileInteractables().GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            BattleMapTileInteractable interactable = enumerator2.Current;
                            // Unity names instances "<prefab>(Clone)", which is how an earlier
                            // copy of this prefab is recognised; renaming an instance breaks the
                            // match.
                            if (interactable.gameObject.name == InteractableTile.name + "(Clone)")
                            {
                                battleMapTileInteractable = interactable;
                                break;
                            }
                        }
                    }
                    if (battleMapTileInteractable != null)
                    {
                        battleMapTileInteractable.DeactivateInteractableTile();
                    }
                    BattleMapTileInteractable battleMapTileInteractable2 = null;
                    for (int i = num; i < InstantiatedEffects.Count; i++)
                    {
                        if (!InstantiatedEffects[i].gameObject.activeInHierarchy)
                        {
                            battleMapTileInteractable2 = InstantiatedEffects[i];
                            num = i + 1;
                            break;
                        }
                    }
                    // When the pool runs out, a new object is made under the battle manager's
                    // effects pool and is not added to InstantiatedEffects.
                    if (battleMapTileInteractable2 == null)
                    {
                        battleMapTileInteractable2 = Instantiate(InteractableTile, battleMapTile.GetBattleManager().EffectsPool).GetComponent<BattleMapTileInteractable>();
                    }
                    battleMapTileInteractable2.transform.position = battleMapTile.transform.position;
                    battleMapTile.SetInteractableTile(battleMapTileInteractable2);
                    battleMapTileInteractable2.SetSource(Caster);
                    // Activated last, after position, tile and source are set.
                    battleMapTileInteractable2.gameObject.SetActive(true);
                }
            }
        }
    }

	/// <summary>
	/// Caster-less variant: always instantiates, with no pooling and no source, and registers the
	/// object with the map for cleanup.
	/// </summary>
	public override void TriggerEffect(List<BattleMapTile> targets, BattleCharacter.AttackResults attackResult = BattleCharacter.AttackResults.HIT, bool potion = false)
	{
		using (List<BattleMapTile>.Enumerator enumerator = targets.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				BattleMapTile battleMapTile = enumerator.Current;
				GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.InteractableTile, battleMapTile.GetPosition(), Quaternion.identity);
				battleMapTile.GetBattleManager().BattleMap.AddAdditionalObjectToClean(gameObject);
				BattleMapTileInteractable component = gameObject.GetComponent<BattleMapTileInteractable>();
				battleMapTile.SetInteractableTile(component);
			}
		}
	}

	public override void TriggerEffect(Character character, bool potion)
	{
	}
}
