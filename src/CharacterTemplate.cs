/*
 * Scriptable template that rolls a new character. It sets random base attributes within ranges and
 * picks a background, filtered by gender when a gender is rolled. It then adds starting equipment
 * and skills, talents, appearance and name, biography, traits and personality, weighted extra
 * skills, achievements, face and experience up to a target level. A custom template instead takes
 * a copy of a set character, first removing any existing database character with the same ID along
 * with its relationships, and it skips the attribute, appearance, face and level steps. The order
 * matters because later steps read earlier results: the biography needs the gender, trait rolls
 * see the traits already added, and the face is chosen from the final traits.
 */
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;

[CreateAssetMenu(fileName = "New CharacterTemplate", menuName = "Templates/CharacterTemplate")]
public class CharacterTemplate : ScriptableObject
{
    /// <summary>
    /// Each range runs from x, included, to y, excluded, because of the int Random.Range.
    /// DexterityRange feeds AGILITY and WillpowerRange feeds CHARISMA.
    /// </summary>
    public Vector2Int StrengthRange, DexterityRange, IntelligenceRange, EnduranceRange, WisdomRange, WillpowerRange;
    /// <summary>
    /// TalentChance is the chance for the first talent roll, and each success multiplies it by
    /// AdditionalTalentChanceModifier. MaxTalents caps the talent count.
    /// </summary>
    public int TalentChance, MaxTalents;
    public float AdditionalTalentChanceModifier;
    public int AdditionalTraitsCount;
    public List<Background> PossibleBackgrounds;
    public List<BaseSkill> BaseSkills = new List<BaseSkill>();
    public UtilityClass.RandomRange AdditionalSkills;
    public List<RandomSkillWeight> RandomSkills;
    public List<Trait> ExcludedTraits = new List<Trait>();
    public BaseArmor BaseArmor;
    public BaseWeapon BaseWeapon;
    public CharacterClass CharacterClass;
    public Vector2Int InitialPosition;
    public bool IsCustomCharacter;
    [ConditionalField(nameof(IsCustomCharacter))] public Character CustomCharacter;
    public enum PartyRoles { CARRY, STRIKER, SUPPORT, TANK, RANGE }

    [System.Serializable]
    public struct RandomSkillWeight
    {
        public float Weight;
        public BaseSkill Skill;
    }

    /// <summary>
    /// Overload with no gender roll. The background list is left unfiltered, and gender comes from
    /// the chosen background or a coin flip.
    /// </summary>
    public Character GetRandomCharacter(Database database, TextManager textManager, int targetLevel = 1)
    {
        return GetRandomCharacter(database, textManager, targetLevel, false);
    }

