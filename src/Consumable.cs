/*
 * Defines a stackable consumable item asset whose behaviour is a list of BaseEffect objects. Both
 * Consume overloads and GetDamage loop over Effects, and GetContainingStatusEffects gathers the
 * effects' simple status effects. The item does not use its own targeting fields;
 * GetTargetInformations packs them into a BattleManagerV2.TargetInformations for the battle code.
 * Saving writes only the generic stackable data. LoadData restores that data and then copies every
 * definition field from the database item with the same ID, so a loaded instance depends on the
 * database holding that ID.
 */
using MyBox;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using static UtilityClass;

[CreateAssetMenu(fileName = "New Consumable", menuName = "Items/Consumable")]
public class Consumable : StackableItem
{
    /// <summary>
    /// POTION is the only value the code here tests. It decides the flag passed to each effect's
    /// TriggerEffect.
    /// </summary>
    public enum ConsumableTypes
    {
        POTION,
        POISON,
        SCROLL,
        THROWING_ITEM,
    }

	public AudioClip ConsumeSoundEffect;
	public ConsumableTypes ConsumableType;

	[Header("Effects")]
	public List<BaseEffect> Effects;

    public ActiveSkill.CastEffectTypes CastEffectType;
    [SerializeField] protected ActiveSkill.TargetTypes TargetType;
    [SerializeField] protected ActiveSkill.TargetRangeTypes TargetRangeType;

    [SerializeField] protected bool CanTargetHidden;
    public int Range;
    public bool CanRotate;
    [SerializeField] protected ActiveSkill.TargetTypes SelectionType;

    public bool OnlyStraight;
    /// <summary>
    /// ConditionalField shows this in the inspector only while OnlyStraight is true. The value is
    /// still serialized and passed on either way.
    /// </summary>
    [ConditionalField(nameof(OnlyStraight), false)] public bool TargetAllInPath;

    [Header("Battle")]
    public GameObject CastEffect;
    public ParticleEffects PrimaryEffect;
    /// <summary>
    /// Initialized empty so the list is not null on a new asset. GetTargetInformations hands over
    /// this same list object, not a copy.
    /// </summary>
    public List<Vector2Int> RelatedTargets = new List<Vector2Int>();
    public int MaxHeightDifference;
    public int EffectHeightTolerance;

    public bool UsableOutsideCombat;
    public bool UsableInHub;
    public bool ShakeCamera;
    public void Consume(Character character)
	{
		if (ConsumeSoundEffect != null){
			GlobalSoundManager globalSoundManager = character.GlobalSoundManager;
			// The manager is passed by ref, so FindSoundManager can replace it before the sound is
			// played.
			FindSoundManager(ref globalSoundManager);
			globalSoundManager.PlayEffectSound(ConsumeSoundEffect);
		}

		// Effects run in list order. An empty list makes the item do nothing beyond the sound.
		foreach (BaseEffect effect in Effects){
			effect.TriggerEffect(character, ConsumableType == ConsumableTypes.POTION);
		}
	}

    /// <summary>
    /// Every effect is triggered against all chosen tiles with a fixed HIT result, so no hit roll
    /// happens at this step.
    /// </summary>
    public void Consume(BattleCharacter user, List<BattleMapTile> targets)
    {
        foreach (BaseEffect effect in Effects)
        {
            effect.TriggerEffect(user, targets, BattleCharacter.AttackResults.HIT, ConsumableType == ConsumableTypes.POTION);
        }
    }

