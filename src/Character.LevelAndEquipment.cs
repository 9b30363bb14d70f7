/*
 * Tracks a character's progression, morale, mana and equipped gear, and derives the combat stats
 * that depend on them. Experience comes in through AddExperiencePoints, which may clamp it to the
 * reputation-based level cap and then only raises the LevelUpReady flag; a separate LevelUp call
 * spends the stored experience level by level and grants skill points. Derived values (hitpoints,
 * max mana, attributes, bravery) add up base, attribute, level, equipment and passive parts, and
 * record each part in BattleStatCompositions so the total can be broken down. Hitpoints and max
 * mana are served from a cache that InvalidCaches or a direct Valid = false clears. Every equip or
 * unequip reads the current hit point ratio before the slot changes, then invalidates caches
 * before passing that ratio to UpdateCurrentHitPoints.
 */
using Febucci.UI.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    /// <summary>
    /// Returns true only when the active difficulty enables the level cap and Level has reached the
    /// maximum level allowed for the current reputation rank; with the cap disabled it is always
    /// false. GlobalDatabase is looked up lazily on first use.
    /// </summary>
    public bool LevelCapReached()
    {
        if (GlobalDatabase == null)
        {
            UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        }

        if (GlobalDatabase.CurrentDifficultySetting.LevelCap)
        {
            UtilityClass.ReputationRanks rank = UtilityClass.GetReputationRank((GlobalDatabase.Reputation));
            int capForRank = GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(rank);
            return Level >= capForRank;
        }

        return false;
    }

    /// <summary>
    /// Zero or negative amounts are ignored entirely: no experience, no level-up check and no
    /// event. The bonus from GetBonusExp is added to the stored experience, but the notification
    /// carries only the raw amount passed in.
    /// </summary>
    public void AddExperiencePoints(int exp, bool notify)
    {
        if (exp > 0)
        {
            // For example, exp 100 with GetBonusExp returning 10 adds 110 to ExperiencePoints.
            int expToback = exp + GetBonusExp(exp);
            ExperiencePoints += expToback;

            if (GlobalDatabase == null)
            {
                UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
            }

            if (GlobalDatabase != null && GlobalDatabase.CurrentDifficultySetting.LevelCap)
            {
                UtilityClass.ReputationRanks rank = UtilityClass.GetReputationRank(GlobalDatabase.Reputation);
                int capForRank = GlobalVariableTable.GetInstance().GetMaxLevelForReputationRank(rank);
                // Total experience needed to climb from the current level to the rank's cap.
                // Stored experience above it is cut back, so a capped character cannot bank
                // experience for levels it may not reach yet.
                int totalExpForRank = UtilityClass.GetTotalExperienceAmountRequred(GetLevel(), capForRank);
                if (ExperiencePoints > totalExpForRank)
                {
                    ExperiencePoints = totalExpForRank;
                }
            }

            // Only sets LevelUpReady; the level itself changes when LevelUp is called.
            CheckLevelUpRequired();
            if (notify)
            {
                InfoObject infoObject = new InfoObject();
                infoObject.infoObject = this;
                // The event reports the amount passed in, not expToback, so listeners never see
                // the bonus share.
                infoObject.infoObjectInt = exp;
                infoObject.InfoType = InfoObject.InfoTypes.CHARACTER1;

                List<InfoObject> eventInfoObjects = new() { infoObject };
                FireEvent(Event.EventTypes.CHARACTER_RECEIVED_EXP, eventInfoObjects);
            }
        }
    }

    /// <summary>
    /// Sets LevelUpReady to true only when the character is below the global maximum level and
    /// already holds at least the experience cost of the next level. In every other case it clears
    /// the flag, so the flag is recomputed in full on each call rather than only being raised.
    /// </summary>
    public void CheckLevelUpRequired()
    {
        if (Level < UtilityClass.GetMaxLevel(UtilityClass.FindGlobalDatabase(ref GlobalDatabase)))
        {
            if (ExperiencePoints >= UtilityClass.GetExperienceAmountNextlevel(Level))
            {
                LevelUpReady = true;
            }
            else
            {
                LevelUpReady = false;
            }
        }
        else
        {
            LevelUpReady = false;
        }
    }

    /// <summary>
    /// Returns one skill point for each entry in Skills and empties the list. Equipment is then
    /// refreshed and caches are invalidated, so stats that came from the removed skills are
    /// recomputed on the next read.
    /// </summary>
    public void Respec()
    {
        SkillPoints += Skills.Count;
        Skills.Clear();
        UpdateEquipments();
        InvalidCaches();
    }

    /// <summary>
    /// Only ever adds points. The points make learned skills plus unspent points reach the amount
    /// required for the current level, and any surplus is kept. Example: required 6, learned 3,
    /// unspent 1 gives 2 more points.
    /// </summary>
    public void CheckSkillAmount()
    {
        int skillAmount = GetLearnedSkills().Count + SkillPoints;
        int skillAmountRequired = UtilityClass.GetSkillAmountForLevel(Level);


        if (skillAmountRequired > skillAmount)
        {
            SkillPoints += (skillAmountRequired - skillAmount);
        }
    }

    /// <summary>
    /// Spends stored experience one level at a time while it covers the next level's cost and the
    /// global maximum level is not reached. Each step subtracts the cost of the level being left
    /// before Level is incremented, so any remainder carries into the next step. Adventurer rank is
    /// read before the increment so a rank change can be detected afterwards.
    /// </summary>
    public void LevelUp()
    {
        int maxLevel = UtilityClass.GetMaxLevel(UtilityClass.FindGlobalDatabase(ref GlobalDatabase));
        while (ExperiencePoints >= UtilityClass.GetExperienceAmountNextlevel(Level) && Level < maxLevel)
        {
            UtilityClass.AdventurerRank prevRank = UtilityClass.GetAdventurerRank(GetLevel());
            if (Level < maxLevel)
            {
                ExperiencePoints -= UtilityClass.GetExperienceAmountNextlevel(Level);
            }
            Level += 1;


            // Grants the level-up skill points on every SkillPointsEveryXLevel-th level, and only
            // up to CharacterMaxLevel. Example: with an interval of 2, reaching level 4 grants
            // them and reaching level 5 does not.
            if (Level % GlobalVariableTable.GetInstance().SkillPointsEveryXLevel == 0 && Level <= GlobalVariableTable.GetInstance().CharacterMaxLevel)
            {
                SkillPoints += GlobalVariableTable.GetInstance().SkillpointsAmountLevelup;
            }

            // Crossing into a new adventurer rank grants one extra skill point on top of any
            // level-based points.
            if (prevRank != UtilityClass.GetAdventurerRank(Level))
            {
                SkillPoints += 1;
            }

        }

        // At the maximum level, leftover experience is discarded because it can never be spent.
        if (GetLevel() == maxLevel)
        {
            ExperiencePoints = 0;
        }

        // Preview characters skip the achievement event and the flag recompute, so a preview never
        // fires achievements or changes LevelUpReady. UpdateBaseMood below still runs for both.
        if (!PreviewCharacter)
        {
            FireEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, new(){ new InfoObject(InfoObject.InfoTypes.CHARACTER1, this) });
            CheckLevelUpRequired();
        }

        UpdateBaseMood();
    }

    /// <summary>
    /// Same steps as LevelUp(), but the loop stops at targetLevel instead of the global maximum.
    /// Experience is zeroed only if the character ends exactly at the global maximum, so stopping
    /// below it keeps the remainder.
    /// </summary>
    public void LevelUp(int targetLevel)
    {
        int maxLevel = UtilityClass.GetMaxLevel(UtilityClass.FindGlobalDatabase(ref GlobalDatabase));
        while (ExperiencePoints >= UtilityClass.GetExperienceAmountNextlevel(Level) && Level < targetLevel)
        {
            UtilityClass.AdventurerRank prevRank = UtilityClass.GetAdventurerRank(GetLevel());
            if (Level < targetLevel)
            {
                ExperiencePoints -= UtilityClass.GetExperienceAmountNextlevel(Level);
            }
            Level += 1;


            if (Level % GlobalVariableTable.GetInstance().SkillPointsEveryXLevel == 0 && Level <= GlobalVariableTable.GetInstance().CharacterMaxLevel)
            {
                SkillPoints += GlobalVariableTable.GetInstance().SkillpointsAmountLevelup;
            }

            if (prevRank != UtilityClass.GetAdventurerRank(Level))
            {
                SkillPoints += 1;
            }

        }

        if (GetLevel() == maxLevel)
        {
            ExperiencePoints = 0;
        }

        if (!PreviewCharacter)
        {
            FireEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, new() { new InfoObject(InfoObject.InfoTypes.CHARACTER1, this) });
            CheckLevelUpRequired();
        }

        UpdateBaseMood();
    }

    /// <summary>
    /// The neutral charisma value of 5 gives 0. Example: charisma 8 gives +3, and charisma 3 gives
    /// -2.
    /// </summary>
    public int GetMoraleCharismaBonus()
    {
        return getCharisma() - 5;
    }

    /// <summary>
    /// Total morale is the Bravery field, an optional leader bonus, charisma minus 5,
    /// BraveryPerLevel times the level, and the equipment bonus. The other, attribute and level
    /// parts are recorded in the MORALE composition. The equipment bonus is added to the return
    /// value here.
    /// </summary>
    public int GetBravery(bool leaderBonus)
    {
        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.MORALE);

        int otherBraveryAmount = Bravery;
        if (leaderBonus)
        {
            // No leader bonus for a character outside a party, in a party without a leader, or
            // leading the party itself.
            if (Party != null && Party.Leader != null && Party.Leader != this)
            {
                // Leader bonus is 30% of the leader's charisma bonus, rounded. Example: leader
                // charisma 15 gives a bonus of 10, so 3 is added.
                otherBraveryAmount += Mathf.RoundToInt(Party.Leader.GetMoraleCharismaBonus() * 0.3f);
            }
        }

        AddCachedBattleStatComposition(UtilityClass.BattleStats.MORALE, otherBraveryAmount, OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref battleStatComposition);

        int attributeBraveryAmount = getCharisma() - 5;
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MORALE, attributeBraveryAmount, ATTRIBUTECOMPOSITIONKEY, BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatComposition);

        int otherAmounts = otherBraveryAmount + attributeBraveryAmount;
        int braveryLevelAmount = GlobalVariableTable.GetInstance().BraveryPerLevel * GetLevel();
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MORALE, braveryLevelAmount, LEVELCOMPOSITIONKEY, BattleStatCompositionSources.LEVEL, false, ref battleStatComposition);

        return otherAmounts + GetStatEquipmentBonus(UtilityClass.BattleStats.MORALE, false) + braveryLevelAmount;
    }

    /// <summary>
    /// Morale is clamped at 0. Caches are invalidated only if the loss moves the character into a
    /// different morale state.
    /// </summary>
    public override void ReduceMorale(int amount)
    {
        MoraleStates prevMoraleState = GetCurrentMoraleState();
        CurrentMorale -= amount;
        if (CurrentMorale < 0)
        {
            CurrentMorale = 0;
        }

        CheckCacheClearCouragoues(prevMoraleState);
    }

    /// <summary>
    /// Compares the morale state from before the change with the current one. Caches are cleared
    /// only on a state transition, so small morale changes inside one state keep cached stats.
    /// </summary>
    private void CheckCacheClearCouragoues(MoraleStates previousState)
    {
        if (previousState != GetCurrentMoraleState())
        {
            InvalidCaches();
        }
    }

    /// <summary>
    /// Clamps twice in order: a shaken character stops at 50, then everyone stops at GetMaxMorale.
    /// Example: a shaken character at 45 gaining 20 ends at 50, or lower if max morale is lower.
    /// </summary>
    public override void IncreaseMorale(int amount)
    {
        MoraleStates prevMoraleState = GetCurrentMoraleState();

        CurrentMorale += amount;
        if (IsShaken() && CurrentMorale > 50)
        {
            CurrentMorale = 50;
        }
        if (CurrentMorale > GetMaxMorale())
        {
            CurrentMorale = GetMaxMorale();
        }

        CheckCacheClearCouragoues(prevMoraleState);
    }

    /// <summary>
    /// A negative amount lowers the attribute. An attribute value with no matching case changes
    /// nothing, yet caches are still invalidated.
    /// </summary>
    public void IncreaseAttribute(UtilityClass.Attributes attribute, int amount)
    {
        switch (attribute)
        {
            case UtilityClass.Attributes.AGILITY: Agility += amount; break;
            case UtilityClass.Attributes.CHARISMA: Charisma += amount; break;
            case UtilityClass.Attributes.ENDURANCE: Endurance += amount; break;
            case UtilityClass.Attributes.INTELLIGENCE: Intelligence += amount; break;
            case UtilityClass.Attributes.WISDOM: Wisdom += amount; break;
            case UtilityClass.Attributes.STRENGTH: Strength += amount; break;
        }

        InvalidCaches();
    }

    public bool IsEquipabble(BaseItem baseItem)
    {
        if (baseItem.GetItemType() == BaseItem.ItemTypes.ACCESSOIR || baseItem.GetItemType() == BaseItem.ItemTypes.ARMOR || baseItem.GetItemType() == BaseItem.ItemTypes.WEAPON)
        {
            // ACCESSOIR, ARMOR and WEAPON items are all assumed to be BaseEquipment. Any other item
            // type is never equipable.
            return (baseItem as BaseEquipment).CanEquip(this);
        }

        return false;
    }

    public bool HasAtLeastOneEquipment()
    {
        if (EquippedWeapon != null) { return true; }
        if (EquippedArmor != null) { return true; }
        if (Accessoir1 != null) { return true; }
        if (Accessoir2 != null) { return true; }
        return false;
    }

    /// <summary>
    /// Clears all four slots first, then fills each slot named in the loadout from the items
    /// hubManager finds, passing the exact flag through to the search. A slot stays empty if its
    /// item is not found or this character cannot equip it. The stacks returned by the unequip
    /// calls are not used here.
    /// </summary>
    public void LoadClassout(Database.ClassLoadout classLoadout, HubManager hubManager, bool exact)
    {
        UnEquipWeapon();
        UnEquipArmor();
        UnEquipAccessoirA();
        UnEquipAccessoirB();

        if (classLoadout.Weapon != null)
        {
            // The found stack's item is cast to the slot type; a match that is not a BaseWeapon
            // would give null here.
            ItemStack foundStack = hubManager.FindItem(classLoadout.Weapon, exact);
            if (foundStack != null)
            {
                BaseWeapon weapon = foundStack.BaseItem as BaseWeapon;
                if (weapon.CanEquip(this))
                {
                    EquipWeapon(weapon, foundStack);
                }
            }
        }


        if (classLoadout.BaseArmor != null)
        {
            ItemStack foundStack = hubManager.FindItem(classLoadout.BaseArmor, exact);
            if (foundStack != null)
            {
                BaseArmor baseArmor = foundStack.BaseItem as BaseArmor;
                if (baseArmor.CanEquip(this))
                {
                    EquipArmor(baseArmor, foundStack);
                }
            }
        }


        if (classLoadout.AccessoirA != null)
        {
            ItemStack foundStack = hubManager.FindItem(classLoadout.AccessoirA, exact);
            if (foundStack != null)
            {
                BaseAccessoir accessoir = foundStack.BaseItem as BaseAccessoir;
                if (accessoir.CanEquip(this))
                {
                    EquipAccessoirA(accessoir, foundStack);
                }
            }
        }


        if (classLoadout.AccessoirB != null)
        {
            ItemStack foundStack = hubManager.FindItem(classLoadout.AccessoirB, exact);
            if (foundStack != null)
            {
                BaseAccessoir accessoir = foundStack.BaseItem as BaseAccessoir;
                if (accessoir.CanEquip(this))
                {
                    EquipAccessoirB(accessoir, foundStack);
                }
            }
        }
    }


    /// <summary>
    /// The hit point ratio is read before the old armor comes off, so it reflects the state before
    /// this swap. Replacing armor fires UNEQUIP_ITEM for the old piece before EQUIP_ITEM for the
    /// new one.
    /// </summary>
    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {
        float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
        if (EquippedArmor != null)
        {
            UnEquipArmor();
        }

        OnSetEquipment(baseArmor);
        EquippedArmor = baseArmor;
        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> eventInfoObjects = new()
        {
            infoObject
        };

        // Caches must be invalidated before UpdateCurrentHitPoints, so getHitpoints recomputes
        // with the new armor instead of returning the old cached maximum. Example: 50 of 100 gives
        // a ratio of 0.5, which is applied against the new maximum.
        InvalidCaches();
        UpdateCurrentHitPoints(hpPercentage);
        FireEvent(Event.EventTypes.EQUIP_ITEM, eventInfoObjects);
    }

    /// <summary>
    /// Always returns a freshly created ItemStack. It holds one unit of the removed armor, or stays
    /// uninitialized when no armor was worn, and in that case no event fires and no stats change.
    /// </summary>
    public ItemStack UnEquipArmor()
    {
        ItemStack outItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        if (EquippedArmor != null)
        {
            float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
            BaseArmor baseArmor = EquippedArmor;
            EquippedArmor = null;
            outItemStack.InitItemStack(baseArmor, 1);
            InvalidCaches();
            UpdateCurrentHitPoints(hpPercentage);
            InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, outItemStack);
            List<InfoObject> eventInfoObjects = new()
            {
                infoObject
            };
            FireEvent(Event.EventTypes.UNEQUIP_ITEM, eventInfoObjects);
        }
        return outItemStack;
    }

    /// <summary>
    /// Same ratio-keeping sequence as EquipArmor, except the weapon field is assigned before
    /// OnSetEquipment is called.
    /// </summary>
    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack)
    {
        float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
        if (EquippedWeapon != null)
        {
            UnEquipWeapon();
        }

        EquippedWeapon = baseWeapon;
        OnSetEquipment(baseWeapon);
        InvalidCaches();
        UpdateCurrentHitPoints(hpPercentage);
        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> eventInfoObjects = new()
        {
            infoObject
        };
        FireEvent(Event.EventTypes.EQUIP_ITEM, eventInfoObjects);
    }

    /// <summary>
    /// Mirrors UnEquipArmor for the weapon slot: the ratio is read before the slot is cleared, and
    /// a new one-item stack is returned and sent with the event.
    /// </summary>
    public ItemStack UnEquipWeapon()
    {
        ItemStack outItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        if (EquippedWeapon != null)
        {
            float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
            BaseWeapon baseWeapon = EquippedWeapon;
            EquippedWeapon = null;
            outItemStack.InitItemStack(baseWeapon, 1);
            InvalidCaches();
            UpdateCurrentHitPoints(hpPercentage);
            InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, outItemStack);
            List<InfoObject> eventInfoObjects = new()
            {
                infoObject
            };
            FireEvent(Event.EventTypes.UNEQUIP_ITEM, eventInfoObjects);
        }

        return outItemStack;
    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {

    }

    public void UnEquipItemA()
    {

    }

    /// <summary>
    /// Fills the first accessory slot (Accessoir1) with the same ratio-keeping order as the armor
    /// slot, unequipping any current accessory first.
    /// </summary>
    public void EquipAccessoirA(BaseAccessoir baseAccessoir, ItemStack itemStack)
    {
        float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
        if (Accessoir1 != null)
        {
            UnEquipAccessoirA();
        }

        OnSetEquipment(baseAccessoir);
        Accessoir1 = baseAccessoir;
        InvalidCaches();
        UpdateCurrentHitPoints(hpPercentage);
        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> eventInfoObjects = new()
        {
            infoObject
        };
        FireEvent(Event.EventTypes.EQUIP_ITEM, eventInfoObjects);
    }

    /// <summary>
    /// Here the hit point ratio is read before the slot check, but it is used only when an
    /// accessory was actually removed.
    /// </summary>
    public ItemStack UnEquipAccessoirA()
    {
        ItemStack outItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
        if (Accessoir1 != null)
        {
            BaseAccessoir baseAccessoir = Accessoir1;
            Accessoir1 = null;
            outItemStack.InitItemStack(baseAccessoir, 1);
            InvalidCaches();
            UpdateCurrentHitPoints(hpPercentage);
            InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, outItemStack);
            List<InfoObject> eventInfoObjects = new()
            {
                infoObject
            };
            FireEvent(Event.EventTypes.UNEQUIP_ITEM, eventInfoObjects);
        }

        return outItemStack;
    }

    /// <summary>
    /// Fills the second accessory slot (Accessoir2) with the same sequence as slot A.
    /// </summary>
    public void EquipAccessoirB(BaseAccessoir baseAccessoir, ItemStack itemStack)
    {
        float hpPercentage = (float)CurrentHitPoints / (float)getHitpoints();
        if (Accessoir2 != null)
        {
            UnEquipAccessoirB();
        }

        OnSetEquipment(baseAccessoir);
        Accessoir2 = baseAccessoir;
        InvalidCaches();
        UpdateCurrentHitPoints(hpPercentage);
        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> eventInfoObjects = new()
        {
            infoObject
        };
        FireEvent(Event.EventTypes.EQUIP_ITEM, eventInfoObjects);
    }


    /// <summary>
    /// Clears the second accessory slot and returns a one-item stack, or an uninitialized stack
    /// when the slot was empty.
    /// </summary>
    public ItemStack UnEquipAccessoirB()
    {
        ItemStack outItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        float hpPercentage = (float) CurrentHitPoints / (float)getHitpoints();
        if (Accessoir2 != null)
        {
            BaseAccessoir baseAccessoir = Accessoir2;
            Accessoir2 = null;
            outItemStack.InitItemStack(baseAccessoir, 1);
            InvalidCaches();
            UpdateCurrentHitPoints(hpPercentage);
            InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, outItemStack);
            List<InfoObject> eventInfoObjects = new()
            {
                infoObject
            };
            FireEvent(Event.EventTypes.UNEQUIP_ITEM, eventInfoObjects);
        }
        return outItemStack;
    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {

    }

    public void UnEquipItemB()
    {
    }


    /// <summary>
    /// Narrows the equipped skills (the true argument is passed to GetAllEquippedSkills) to passive
    /// ones, then to SIMPLE passives, then to the requested type. Returns the first match, or null
    /// if there is none. The casts rely on every passive skill being a PassiveSkill and every
    /// SIMPLE passive being a SimplePassiveSkill.
    /// </summary>
    public override SimplePassiveSkill GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        return GetAllEquippedSkills(true).Where(skill => skill.IsPassive()).ToList().Cast<PassiveSkill>().Where(skill => skill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE).ToList().Cast<SimplePassiveSkill>().Where(skill => skill.SimplePassiveType == simplePassiveType).FirstOrDefault();
    }


    /// <summary>
    /// Returns null for a stat that has no recorded composition yet.
    /// </summary>
    public Dictionary<string, BattleStatCompositionStruct> GetBattleStatComposition(UtilityClass.BattleStats battleStat)
    {
        return BattleStatCompositions.GetValueOrDefault(battleStat);
    }


    /// <summary>
    /// Returns the cached maximum while it is valid. Otherwise the base HitPoints, endurance above
    /// 5 times HitPointsEnduranceMultiplier (floored), level times HitPointsPerLevel, equipment and
    /// flat passive bonuses are summed, scaled by the stat multiplier, raised to at least 1, then
    /// scaled by CurrentHealthMultiplier and cached. Example: base 20, endurance 7 with multiplier
    /// 2.5 gives 5, level 3 at 4 per level gives 12, with no bonuses and both multipliers at 1 the
    /// result is 37.
    /// </summary>
    public override int getHitpoints()
    {
        BattleStatValueCacheStruct cachedHealth = GetCachedBattleStatValue(UtilityClass.BattleStats.HITPOINTS);

        if (cachedHealth.Valid)
        {
            return cachedHealth.BattleStatValue;
        }

        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.HITPOINTS);

        // Base amount equal to setup creation
        AddCachedBattleStatComposition(UtilityClass.BattleStats.HITPOINTS, HitPoints, OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref battleStatComposition);


        var globalVariables = GlobalVariableTable.GetInstance();
        int enduranceHealth = Mathf.FloorToInt((getEndurance() - 5) * globalVariables.HitPointsEnduranceMultiplier);
        AddCachedBattleStatComposition(UtilityClass.BattleStats.HITPOINTS, enduranceHealth, ATTRIBUTECOMPOSITIONKEY, BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatComposition);

        int levelHealth = GetLevel() * globalVariables.HitPointsPerLevel;
        AddCachedBattleStatComposition(UtilityClass.BattleStats.HITPOINTS, levelHealth, LEVELCOMPOSITIONKEY, BattleStatCompositionSources.LEVEL, false, ref battleStatComposition);

        int addedPoints = HitPoints + levelHealth + enduranceHealth + GetStatEquipmentBonus(UtilityClass.BattleStats.HITPOINTS, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.HITPOINTS);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.HITPOINTS);

        addedPoints = Mathf.RoundToInt(addedPoints * multiplier);
        if (addedPoints <= 0)
        {
            addedPoints = 1;
        }

        cachedHealth.BattleStatValue = Mathf.RoundToInt(addedPoints * CurrentHealthMultiplier);
        cachedHealth.Valid = true;


        return cachedHealth.BattleStatValue;
    }

    /// <summary>
    /// Mana is clamped at 0. With the OVERFLOWING_MAGIC passive, only the magical damage cache
    /// entry is marked invalid, so it is recomputed from the new mana while other cached stats stay
    /// valid.
    /// </summary>
    public void DecreaseMana(int amount)
    {
        CurrentMana -= amount;
        if (CurrentMana < 0)
        {
            CurrentMana = 0;
        }

        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERFLOWING_MAGIC) != null)
        {
            GetCachedBattleStatValue(UtilityClass.BattleStats.MAGICAL_DAMAGE).Valid = false;
        }
    }

    /// <summary>
    /// Mana is clamped at GetMaxMana, which may compute and cache the maximum. The same magical
    /// damage invalidation applies as in DecreaseMana.
    /// </summary>
    public void IncreaseMana(int amount)
    {
        CurrentMana += amount;
        if (CurrentMana > GetMaxMana())
        {
            CurrentMana = GetMaxMana();
        }

        if (GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.OVERFLOWING_MAGIC) != null)
        {
            GetCachedBattleStatValue(UtilityClass.BattleStats.MAGICAL_DAMAGE).Valid = false;
        }
    }

    /// <summary>
    /// Picks the direction by sign. Zero goes to IncreaseMana, which still runs the clamp and the
    /// passive check.
    /// </summary>
    public void ChangeMana(int amount)
    {
        if (amount < 0)
        {
            DecreaseMana(Mathf.Abs(amount));
        }
        else
        {
            IncreaseMana(amount);
        }
    }

    public int GetCurrentMana()
    {
        return CurrentMana;
    }


    /// <summary>
    /// Cached like hitpoints. The total is Mana plus BaseSP, wisdom above 5 times
    /// SPPerIntelligence, Level times SPPerLevel, and equipment and flat passive bonuses, scaled by
    /// the stat multiplier and floored at 1. Example: Mana 0, BaseSP 10, wisdom 8 at 2 each gives
    /// 6, and level 4 at 1 each gives 4, for 20 in total.
    /// </summary>
    public int GetMaxMana()
    {
        var cachedMana = GetCachedBattleStatValue(UtilityClass.BattleStats.MANA);

        if (cachedMana.Valid)
        {
            return cachedMana.BattleStatValue;
        }


        var globalVariables = GlobalVariableTable.GetInstance();
        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.MANA);

        int baseAmount = Mana + globalVariables.BaseSP;
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MANA, baseAmount, OTHERCOMPOSITIONKEY, BattleStatCompositionSources.OTHER, false, ref battleStatComposition);

        int wisdomSPAmount = (getWisdom() - 5) * globalVariables.SPPerIntelligence;
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MANA, wisdomSPAmount, ATTRIBUTECOMPOSITIONKEY, BattleStatCompositionSources.ATTRIBUTE, false, ref battleStatComposition);

        int levelSPAmount = Level * globalVariables.SPPerLevel;
        AddCachedBattleStatComposition(UtilityClass.BattleStats.MANA, levelSPAmount, LEVELCOMPOSITIONKEY, BattleStatCompositionSources.LEVEL, false, ref battleStatComposition);

        int addedAmount = baseAmount + wisdomSPAmount + GetStatEquipmentBonus(UtilityClass.BattleStats.MANA, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.MANA) + levelSPAmount;
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.MANA);

        addedAmount = Mathf.RoundToInt(addedAmount * multiplier);
        if (addedAmount <= 0)
        {
            addedAmount = 1;
        }

        cachedMana.BattleStatValue = addedAmount;
        cachedMana.Valid = true;

        return addedAmount;
    }

    /// <summary>
    /// Starts from 1.0 and adds percentage potencies. The PRETTY potency of one trait looked up by
    /// a fixed id is added if the character has it, and so is the potency of an active KIND trait
    /// effect. Example: potencies 20 and 10 give 1.3.
    /// </summary>
    public override float GetMoraleRestoreMultiplier()
    {
        float multiplier = 1.0f;

        Trait virtueTrait = GetTrait("6744dd67-7719-4f98-ada8-607d26d27228");
        if (virtueTrait != null)
        {
            multiplier += UtilityClass.GetSimpleTraitPotency(virtueTrait, TraitSimpleEffect.SimpleEffectTypes.PRETTY) / 100.0f;
        }

        var currentEquipedKindTrait = GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes.KIND);
        if (currentEquipedKindTrait != null)
        {
            multiplier += (currentEquipedKindTrait.Potency / 100.0f);
        }

        return multiplier;
    }

    /// <summary>
    /// The three empowerment stats have no base or level part: only equipment and flat passive
    /// bonuses, scaled by the stat multiplier and rounded.
    /// </summary>
    protected override int GetBleedChanceEmpowerement()
    {
        int otherBonus = GetStatEquipmentBonus(UtilityClass.BattleStats.BLEED_CHANCE_EMPOWEREMENT, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.BLEED_CHANCE_EMPOWEREMENT);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.BLEED_CHANCE_EMPOWEREMENT);

        return Mathf.RoundToInt(otherBonus * multiplier);
    }

    protected override int GetStunChanceEmpowerement()
    {
        int otherBonus = GetStatEquipmentBonus(UtilityClass.BattleStats.STUN_CHANCE_EMPOWEREMENT, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.STUN_CHANCE_EMPOWEREMENT);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.STUN_CHANCE_EMPOWEREMENT);

        return Mathf.RoundToInt(otherBonus * multiplier);
    }

    protected override int GetPoisonChanceEmpowerement()
    {
        int otherBonus = GetStatEquipmentBonus(UtilityClass.BattleStats.POISON_CHANCE_EMPOWEREMENT, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.POISON_CHANCE_EMPOWEREMENT);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.POISON_CHANCE_EMPOWEREMENT);

        return Mathf.RoundToInt(otherBonus * multiplier);
    }

    /// <summary>
    /// Records only the base agility in the composition, then returns base plus equipment and flat
    /// passive bonuses, scaled and rounded. FALSE_DEXTERITY acts as a floor: a lower result is
    /// raised to its magnitude, and the breakdown is replaced by one passive entry. Example: a
    /// computed 4 with magnitude 7 returns 7.
    /// </summary>
    public int getAgility()
    {
        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.AGILITY);

        AddCachedBattleStatComposition(UtilityClass.BattleStats.AGILITY, Agility, BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref battleStatComposition);

        int addedAgility = Agility + GetStatEquipmentBonus(UtilityClass.BattleStats.AGILITY, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.AGILITY);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.AGILITY);
        int returnValue = Mathf.RoundToInt(addedAgility * multiplier);

        SimplePassiveSkill falseDex = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FALSE_DEXTERITY);
        if (falseDex != null && returnValue < falseDex.Magnitude)
        {
            returnValue = falseDex.Magnitude;
            battleStatComposition?.Clear();
            AddCachedBattleStatComposition(UtilityClass.BattleStats.AGILITY, returnValue, PASSIVESCOMPOSITIONKEYFLAT, BattleStatCompositionSources.PASSIVES, false, ref battleStatComposition);
        }

        return returnValue;
    }

    /// <summary>
    /// Like getAgility but with no passive floor. getCharisma feeds the bravery and leader morale
    /// bonuses.
    /// </summary>
    public int getCharisma()
    {
        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.CHARISMA);

        AddCachedBattleStatComposition(UtilityClass.BattleStats.CHARISMA, Charisma, BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref battleStatComposition);

        int addedCharisma = Charisma + GetStatEquipmentBonus(UtilityClass.BattleStats.CHARISMA, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.CHARISMA);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.CHARISMA);
        return Mathf.RoundToInt(addedCharisma * multiplier);
    }

    /// <summary>
    /// Same as getAgility with the FALSE_ENDURANCE floor. The floored value also feeds the
    /// endurance part of getHitpoints.
    /// </summary>
    public int getEndurance()
    {
        var battleStatComposition = BattleStatCompositions.GetValueOrDefault(UtilityClass.BattleStats.ENDURANCE);

        AddCachedBattleStatComposition(UtilityClass.BattleStats.ENDURANCE, Endurance, BASECOMPOSITIONKEY, BattleStatCompositionSources.BASE, false, ref battleStatComposition);

        int addedEndurance = Endurance + GetStatEquipmentBonus(UtilityClass.BattleStats.ENDURANCE, false) + GetFlatPassiveBonus(UtilityClass.BattleStats.ENDURANCE);
        float multiplier = GetStatbonusMultiplier(UtilityClass.BattleStats.ENDURANCE);
        int returnValue = Mathf.RoundToInt(addedEndurance * multiplier);

        SimplePassiveSkill falseEnd = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.FALSE_ENDURANCE);
        if(falseEnd != null && returnValue < falseEnd.Magnitude)
        {
            returnValue = falseEnd.Magnitude;
            battleStatComposition?.Clear();
            AddCachedBattleStatComposition(UtilityClass.BattleStats.ENDURANCE, returnValue, PASSIVESCOMPOSITIONKEYFLAT, BattleStatCompositionSources.PASSIVES, false, ref battleStatComposition);
        }

        return returnValue;
    }
}
