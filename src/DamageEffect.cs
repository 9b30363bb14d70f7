using System.Collections.Generic;
using UnityEngine;
using static BattleCharacter;
using static UtilityClass;

/// <summary>
/// The main damage of a skill: each distinct target takes Damage once, through the target's own
/// DamageCharacter, so resistances, crits, barriers and lifesteal are handled there.
/// </summary>
[CreateAssetMenu(fileName = "New DamageEffect", menuName = "Effects/DamageEffect")]
public class DamageEffect : BaseEffect
{
    /// <summary>
    /// The element a part of the damage is shown in; used for the colour tags of descriptions.
    /// </summary>
    public enum DamageTypes
    {
        PHYSICAL,
        AIR,
        EARTH,
        FIRE,
        WATER,
        HOLY,
        DARK,
        TRUE
    }

    public Damage Damage;
    public bool IgnoreBarrier;
    public bool IgnoreLifeSteal;

    /// <summary>
    /// A character standing on several target tiles is damaged once. A crit passes the crit flag,
    /// a glancing blow its own flag.
    /// </summary>
    public override void TriggerEffect(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        DamageTargets(Caster, targets, attackResult);
    }

    private void DamageTargets(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult, bool onceEach = true)
    {
        List<BattleCharacter> usedTargets = new List<BattleCharacter>();

        foreach (BattleMapTile mapTile in targets)
        {
            if (mapTile.GetBattleCharacter() != null)
            {
                if (!onceEach || !usedTargets.Contains(mapTile.GetBattleCharacter()))
                {
                    usedTargets.Add(mapTile.GetBattleCharacter());
                    DamageTarget(Caster, mapTile.GetBattleCharacter(), attackResult);
                }
            }
            else if (Caster != null)
            {
                DamageInteractables(Caster, mapTile);
            }
        }
    }

    /// <summary>
    /// Like TriggerEffect, but a character is damaged once for every target tile it is listed on,
    /// so several hits on the same target all land.
    /// </summary>
    public void TriggerEffectIncludeSameTargets(BattleCharacter Caster, List<BattleMapTile> targets, AttackResults attackResult, bool potion)
    {
        DamageTargets(Caster, targets, attackResult, false);
    }

    private void DamageTarget(BattleCharacter caster, BattleCharacter target, AttackResults attackResult)
    {
        target.DamageCharacter(caster, Damage, attackResult == AttackResults.CRIT, null, true, IgnoreBarrier, false, false, attackResult == AttackResults.GLANCING_BLOW, IgnoreLifeSteal);
    }

    /// <summary>
    /// An empty tile can hold interactables that trigger on damage; they take the damage instead.
    /// </summary>
    private void DamageInteractables(BattleCharacter caster, BattleMapTile mapTile)
    {
        // A copy, because a triggered interactable can remove itself from the tile.
        List<BattleMapTileInteractable> interactables = new List<BattleMapTileInteractable>();
        interactables.AddRange(mapTile.GetBattleMapTileInteractables());
        foreach (BattleMapTileInteractable interactable in interactables)
        {
            if (interactable.InteractableType == BattleMapTileInteractable.InteractableTypes.TRIGGER_ON_DAMAGE && !interactable.HasAlreadyTriggered())
            {
                interactable.OnDamage(caster, new List<Damage>() { Damage });
            }
        }
    }

    /// <summary>
    /// Without a caster the damage is not scaled by any attacker stat; only the targets'
    /// resistances apply. The plain damage is dealt even in subclasses, since their extras need a
    /// caster.
    /// </summary>
    public override void TriggerEffect(List<BattleMapTile> targets, AttackResults attackResult = AttackResults.HIT, bool potion = false)
    {
        DamageTargets(null, targets, attackResult);
    }

    /// <summary>
    /// Outside battle the damage is reduced by the character's resistances and taken from its hit
    /// points.
    /// </summary>
    public override void TriggerEffect(Character character, bool potion)
    {
        bool reduced = false;
        int damage = calculateDamage(new IStatObject.EmptyStatObject(), character, new List<Damage>() { Damage }, 1, 1, ref reduced, 1, 1, 1, 1, 1, 1, DamageVariances.RANDOM);
        character.DamageCharacter(damage);
    }

    public override int GetPossibleDamage(DamageVariances damageVariance, BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill = null)
    {
        bool reduced = false;
        return calculateDamage(attacker, target, new List<Damage>() { Damage }, 1, GetDamageMultiplier(attacker, target, activeSkill), ref reduced, damageVariance);
    }

