/*
 * Tracks a character's lifecycle state, turns combat damage into quest and lasting injury, answers
 * relationship, camping-action and morale queries, and converts the character to and from
 * SaveDataCharacter. SetCharacterState is the single entry point for state changes: it raises
 * story points on death, fires CHARACTER_STATE_CHANGED, and undoes the bookkeeping tied to the
 * state being left. Saving writes plain values, stores object references as IDs and delegates
 * nested objects to their own SaveData. Loading runs in two passes: LoadData restores values and
 * resolves IDs through the Database, then LoadReferences links parties and relationships, pairs
 * quest map effects by position with those LoadData created, and initialises achievements. The
 * lazily found GlobalDatabase field is shared by the state, damage and portrait code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using static BaseAccessoir;
using static BaseArmor;
using static BaseCharacter;
using static BaseWeapon;
using static Database;
using static Event;
using static InfoObject;
using static MoodChange;
using static QuestMapStatusEffect;
using static SaveDataCharacter;
using static Tavern;
using static UnityEngine.EventSystems.EventTrigger;
using static UtilityClass;

public partial class Character : BaseCharacter, IRequirementTarget, IInfoObject, IListener
{
    /// <summary>
    /// The forcedLength argument overwrites ForcedCharacterStateLength on every call, including
    /// when the state does not change; the default of -1 is written whenever no length is passed.
    /// </summary>
    public void SetCharacterState(CharacterStates characterState, int forcedLength = -1)
    {
        // The previous state is kept so the switch below can clean up after the state being left
        // rather than the one being entered.
        CharacterStates originalState = CharacterState;
        CharacterState = characterState;

        // This block runs whenever DEAD is passed, even if the character was already dead, and it
        // runs before the change check, so story points are reported before
        // CHARACTER_STATE_CHANGED fires.
        if(characterState == CharacterStates.DEAD)
        {
            // The lookup refreshes the cached GlobalDatabase; if none is found, the story points
            // are skipped but the state change still goes through.
            GlobalDatabase = UtilityClass.FindGlobalDatabase(ref GlobalDatabase);

            if (GlobalDatabase != null)
            {
                foreach (StoryManager.StoryPoints storyPoint in StoryPointsOnDeath)
                {
                    GlobalDatabase.OnStoryPointReached(storyPoint);
                }
            }
        }

        // Setting the same state again fires no event and triggers no cleanup.
        if (CharacterState != originalState)
        {
            FireEvent(Event.EventTypes.CHARACTER_STATE_CHANGED, new List<InfoObject>() {new InfoObject(InfoObject.InfoTypes.CHARACTER1, this) });

            // Each case removes the character from the global list that belonged to the old state,
            // so leaving FORCED_HEALING, IN_TAVERN or RETRAINING keeps those lists in step with
            // the character's state.
            switch(originalState)
            {
                case CharacterStates.FORCED_HEALING:
                    GlobalDatabase.CharactersInHealing.Remove(this);
                    break;
                case CharacterStates.IN_TAVERN:
                    GlobalDatabase.DrinkingCharacters.Remove(this);
                    break;
                case CharacterStates.TRAINING:
                    // Finishing training grants exactly the experience still missing for the next
                    // level. For example, with a next-level threshold of 1000 and 750 current
                    // points, 250 points are added.
                    int requiredExperiencePointsForLevelUp = UtilityClass.GetExperienceAmountNextlevel(GetLevel()) - ExperiencePoints;
                    AddExperiencePoints(requiredExperiencePointsForLevelUp, true);
                    break;
                // Ending a retraining drops the active class training from the global list, clears
                // the reference and then announces CHARACTER_FINISHED_CLASSCHANGE with this
                // character as CHARACTER1.
                case CharacterStates.RETRAINING:
                    GlobalDatabase.ClassTrainings.Remove(CurrentClassTraining);
                    CurrentClassTraining = null;
                    InfoObject infoObject = new InfoObject() { infoObject = this, InfoType = InfoObject.InfoTypes.CHARACTER1 };

                    FireEvent(Event.EventTypes.CHARACTER_FINISHED_CLASSCHANGE, new List<InfoObject> { infoObject });


                    break;
            }
            
        }

        ForcedCharacterStateLength = forcedLength;
    }

    public bool IsCharacterDead()
    {
        if(CharacterState == CharacterStates.DEAD)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// FLED counts as gone for quest purposes, unlike IsCharacterGone below, which treats only DEAD
    /// and LEFT as permanent.
    /// </summary>
    public bool IsCharacterGoneFromQuest()
    {
        if (CharacterState == CharacterStates.DEAD || CharacterState == CharacterStates.FLED || CharacterState == CharacterStates.LEFT)
        {
            return true;
        }

        return false;
    }

    public bool IsCharacterGone()
    {
        if (CharacterState == CharacterStates.DEAD || CharacterState == CharacterStates.LEFT)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Only NORMAL counts as available; healing, tavern, training and every other state make the
    /// character unavailable.
    /// </summary>
    public bool IsCharacterAvailable()
    {
        return CharacterState == CharacterStates.NORMAL;
    }

    public CharacterStates GetCurrentCharacterState()
    {
        return CharacterState;
    }

    /// <summary>
    /// Each hit is turned into a fraction of maximum hitpoints and added to QuestInjury. Once the
    /// running total reaches the difficulty's MinInjuryDuringQuest, the part of the hit above that
    /// threshold also becomes lasting injury. Zero or negative damage changes neither value.
    /// </summary>
    public override void DamageCharacter(int damage)
    {
        base.DamageCharacter(damage);

        if(damage > 0)
        {
            // Both operands are cast to float because integer division would truncate; 30 damage
            // on 100 hitpoints gives 0.3 rather than 0.
            float questInjury = (float)damage / (float)getHitpoints();
            if (QuestInjury + questInjury >= GlobalDatabase.CurrentDifficultySetting.MinInjuryDuringQuest)
            {
                // This holds the headroom still left below the threshold and becomes negative once
                // QuestInjury is already past it. Example: threshold 0.5, QuestInjury 0.4 and a
                // 0.3 hit give headroom 0.1, so 0.2 becomes lasting injury. A later 0.1 hit gives
                // headroom -0.3, which is not subtracted, so the full 0.1 is lasting.
                float questInjuryOverflow = GlobalDatabase.CurrentDifficultySetting.MinInjuryDuringQuest - QuestInjury;
                float lastingInjury = questInjury;

                if(questInjuryOverflow > 0)
                {
                    lastingInjury -= questInjuryOverflow;
                }

                IncreaseInjuries(lastingInjury);
            }

            // QuestInjury is updated only after the check, so the headroom calculation above uses
            // the total from before this hit.
            QuestInjury += questInjury;
        }
    }

    /// <summary>
    /// The clamp writes back to CurrentHitPoints. If the maximum has dropped below the stored
    /// value, the stored value itself is lowered permanently, not just the returned number.
    /// </summary>
    public override int getCurrentHitpoints()
    {
        if(CurrentHitPoints > getHitpoints())
        {
            CurrentHitPoints = getHitpoints();
        }

        return CurrentHitPoints;
    }

    /// <summary>
    /// This collects the other character of every relationship whose romantic check passes when
    /// viewed from this character's side.
    /// </summary>
    public List<Character> GetRomanticallyInterestedCharacters()
    {
        List<Character> romanticLoves = new List<Character>();

        foreach(RelationShip relationShip in RelationShips)
        {
            if(relationShip.IsRomanticallyInterestedInRelationship(this))
            {
                romanticLoves.Add(relationShip.GetRelatedCharacter(this));
            }
        }

        return romanticLoves;
    }

    /// <summary>
    /// Characters are matched by ID rather than by reference, so a different instance with the same
    /// ID still finds the relationship. Relationships with no related character are skipped, and
    /// the first match is returned, or null if there is none.
    /// </summary>
    public RelationShip GetRelationshipTo(Character character)
    {
        if (character != null)
            return RelationShips.FirstOrDefault(relationship => relationship.GetRelatedCharacter(this) != null 
            && relationship.GetRelatedCharacter(this).GetID() == character.GetID());

        return null;
    }

    /// <summary>
    /// This returns the first relationship whose other character has a Personality with the same ID
    /// as the one given, or null when personality is null or nothing matches.
    /// </summary>
    public RelationShip GetRelationshipTo(Personality personality)
    {
        if (personality != null)
            return RelationShips.FirstOrDefault(relationship => relationship.GetRelatedCharacter(this).Personality.ID == personality.ID);
        return null;
    }

    /// <summary>
    /// Each returned action is a fresh copy made with Instantiate, taken from the class's bonus
    /// camping actions followed by every trait effect tagged as a camping-action bonus, so changes
    /// to the returned actions do not touch the source objects.
    /// </summary>
    public List<CampingAction> GetCampingActions()
    {
        List<CampingAction> campingActions = new List<CampingAction>();
        foreach (CampingAction classAction in CharacterClass.BonusCampingActions)
        {
            campingActions.Add(Instantiate(classAction));
        }

        foreach (Trait trait in Traits)
        {
            foreach (TraitEffect traitEffect in trait.Effects)
            {
                if (traitEffect.GetTraitEffectType() == TraitEffect.TraitEffectTypes.CAMPINGACTION_BONUS_TRAITEFFECT)
                {
                    // The type tag decides the cast. If an effect carried this tag without being a
                    // TraitBonusCampingAction, the as cast would give null and the next line would
                    // throw.
                    TraitBonusCampingAction traitBonusCampingAction = traitEffect as TraitBonusCampingAction;

                    campingActions.Add(Instantiate(traitBonusCampingAction.BonusCampingAction));
                }
            }
        }

        return campingActions;
    }

    /// <summary>
    /// Base character data is written first, then this class's fields. Object references are stored
    /// as IDs, nested objects as their own save data, and colours as float arrays. CharacterClass,
    /// Face, Hair, Beard, SkinColor, Personality and BaseMood are read without null checks, so
    /// every one must be set before saving.
    /// </summary>
    public override SaveDataType SaveData()
    {
        SaveDataCharacter saveDataCharacter = new SaveDataCharacter();

        // The base method fills the shared fields and its result is cast back to
        // SaveDataCharacter.
        saveDataCharacter = SaveBaseCharacterData(saveDataCharacter) as SaveDataCharacter;

        if (Accessoir1 != null)
        {
            saveDataCharacter.Accessoir1 = Accessoir1.SaveData() as SaveDataAccessoir;
        }
        if (Accessoir2 != null)
        {
            saveDataCharacter.Accessoir2 = Accessoir2.SaveData() as SaveDataAccessoir;
        }

        // Only open achievements' IDs are written here. LoadData does not read this list back and
        // instead rebuilds open achievements as all achievements minus the completed ones.
        foreach (Achievement achievement in Achievements)
        {
            saveDataCharacter.Achievements.Add(achievement.ID);
        }
        saveDataCharacter.Agility = Agility;
        saveDataCharacter.AmountHealed = AmountHealed;
        saveDataCharacter.Athletic= Athletic;
        saveDataCharacter.Biography = Biography;
        saveDataCharacter.Bravery = Bravery;
        saveDataCharacter.BuffAmount = BuffAmount;
        saveDataCharacter.CharacterClass = CharacterClass.ID;
        if (TargetClass != null)
        {
            saveDataCharacter.TargetClass = TargetClass.ID;
        }
        saveDataCharacter.CharacterState = CharacterState;
        saveDataCharacter.Charisma = Charisma;
        saveDataCharacter.NextLevelPoints = NextLevelPoints;
        foreach (Achievement completedAchievement in CompletedAchievements) 
        {
            saveDataCharacter.CompletedAchievements.Add(completedAchievement.ID);
        }
        saveDataCharacter.StoryPointsOnDeath = StoryPointsOnDeath;
        saveDataCharacter.CritChance = CritChance;
        saveDataCharacter.CurrentHealthMultiplier = CurrentHealthMultiplier;
        saveDataCharacter.CurrentMana = CurrentMana;
        saveDataCharacter.Mana = Mana;
        saveDataCharacter.CurrentMorale = CurrentMorale;
        saveDataCharacter.CurrentMoraleMultiplier = CurrentMoraleMultiplier;
        saveDataCharacter.DamageDealt = DamageDealt;
        saveDataCharacter.DeathBlowsSurvived = DeathBlowsSurvived;
        saveDataCharacter.DamageReceived = DamageReceived;
        saveDataCharacter.ReflectionDamageDealt = ReflectionDamageDealt;
        saveDataCharacter.DaysHired = DaysHired;
        saveDataCharacter.NGPCharacter = NGPCharacter;
        saveDataCharacter.DebuffAmount = DebuffAmount;
        if (CustomPortrait != null)
        {
            saveDataCharacter.CustomPortraitID = CustomPortrait.ID;
        }
        saveDataCharacter.UserPortraitFilePath = UserPortraitFilePath;
        saveDataCharacter.Endurance = Endurance;
        saveDataCharacter.EnemiesSlain = EnemiesSlain;
        saveDataCharacter.EnemiesSlainInfos = EnemiesSlainInfos;
        saveDataCharacter.ForcedCharacterStateLength = ForcedCharacterStateLength;
        if (EquippedArmor != null)
        {
            saveDataCharacter.EquippedArmor = EquippedArmor.SaveData() as SaveDataBaseArmor;
        }
        if (EquippedWeapon != null)
        {
            saveDataCharacter.EquippedWeapon = EquippedWeapon.SaveData() as SaveDataBaseWeapon;
        }
        saveDataCharacter.ExperiencePoints = ExperiencePoints;
        // Colours are stored as four floats in r, g, b, a order, and LoadData rebuilds them from
        // indices 0 to 3 in the same order.
        saveDataCharacter.EyeColor = new float[] { EyeColor.r, EyeColor.g, EyeColor.b, EyeColor.a };
        saveDataCharacter.Face = Face.ID;
        // The saved hotkey array always has 100 slots. Hotkeys past index 99 are dropped, and
        // slots beyond a shorter source array stay null.
        saveDataCharacter.SkillHotkeys = new string[100];
        if (SkillHotkeys != null)
        {
            for (int i = 0; i < SkillHotkeys.Length; i++)
            {
                if (i < saveDataCharacter.SkillHotkeys.Length)
                {
                    saveDataCharacter.SkillHotkeys[i] = SkillHotkeys[i];
                }
            }
        }
        // A new list is always created, so the saved favourites are never null even when
        // SkillFavourites is.
        saveDataCharacter.SkillFavourites = new List<string>();
        if (SkillFavourites != null)
        {
            saveDataCharacter.SkillFavourites.AddRange(SkillFavourites);
        }
        saveDataCharacter.Gender = Gender;
        saveDataCharacter.Sexuality = Sexuality;
        saveDataCharacter.Hair = Hair.ID;
        saveDataCharacter.Beard = Beard.ID;
        saveDataCharacter.HairColor = new float[] { HairColor.r, HairColor.g, HairColor.b, HairColor.a };
        saveDataCharacter.SkinColor = SkinColor.ID;
        saveDataCharacter.HideHelmet = HideHelmet;
        saveDataCharacter.QuestInjury = QuestInjury;
        saveDataCharacter.InjuryValue = InjuryValue;
        saveDataCharacter.Intelligence = Intelligence;
        saveDataCharacter.Knowledge = Knowledge;
        saveDataCharacter.Level = Level;
        saveDataCharacter.LevelUpReady = LevelUpReady;
        saveDataCharacter.StrengthGrowthOverflow = StrengthGrowthOverflow;
        saveDataCharacter.AgilityGrowthOverflow = AgilityGrowthOverflow;
        saveDataCharacter.IntelligenceGrowthOverflow = IntelligenceGrowthOverflow;
        saveDataCharacter.EnduranceGrowthOverflow = EnduranceGrowthOverflow;
        saveDataCharacter.WisdomGrowthOverflow = WisdomGrowthOverflow;
        saveDataCharacter.CharismaGrowthOverflow = CharismaGrowthOverflow;
        saveDataCharacter.BaseMood = BaseMood.SaveData() as SaveDataMoodChange;
        foreach (MoodChange moodValue in MoodValue)
        {
            saveDataCharacter.MoodValue.Add(moodValue.SaveData() as SaveDataMoodChange);
        }
        saveDataCharacter.MourningPeriod = MourningPeriod;
        saveDataCharacter.OnQuest = OnQuest;
        saveDataCharacter.Name = Name;
        saveDataCharacter.NickName = NickName;
        if (AdventurerTitle != null)
        {
            saveDataCharacter.AdventurerTitle = AdventurerTitle.ID;
        }
        if (Party != null)
        {
            saveDataCharacter.Party = Party.ID;
        }
        saveDataCharacter.Perception = Perception;
        saveDataCharacter.PersonalityID = Personality.ID;
        // Position entries without a party are not saved. Each remaining entry stores the party ID
        // plus the position as an [x, y] array, which LoadReferences turns back into a Vector2Int.
        foreach (PositionData positionData in PositionDatas)
        {
            if (positionData.AdventurerParty != null)
            {
                SaveDataCharacter.PositionData loadedPositionData = new SaveDataCharacter.PositionData();
                loadedPositionData.AdventurerPartyID = positionData.AdventurerParty.ID;
                loadedPositionData.Position = new int[] { positionData.Position.x, positionData.Position.y };
                saveDataCharacter.PositionDatas.Add(loadedPositionData);
            }
        }
        saveDataCharacter.QuestFailed = QuestFailed;
        foreach (QuestMapStatusEffect mapEffect in QuestMapStatusEffects)
        {
            saveDataCharacter.QuestMapStatusEffects.Add(mapEffect.SaveData() as SaveDataQuestMapEffect);
        }
        // As with favourites, an empty list is saved when TeamworkSkills is null.
        saveDataCharacter.TeamworkSkills = new List<BaseSkill.SaveDataBaseSkill>();
        if (TeamworkSkills != null)
        {
            foreach (BaseSkill skill in TeamworkSkills)
            {
                saveDataCharacter.TeamworkSkills.Add(skill.SaveData() as BaseSkill.SaveDataBaseSkill);
            }
        }
        saveDataCharacter.QuestSucceded = QuestSucceded;
        // Relationships are saved only as IDs, and LoadReferences resolves them once all
        // relationships exist.
        foreach (RelationShip relationShip in RelationShips)
        {
            saveDataCharacter.RelationShips.Add(relationShip.ID);
        }
        saveDataCharacter.ReputationPoints = ReputationPoints;
        saveDataCharacter.Strength = Strength;
        if (StrongestFoeSlain != null)
        {
            saveDataCharacter.StrongestFoeSlainID = StrongestFoeSlain.GetID();
        }
        saveDataCharacter.DeathInformation = DeathInformation;
        saveDataCharacter.TotalEarnedReputationPoints = TotalEarnedReputationPoints;
        foreach (Trait trait in Traits)
        {
            saveDataCharacter.Traits.Add(trait.ID);
        }
        saveDataCharacter.Trickery = Trickery;
        saveDataCharacter.UnDistributedExperiencePoints= UnDistributedExperiencePoints;
        saveDataCharacter.Wisdom = Wisdom;
        foreach (Attributes attribute in Talents)
        {
            saveDataCharacter.Talents.Add(attribute);
        }
        saveDataCharacter.SkillPoints = SkillPoints;
        return saveDataCharacter;
    }

    /// <summary>
    /// Compositions are filled lazily. When none is cached for the stat, all caches are invalidated
    /// and GetBattleStat is run so it can fill the entry, and then the entry is read again. If it
    /// is still missing, null is returned.
    /// </summary>
    public Dictionary<string, BattleStatCompositionStruct> GetComposition(BattleStats battleStats)
    {
        Dictionary<string, BattleStatCompositionStruct> battleStatCompositions = BattleStatCompositions.GetValueOrDefault(battleStats);
        if(battleStatCompositions == null)
        {
            InvalidCaches();
            GetBattleStat(battleStats);
            battleStatCompositions = BattleStatCompositions.GetValueOrDefault(battleStats);
        }

        return battleStatCompositions;
    }


    /// <summary>
    /// A title belongs to at most one character, and the link is kept on both sides. The previous
    /// holder loses the title, this character's old title is released, and the new one is linked
    /// both ways. Skills and caches are then refreshed. A null title throws on the first line.
    /// </summary>
    public void SetAdventurerTitle(AdventurerTitle adventurerTitle)
    {
        //If AdventurerTitle is already taken by other character, set it to null
        if (adventurerTitle.GetAssignedCharacter() != null)
        {
            // If this character already holds the given title, this line clears its own field, so
            // the next step is skipped and the same title is simply linked again.
            adventurerTitle.GetAssignedCharacter().AdventurerTitle = null;
        }

        //If character already has AdventurerTitle
        if (AdventurerTitle != null)
        {
            AdventurerTitle.SetCharacter(null);
        }

        AdventurerTitle = adventurerTitle;
        AdventurerTitle.SetCharacter(this);

        UpdateSkills();

        InvalidCaches();
    }

    /// <summary>
    /// This reverses SaveData. It restores values, resolves IDs through globalDatabase and falls
    /// back to defaults for unknown hair, beard and skin colour. Lists such as achievements,
    /// traits, talents, mood values and quest map effects are appended to, not replaced, so it
    /// expects a freshly created character. Links to parties and relationships are left for
    /// LoadReferences.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // Passing anything other than a SaveDataCharacter makes this null and the next line
        // throws.
        var saveDataCharacter = saveDataType as SaveDataCharacter;

        LoadSaveBaseCharacterData(saveDataCharacter, globalDatabase);

        if (saveDataCharacter.Accessoir1 != null)
        {
            Accessoir1 = saveDataCharacter.Accessoir1.GetLoadedData(globalDatabase) as BaseAccessoir;
        }
        if (saveDataCharacter.Accessoir2 != null)
        {
            Accessoir2 = saveDataCharacter.Accessoir2.GetLoadedData(globalDatabase) as BaseAccessoir;
        }

        StoryPointsOnDeath = saveDataCharacter.StoryPointsOnDeath;
        Agility = saveDataCharacter.Agility;
        AmountHealed = saveDataCharacter.AmountHealed;
        Athletic = saveDataCharacter.Athletic;
        Biography = saveDataCharacter.Biography;
        Bravery = saveDataCharacter.Bravery;
        BuffAmount = saveDataCharacter.BuffAmount;
        CharacterClass = globalDatabase.GetCharacterClass(saveDataCharacter.CharacterClass);
        if (!string.IsNullOrEmpty(saveDataCharacter.TargetClass))
        {
            TargetClass = globalDatabase.GetCharacterClass(saveDataCharacter.TargetClass);
        }
        CharacterState = saveDataCharacter.CharacterState;
        Charisma = saveDataCharacter.Charisma;
        NextLevelPoints = saveDataCharacter.NextLevelPoints;

        // The list starts from every known achievement and removes each completed one. Completed
        // and remaining achievements are both copied with Instantiate, so every character gets its
        // own achievement objects.
        List<Achievement> achievements = new List<Achievement>();
        achievements.AddRange(globalDatabase.MiscDatabase.AllAchievements);
        foreach (Achievement completedAchievement in globalDatabase.GetAchievements(saveDataCharacter.CompletedAchievements))
        {
            achievements.Remove(completedAchievement);
            CompletedAchievements.Add(Instantiate(completedAchievement));
        }
        foreach(Achievement achievement in achievements)
        {
            Achievements.Add(Instantiate(achievement));
        }

        CritChance = saveDataCharacter.CritChance;
        CurrentHealthMultiplier = saveDataCharacter.CurrentHealthMultiplier;
        CurrentMana = saveDataCharacter.CurrentMana;
        Mana = saveDataCharacter.Mana;
        CurrentMorale = saveDataCharacter.CurrentMorale;
        CurrentMoraleMultiplier = saveDataCharacter.CurrentMoraleMultiplier;
        DamageDealt = saveDataCharacter.DamageDealt;
        ReflectionDamageDealt = saveDataCharacter.ReflectionDamageDealt;
        DeathBlowsSurvived = saveDataCharacter.DeathBlowsSurvived;
        DamageReceived = saveDataCharacter.DamageReceived;
        DaysHired = saveDataCharacter.DaysHired;
        NGPCharacter = saveDataCharacter.NGPCharacter;
        DebuffAmount = saveDataCharacter.DebuffAmount;
        Endurance = saveDataCharacter.Endurance;
        EnemiesSlain = saveDataCharacter.EnemiesSlain;
        EnemiesSlainInfos = saveDataCharacter.EnemiesSlainInfos;
        ForcedCharacterStateLength = saveDataCharacter.ForcedCharacterStateLength;
        StrengthGrowthOverflow = saveDataCharacter.StrengthGrowthOverflow;
        AgilityGrowthOverflow = saveDataCharacter.AgilityGrowthOverflow;
        IntelligenceGrowthOverflow = saveDataCharacter.IntelligenceGrowthOverflow;
        EnduranceGrowthOverflow = saveDataCharacter.EnduranceGrowthOverflow;
        WisdomGrowthOverflow = saveDataCharacter.WisdomGrowthOverflow;
        CharismaGrowthOverflow = saveDataCharacter.CharismaGrowthOverflow;
        // Equipment is restored only when the saved entry exists and has a non-empty ID; otherwise
        // the current slot is left as it is.
        if (saveDataCharacter.EquippedArmor != null && !String.IsNullOrEmpty(saveDataCharacter.EquippedArmor.ID))
        {
            EquippedArmor = saveDataCharacter.EquippedArmor.GetLoadedData(globalDatabase) as BaseArmor;
        }
        if (saveDataCharacter.EquippedWeapon != null && !String.IsNullOrEmpty(saveDataCharacter.EquippedWeapon.ID))
        {
            EquippedWeapon = saveDataCharacter.EquippedWeapon.GetLoadedData(globalDatabase) as BaseWeapon;
        }
        ExperiencePoints = saveDataCharacter.ExperiencePoints;
        // EyeColor and HairColor must be saved as four-element arrays, or indexing them throws.
        EyeColor = new Color(saveDataCharacter.EyeColor[0], saveDataCharacter.EyeColor[1], saveDataCharacter.EyeColor[2], saveDataCharacter.EyeColor[3]);
        Face = globalDatabase.GetFace(saveDataCharacter.Face);
        Gender = saveDataCharacter.Gender;
        Sexuality = saveDataCharacter.Sexuality;
        Hair = globalDatabase.GetHair(saveDataCharacter.Hair);
        // An unknown hair ID falls back to a random gender-neutral hair instead of leaving Hair
        // null.
        if(Hair == null) 
        {
            Hair = globalDatabase.GetRandomHair(global::Hair.HairGenderStates.GENDER_NEUTRAL);
        }

        // The saved hotkeys are copied into a fresh array of 100 slots, so entries past index 99
        // are dropped.
        SkillHotkeys = new string[100];
        if(saveDataCharacter.SkillHotkeys != null)
        {
            for (int i = 0; i < saveDataCharacter.SkillHotkeys.Length; i++)
            {
                if (i < SkillHotkeys.Length)
                {
                    SkillHotkeys[i] = saveDataCharacter.SkillHotkeys[i];
                }
            }
        }
        SkillFavourites = new List<string>();
        if (saveDataCharacter.SkillFavourites != null)
        {
            SkillFavourites.AddRange(saveDataCharacter.SkillFavourites);
        }

        Beard = globalDatabase.GetBeard(saveDataCharacter.Beard);
        if (Beard == null)
        {
            // An unknown beard ID falls back to the first beard in the database, which therefore
            // needs at least one entry.
            Beard = globalDatabase.HairDB.AllBeards[0];
        }
        HairColor = new Color(saveDataCharacter.HairColor[0], saveDataCharacter.HairColor[1], saveDataCharacter.HairColor[2], saveDataCharacter.HairColor[3]);
        // An empty skin colour ID selects the first possible skin colour. A non-empty ID that
        // matches none leaves SkinColor null.
        if (String.IsNullOrEmpty(saveDataCharacter.SkinColor))
        {
            SkinColor = GlobalVariableTable.GetInstance().PossibleSkinColors[0];
        }
        else
        {
            SkinColor = GlobalVariableTable.GetInstance().PossibleSkinColors.FirstOrDefault(col => col.ID == saveDataCharacter.SkinColor);
        }
        
        Name = saveDataCharacter.Name;
        NickName = saveDataCharacter.NickName;

        UserPortraitFilePath = saveDataCharacter.UserPortraitFilePath;
        // Only the file name of the stored path is kept, and it is looked up under the data path
        // in CustomPortraits/Male or CustomPortraits/Female. Every gender other than MALE uses the
        // Female folder. For example, a stored "portraits/me.png" on a male character becomes
        // dataPath + "/CustomPortraits/Male/me.png". Any exception here is swallowed so the
        // fallback below still runs.
        if (!String.IsNullOrEmpty(UserPortraitFilePath))
        {
            try
            {
                string filePath = System.IO.Path.GetFileName(UserPortraitFilePath);
                if (Gender == Genders.MALE)
                {
                    filePath = Application.dataPath + "/CustomPortraits/Male/" + filePath;
                }
                else
                {
                    filePath = Application.dataPath + "/CustomPortraits/Female/" + filePath;
                }

                UserPortrait = LoadSpriteFromFile(filePath);

            }
            catch (Exception)
            {
            }


            // If we didn't find a new version of this, load the old version
            if (UserPortrait == null)
            {
                UserPortrait = LoadSpriteFromFile(UserPortraitFilePath);
            }
        }

        HideHelmet = saveDataCharacter.HideHelmet;
        InjuryValue = saveDataCharacter.InjuryValue;
        QuestInjury = saveDataCharacter.QuestInjury;
        Intelligence = saveDataCharacter.Intelligence;
        Knowledge = saveDataCharacter.Knowledge;
        Level = saveDataCharacter.Level;
        LevelUpReady = saveDataCharacter.LevelUpReady;
        // BaseMood has no null check, so every save must contain one.
        BaseMood = saveDataCharacter.BaseMood.GetLoadedData(globalDatabase) as MoodChange;
        foreach (SaveDataMoodChange moodChange in saveDataCharacter.MoodValue)
        {
            MoodValue.Add(moodChange.GetLoadedData(globalDatabase) as MoodChange);
        }
        MourningPeriod = saveDataCharacter.MourningPeriod;
        OnQuest = saveDataCharacter.OnQuest;
        Perception = saveDataCharacter.Perception;
        Personality = globalDatabase.GetPersonality(saveDataCharacter.PersonalityID);
        QuestFailed = saveDataCharacter.QuestFailed;
        // The effects are created here in saved order, and LoadReferences later pairs them with
        // the same saved entries by index.
        foreach (SaveDataQuestMapEffect saveDataMapEffect in saveDataCharacter.QuestMapStatusEffects)
        {
            QuestMapStatusEffects.Add(saveDataMapEffect.GetLoadedData(globalDatabase) as QuestMapStatusEffect);
        }
        TeamworkSkills = new List<BaseSkill>();
        if(saveDataCharacter.TeamworkSkills != null)
        {
            foreach (BaseSkill.SaveDataBaseSkill saveDataSkill in saveDataCharacter.TeamworkSkills)
            {
                TeamworkSkills.Add(saveDataSkill.GetLoadedData(globalDatabase) as BaseSkill);
            }
        }
        QuestSucceded = saveDataCharacter.QuestSucceded;
        ReputationPoints = saveDataCharacter.ReputationPoints;
        Strength = saveDataCharacter.Strength;
        if (!String.IsNullOrEmpty(saveDataCharacter.StrongestFoeSlainID))
        {
            StrongestFoeSlain = globalDatabase.GetNonPlayableCharacter(saveDataCharacter.StrongestFoeSlainID);
        }
        DeathInformation = saveDataCharacter.DeathInformation;

        // A DeathDay of 0 is treated as unset and replaced by the saved DaysHired.
        if (DeathInformation.DeathDay == 0)
        {
            DeathInformation.DeathDay = saveDataCharacter.DaysHired;
        }

        TotalEarnedReputationPoints = saveDataCharacter.TotalEarnedReputationPoints;
        Traits.AddRange(globalDatabase.GetTraits(saveDataCharacter.Traits));
        Trickery = saveDataCharacter.Trickery;
        UnDistributedExperiencePoints = saveDataCharacter.UnDistributedExperiencePoints;
        Wisdom = saveDataCharacter.Wisdom;

        foreach (Attributes attribute in saveDataCharacter.Talents)
        {
            Talents.Add(attribute);
        }
        SkillPoints = saveDataCharacter.SkillPoints;

        // For characters that have a custom template in the database, a saved portrait ID wins.
        // Otherwise, the one special case below is checked, and after that the template's portrait
        // is used. The name is synced to the template only on that last path.
        Character customCharacter = globalDatabase.GetCustomCharacter(ID);
        if(customCharacter != null)
        {
            if (!String.IsNullOrEmpty(saveDataCharacter.CustomPortraitID))
            {
                CustomPortrait = globalDatabase.GetSpriteScriptableObject(saveDataCharacter.CustomPortraitID);
            }
            NameLocalizedString = customCharacter.NameLocalizedString;
            if(CustomPortrait == null && ID == "MISASA" && GetTrait("5c11f5ce-3723-4483-bdca-c53450ca0102") != null)
            {
                CustomPortrait = globalDatabase.GetSpriteScriptableObject("fd082569-f065-4693-96a1-38b5fb107a1b");
            }

            if (CustomPortrait == null)
            {
                CustomPortrait = customCharacter.CustomPortrait;
                if (Name != customCharacter.Name)
                {
                    // Replace swaps every occurrence of the old name in the biography, not just
                    // the first one.
                    Biography = Biography.Replace(Name, customCharacter.Name);
                    Name = customCharacter.Name;
                }
            }
        }

        // Duplicate skills are removed only after everything has been loaded.
        DeleteDuplicateSkills();
    }

    public void SetCustomPortrait(SpriteScriptableObject spriteScriptableObject)
    {
        CustomPortrait = spriteScriptableObject;
    }

    /// <summary>
    /// When no portrait is set, this repeats LoadData's template fallback without a saved ID. It
    /// can therefore rename the character and rewrite the biography as a side effect. It returns
    /// null for characters without a custom template.
    /// </summary>
    public SpriteScriptableObject GetCustomPortrat()
    {
        if(CustomPortrait == null)
        {
            FindGlobalDatabase(ref GlobalDatabase);
            Character customCharacter = GlobalDatabase.GetCustomCharacter(ID);

            if (customCharacter != null)
            {
                if (CustomPortrait == null && ID == "MISASA" && GetTrait("5c11f5ce-3723-4483-bdca-c53450ca0102") != null)
                {
                    CustomPortrait = GlobalDatabase.GetSpriteScriptableObject("fd082569-f065-4693-96a1-38b5fb107a1b");
                }

                if (CustomPortrait == null)
                {
                    CustomPortrait = customCharacter.CustomPortrait;
                    if (Name != customCharacter.Name)
                    {
                        Biography = Biography.Replace(Name, customCharacter.Name);
                        Name = customCharacter.Name;
                    }
                }
            }
        }

        return CustomPortrait;
    }

    public void CheckIntegrity()
    {
    }

    /// <summary>
    /// This returns the live list, not a copy, so callers that change it change the character's
    /// skills.
    /// </summary>
    public List<BaseSkill> GetLearnedSkills()
    {
        return Skills;
    }

    /// <summary>
    /// Off a quest the state is always NORMAL. On a quest, CurrentMorale is placed in half-open
    /// bands that start at each state's minimum. With minimums of 20, 40, 70 and 90 for minor
    /// break, normal, minor inspiration and major inspiration, morale 30 gives MINOR_BREAK and 95
    /// gives MAYOR_INSPIRATION.
    /// </summary>
    public override MoraleStates GetCurrentMoraleState()
    {
        MoraleStates newState = MoraleStates.NORMAL;

        if (OnQuest)
        {
            // Holding this trait or an UNTIL_DEATH passive skill suppresses both break states, so
            // low morale stays NORMAL.
            Trait ignoreBreaksTrait = GetTrait("18128e62-b468-4011-b2c5-bd0884ce5eb4");
            SimplePassiveSkill untilDeathSkill = GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.UNTIL_DEATH);

            if (CurrentMorale < GetMinMoraleForMoraleState(MoraleStates.MINOR_BREAK))
            {
                if (ignoreBreaksTrait == null && untilDeathSkill == null)
                {
                    newState = MoraleStates.MAYOR_BREAK;
                }
            }
            else if (CurrentMorale >= GetMinMoraleForMoraleState(MoraleStates.MINOR_BREAK) && CurrentMorale < GetMinMoraleForMoraleState(MoraleStates.NORMAL))
            {
                if (ignoreBreaksTrait == null && untilDeathSkill == null)
                {
                    newState = MoraleStates.MINOR_BREAK;
                }
            }
            else if (CurrentMorale >= GetMinMoraleForMoraleState(MoraleStates.NORMAL) && CurrentMorale < GetMinMoraleForMoraleState(MoraleStates.MINOR_INSPIRATION))
            {
                newState = MoraleStates.NORMAL;
            }
            else if (CurrentMorale >= GetMinMoraleForMoraleState(MoraleStates.MINOR_INSPIRATION) && CurrentMorale < GetMinMoraleForMoraleState(MoraleStates.MAYOR_INSPIRATION))
            {
                newState = MoraleStates.MINOR_INSPIRATION;
            }
            else
            {
                newState = MoraleStates.MAYOR_INSPIRATION;
            }
        }

        return newState;
    }

    /// <summary>
    /// This is the second loading pass. It resolves links to objects that may only exist once
    /// everything has been loaded through LoadData, and it finishes by initialising achievements
    /// against this character.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        var saveDataCharacter = saveDataType as SaveDataCharacter;

        // An empty party ID leaves Party unchanged rather than clearing it.
        if (!String.IsNullOrEmpty(saveDataCharacter.Party))
        {
            Party = globalDatabase.GetAdventurerParty(saveDataCharacter.Party);
        }
        // PositionDatas is replaced with a new list, while RelationShips below is appended to.
        // Position entries whose party can no longer be found are dropped.
        PositionDatas = new List<PositionData>();
        foreach (SaveDataCharacter.PositionData saveDataPositionData in saveDataCharacter.PositionDatas)
        {
            PositionData positionData = new PositionData();
            positionData.AdventurerParty = globalDatabase.GetAdventurerParty(saveDataPositionData.AdventurerPartyID);
            if (positionData.AdventurerParty != null)
            {
                positionData.Position = new Vector2Int(saveDataPositionData.Position[0], saveDataPositionData.Position[1]);
                PositionDatas.Add(positionData);
            }
        }
        foreach (string saveDataRelationshipData in saveDataCharacter.RelationShips)
        {
            RelationShip relationship = globalDatabase.GetRelationShip(saveDataRelationshipData);
            // A relationship is kept only if it exists and both of its characters are set, which
            // GetRelationshipTo and the romance query rely on.
            if (relationship != null && relationship.RelatedCharacter1 != null && relationship.RelatedCharacter2 != null)
            {
                RelationShips.Add(relationship);
            }
        }

        // Saved effects are paired with the effects LoadData created by position. The counter
        // stops advancing once it reaches QuestMapStatusEffects.Count, so any extra saved entries
        // are ignored.
        int i = 0;
        foreach (SaveDataQuestMapEffect saveDataMapEffect in saveDataCharacter.QuestMapStatusEffects)
        {
            if (i < QuestMapStatusEffects.Count)
            {
                QuestMapStatusEffects[i].LoadReferences(saveDataMapEffect, globalDatabase);
                i++;
            }
        }

        // Achievements are initialised last, after party, positions and relationships are in
        // place.
        foreach(Achievement achievement in GetAllAchievements())
        {
            achievement.Init(this);
        }
    }

    /// <summary>
    /// This finds the equipped active skill with the given ID and returns it as ActiveSkillLimited
    /// only if LimitedUses reports true. Otherwise, or if the skill is not of that subclass, it
    /// returns null.
    /// </summary>
    public ActiveSkillLimited GetActiveSkillLimited(string id)
    {
        ActiveSkillLimited activeSkillLimited = null;
        ActiveSkill activeSkill = GetAllEquippedActiveSkills(true, true).FirstOrDefault(skill => skill.ID == id);
        if(activeSkill != null && activeSkill.LimitedUses())
        {
            activeSkillLimited = activeSkill as ActiveSkillLimited;
        }

        return activeSkillLimited;
    }

}
