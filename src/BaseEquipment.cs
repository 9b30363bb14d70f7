/*
 * Models an equipment item with enhancement slots that hold gems, its own bonuses, skills, and an
 * optional prefix and suffix affix. GetNewInstance gives the copy its own skill and gem instances
 * and its own slot objects, but it shares the affix references and the bonus entries with the
 * source. SaveBaseEquipementData writes this state into a save object. LoadSaveBaseEquipmentData
 * rebuilds it, taking bonuses and skills from the database item with the same ID.
 * GetEquipmentBonus collects bonuses from the item, its gems and its affixes and merges matching
 * stat buffs. GetName wraps the base name in the affix texts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public abstract class BaseEquipment : BaseItem
{
    /// <summary>
    /// Slot order matters: IsEqual compares slots position by position, and a slot whose gem is
    /// null counts as free.
    /// </summary>
    [SerializeField] public List<EquipmentEnhancementSlot> EquipmentEnhancementSlots = new List<EquipmentEnhancementSlot>();

    /// <summary>
    /// Only the item's own bonuses are kept here; gem and affix bonuses are added when
    /// GetEquipmentBonus is called and are never stored in this list.
    /// </summary>
    [SerializeField] protected List<EquipmentBonus> EquipmentBonuses = new List<EquipmentBonus>();
    public List<BaseSkill> EquipmentSkills = new List<BaseSkill>();

    public EquipmentAffix Prefix;
    public EquipmentAffix Surfix;

    public override BaseScriptableObject GetNewInstance()
    {
        // The lists are rebuilt after instantiating. Bonuses are refilled with the same entry
        // objects, skills and gems get new instances, and Prefix and Surfix are shared with the
        // source.
        BaseEquipment copy = base.GetNewInstance() as BaseEquipment;
        // The list is cleared before refilling so the copy does not end up with every bonus twice.
        copy.EquipmentBonuses.Clear();
        copy.EquipmentBonuses.AddRange(EquipmentBonuses);
        copy.Surfix = Surfix;
        copy.Prefix = Prefix;
        copy.EquipmentSkills.Clear();
        foreach (BaseSkill skill in EquipmentSkills)
        {
            copy.EquipmentSkills.Add(skill.GetNewInstance() as BaseSkill);
        }

        // Each slot is a new object, so putting a gem into the copy's slot leaves the source's
        // slot unchanged.
        copy.EquipmentEnhancementSlots = new List<EquipmentEnhancementSlot>();
        foreach (EquipmentEnhancementSlot slot in EquipmentEnhancementSlots)
        {
            EquipmentEnhancementSlot newSlot = new EquipmentEnhancementSlot();
            if (slot.EnhancementGem != null)
            {
                newSlot.EnhancementGem = slot.EnhancementGem.GetNewInstance() as EnhancementGem;
            }
            copy.EquipmentEnhancementSlots.Add(newSlot);
        }
        return copy;
    }

    public override int GetMaxItemStackAmount()
    {
        return 1;
    }

    /// <summary>
    /// Two items are equal when they have the same ID, the same number of slots, the same gem ID in
    /// each slot position, and the same prefix and suffix IDs; bonuses and skills are not compared.
    /// </summary>
    public override bool IsEqual(BaseItem baseItem)
    {
        if (this.ID == baseItem.ID)
        {
            BaseEquipment equipment = baseItem as BaseEquipment;
            if (EquipmentEnhancementSlots.Count != equipment.EquipmentEnhancementSlots.Count)
            {
                return false;
            }

            for (int i = 0; i < EquipmentEnhancementSlots.Count; i++)
            {
                // A slot pair differs if exactly one side has a gem, or if both have gems with
                // different IDs; two empty slots match. For example, [gemA, empty] and [empty,
                // gemA] are unequal.
                if (EquipmentEnhancementSlots[i].EnhancementGem != null && equipment.EquipmentEnhancementSlots[i].EnhancementGem == null || EquipmentEnhancementSlots[i].EnhancementGem == null && equipment.EquipmentEnhancementSlots[i].EnhancementGem != null || EquipmentEnhancementSlots[i].EnhancementGem != null && equipment.EquipmentEnhancementSlots[i].EnhancementGem != null && EquipmentEnhancementSlots[i].EnhancementGem.ID != equipment.EquipmentEnhancementSlots[i].EnhancementGem.ID)
                {
                    return false;
                }
            }

            // This is the same three-way null-or-ID test as the gem check, applied to the prefix
            // here and to the suffix below.
            if (Prefix != null && equipment.Prefix == null || (Prefix == null && equipment.Prefix != null) || (Prefix != null && equipment.Prefix != null && Prefix.ID != equipment.Prefix.ID))
            {
                return false;
            }

            if (Surfix != null && equipment.Surfix == null || (Surfix == null && equipment.Surfix != null) || (Surfix != null && equipment.Surfix != null && Surfix.ID != equipment.Surfix.ID))
            {
                return false;
            }
            return true;
        }
        return false;
    }

    [System.Serializable]
    public class EquipmentEnhancementSlot
    {
        public EnhancementGem EnhancementGem;
    }

    public void RechargeSkills()
    {
        foreach (BaseSkill skill in EquipmentSkills)
        {
            // GetType is compared exactly, so only skills whose runtime type is ActiveSkillLimited
            // itself get recharged; subclasses of it are skipped.
            if (skill.GetType() == typeof(ActiveSkillLimited))
            {
                (skill as ActiveSkillLimited).InitCharges(null);
            }
        }
    }

    public bool HasFreeEnhancementSlot()
    {
        // Returns true at the first empty slot and false when there are no slots at all.
        foreach (EquipmentEnhancementSlot slot in EquipmentEnhancementSlots)
        {
            if (slot.EnhancementGem == null)
            {
                return true;
            }
        }
        return false;
    }

    public bool HasEnhancementSlots()
    {
        return EquipmentEnhancementSlots.Count > 0;
    }

    public override bool IsEquipment()
    {
        return true;
    }

    /// <summary>
    /// The caller supplies a fresh save object: bonuses and skills are appended to its lists
    /// without clearing them.
    /// </summary>
    public SaveDataType SaveBaseEquipementData(SaveDataBaseEquipment saveDataBaseEquipment)
    {
        saveDataBaseEquipment.EnhancementSlots = EquipmentEnhancementSlots.Count;
        saveDataBaseEquipment.saveDataEnhancementGems = new List<EnhancementGem.SaveDataEnhancementGem>();
        // Gems are saved only for filled slots, so their positions are lost. Slots [empty, gemA,
        // empty] save as 3 slots with gems [A], and they load back as [A, empty, empty].
        foreach (EquipmentEnhancementSlot enhancementSlot in EquipmentEnhancementSlots)
        {
            if (enhancementSlot.EnhancementGem != null)
            {
                saveDataBaseEquipment.saveDataEnhancementGems.Add(enhancementSlot.EnhancementGem.SaveData() as EnhancementGem.SaveDataEnhancementGem);
            }
        }

        foreach (EquipmentBonus equipmentBonus in EquipmentBonuses)
        {
            saveDataBaseEquipment.saveDataEquipmentBonuses.Add(equipmentBonus.SaveData() as EquipmentBonus.SaveDataEquipmentBonus);
        }

        foreach (BaseSkill baseSkill in EquipmentSkills)
        {
            saveDataBaseEquipment.SaveDataBaseSkills.Add(baseSkill.SaveData() as BaseSkill.SaveDataBaseSkill);
        }

        // A null affix leaves the field untouched, and loading treats a null or empty ID as no
        // affix.
        if (Prefix != null)
        {
            saveDataBaseEquipment.Prefix = Prefix.ID;
        }

        if (Surfix != null)
        {
            saveDataBaseEquipment.Surfix = Surfix.ID;
        }

        return saveDataBaseEquipment;
    }

    /// <summary>
    /// Base item data is loaded first, then slots, affixes, bonuses and skills. If no template is
    /// found under the saved ID, no saved bonuses or skills are loaded at all.
    /// </summary>
    public void LoadSaveBaseEquipmentData(SaveDataBaseEquipment saveDataBaseEquipment, Database globalDatabase)
    {
        LoadSaveBaseItemData(saveDataBaseEquipment, globalDatabase);
        EquipmentEnhancementSlots = new List<EquipmentEnhancementSlot>();
        for (int i = 0; i < saveDataBaseEquipment.EnhancementSlots; i++)
        {
            EquipmentEnhancementSlot slot = new EquipmentEnhancementSlot();
            // Slots beyond the number of saved gems stay empty.
            if (i < saveDataBaseEquipment.saveDataEnhancementGems.Count)
            {
                slot.EnhancementGem = saveDataBaseEquipment.saveDataEnhancementGems[i].GetLoadedData(globalDatabase) as EnhancementGem;
            }
            EquipmentEnhancementSlots.Add(slot);
        }

        if (!string.IsNullOrEmpty(saveDataBaseEquipment.Prefix))
        {
            Prefix = globalDatabase.GetEquipmentAffix(saveDataBaseEquipment.Prefix);
        }

        if (!string.IsNullOrEmpty(saveDataBaseEquipment.Surfix))
        {
            Surfix = globalDatabase.GetEquipmentAffix(saveDataBaseEquipment.Surfix);
        }

        // The template's bonuses and the skill list come from the database template; saved skill
        // state is used only when its ID matches a template skill.
        BaseItem templateItem = globalDatabase.GetBaseItem(saveDataBaseEquipment.ID);
        if (templateItem != null)
        {
            BaseEquipment templateEquipment = templateItem as BaseEquipment;
            // Bonuses are appended to whatever the list already holds; the list is not cleared
            // first.
            EquipmentBonuses.AddRange(templateEquipment.EquipmentBonuses);
            // The save lists the template's bonuses first; the entries after them were added
            // through AddEquipmentBonus and are read back from the save.
            for (int i = templateEquipment.EquipmentBonuses.Count; i < saveDataBaseEquipment.saveDataEquipmentBonuses.Count; i++)
            {
                EquipmentBonuses.Add(saveDataBaseEquipment.saveDataEquipmentBonuses[i].GetLoadedData(globalDatabase) as EquipmentBonus);
            }

            foreach (BaseSkill skill in templateEquipment.EquipmentSkills)
            {
                // Saved skills are matched by ID, and the first match wins. Saved skills whose ID
                // is not among the template's skills are dropped.
                BaseSkill.SaveDataBaseSkill saveDataBaseSkill = saveDataBaseEquipment.SaveDataBaseSkills.FirstOrDefault(save => save.ID == skill.ID);
                if (saveDataBaseSkill != null)
                {
                    EquipmentSkills.Add(saveDataBaseSkill.GetLoadedData(globalDatabase) as BaseSkill);
                }
                else
                {
                    EquipmentSkills.Add(skill.GetNewInstance() as BaseSkill);
                }
            }
        }
    }
    /// <summary>
    /// Stat buffs with the same AffectedStat and the same Percentile value are summed into one
    /// entry; every other bonus is copied one to one. For example, flat +5 and +3 on one stat
    /// become +8, while a percentile buff on that stat stays separate.
    /// </summary>
    public List<EquipmentBonus> GetEquipmentBonus()
    {
        List<EquipmentBonus> equipmentBonuses = new List<EquipmentBonus>();
        equipmentBonuses.AddRange(EquipmentBonuses);
        foreach (EquipmentEnhancementSlot slot in EquipmentEnhancementSlots)
        {
            if (slot.EnhancementGem != null)
            {
                equipmentBonuses.AddRange(slot.EnhancementGem.EquipmentBonus);
            }
        }

        if (Prefix != null)
        {
            equipmentBonuses.AddRange(Prefix.EquipmentBonus);
        }

        if (Surfix != null)
        {
            equipmentBonuses.AddRange(Surfix.EquipmentBonus);
        }


        List<EquipmentBonus> combinedBonus = new List<EquipmentBonus>();
        foreach (EquipmentBonus equipmentBonus in equipmentBonuses)
        {
            if (equipmentBonus.BonusType == EquipmentBonus.BonusTypes.STATBUFF)
            {
                EquipmentBonus sameBonus = combinedBonus.FirstOrDefault(bonus => bonus.BonusType == EquipmentBonus.BonusTypes.STATBUFF && bonus.AffectedStat == equipmentBonus.AffectedStat && bonus.Percentile == equipmentBonus.Percentile);
                if (sameBonus != null)
                {
                    // Only entries in combinedBonus are changed here, and each of them was added
                    // through GetCopy.
                    sameBonus.Magnitude = sameBonus.Magnitude + equipmentBonus.Magnitude;
                }
                else
                {
                    combinedBonus.Add(equipmentBonus.GetCopy());
                }
            }
            else
            {
                combinedBonus.Add(equipmentBonus.GetCopy());
            }
        }

        return combinedBonus;
    }
    /// <summary>
    /// With prefix text P, base name N and suffix text S, the result is "P N S" when
    /// LanguageRequiresSpace is true for the selected locale's code, and "PNS" otherwise.
    /// </summary>
    public override string GetName(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        string itemName = base.GetName(textManager, variableReplacers);
        if (Prefix != null)
        {
            if (!UtilityClass.LanguageRequiresSpace(LocalizationSettings.SelectedLocale.Identifier.Code))
            {
                itemName = UtilityClass.GetLocalizedStringTextWithVariables(Prefix.AffixTextKey, Prefix.AffixText) + itemName;
            }
            else
            {
                itemName = UtilityClass.GetLocalizedStringTextWithVariables(Prefix.AffixTextKey, Prefix.AffixText) + " " + itemName;
            }
        }

        if (Surfix != null)
        {
            if (!UtilityClass.LanguageRequiresSpace(LocalizationSettings.SelectedLocale.Identifier.Code))
            {
                itemName = itemName + UtilityClass.GetLocalizedStringTextWithVariables(Surfix.AffixTextKey, Surfix.AffixText);
            }
            else
            {
                itemName = itemName + " " + UtilityClass.GetLocalizedStringTextWithVariables(Surfix.AffixTextKey, Surfix.AffixText);
            }
        }
        return itemName;
    }

    /// <summary>
    /// A copy is stored, so later changes to the argument do not reach the item. It is appended
    /// after the template bonuses, matching the order that loading expects.
    /// </summary>
    public void AddEquipmentBonus(EquipmentBonus equipmentBonus)
    {
        EquipmentBonuses.Add(equipmentBonus.GetCopy());
    }

    /// <summary>
    /// Prefix and Surfix hold affix IDs, with null or empty meaning no affix. EnhancementSlots is
    /// the slot count, while the gem list holds only the filled slots, in slot order.
    /// </summary>
    [System.Serializable]
    public abstract class SaveDataBaseEquipment : SaveDataBaseItem
    {
        public string Prefix;
        public string Surfix;
        public int EnhancementSlots;
        public List<EnhancementGem.SaveDataEnhancementGem> saveDataEnhancementGems = new List<EnhancementGem.SaveDataEnhancementGem>();
        public List<EquipmentBonus.SaveDataEquipmentBonus> saveDataEquipmentBonuses = new List<EquipmentBonus.SaveDataEquipmentBonus>();
        public List<BaseSkill.SaveDataBaseSkill> SaveDataBaseSkills = new List<BaseSkill.SaveDataBaseSkill>();
    }

    public abstract bool CanEquipEquipmentType(Character character);

    /// <summary>
    /// A null Requirement passes, but the type check from CanEquipEquipmentType must hold in every
    /// case.
    /// </summary>
    public virtual bool CanEquip(Character character)
    {
        bool canItemBeEquipped = true;
        if (Requirement != null)
        {
            canItemBeEquipped = Requirement.DoesCharacterFulfillRequirements(character);
        }
        return canItemBeEquipped && CanEquipEquipmentType(character);
    }
}
