/*
 * Manages a character's traits, relationships, skills, equipment checks and quest-time state, as
 * one part of the Character class. Quest state moves in a fixed order: OnEmbarkOnQuest resets
 * quest counters, sets the health and morale multipliers, fills TeamworkSkills and recharges
 * limited skills, and OnReturnToHub undoes most of this. The skill list shown to the player comes
 * from GetAdditionalSkills, which gathers skills from weapon, class, title, armor, accessories,
 * traits and party, then drops any whose ID is already learned or was seen earlier. Changes to
 * class, stats or title call InvalidCaches, and trait lookups by effect type are cached until
 * InvalidateTraitCache clears them.
 */
using Cinemachine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    #region Public Methods

    /// <summary>
    /// Gets basic information of this enemy class that the Character has killed.
    /// </summary>
    /// <param name="ID">ID of the BaseEnemy</param>
    public EnemySlainInfo GetEnemySlainInfo(string ID)
    {
        // Returns null when this enemy type has never been recorded for the character.
        return EnemiesSlainInfos.FirstOrDefault((enemy) => enemy.BaseEnemyID == ID);
    }

    /// <summary>
    /// With a null party the character's own Position is returned; with a party that has no
    /// PositionData entry for it, the result is Vector2Int.zero rather than null.
    /// </summary>
    public Vector2Int GetPositionInParty(AdventurerParty adventurerParty)
    {
        if (adventurerParty != null)
        {
            Vector2Int returnPosition = Vector2Int.zero;
            PositionData positionData = PositionDatas.FirstOrDefault((pData) => pData.AdventurerParty == adventurerParty);
            if (positionData != null)
            {
                returnPosition = positionData.Position;
            }
            return returnPosition;
        }
        else
        {
            return Position;
        }
    }

    /// <summary>
    /// Linear search by ID; returns the first matching trait or null. Several methods here test for
    /// specific traits by passing fixed IDs.
    /// </summary>
    public Trait GetTrait(string ID)
    {
        return Traits.FirstOrDefault((t) => t.ID == ID);
    }

    /// <summary>
    /// Returns the first simple trait effect of the given type across all traits, or null. Results
    /// are cached per effect type, including empty lists, so a type with no match is not rescanned;
    /// InvalidateTraitCache must be called after Traits changes or stale results are returned.
    /// </summary>
    public TraitSimpleEffect GetSimpleTraitEffect(TraitSimpleEffect.SimpleEffectTypes simpleEffectType)
    {
        TraitSimpleEffect returnTraitSimpleEffect = null;
        List<TraitSimpleEffect> foundSimpleEffects = CachedTraitSimpleEffect.GetValueOrDefault(simpleEffectType);
        if (foundSimpleEffects == null)
        {
            foundSimpleEffects = new List<TraitSimpleEffect>();

            foreach (Trait trait in Traits)
            {
                foreach (TraitEffect traitEffect in trait.Effects)
                {
                    if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT)
                    {
                        TraitSimpleEffect traitSimpleEffect = (TraitSimpleEffect)traitEffect;

                        if (traitSimpleEffect.SimpleEffectType == simpleEffectType)
                        {
                            foundSimpleEffects.Add(traitSimpleEffect);
                        }
                    }
                }
            }

            // Add rather than indexer assignment is fine here because this branch only runs when
            // the key had no value.
            CachedTraitSimpleEffect.Add(simpleEffectType, foundSimpleEffects);
        }

        if (foundSimpleEffects.Count > 0)
        {
            returnTraitSimpleEffect = foundSimpleEffects[0];
        }

        return returnTraitSimpleEffect;
    }

    public void InvalidateTraitCache()
    {
        CachedTraitSimpleEffect.Clear();
    }

    /// <summary>
    /// The relationship is stored only if this character is one of its two sides; otherwise the
    /// call does nothing.
    /// </summary>
    public void AddRelationship(RelationShip relationShip)
    {
        if (relationShip.RelatedCharacter1 == this || relationShip.RelatedCharacter2 == this )
        {
            RelationShips.Add(relationShip);
        }
    }

    public bool IsInARelationship()
    {
        // True only for a LOVER-stage relationship whose other character is not gone, so a partner
        // who has left no longer counts.
        if (RelationShips.FirstOrDefault((relation) => relation.RelationStage == RelationShip.RelationStages.LOVER && !relation.GetRelatedCharacter(this).IsCharacterGone()) != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the character's own list, not a copy, so changes made by the caller change the
    /// character's relationships.
    /// </summary>
    public List<RelationShip> GetRelationships()
    {
        return RelationShips;
    }

    /// <summary>
    /// Filters out relationships whose other side is null or gone and returns a new list.
    /// </summary>
    public List<RelationShip> GetRelationshipsWithLiving()
    {
        return RelationShips.Where((rel) => rel.GetRelatedCharacter(this) != null && !rel.GetRelatedCharacter(this).IsCharacterGone()).ToList();
    }

    public void RemoveRelationship(RelationShip relationShip)
    {
        RelationShips.Remove(relationShip);
    }

    /// <summary>
    /// Removing before adding keeps each ID at most once and moves an existing favourite to the end
    /// of the list, so the list order follows the most recent addition.
    /// </summary>
    public void AddSkillFavourite(ActiveSkill activeSkill)
    {
        SkillFavourites.Remove(activeSkill.ID);
        SkillFavourites.Add(activeSkill.ID);
    }

    public void RemoveSkillFavourite(ActiveSkill activeSkill)
    {
        SkillFavourites.Remove(activeSkill.ID);
    }

    /// <summary>
    /// Prepares the character for a quest; the order matters because GetInitialMorale sets
    /// CurrentMoraleMultiplier as a side effect and the recharges run on the skill set built here.
    /// </summary>
    public void OnEmbarkOnQuest(bool withLeader)
    {
        InvalidCaches();

        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        // Teamwork skills from an earlier quest are dropped before new ones are added, so the list
        // never carries over.
        TeamworkSkills.Clear();
        QuestInjury = 0;

        // Teamwork skills are only granted when embarking with a leader and a party, and each
        // skill must have its party requirement met.
        if (withLeader && Party != null)
        {
            foreach (BaseSkill baseSkill in Party.TeamworkSkills)
            {
                if (baseSkill != null && baseSkill.DoesPartyFullfillRequirement(Party))
                {
                    // A fresh instance is added so charges and state on this character's copy do
                    // not affect the party's shared skill object.
                    TeamworkSkills.Add(baseSkill.GetNewInstance() as BaseSkill);

                    if (baseSkill.IsPassive())
                    {
                        PassiveSkill passiveSkill = (PassiveSkill)baseSkill;
                        if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE)
                        {
                            SimplePassiveSkill simplePassiveSkill = (SimplePassiveSkill)passiveSkill;
                            // For a simple passive of type TEAMWORK_ALPHA_STRIKE, its related
                            // sub-skills are added too, but only for the party leader.
                            if (simplePassiveSkill.SimplePassiveType == SimplePassiveSkill.SimplePassiveTypes.TEAMWORK_ALPHA_STRIKE)
                            {
                                if (Party.Leader == this)
                                {
                                    foreach (BaseSkill subSkill in simplePassiveSkill.RelatedSkills.Value)
                                    {
                                        TeamworkSkills.Add(subSkill.GetNewInstance() as BaseSkill);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // The multiplier depends on injury state; an injury state not listed here leaves the
        // previous CurrentHealthMultiplier in place.
        switch(GetInjuryState())
        {
            case InjuryStates.UNINJURED:
                CurrentHealthMultiplier = globalVariableTable.HealthMultiplierUninjured;
                break;
            case InjuryStates.LIGHT:
                CurrentHealthMultiplier = globalVariableTable.HealthMultiplierLightInjury;
                break;
            case InjuryStates.MEDIUM:
                CurrentHealthMultiplier = globalVariableTable.HealthMultiplierMediumInjury;
                break;
            case InjuryStates.HEAVY:
                CurrentHealthMultiplier = globalVariableTable.HealthMultiplierHeavyInjury;
                break;
        }

        CurrentMorale = GetInitialMorale();
        
        OnQuest = true;

        // Hit points and mana start full, and all three limited-use kinds (per rest, per
        // encounter, per quest) are recharged at the start of a quest.
        CurrentHitPoints = getHitpoints();
        CurrentMana = GetMaxMana();
        RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes.PER_REST);
        RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes.PER_ENCOUNTER);
        RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes.PER_QUEST);
    }

    public bool IsOnQuest()
    {
        return OnQuest;
    }

    /// <summary>
    /// Computes the same injury-based multiplier as OnEmbarkOnQuest but into a local, so no field
    /// is changed; it falls back to 1 for unlisted states. Example: 50 hit points with a 0.8
    /// multiplier gives 40.
    /// </summary>
    public int GetMaxHitpointsOnQuest()
    {
        float currentHealthMultiplier = 1f;
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        switch (GetInjuryState())
        {
            case InjuryStates.UNINJURED:
                currentHealthMultiplier = globalVariableTable.HealthMultiplierUninjured;
                break;
            case InjuryStates.LIGHT:
                currentHealthMultiplier = globalVariableTable.HealthMultiplierLightInjury;
                break;
            case InjuryStates.MEDIUM:
                currentHealthMultiplier = globalVariableTable.HealthMultiplierMediumInjury;
                break;
            case InjuryStates.HEAVY:
                currentHealthMultiplier = globalVariableTable.HealthMultiplierHeavyInjury;
                break;
        }

        return Mathf.RoundToInt(getHitpoints() * currentHealthMultiplier);
    }

    /// <summary>
    /// Normally the morale is the maximum morale scaled by a mood-based multiplier, for example 100
    /// max with a 0.75 multiplier gives 75. If the character has the trait with the fixed ID
    /// checked below, mood is ignored and the morale is the minimum for MINOR_INSPIRATION.
    /// </summary>
    public int GetInitialMorale()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        int morale = 0;
        if (GetTrait("be5749e4-fee7-4b5d-8823-96586ae3c504") == null)
        {
            // This assigns the CurrentMoraleMultiplier field, not a local, so calling this method
            // also changes that field; a mood not listed keeps the earlier multiplier.
            Moods mood = GetCurrentMood();

            switch (mood)
            {
                case Moods.NORMAL:
                    CurrentMoraleMultiplier = globalVariableTable.MoraleNormalMultiplier;
                    break;
                case Moods.HAPPY:
                    CurrentMoraleMultiplier = globalVariableTable.MoraleEagerMultiplier;
                    break;
                case Moods.EUPHORIC:
                    CurrentMoraleMultiplier = globalVariableTable.MoraleEuphoricMultiplier;
                    break;
                case Moods.SAD:
                    CurrentMoraleMultiplier = globalVariableTable.MoraleDissatisfiedMultiplier;
                    break;
                case Moods.DESPAIR:
                    CurrentMoraleMultiplier = globalVariableTable.MoraleDisgruntledMultiplier;
                    break;
            }

            morale = Mathf.RoundToInt(GetMaxMorale() * CurrentMoraleMultiplier);
        }
        else
        {
            morale = GetMinMoraleForMoraleState(MoraleStates.MINOR_INSPIRATION);
        }
        return morale;
    }

    /// <summary>
    /// Only active skills with limited uses whose LimitedType matches the argument get their
    /// charges reset; passive and unlimited skills are skipped.
    /// </summary>
    public void RechargeLimitedSkills(ActiveSkillLimited.LimitedTypes limitedType)
    {
        foreach (BaseSkill baseSkill in GetAllEquippedActiveSkills(true, true))
        {
            if (!baseSkill.IsPassive())
            {
                ActiveSkill activeSkill = (ActiveSkill)baseSkill;
                if (activeSkill.LimitedUses())
                {
                    ActiveSkillLimited activeSkillLimited = (ActiveSkillLimited)activeSkill;
                    if (activeSkillLimited.LimitedType == limitedType)
                    {
                        activeSkillLimited.InitCharges(this);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses the quest-only state: multipliers return to 1, quest map effects and teamwork
    /// skills are cleared, and a FLED character becomes NORMAL again.
    /// </summary>
    public void OnReturnToHub()
    {
        CurrentHealthMultiplier = 1f;
        CurrentMoraleMultiplier = 1f;
        QuestMapStatusEffects.Clear();
        TeamworkSkills.Clear();

        if (CharacterState == CharacterStates.FLED)
        {
            SetCharacterState(CharacterStates.NORMAL, -1);
        }

        OnQuest = false;
    }

    /// <summary>
    /// Collects the tag of every equipped SKILLTAG passive; the same tag may appear more than once
    /// if several skills carry it.
    /// </summary>
    public List<SkillTagPassive.SkillTags> GetAllAvailableSkillTags()
    {
        List<SkillTagPassive.SkillTags> skillTags = new List<SkillTagPassive.SkillTags>();

        foreach (BaseSkill skill in GetAllEquippedSkills(true))
        {
            if (skill.IsPassive())
            {
                PassiveSkill passiveSkill = (PassiveSkill)skill;
                if (passiveSkill.GetPassiveType() == PassiveSkill.PassiveTypes.SKILLTAG)
                {
                    SkillTagPassive skillTagPassive = (SkillTagPassive)passiveSkill;
                    skillTags.Add(skillTagPassive.AssociatedSkillTag);
                }
            }
        }
        
        return skillTags;
    }

    public override string GetName(TextManager textManager = null)
    {
        // A localized name is used only when one is set and not empty; otherwise the plain Name
        // field is returned.
        if (NameLocalizedString != null && !NameLocalizedString.IsEmpty)
        {
            return NameLocalizedString.GetLocalizedString();
        }
        else
        {
            return Name;
        }
    }

    /// <summary>
    /// Gives the name alone when there is no title, else the form "Name - TitleName".
    /// </summary>
    public string GetNameWithTitle(TextManager textManager)
    {
        if (AdventurerTitle == null)
        {
            return GetName(textManager);
        }
        else
        {
            return GetName(textManager) + " - " + AdventurerTitle.GetTitleNameText(textManager);
        }
    }

    public void InvalidCachePublic()
    {
        InvalidCaches();
    }

    /// <summary>
    /// If the current title's requirements are no longer met, the title is detached from both sides
    /// and a TITLE_LOST event is fired.
    /// </summary>
    private void UpdateAdventurerTitle()
    {
        if (AdventurerTitle != null && !AdventurerTitle.CharacterRequirement.DoesCharacterFulfillRequirements(this))
        {
            // The info list is built before the title is cleared so the event still carries the
            // title that was lost.
            List<InfoObject> infoObjects = new List<InfoObject>
            {
                new InfoObject(InfoObject.InfoTypes.CHARACTER1, this),
                new InfoObject(InfoObject.InfoTypes.ADVENTURER_TITLE, AdventurerTitle)
            };

            AdventurerTitle.SetCharacter(null);
            AdventurerTitle = null;
            InvalidCaches();

            FireEvent(Event.EventTypes.TITLE_LOST, infoObjects);
        }
    }

    /// <summary>
    /// A title has stages 0 to 2; stage 0 can be improved once progress reaches
    /// IntermediateFameThreshold, stage 1 once it reaches EndFameThreshold, and stage 2 or no title
    /// never can.
    /// </summary>
    public bool AdventurerTitleCanBeImproved()
    {
        bool canBeImproved = false;
        if (AdventurerTitle != null && AdventurerTitle.GetCurrentFameStage() < 2)
        {
            switch(AdventurerTitle.GetCurrentFameStage())
            {
                case 0:
                    if(AdventurerTitle.GetCurrentCharacterProgress() >= GlobalVariableTable.GetInstance().IntermediateFameThreshold)
                    {
                        canBeImproved = true;
                    }
                    break;
                case 1:
                    if(AdventurerTitle.GetCurrentCharacterProgress() >= GlobalVariableTable.GetInstance().EndFameThreshold)
                    {
                        canBeImproved = true;
                    }
                    break;
            }
        }

        return canBeImproved;
    }

    /// <summary>
    /// After the class changes, skills, equipment and title are checked again in that order, and
    /// caches are cleared last so they are rebuilt from the final state.
    /// </summary>
    public void ChangePrimaryClass(CharacterClass characterClass)
    {
        this.CharacterClass = characterClass;

        // Reaching the target class clears it, so HasRetrainableClass goes back to scanning
        // trainers.
        if (TargetClass != null && characterClass != null && TargetClass.ID == characterClass.ID)
        {
            TargetClass = null;
        }

        UpdateSkills();
        UpdateEquipments();
        UpdateAdventurerTitle();
        InvalidCaches();
    }

    /// <summary>
    /// Reports without changing anything; accessories are checked with CanEquip here, while
    /// UpdateEquipments uses CanEquipBase for them.
    /// </summary>
    public bool EquipmentsStillValid()
    {
        if (EquippedWeapon != null && !EquippedWeapon.CanEquip(this))
        {
            return false;
        }

        if (EquippedArmor != null && !EquippedArmor.CanEquip(this))
        {
            return false;
        }

        if (Accessoir1 != null && !Accessoir1.CanEquip(this))
        {
            return false;
        }

        if (Accessoir2 != null && !Accessoir2.CanEquip(this))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// False as soon as one learned skill no longer meets its requirements.
    /// </summary>
    public bool SkillsStillValid()
    {
        foreach (BaseSkill st in Skills)
        {
            if (!st.DoesCharacterFullfillRequirement(this))
            {
                return false;
            }
        }
        return true;
    }

    public void UpdateEquipments()
    {
        if (EquippedWeapon != null && !EquippedWeapon.CanEquip(this))
        {
            UnEquipWeapon();
        }

        if (EquippedArmor != null && !EquippedArmor.CanEquip(this))
        {
            UnEquipArmor();
        }

        if (Accessoir1 != null && !Accessoir1.CanEquipBase(this))
        {
            UnEquipAccessoirA();
        }

        if (Accessoir2 != null && !Accessoir2.CanEquipBase(this))
        {
            UnEquipAccessoirB();
        }
    }

    /// <summary>
    /// The loop runs over a copy so skills can be removed from Skills during it. Each removed
    /// skill, whether it fails its requirement or the talent tree rule, gives back one skill point.
    /// </summary>
    public void UpdateSkills()
    {
        List<BaseSkill> toRemoveSkills = new List<BaseSkill>();
        toRemoveSkills.AddRange(Skills);
        foreach (BaseSkill st in toRemoveSkills)
        {
            if (!st.DoesCharacterFullfillRequirement(this) || !UtilityClass.FindGlobalDatabase(ref GlobalDatabase).TalentTree.CanCharacterHaveSkill(this, st))
            {
                Skills.Remove(st);
                SkillPoints++;
            }
        }
    }

    public void ResetSkills()
    {
        Skills.Clear();
    }

    /// <summary>
    /// Uses the live quest state, so the rally and teamwork skills depend on OnQuest and the skills
    /// set at embark.
    /// </summary>
    public List<BaseSkill> GetAdditionalSkills()
    {
        return GetAdditionalSkills(false);
    }

    /// <summary>
    /// Builds the list of skills the character gets from sources other than learning. With
    /// ignoreQuestRelevant false, rally and teamwork skills come from the current quest state; with
    /// true, they come from Party directly, which allows showing them outside a quest.
    /// </summary>
    public List<BaseSkill> GetAdditionalSkills(bool ignoreQuestRelevant)
    {
        UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
        List<BaseSkill> returnSkills = new List<BaseSkill>();
        if (EquippedWeapon != null)
        {
            foreach (BaseSkill skill in EquippedWeapon.EquipmentSkills)
            {
                returnSkills.Add(skill);
            }
        }
        else if (CharacterClass != null)
        {
            if (CharacterClass.WeaponType == BaseWeapon.WeaponTypes.FISTS)
            {
                returnSkills.Add(GlobalVariableTable.GetInstance().PunchSkill);
            }
            else
            {
                returnSkills.Add(GlobalDatabase.GetUnpreparedSkill(CharacterClass.WeaponType));
            }
        }
        
        if (CharacterClass != null)
        {
            returnSkills.AddRange(CharacterClass.BonusSkills);
        }
        if (AdventurerTitle != null)
        {
            returnSkills.AddRange(AdventurerTitle.GetUnlockedSkills(AdventurerTitle.GetCurrentFameStage()));
        }

        if (EquippedArmor != null)
        {
            foreach (BaseSkill skill in EquippedArmor.EquipmentSkills)
            {
                returnSkills.Add(skill);
            }
        }

        if (Accessoir1 != null)
        {
            foreach (BaseSkill skill in Accessoir1.EquipmentSkills)
            {
                returnSkills.Add(skill);
            }
        }

        if (Accessoir2 != null)
        {
            foreach (BaseSkill skill in Accessoir2.EquipmentSkills)
            {
                returnSkills.Add(skill);
            }
        }

        foreach (Trait trait in GetTraits())
        {
            foreach(TraitEffect traitEffect in trait.Effects)
            {
                if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.SIMPLE_TRAITEFFECT)
                {
                    TraitSimpleEffect traitSimpleEffect = (TraitSimpleEffect)traitEffect;
                    if (traitSimpleEffect.SimpleEffectType == TraitSimpleEffect.SimpleEffectTypes.SKILL_TRAIT)
                    {
                        returnSkills.Add(traitSimpleEffect.BaseSkill);
                    }
                }
            }
        }

        if (!ignoreQuestRelevant)
        {
            // Rally is given only while on a quest and only to the leader of the party stored in
            // the global database.
            if (OnQuest && GlobalDatabase.AdventurerParty != null && GlobalDatabase.AdventurerParty.Leader == this)
            {
                returnSkills.Add(GlobalVariableTable.GetInstance().RallySkill);
            }

            returnSkills.AddRange(TeamworkSkills);
        }
        else
        {
            // Here every non-null party teamwork skill is listed without checking its party
            // requirement, unlike OnEmbarkOnQuest.
            if (Party != null)
            {
                if (Party.Leader == this)
                {
                    returnSkills.Add(GlobalVariableTable.GetInstance().RallySkill);
                }

                for (int i = 0; i < Party.TeamworkSkills.Length; i++)
                {
                    if (Party.TeamworkSkills[i] != null)
                    {
                        returnSkills.Add(Party.TeamworkSkills[i]);
                    }
                }
            } 
        }

        // Removal works on a copy so the loop can iterate returnSkills safely. A skill is dropped
        // if a learned skill has the same ID or its ID was already seen, so for example two items
        // granting the same skill ID produce one entry.
        List<BaseSkill> updatedSkills = new List<BaseSkill>();
        updatedSkills.AddRange(returnSkills);

        List<string> existingIDs = new List<string>();
        foreach (BaseSkill baseSkill in returnSkills)
        {
            if (Skills.FirstOrDefault((skill) => skill.ID == baseSkill.ID) != null || existingIDs.Contains(baseSkill.ID))
            {
                updatedSkills.Remove(baseSkill);
            }
            else
            {
                existingIDs.Add(baseSkill.ID);
            }
        }

        return updatedSkills;
    }

    /// <summary>
    /// Expands multiple-choice skills so each choice follows its parent in the list. The check is
    /// for the exact type, so subclasses of ActiveSkillMultipleChoice are not expanded, and the
    /// added choices are not deduplicated.
    /// </summary>
    public List<BaseSkill> GetAdditionalSkillsWithSubs()
    {
        List<BaseSkill> returnSkills = new List<BaseSkill>();
        List<BaseSkill> initialSkills = GetAdditionalSkills();
        foreach (BaseSkill skill in initialSkills)
        {
            returnSkills.Add(skill);

            if (skill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                foreach (ActiveSkill subSkill in ((ActiveSkillMultipleChoice)skill).SkillChoices)
                {
                    returnSkills.Add(subSkill);
                }
            }
        }

        return returnSkills;
    }

    /// <summary>
    /// Sets current hit points to a fraction of the maximum; any value of 1 or more gives full hit
    /// points. Example: 0.5 with 30 max gives 15.
    /// </summary>
    public void UpdateCurrentHitPoints(float percentage)
    {
        if (percentage < 1)
        {
            CurrentHitPoints = Mathf.RoundToInt(percentage * getHitpoints());
        }
        else
        {
            CurrentHitPoints = getHitpoints();
        }
    }

    public void FireEvent(Event.EventTypes eventType, List<InfoObject> infoObjects)
    {
        // The event manager is looked up lazily; if none is found, the event is dropped without
        // error.
        UtilityClass.FindEventManager(ref EventManager);
        if (EventManager != null)
        {
            EventManager.triggerEvent(eventType, infoObjects);
        }
    }

    /// <summary>
    /// Holds exactly one entry taken from the class, so CharacterClass must not be null here.
    /// </summary>
    public List<BaseWeapon.WeaponTypes> GetEquipabbleWeapons()
    {
        return new List<BaseWeapon.WeaponTypes>() { CharacterClass.WeaponType };
    }

    public List<BaseArmor.WeightClasses> GetEquipabbleArmors()
    {
        return new List<BaseArmor.WeightClasses>() { CharacterClass.ArmorType };
    }

    /// <summary>
    /// Adds the book's skill directly, without spending a skill point, and then fires EQUIP_ITEM
    /// for the item stack and UPDATE_ACHIEVEMENTS for this character.
    /// </summary>
    public void ReadSkillbook(SkillBook skillBook, ItemStack itemStack)
    {
        Skills.Add(skillBook.Skill);

        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> infoObjects = new List<InfoObject>();
        infoObjects.Add(infoObject);
        FireEvent(Event.EventTypes.EQUIP_ITEM, infoObjects);

        infoObject = new InfoObject(InfoObject.InfoTypes.CHARACTER1, this);
        FireEvent(Event.EventTypes.UPDATE_ACHIEVEMENTS, new List<InfoObject>() { infoObject });
    }

    /// <summary>
    /// All class-change effects, such as dropping skills and unequipping items, happen inside
    /// ChangePrimaryClass before the event is fired.
    /// </summary>
    public void ReadClassbook(ClassBook classBook, ItemStack itemStack)
    {
        ChangePrimaryClass(classBook.CharacterClass);

        InfoObject infoObject = new InfoObject(InfoObject.InfoTypes.ITEM, itemStack);
        List<InfoObject> infoObjects = new List<InfoObject>();
        infoObjects.Add(infoObject);
        FireEvent(Event.EventTypes.EQUIP_ITEM, infoObjects);
    }

    /// <summary>
    /// Sets the value outright rather than adding to it; an attribute not listed is ignored.
    /// </summary>
    public void SetBaseAttribute(UtilityClass.Attributes attribute, int value)
    {
        switch (attribute)
        {
            case UtilityClass.Attributes.AGILITY:
                Agility = value;
                break;
            case UtilityClass.Attributes.CHARISMA:
                Charisma = value;
                break;
            case UtilityClass.Attributes.ENDURANCE:
                Endurance = value;
                break;
            case UtilityClass.Attributes.INTELLIGENCE:
                Intelligence = value;
                break;
            case UtilityClass.Attributes.STRENGTH:
                Strength = value;
                break;
            case UtilityClass.Attributes.WISDOM:
                Wisdom = value;
                break;
        }
    }

    /// <summary>
    /// The six attribute stats go through IncreaseAttribute, MORALE raises Bravery, and the rest
    /// add to their own fields. Caches are cleared in every case, even when the stat has no case
    /// here.
    /// </summary>
    public override void IncreaseBattleStat(UtilityClass.BattleStats battleStat, int amount)
    {
        switch (battleStat)
        {
            case UtilityClass.BattleStats.AGILITY:
                IncreaseAttribute(UtilityClass.Attributes.AGILITY, amount);
                break;
            case UtilityClass.BattleStats.CHARISMA:
                IncreaseAttribute(UtilityClass.Attributes.CHARISMA, amount);
                break;
            case UtilityClass.BattleStats.ACCURACY:
                Accuracy += amount;
                break;
            case UtilityClass.BattleStats.AIR_RESISTANCE:
                AirResistance += amount;
                break;
            case UtilityClass.BattleStats.ATHLETICS:
                Athletic += amount;
                break;
            case UtilityClass.BattleStats.BLEEDING_RESISTANCE:
                BleedResistance += amount;
                break;
            case UtilityClass.BattleStats.BLOCK:
                Block += amount;
                break;
            case UtilityClass.BattleStats.CRITCHANCE:
                CritChance += amount;
                break;
            case UtilityClass.BattleStats.DODGE:
                Dodge += amount;
                break;
            case UtilityClass.BattleStats.EARTH_RESISTANCE:
                EarthResistance += amount;
                break;
            case UtilityClass.BattleStats.ENDURANCE:
                IncreaseAttribute(UtilityClass.Attributes.ENDURANCE, amount);
                break;
            case UtilityClass.BattleStats.FIRE_RESISTANCE:
                FireResistance += amount;
                break;
            case UtilityClass.BattleStats.HITPOINTS:
                HitPoints += amount;
                break;
            case UtilityClass.BattleStats.INTELLIGENCE:
                IncreaseAttribute(UtilityClass.Attributes.INTELLIGENCE, amount);
                break;
            case UtilityClass.BattleStats.KNOWLEDGE:
                Knowledge += amount;
                break;
            case UtilityClass.BattleStats.MAGICAL_DAMAGE:
                MagicalDamage += amount;
                break;
            case UtilityClass.BattleStats.MORALE:
                Bravery += amount;
                break;
            case UtilityClass.BattleStats.MOVEMENT:
                MovementRange += amount;
                break;
            case UtilityClass.BattleStats.PERCEPTION:
                Perception += amount;
                break;
            case UtilityClass.BattleStats.PHYSICAL_DAMAGE:
                PhysicalDamage += amount;
                break;
            case UtilityClass.BattleStats.PHYSICAL_RESISTANCE:
                PhysicalResistance += amount;
                break;
            case UtilityClass.BattleStats.POISON_RESISTANCE:
                PoisonResistance += amount;
                break;
            case UtilityClass.BattleStats.SPEED:
                Speed += amount;
                break;
            case UtilityClass.BattleStats.STRENGTH:
                IncreaseAttribute(UtilityClass.Attributes.STRENGTH, amount);
                break;
            case UtilityClass.BattleStats.STUN_RESISTANCE:
                StunResistance += amount;
                break;
            case UtilityClass.BattleStats.TRICKERY:
                Trickery += amount;
                break;
            case UtilityClass.BattleStats.WATER_RESISTANCE:
                WaterResistance += amount;
                break;
            case UtilityClass.BattleStats.WISDOM:
                IncreaseAttribute(UtilityClass.Attributes.WISDOM, amount);
                break;
            case UtilityClass.BattleStats.MANA:
                Mana += amount;
                break;
        }

        InvalidCaches();
    }

    /// <summary>
    /// Contains uses the list's equality check on the skill object, not an ID comparison like
    /// AlreadyLearnedSkill.
    /// </summary>
    public bool UsableSkillbook(SkillBook skillBook)
    {
        if (Skills.Contains(skillBook.Skill))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public bool UsableClassbook(ClassBook classBook)
    {
        if (classBook.ObjectRequirement == null)
        {
            return true;
        }

        return classBook.ObjectRequirement.DoesCharacterFulfillRequirements(this);
    }

    public bool IsSkillEquippable(BaseSkill skill)
    {
        return skill.DoesCharacterFullfillRequirement(this);
    }

    /// <summary>
    /// Skills of type ARCANE or DIVINE cannot be learned by a character with the trait whose fixed
    /// ID is checked below. Otherwise at least one skill point and the skill's own requirements are
    /// needed.
    /// </summary>
    public bool CanLearnSkill(BaseSkill baseSkill)
    {
        if (baseSkill.ActiveSkillType == BaseSkill.ActiveSkillTypes.ARCANE || 
            baseSkill.ActiveSkillType == BaseSkill.ActiveSkillTypes.DIVINE)
        {
            if(GetTrait("0486f1e8-f837-48be-8b1f-867c34ab32c2") != null)
            {
                return false;
            }
        }

        if (SkillPoints == 0)
        {
            return false;
        }

        return baseSkill.DoesCharacterFullfillRequirement(this);
    }

    public bool AlreadyLearnedSkill(BaseSkill baseSkill)
    {
        if (Skills.FirstOrDefault((skill) => skill.ID == baseSkill.ID) != null)
        {
            return true;
        }

        return false;
    }

    public bool HasPlaceForNewSkill()
    {
        if (SkillPoints > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Retraining to the class the character already has is refused by comparing IDs.
    /// </summary>
    public bool CanRetrainToClass(CharacterClass characterClass)
    {
        if (CharacterClass.ID == characterClass.ID)
        {
            return false;
        }

        return characterClass.DoesCharacterFullfillRequirements(this);
    }

    /// <summary>
    /// With no target class, any class of a higher tier offered by an unlocked trainer that the
    /// character qualifies for counts. With a target class set, only that class is checked, with no
    /// tier test.
    /// </summary>
    public bool HasRetrainableClass()
    {
        UtilityClass.FindGlobalDatabase(ref GlobalDatabase);

        if (TargetClass == null)
        {
            foreach (Trainer trainer in GlobalDatabase.UnlockedTrainers)
            {
                foreach (CharacterClass characterClass in trainer.LearnableClasses)
                {
                    if (characterClass.Tier > CharacterClass.Tier && CanRetrainToClass(characterClass))
                    {
                        return true;
                    }
                }
            }
        }
        else
        {
            return CanRetrainToClass(TargetClass);
        }

        return false;
    }

    /// <summary>
    /// Applies each active quest map effect to this character in list order.
    /// </summary>
    public void IterateQuestMapEffects()
    {
        foreach (QuestMapStatusEffect effect in QuestMapStatusEffects)
        {
            effect.ApplyEffect(this);
        }
    }

    /// <summary>
    /// The default consumption is 1. The first trait checked raises it to 2 and takes precedence;
    /// only without it does the second trait lower it to 0.
    /// </summary>
    public int GetSupplyAmount()
    {
        int consumptionAmount = 1;

        if (GetTrait("d500da58-81bf-4a90-b47c-856aac51a244") != null)
        {
            consumptionAmount += 1;
        }
        else if (GetTrait("e1c67f2c-55ce-467b-b8c0-f82a55760025") != null)
        {
            consumptionAmount = 0;
        }

        return consumptionAmount;
    }

    /// <summary>
    /// Lists only occupied slots, in the order weapon, armor, first accessory, second accessory.
    /// </summary>
    public List<BaseEquipment> GetAllEquipments()
    {
        List<BaseEquipment> baseEquipments = new List<BaseEquipment>();

        if (EquippedWeapon != null)
        {
            baseEquipments.Add(EquippedWeapon);
        }

        if (EquippedArmor != null)
        {
            baseEquipments.Add(EquippedArmor);
        }

        if (Accessoir1 != null)
        {
            baseEquipments.Add(Accessoir1);
        }

        if (Accessoir2 != null)
        {
            baseEquipments.Add(Accessoir2);
        }

        return baseEquipments;
    }

    /// <summary>
    /// Returns only the extra experience, not the total. The percentages add up: for example trait
    /// potency 10 gives 0.1, plus one MANUAL bonus 0.5, makes 0.6, so 200 exp gives 120 bonus.
    /// </summary>
    public int GetBonusExp(int exp)
    {
        float percentage = 0f;

        Trait fastLearnerTrait = GetTrait("c5f98ed3-be42-48ce-9b84-2fbb5b394151");
        if (fastLearnerTrait != null)
        {
            percentage += UtilityClass.GetSimpleTraitPotency(fastLearnerTrait, TraitSimpleEffect.SimpleEffectTypes.FAST_LEARNER) / 100f;
        }

        foreach (EquipmentBonus equipmentBonus in GetEquipmentBonus())
        {
            if (equipmentBonus.GetBonusTypes() == EquipmentBonus.BonusTypes.UNIQUE)
            {
                if (equipmentBonus.UniqueBonusType == EquipmentBonus.UniqueBonusTypes.MANUAL)
                {
                    // Each unique MANUAL equipment bonus adds a flat 50%, and several such
                    // bonuses stack.
                    percentage += 0.5f;
                }
            }
        }

        // The quest map blessing applies only while on a quest and adds its magnitude as a
        // percentage.
        if (OnQuest)
        {
            UtilityClass.FindGlobalDatabase(ref GlobalDatabase);
            QuestMapSimpleEffect questMapSimpleEffect = GlobalDatabase.GetQuestMapSimpleEffect(QuestMapSimpleEffect.SimpleEffectTypes.KNOWLEDGE_BLESSING);
            if (questMapSimpleEffect != null)
            {
                percentage += questMapSimpleEffect.Magnitude / 100f;
            }
        }

        return Mathf.RoundToInt(exp * percentage);
    }

    /// <summary>
    /// Passes true to GetAllEquippedSkills, the same argument used by GetAllAvailableSkillTags.
    /// </summary>
    public override List<BaseSkill> GetAllSkills()
    {
        return GetAllEquippedSkills(true);
    }
    #endregion
}
