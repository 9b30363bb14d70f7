/*
 * Abstract base for every skill asset. It holds the shared definition (keywords, equip
 * requirements, tier, icon, localized name and description, skill type) and declares what each
 * skill kind must supply for descriptions, saving and contained status effects. Tags are built in
 * layers: GetBaseTags gives the type keyword, GetSkillTags adds the authored Tags, and the
 * BattleCharacter overload adds element keywords from weapon enchantments. Saving stores just the
 * ID, and loading copies the rest of the definition back from the database entry with that ID.
 * Requirement checks decide whether one character or a whole party may equip the skill.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public abstract class BaseSkill : BaseScriptableObject, ISavable
{
    #region Enums

    public enum SkillKeywords
    {
        WEAPON,SWORD,BOW,PHYSICAL,ARCANE,DIVINE,MELEE,RANGED,SHIELD,SONG,DAGGER,FIRE,LIGHTNING,ICE,EARTH,MOVEMENT,COMMANDER,STANCE,DRAGONIC,SWARM,FIST,CONCEALED,SPEAR

    }

    /// <summary>
    /// Each value maps to the keyword of the same name in GetBaseTags.
    /// </summary>
    public enum ActiveSkillTypes
    {
        PHYSICAL,ARCANE,DIVINE
    }
    #endregion

    [SerializeField]
    protected List<SkillKeywords> Tags = new List<SkillKeywords>();

    [SerializeField]
    protected ObjectRequirements.ObjectRequirementStruct SkillEquipRequirements;

    [SerializeField]
    protected ObjectRequirements.ObjectRequirementStruct TeamworkSkillEquipRequirements;

    public UtilityClass.Tiers Tier = UtilityClass.Tiers.COMMON;

    [SerializeField]
    protected Sprite SkillIcon = null;

    public LocalizedString DescriptionLocalizedKey = null;
    public GameText.GameTextStruct Description;
    public LocalizedString NameLocalizedKey = null;
    [SerializeField]
    protected GameText.GameTextStruct Name;
    public ActiveSkillTypes ActiveSkillType = ActiveSkillTypes.PHYSICAL;
    public abstract string getDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager);
    public abstract string getDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager);
    public abstract bool IsPassive();
    public abstract SaveDataType SaveData();
    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);
    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    public abstract List<StatusEffect> GetContainingStatusEffects(BattleCharacter battleCharacter, BaseCharacter baseCharacter);

    /// <summary>
    /// Returns a new list on every call, so callers such as GetSkillTags and overrides can add to
    /// it freely. The character is unused in this version.
    /// </summary>
    public virtual List<SkillKeywords> GetBaseTags(BaseCharacter baseCharacter)
    {
        List<SkillKeywords> results = new List<SkillKeywords>();

        switch (ActiveSkillType)
        {
            case ActiveSkillTypes.ARCANE:
                results.Add(SkillKeywords.ARCANE);
                break;
            case ActiveSkillTypes.DIVINE:
                results.Add(SkillKeywords.DIVINE);
                break;
            case ActiveSkillTypes.PHYSICAL:
                results.Add(SkillKeywords.PHYSICAL);
                break;
        }

        return results;

    }

    /// <summary>
    /// Type keyword first, then the authored Tags. Nothing removes duplicates if Tags also lists
    /// the type keyword.
    /// </summary>
    public List<SkillKeywords> GetSkillTags(BaseCharacter baseCharacter)
    {
        List<SkillKeywords> results = GetBaseTags(baseCharacter);

        results.AddRange(Tags);

        return results;
    }

    /// <summary>
    /// This overload calls the parameterless GetBaseTags, so overrides of the character version,
    /// such as the added STANCE keyword or the empty container list, do not apply here.
    /// </summary>
    public List<SkillKeywords> GetSkillTags()
    {
        List<SkillKeywords> results = GetBaseTags();

        results.AddRange(Tags);

        return results;
    }

    public virtual List<SkillKeywords> GetBaseTags()
    {
        List<SkillKeywords> results = new List<SkillKeywords>();

        switch (ActiveSkillType)
        {
            case ActiveSkillTypes.ARCANE:
                results.Add(SkillKeywords.ARCANE);
                break;
            case ActiveSkillTypes.DIVINE:
                results.Add(SkillKeywords.DIVINE);
                break;
            case ActiveSkillTypes.PHYSICAL:
                results.Add(SkillKeywords.PHYSICAL);
                break;
        }

        return results;

    }

    /// <summary>
    /// A null character gives an empty list, without even the type keyword.
    /// </summary>
    public List<SkillKeywords> GetSkillTags(BattleCharacter battleCharacter)
    {
        List<SkillKeywords> results = new List<SkillKeywords>();

        if (battleCharacter != null)
        {
            results = GetSkillTags(battleCharacter.GetBaseCharacter());

        
            SimplePassiveSkill weaponAttunement = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.WEAPON_ATTUNEMENT);
  
            if(weaponAttunement != null)
            {
                // Enchantments add elements only to skills tagged WEAPON and only with
                // WEAPON_ATTUNEMENT: AIR adds LIGHTNING, FROST adds ICE, EARTH and FIRE add
                // themselves. Each keyword is added at most once, and other enchantment types add
                // nothing.
                if (results.Contains(SkillKeywords.WEAPON))
                {
                    List<StatusEffectEnchantment> enchantments = battleCharacter.GetStatusEffectEnchantments();

                    foreach(StatusEffectEnchantment enchantment in enchantments)
                    {
                        switch (enchantment.EnchantmentType)
                        {
                            case UtilityClass.EnchantmentTypes.AIR:
                                    if (!results.Contains(SkillKeywords.LIGHTNING))
                                    {
                                        results.Add(SkillKeywords.LIGHTNING);
                                    }
                                break;
                            case UtilityClass.EnchantmentTypes.EARTH:
                                if (!results.Contains(SkillKeywords.EARTH))
                                {
                                    results.Add(SkillKeywords.EARTH);
                                }
                                break;
                            case UtilityClass.EnchantmentTypes.FIRE:
                                if (!results.Contains(SkillKeywords.FIRE))
                                {
                                    results.Add(SkillKeywords.FIRE);
                                }
                                break;
                            case UtilityClass.EnchantmentTypes.FROST:
                                if (!results.Contains(SkillKeywords.ICE))
                                {
                                    results.Add(SkillKeywords.ICE);
                                }
                                break;
                        }
                    }
                }
            }
        }
       

        return results;
    }

    [System.Serializable]
    public abstract class SaveDataBaseSkill : SaveDataType
    {
        public string ID;
    }

    /// <summary>
    /// Only the ID is saved; everything else comes back from the database on load.
    /// </summary>
    public SaveDataType SaveBaseSkillData(SaveDataBaseSkill save)
    {
        save.ID = ID;

        return save;
    }

    public string GetName()
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(NameLocalizedKey, Name);
    }

    /// <summary>
    /// An unknown ID leaves every field as it is.
    /// </summary>
    public void LoadSaveBaseSkillData(SaveDataBaseSkill saveDataBaseSkill, Database database)
    {
        BaseSkill skill = database.GetSkill(saveDataBaseSkill.ID);

        if (skill != null)
        {
            NameLocalizedKey = skill.NameLocalizedKey;
            DescriptionLocalizedKey = skill.DescriptionLocalizedKey;
            ID = skill.ID;

            SkillEquipRequirements = skill.SkillEquipRequirements;
            TeamworkSkillEquipRequirements = skill.TeamworkSkillEquipRequirements;
            Tier = skill.Tier;

            SkillIcon = skill.SkillIcon;

            Description = skill.Description;

            Name = skill.Name;

            ActiveSkillType = skill.ActiveSkillType;

            // The list is assigned by reference, so this skill and the database entry share one
            // Tags list.
            Tags = skill.Tags;
        }
    }

    public Sprite GetIcon()
    {
        if(SkillIcon != null)
        {
            return SkillIcon;
        }
        else
        {
            // Falls back to the global unknown-skill sprite.
            return GlobalVariableTable.GetInstance().UnknownSkill;
        }
    }

    /// <summary>
    /// Without an icon, the clone is made from the database entry with this ID rather than from
    /// this object.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        if (SkillIcon == null)
        {
            return Instantiate(UtilityClass.GetDatabaseInstance().GetSkill(ID));
        }
        else
        {
            return Instantiate(this);
        }
    }

    public bool DoesCharacterFullfillRequirement(Character character)
    {
        if (!SkillEquipRequirements.Active)
        {
            return true;
        }

        return SkillEquipRequirements.DoesCharacterFulfillRequirements(character);
    }

    /// <summary>
    /// With individual requirements active, every member must meet them; an empty party passes that
    /// step. The teamwork requirement is then checked on the party as a whole.
    /// </summary>
    public bool DoesPartyFullfillRequirement(AdventurerParty adventurerParty)
    {
        if(SkillEquipRequirements.Active)
        {
            foreach(Character character in adventurerParty.Members)
            {
                if(!SkillEquipRequirements.DoesCharacterFulfillRequirements(character))
                {
                    return false;
                }
            }
        }

        if (TeamworkSkillEquipRequirements.Active)
        {
            return TeamworkSkillEquipRequirements.DoesPartyFullfillRequirements(adventurerParty);
        }
        else
        {
            return true;
        }
    }

    public abstract void InstantiateItemPool(Transform transform);

    public ObjectRequirements.ObjectRequirementStruct GetObjectRequirements()
    {
        return SkillEquipRequirements;
    }

    public ObjectRequirements.ObjectRequirementStruct GetTeamworkRequirements()
    {
        return TeamworkSkillEquipRequirements;
    }

    /// <summary>
    /// Unity runs this in the editor when the asset's values change; it logs a warning for a
    /// missing icon and an error for an empty name key.
    /// </summary>
    protected virtual void OnValidate()
    {
        if (SkillIcon == null)
        {
            Debug.LogWarning(name + ":has no icon", this);
        }

        if (NameLocalizedKey.IsEmpty)
        {
            Debug.LogError(name + ":has no Name", this);
        }

        if (DescriptionLocalizedKey.IsEmpty)
        {
            if (!string.IsNullOrEmpty(Description.Text))
            {
                Debug.LogError(name + ":has no Description", this);
            }
        }
    }
}