    public override string GetEffectDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        if (baseCharacter == null)
        {
            return GetDescription(new IStatObject.EmptyStatObject(), 1, 1, 1, 1, 1, 1, textManager);
        }

        return GetDescription(baseCharacter,
            baseCharacter.GetDamageMultiplier(BattleStats.FIRE_EMPOWEREMENT), baseCharacter.GetDamageMultiplier(BattleStats.AIR_EMPOWEREMENT),
            baseCharacter.GetDamageMultiplier(BattleStats.EARTH_EMPOWEREMENT), baseCharacter.GetDamageMultiplier(BattleStats.WATER_EMPOWEREMENT),
            baseCharacter.GetDamageMultiplier(BattleStats.HOLY_EMPOWEREMENT), baseCharacter.GetDamageMultiplier(BattleStats.DARK_EMPOWEREMENT), textManager);
    }

    public override string GetEffectDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager, ActiveSkill activeSkill = null)
    {
        if (battleCharacter == null)
        {
            return GetDescription(new IStatObject.EmptyStatObject(), 1, 1, 1, 1, 1, 1, textManager);
        }

        return GetDescription(battleCharacter,
            battleCharacter.GetCurrentDamageMultiplier(BattleStats.FIRE_EMPOWEREMENT), battleCharacter.GetCurrentDamageMultiplier(BattleStats.AIR_EMPOWEREMENT),
            battleCharacter.GetCurrentDamageMultiplier(BattleStats.EARTH_EMPOWEREMENT), battleCharacter.GetCurrentDamageMultiplier(BattleStats.WATER_EMPOWEREMENT),
            battleCharacter.GetCurrentDamageMultiplier(BattleStats.HOLY_EMPOWEREMENT), battleCharacter.GetCurrentDamageMultiplier(BattleStats.DARK_EMPOWEREMENT), textManager);
    }

    /// <summary>
    /// Lists each damage part, such as "50% physical + 10 fire damage", and the range the user's
    /// stats give before any target resistance, e.g. "(18-22)".
    /// </summary>
    private string GetDescription(IStatObject user, float fireMultiplier, float airMultiplier, float earthMultiplier, float waterMultiplier, float holyMultiplier, float darkMultiplier, TextManager textManager)
    {
        string physicalText = textManager.GetTextByID("PHYSICAL_ATTACK_BONUS");
        string magicalText = textManager.GetTextByID("MAGICAL_ATTACK_BONUS");

        string compositionText = "";
        compositionText = AddDamagePart(compositionText, Damage.PhysicalDamageBase, Damage.PhysicalDamageScale, physicalText, DamageTypes.PHYSICAL, textManager.GetTextByID("PHYSICAL_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.AirDamageBase, Damage.AirDamageScale, magicalText, DamageTypes.AIR, textManager.GetTextByID("AIR_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.EarthDamageBase, Damage.EarthDamageScale, magicalText, DamageTypes.EARTH, textManager.GetTextByID("EARTH_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.FireDamageBase, Damage.FireDamageScale, magicalText, DamageTypes.FIRE, textManager.GetTextByID("FIRE_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.WaterDamageBase, Damage.WaterDamageScale, magicalText, DamageTypes.WATER, textManager.GetTextByID("WATER_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.HolyDamageBase, Damage.HolyDamageScale, magicalText, DamageTypes.HOLY, textManager.GetTextByID("HOLY_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.DarkDamageBase, Damage.DarkDamageScale, magicalText, DamageTypes.DARK, textManager.GetTextByID("DARK_DAMAGE"));
        // True damage can scale from both stats at once.
        compositionText = AddDamagePart(compositionText, Damage.TrueDamageBase, Damage.TruePhysicalDamageScale, physicalText, DamageTypes.TRUE, textManager.GetTextByID("TRUE_DAMAGE"));
        compositionText = AddDamagePart(compositionText, 0, Damage.TrueSpellDamageScale, magicalText, DamageTypes.TRUE, textManager.GetTextByID("TRUE_DAMAGE"));
        compositionText = AddDamagePart(compositionText, Damage.CustomDamageBase, Damage.CustomDamageScale, textManager.GetBattleStatDescription(Damage.ScalingStat), GetDamageType(Damage.CustomDamageTypes), GetDamageTypeText(Damage.CustomDamageTypes, textManager));

        // Resistances of 0 leave the user's side of the calculation: scaling, empowerments and
        // variance.
        bool reduced = false;
        List<Damage> damages = new List<Damage>() { Damage };
        int amountLowest = calculateDamage(user, 0, 0, 0, 0, 0, 0, 0, damages, 1, 1, ref reduced, fireMultiplier, airMultiplier, earthMultiplier, waterMultiplier, holyMultiplier, darkMultiplier, DamageVariances.LOWEST);
        int amountHighest = calculateDamage(user, 0, 0, 0, 0, 0, 0, 0, damages, 1, 1, ref reduced, fireMultiplier, airMultiplier, earthMultiplier, waterMultiplier, holyMultiplier, darkMultiplier, DamageVariances.HIGHEST);

        string amountText = amountLowest.ToString();
        if (amountLowest != amountHighest)
        {
            amountText = amountLowest.ToString() + "-" + amountHighest.ToString();
        }

        return textManager.GetTextByID("DAMAGE_EFFECT_DESCRIPTION", new List<VariableReplacer>()
        {
            new VariableReplacer("#COMPOSITION", compositionText),
            new VariableReplacer("#DAMAGE", GetLocalizedLeftParenthese() + amountText + GetLocalizedRightParenthese()),
        });
    }

    /// <summary>
    /// Appends one part, e.g. "50% physical + 10 fire damage", in the colour of its element. A part
    /// with neither base nor scale is left out.
    /// </summary>
    private string AddDamagePart(string compositionText, int damageBase, int damageScale, string scaleText, DamageTypes damageType, string damageTypeText)
    {
        if (damageBase <= 0 && damageScale <= 0)
        {
            return compositionText;
        }

        string partText = "";
        if (damageScale > 0)
        {
            partText = damageScale.ToString() + "% " + scaleText;
        }
        if (damageBase > 0)
        {
            if (partText != "")
            {
                partText += " + ";
            }
            partText += damageBase.ToString();
        }
        partText += " " + damageTypeText;

        if (compositionText != "")
        {
            compositionText += " + ";
        }
        return compositionText + AddDamageColorTags(partText, damageType);
    }

    /// <summary>
    /// Lightning is shown as air and ice as water, as in the resistances they are checked against.
    /// </summary>
    private DamageTypes GetDamageType(UtilityClass.DamageTypes customDamageType)
    {
        switch (customDamageType)
        {
            case UtilityClass.DamageTypes.FIRE: return DamageTypes.FIRE;
            case UtilityClass.DamageTypes.LIGHTNING: return DamageTypes.AIR;
            case UtilityClass.DamageTypes.EARTH: return DamageTypes.EARTH;
            case UtilityClass.DamageTypes.ICE: return DamageTypes.WATER;
            case UtilityClass.DamageTypes.HOLY: return DamageTypes.HOLY;
            case UtilityClass.DamageTypes.DARK: return DamageTypes.DARK;
            case UtilityClass.DamageTypes.TRUE_DAMAGE: return DamageTypes.TRUE;
            default: return DamageTypes.PHYSICAL;
        }
    }

    private string GetDamageTypeText(UtilityClass.DamageTypes customDamageType, TextManager textManager)
    {
        switch (GetDamageType(customDamageType))
        {
            case DamageTypes.AIR: return textManager.GetTextByID("AIR_DAMAGE");
            case DamageTypes.EARTH: return textManager.GetTextByID("EARTH_DAMAGE");
            case DamageTypes.FIRE: return textManager.GetTextByID("FIRE_DAMAGE");
            case DamageTypes.WATER: return textManager.GetTextByID("WATER_DAMAGE");
            case DamageTypes.HOLY: return textManager.GetTextByID("HOLY_DAMAGE");
            case DamageTypes.DARK: return textManager.GetTextByID("DARK_DAMAGE");
            case DamageTypes.TRUE: return textManager.GetTextByID("TRUE_DAMAGE");
            default: return textManager.GetTextByID("PHYSICAL_DAMAGE");
        }
    }

    public override EffectTypes GetEffectType()
    {
        return EffectTypes.DAMAGE;
    }

    public override bool IsCritRelevant()
    {
        return true;
    }

    public override void HandleMultisizeTargets()
    {
    }

    public override List<StatusEffect> GetContainingStatusEffects()
    {
        return new List<StatusEffect>();
    }

    public override bool HasDamagingEffect(bool onlyAllyRelevant)
    {
        return true;
    }
}