    /// <summary>
    /// Sums each effect's possible damage for the given variance. For example, effects reporting 12
    /// and 5 give 17, and an empty Effects list gives 0.
    /// </summary>
    public int GetDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target)
    {
        int damage = 0;
        foreach (BaseEffect effect in Effects)
        {
            damage += effect.GetPossibleDamage(damageVariance, attacker, target);
        }
        return damage;
    }

    public override BaseItem.ItemTypes GetItemType()
    {
        return ItemTypes.CONSUMABLE;
    }

    /// <summary>
    /// Collects only SIMPLE status effects and keeps the first one found for each
    /// SimpleStatusEffectType; other types are not added. For example, simple effects Poison,
    /// Poison and Stun come back as the first Poison and Stun.
    /// </summary>
    public List<StatusEffect> GetContainingStatusEffects()
    {
        List<StatusEffect> containingStatusEffects = new List<StatusEffect>();
        List <SimpleStatusEffect> availableSimpleStatusEffects = new List<SimpleStatusEffect>();
        foreach(BaseEffect effect in Effects)
        {
            foreach(StatusEffect statusEffect in effect.GetContainingStatusEffects())
            {
                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.SIMPLE)
                {
                    SimpleStatusEffect simpleStatusEffect = statusEffect as SimpleStatusEffect;
                    if(availableSimpleStatusEffects.FirstOrDefault(effect => effect.SimpleStatusEffectType == simpleStatusEffect.SimpleStatusEffectType) == null)
                    {
                        availableSimpleStatusEffects.Add(simpleStatusEffect);
                    }
                }
            }
        }
        containingStatusEffects.AddRange(availableSimpleStatusEffects);
        return containingStatusEffects;
    }

    /// <summary>
    /// In this overload without a user, the action cost is the fixed 100 from GetActionCost, and
    /// the height fields are left unset.
    /// </summary>
    public BattleManagerV2.TargetInformations GetTargetInformations()
    {
        BattleManagerV2.TargetInformations targetInformations = new BattleManagerV2.TargetInformations();
        targetInformations.ActionCost = GetActionCost();
        targetInformations.TargetType = TargetType;
        targetInformations.CanTargetHidden = CanTargetHidden;
        targetInformations.IsSkill = false;
        targetInformations.CanBeRotated = CanRotate;
        targetInformations.OnlyStraight = OnlyStraight;
        targetInformations.Range = Range;
        targetInformations.RelatedTargets = RelatedTargets;
        targetInformations.SelectionType = SelectionType;
        targetInformations.TargetAllInPath = TargetAllInPath;

        return targetInformations;
    }

    /// <summary>
    /// In this per-user overload, the action cost comes from GetUseItemAPCost for that character.
    /// It also fills EffectHeightTolerance and MaxHeightDiffRelevant, which the parameterless
    /// overload leaves unset.
    /// </summary>
    public BattleManagerV2.TargetInformations GetTargetInformations(BattleCharacter battleCharacter)
    {
        BattleManagerV2.TargetInformations targetInformations = new BattleManagerV2.TargetInformations();
        targetInformations.ActionCost = UtilityClass.GetUseItemAPCost(battleCharacter);
        targetInformations.TargetType = TargetType;
        targetInformations.CanTargetHidden = CanTargetHidden;
        targetInformations.IsSkill = false;
        targetInformations.CanBeRotated = CanRotate;
        targetInformations.OnlyStraight = OnlyStraight;
        targetInformations.Range = Range;
        targetInformations.RelatedTargets = RelatedTargets;
        targetInformations.SelectionType = SelectionType;
        targetInformations.TargetAllInPath = TargetAllInPath;
        targetInformations.EffectHeightTolerance = EffectHeightTolerance;
        targetInformations.MaxHeightDiffRelevant = MaxHeightDifference;

        return targetInformations;
    }

    public int GetActionCost()
    {
        return 100;
    }

    /// <summary>
    /// Only the stackable base data is written. Every consumable-specific field is rebuilt from the
    /// database in LoadData.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataConsumable saveDataConsumable = new SaveDataConsumable();

        return SaveStackableItemData(saveDataConsumable);
    }

    public ActiveSkill.TargetRangeTypes GetRangeType()
    {
        return TargetRangeType;
    }

    [System.Serializable]
    public class SaveDataConsumable : SaveDataStackableItem
    {
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates a blank Consumable by type name; LoadData then fills it from this record and
            // the database.
            Consumable loadedData = ScriptableObject.CreateInstance($"{nameof(Consumable)}") as Consumable;
            loadedData.LoadData(this, globalDatabase);
            return loadedData;
        }
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataConsumable saveDataConsumable = saveDataType as SaveDataConsumable;

        // Stackable data is restored first; the ID read below comes from the same save record.
        LoadSaveStackableItemData(saveDataConsumable, globalDatabase);

        BaseItem baseItem = globalDatabase.GetBaseItem(saveDataConsumable.ID);

        // If no database item has this ID, all definition fields keep their defaults, and Effects
        // is left null.
        if (baseItem != null)
        {
            Consumable baseConsumable = baseItem as Consumable;
            ConsumeSoundEffect = baseConsumable.ConsumeSoundEffect;
            ConsumableType = baseConsumable.ConsumableType;
            // Effects and RelatedTargets are assigned by reference, so the loaded item shares
            // those lists with the database asset.
            Effects = baseConsumable.Effects;
            CastEffectType = baseConsumable.CastEffectType;
            TargetType = baseConsumable.TargetType;
            TargetRangeType = baseConsumable.TargetRangeType;
            CanTargetHidden = baseConsumable.CanTargetHidden;
            Range = baseConsumable.Range;
            CanRotate = baseConsumable.CanRotate;
            SelectionType = baseConsumable.SelectionType;
            OnlyStraight = baseConsumable.OnlyStraight;
            CastEffect = baseConsumable.CastEffect;
            PrimaryEffect = baseConsumable.PrimaryEffect;
            RelatedTargets = baseConsumable.RelatedTargets;
            UsableOutsideCombat = baseConsumable.UsableOutsideCombat;
            UsableInHub = baseConsumable.UsableInHub;
            TargetAllInPath = baseConsumable.TargetAllInPath;
            MaxHeightDifference = baseConsumable.MaxHeightDifference;
            EffectHeightTolerance = baseConsumable.EffectHeightTolerance;
            ShakeCamera = baseConsumable.ShakeCamera;
        }
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {

    }
}