    public Character GetRandomCharacter(Database database, TextManager textManager, int targetLevel, bool rollGender)
    {
        Character character;
        //Base attributes
        if (!IsCustomCharacter)
        {
            character = UtilityClass.CreateCharacterInstance();
            // Random.Range with ints excludes the maximum, so StrengthRange (3, 8) yields 3 to 7,
            // and a range whose x equals y always yields x.
            character.SetBaseAttribute(UtilityClass.Attributes.STRENGTH, Random.Range(StrengthRange.x, StrengthRange.y));
            character.SetBaseAttribute(UtilityClass.Attributes.AGILITY, Random.Range(DexterityRange.x, DexterityRange.y));
            character.SetBaseAttribute(UtilityClass.Attributes.INTELLIGENCE, Random.Range(IntelligenceRange.x, IntelligenceRange.y));
            character.SetBaseAttribute(UtilityClass.Attributes.ENDURANCE, Random.Range(EnduranceRange.x, EnduranceRange.y));
            character.SetBaseAttribute(UtilityClass.Attributes.WISDOM, Random.Range(WisdomRange.x, WisdomRange.y));
            character.SetBaseAttribute(UtilityClass.Attributes.CHARISMA, Random.Range(WillpowerRange.x, WillpowerRange.y));
        }
        else
        {
            // Any character already stored under the custom character's ID is taken out of
            // AllCharacters, and all of its relationships are removed, before a fresh copy
            // replaces it.
            character = database.GetCharacter(CustomCharacter.GetID());
            if (character != null)
            {
                database.AllCharacters.Remove(character);
                // The relationships are copied into a new list first, so the loop does not
                // enumerate the character's own list while RemoveRelationship runs against the
                // database.
                List<RelationShip> relationShips = new List<RelationShip>();
                relationShips.AddRange(character.GetRelationships());
                foreach (RelationShip relationShip in relationShips)
                {
                    UtilityClass.RemoveRelationship(relationShip, database);
                }
            }
            character = CustomCharacter.GetCharacterCopy();
        }
        //---------------------------------------        
        character.setHitpoints(GlobalVariableTable.GetInstance().BaseHitpoints);
        // Runs for custom copies too, so their hitpoints, speed and primary class are reset from
        // the global table and this template.
        character.setSpeed(5);
        character.ChangePrimaryClass(CharacterClass);
        //---------------------------------------
        //Backgrounds        
        List<Background> possibleBackgrounds = new List<Background>();
        Hair.HairGenderStates gender = Hair.HairGenderStates.GENDER_NEUTRAL;
        if (rollGender)
        {
            // Gender is rolled against the two global weights. With a male weight of 3 and a
            // female weight of 1 the roll is 0 to 3: values 0 to 2 give MALE and 3 gives FEMALE.
            int totalAdventurerChance = GlobalVariableTable.GetInstance().MaleAdventurerWeight + GlobalVariableTable.GetInstance().FemaleAdventurerWeight;
            int adventurerChance = UnityEngine.Random.Range(0, totalAdventurerChance);
            if (adventurerChance >= 0 && adventurerChance < GlobalVariableTable.GetInstance().MaleAdventurerWeight)
            {
                gender = Hair.HairGenderStates.MALE;
            }
            else
            {
                gender = Hair.HairGenderStates.FEMALE;
            }
        }
        // For a rolled gender, backgrounds of that gender or gender neutral are kept, and the full
        // list is used if none match. Without a roll, gender stays GENDER_NEUTRAL and every
        // background is eligible.
        switch (gender)
        {
            case Hair.HairGenderStates.FEMALE:
                possibleBackgrounds = PossibleBackgrounds.Where(backgr => backgr.GenderState == Hair.HairGenderStates.FEMALE || backgr.GenderState == Hair.HairGenderStates.GENDER_NEUTRAL).ToList();
                if (possibleBackgrounds.Count == 0)
                {
                    possibleBackgrounds.AddRange(PossibleBackgrounds);
                }
                break;
            case Hair.HairGenderStates.MALE:
                possibleBackgrounds = PossibleBackgrounds.Where(backgr => backgr.GenderState == Hair.HairGenderStates.MALE || backgr.GenderState == Hair.HairGenderStates.GENDER_NEUTRAL).ToList();
                if (possibleBackgrounds.Count == 0)
                {
                    possibleBackgrounds.AddRange(PossibleBackgrounds);
                }
                break;
            default:
                possibleBackgrounds.AddRange(PossibleBackgrounds);
                break;
        }
        // At least one background is required, since indexing an empty list throws; OnValidate
        // logs templates that have none.
        Background background = possibleBackgrounds[UnityEngine.Random.Range(0, possibleBackgrounds.Count)];
        //---------------------------------------
        //Equipped weapons
        if (BaseWeapon != null)
        {
            // Equipment and base skills go through GetNewInstance instead of the template's own
            // assets being assigned directly.
            character.EquippedWeapon = BaseWeapon.GetNewInstance() as BaseWeapon;
            character.OnSetEquipment(character.EquippedWeapon);
        }
        if (BaseArmor != null)
        {
            character.EquippedArmor = BaseArmor.GetNewInstance() as BaseArmor;
            character.OnSetEquipment(character.EquippedArmor);
        }
        //---------------------------------------
        //Skills
        foreach (BaseSkill skill in BaseSkills)
        {
            BaseSkill clonedSkill = skill.GetNewInstance() as BaseSkill;
            character.AddSkillCharacter(clonedSkill);
        }
        //---------------------------------------        
        //Tags
        character.AddTag(Character.Tags.HUMAN);
        //---------------------------------------        
        //Body attributes
        character.Talents.AddRange(background.Talents);
        //---------------------------------------
        //Position in battle        
        character.Position = InitialPosition;
        //---------------------------------------
        //Talent
        int currentTalentCounter = character.Talents.Count;
        float currentTalentChance = TalentChance;
        // Example: TalentChance 40 with modifier 0.5 rolls at 40, then 20, then 10, and stops at
        // the first failure or when the counter reaches MaxTalents. The counter rises even if
        // AddARandomTalent finds no attribute left to add.
        while (UtilityClass.RandomChance(currentTalentChance) && currentTalentCounter < MaxTalents)
        {
            AddARandomTalent(character);
            currentTalentChance = currentTalentChance * AdditionalTalentChanceModifier;
            currentTalentCounter++;
        }
        //---------------------------------------                
        if (!IsCustomCharacter)
        {
            //Appearance
            switch (background.GenderState)
            {
                case Hair.HairGenderStates.FEMALE:
                    character.Gender = Character.Genders.FEMALE;
                    character.Hair = database.GetRandomHair(Hair.HairGenderStates.FEMALE);
                    character.Beard = database.HairDB.AllBeards[0];
                    break;
                case Hair.HairGenderStates.MALE:
                    character.Gender = Character.Genders.MALE;
                    character.Hair = database.GetRandomHair(Hair.HairGenderStates.MALE);
                    character.Beard = database.GetRandomBeard();
                    break;
                case Hair.HairGenderStates.GENDER_NEUTRAL:
                    switch (gender)
                    {
                        case Hair.HairGenderStates.FEMALE:
                            character.Gender = Character.Genders.FEMALE;
                            character.Hair = database.GetRandomHair(Hair.HairGenderStates.FEMALE);
                            character.Beard = database.HairDB.AllBeards[0];
                            break;
                        case Hair.HairGenderStates.MALE:
                            character.Gender = Character.Genders.MALE;
                            character.Hair = database.GetRandomHair(Hair.HairGenderStates.MALE);
                            character.Beard = database.GetRandomBeard();
                            break;
                        default:
                            if (UtilityClass.RandomChance(50))
                            {
                                character.Gender = Character.Genders.FEMALE;
                                character.Hair = database.GetRandomHair(Hair.HairGenderStates.FEMALE);
                                character.Beard = database.HairDB.AllBeards[0];
                            }
                            else
                            {
                                character.Gender = Character.Genders.MALE;
                                character.Hair = database.GetRandomHair(Hair.HairGenderStates.MALE);
                                character.Beard = database.GetRandomBeard();
                            }
                            break;
                    }
                    break;
            }
            character.Name = database.GetRandomName(character.Gender, textManager);
            character.HairColor = UtilityClass.GetRandomHairColor();
            character.EyeColor = UtilityClass.GetRandomEyeColor();
            character.SkinColor = UtilityClass.GetRandomSkinColor();
        }
        //---------------------------------------
        //Background informations
        List<VariableReplacer> variableReplacer = textManager.GetPronounReplacers(character.Gender, 1);
        variableReplacer.Add(new VariableReplacer("#CHARACTER1", character.GetName(textManager)));
        character.Biography = UtilityClass.GetLocalizedStringTextWithVariables(background.BackgroundDescriptionKey, background.BackgroundDescription, variableReplacer);
        //----------------------------------------
        //Traits and Personality
        foreach (Trait trait in background.Traits)
        {
            character.AddTrait(trait);
        }
        // Personality is one random entry from the background's list, which must not be empty. Its
        // traits are added after the background traits.
        character.Personality = background.PossiblePersonalities[Random.Range(0, background.PossiblePersonalities.Count)];
        foreach (Trait trait in character.Personality.PersonalityTraits)
        {
            character.AddTrait(trait);
        }

        int rolls = AdditionalTraitsCount;
        List<Trait> excludedTraits = new List<Trait>();
        // Exclusions from the template and the background are combined and passed to every trait
        // roll.
        excludedTraits.AddRange(ExcludedTraits);
        excludedTraits.AddRange(background.ExcludedTraits);
        for (int i = 0; i < rolls; i++)
        {
            float totalWeight = 0f;
            float total = 0f;
            // Valid traits are recomputed on each roll from the traits already present, so earlier
            // picks can change later candidates.
            List<Trait> validTraits = database.GetValidTraits(character.GetTraits(), excludedTraits);
            foreach (Trait trait2 in validTraits)
            {
                total += trait2.Weight;
            }
            // Weighted pick over cumulative ranges: weights 2, 3 and 5 give a total of 10. An rnd
            // of 4.0 misses [0, 2), then hits [2, 5) and adds the second trait.
            float rnd = UnityEngine.Random.Range(0f, total);
            foreach (Trait trait2 in validTraits)
            {
                if (rnd >= totalWeight && rnd < trait2.Weight + totalWeight)
                {
                    character.AddTrait(trait2);
                    // When the trait with this ID is added, AddARandomTalent fills talents up to
                    // at least two. Nothing is added if two or more already exist.
                    if (trait2.ID.Equals("6eb84039-1a90-4232-9058-6a2b3311341c"))
                    {
                        for (int k = character.Talents.Count; k < 2; k++)
                        {
                            AddARandomTalent(character);
                        }
                    }
                    break;
                }
                totalWeight += trait2.Weight;
            }
        }
        //---------------------------------------

        //----------------------------------------
        //Skills
        int additionalSkillCount = UnityEngine.Random.Range(AdditionalSkills.MinValue, AdditionalSkills.MaxExclValue);
        float totalWeightRandomSkills = 0f;
        List<RandomSkillWeight> notRolledRandomSkills = new List<RandomSkillWeight>();
        notRolledRandomSkills.AddRange(RandomSkills);
        foreach (RandomSkillWeight randomSkillWeight in notRolledRandomSkills)
        {
            totalWeightRandomSkills += randomSkillWeight.Weight;
        }
        for (int i = 0; i < additionalSkillCount; i++)
        {
            float totalWeight = 0f;
            float rnd = UnityEngine.Random.Range(0f, totalWeightRandomSkills);
            //Get a random skill, which fits character.
            RandomSkillWeight selectedRSD = new RandomSkillWeight();
            foreach (RandomSkillWeight randomSkillWeight in notRolledRandomSkills)
            {
                // Skill is reset on every pass. If the loop ends without a match, selectedRSD has
                // no skill and the remaining picks are skipped.
                selectedRSD.Skill = null;
                if (rnd >= totalWeight && rnd < randomSkillWeight.Weight + totalWeight)
                {
                    selectedRSD = randomSkillWeight;
                    break;
                }
                totalWeight += randomSkillWeight.Weight;
            }
            //---------------------------------
            if (selectedRSD.Skill != null)
            {
                //Clone skill and add
                BaseSkill s = selectedRSD.Skill.GetNewInstance() as BaseSkill;
                character.AddSkillCharacter(s);
                //--------------------
                notRolledRandomSkills.Remove(selectedRSD);
                totalWeightRandomSkills -= selectedRSD.Weight;
            }
            else break;
        }
        //---------------------------------------
        //Achievements
        character.InitCharacter(database.MiscDatabase.AllAchievements);
        //---------------------------------------
        if (!IsCustomCharacter)
        {
            //Faces
            character.SetFace(database.GetRandomFace(character.GetTraits()));
            //Level                
            character.SetLevel(1);
            int totalExpAmount = 0;
            // Experience for every level below targetLevel is summed: targetLevel 3 adds the
            // amounts for levels 1 and 2, and targetLevel 1 adds nothing.
            for (int i = 1; i < targetLevel; i++)
            {
                totalExpAmount += UtilityClass.GetExperienceAmountNextlevel(i);
            }
            character.AddExperiencePoints(totalExpAmount, false);
        }
        //----------------------------------------
        character.DeleteDuplicateSkills();
        return character;
    }

    /// <summary>
    /// Shuffles the six attributes and adds the first one the character lacks. If all six are
    /// present, the character is left unchanged.
    /// </summary>
    public void AddARandomTalent(Character character)
    {
        List<UtilityClass.Attributes> attributes = new List<UtilityClass.Attributes>() { UtilityClass.Attributes.AGILITY, UtilityClass.Attributes.CHARISMA, UtilityClass.Attributes.ENDURANCE,
        UtilityClass.Attributes.INTELLIGENCE, UtilityClass.Attributes.STRENGTH, UtilityClass.Attributes.WISDOM};
        UtilityClass.Shuffle(ref attributes);
        foreach (UtilityClass.Attributes attribute in attributes)
        {
            if (!character.Talents.Contains(attribute))
            {
                character.Talents.Add(attribute);
                break;
            }
        }
    }

    /// <summary>
    /// Editor check only: flags templates whose background list is null or empty, which
    /// GetRandomCharacter cannot handle.
    /// </summary>
    private void OnValidate()
    {
        if(PossibleBackgrounds == null || PossibleBackgrounds.Count == 0)
        {
            Debug.LogError(name + ": has no backgrounds");
        }        
    }
}
