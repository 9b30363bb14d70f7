/*
 * Implements a single requirement asset whose RequirementType picks both the inspector field that
 * matters and the check that runs. MyBox ConditionalField attributes show each field only for its
 * matching types. Each DoesFulfillRequirement overload handles its own subset of types for a
 * character, the database, a party, a relationship or a battle. Every overload returns false for
 * each type it does not handle, so a type set against the wrong subject never passes.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New GeneralRequirement", menuName = "Requirement/GeneralRequirement")]
public class GeneralRequirement : SingleRequirement
{
	public RequirementTypes RequirementType;

    public LocalizedString CustomRequirementTextKey;
    public GameText.GameTextStruct CustomRequirementText;

    [ConditionalField("RequirementType", false, RequirementTypes.GENDER_REQUIREMENT)]
	public Character.Genders Gender;

	[ConditionalField("RequirementType", false, RequirementTypes.SKILL_REQUIREMENT)]
	public BaseSkill SkillRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.QUESTMAP_TIMER_REQUIREMENT)]
	public bool BelowTime;
	[ConditionalField("RequirementType", false, RequirementTypes.QUESTMAP_TIMER_REQUIREMENT)]
	public int   QuestMapTime;

	[ConditionalField("RequirementType", false, RequirementTypes.REPUTATION_POINT_REQUIREMENT)]
	public int ReputationPoints;

	[ConditionalField("RequirementType", false, RequirementTypes.STORYQUEST_AVAILABLE_REQUIREMENT)]
	public SpecialQuest SpecialQuest;

	[ConditionalField("RequirementType", false, RequirementTypes.ALLY_REQUIREMENT)]
	public BaseNonPlayableCharacter Ally;

	[ConditionalField("RequirementType", false, RequirementTypes.CURRENTQUEST_REQUIREMENT)]
	public BaseQuest QuestRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.QUESTLOCATION_REQUIREMENT)]
	public QuestLocation QuestLocationRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.TRAINER_REQUIREMENT)]
	public Trainer Trainer;

	[ConditionalField("RequirementType", false, RequirementTypes.ENEMY_PRESENCE_REQUIREMENT)]
	public BaseNonPlayableCharacter Enemy;

	[ConditionalField("RequirementType", false, RequirementTypes.ANY_ADVENTURER_REQUIREMENT, RequirementTypes.ONLY_ONE_CHARACTER_PER_RUN)]
	public ObjectRequirements.ObjectRequirementStruct AnyCharacterRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.DIALOGUE_SCENE_REQUIREMENT)]
	public DialogueScene DialogueSceneRequirement;


	[ConditionalField("RequirementType", false, RequirementTypes.EQUIPMENT_REQUIREMENT)]
	public CollectionWrapper<BaseEquipment> RequiredEquipments = new CollectionWrapper<BaseEquipment>();

	[ConditionalField("RequirementType", false, RequirementTypes.HEALTH_REQUIREMENT)]
	public float FloatRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.DEAD_LESS_THAN_X_DAYS, RequirementTypes.PARTY_COUNT_REQUIREMENT)]
	public float IntRequirement;

	[ConditionalField("RequirementType", false, RequirementTypes.PARTY_COUNT_REQUIREMENT)]
	public UtilityClass.ValueComparisons ValueComparison;

	[ConditionalField("RequirementType", false, RequirementTypes.PARTY_LEADER_HAS_CLASSREQUIREMENT)]
	public CharacterClass CharacterClass;

	public bool HasEquipment(Character character)
	{
		// Passes if any listed equipment ID matches any of the four equipped slots; an empty list
		// returns false.
		foreach(BaseEquipment baseEquipment in RequiredEquipments.Value)
		{
			if (character.EquippedArmor != null && character.EquippedArmor.ID == baseEquipment.ID)
				return true;
			if (character.EquippedWeapon != null && character.EquippedWeapon.ID == baseEquipment.ID)
				return true;
			if (character.Accessoir1 != null && character.Accessoir1.ID == baseEquipment.ID)
				return true;
			if (character.Accessoir2 != null && character.Accessoir2.ID == baseEquipment.ID)
				return true;

		}
		return false;
	}

	public override bool DoesFulfillRequirement(Character character)
	{
		switch (RequirementType)
		{
			case RequirementTypes.GENDER_REQUIREMENT:
				return character.Gender == Gender;

			case RequirementTypes.EQUIPMENT_REQUIREMENT:
				return HasEquipment(character);

			case RequirementTypes.SKILL_REQUIREMENT:
				// The found skill, or null when none matches, is converted to the bool result.
				return character.GetAllSkills().FirstOrDefault((skill) => skill.ID == SkillRequirement.ID);

			case RequirementTypes.REPUTATION_POINT_REQUIREMENT:
				return character.GetTotalReputationPoints() >= ReputationPoints;
			case RequirementTypes.HEALTH_REQUIREMENT:
                // Current hitpoints as a fraction of the maximum hitpoints stat, compared with
                // FloatRequirement. Example: 30 of 120 gives 0.25, which fails a requirement of
                // 0.5.
                return (((float)character.getCurrentHitpoints() / (float)character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS)) >= FloatRequirement);

			case RequirementTypes.HAS_RIVAL_OR_WORSE:
				return character.HasRivalOrWorse();

			case RequirementTypes.DEAD_LESS_THAN_X_DAYS:
				Database database = UtilityClass.GetDatabaseInstance();
				if (database == null)
					return false;
				// Example: CurrentDay 20, DaysHired 15 and IntRequirement 7 give 5 < 7, so a dead
				// character passes; a living character never passes.
				return character.IsCharacterDead() && database.CurrentDay - character.DaysHired < IntRequirement;
			default:
				return false;
		}
	}

	public override bool DoesFulfillRequirement(Database database)
	{
		switch (RequirementType)
		{
			case RequirementTypes.CURRENTQUEST_REQUIREMENT:
				return (database.CurrentQuest != null && database.CurrentQuest.ID == QuestRequirement.ID);
			case RequirementTypes.QUESTMAP_TIMER_REQUIREMENT:
				if(BelowTime)
				{
					// Both bounds are inclusive, so TimePassed equal to QuestMapTime passes
					// whichever way BelowTime is set.
					if (database.TimePassed <= QuestMapTime)
						return true;
				}
				else
				{
					if (database.TimePassed >= QuestMapTime)
						return true;
				}
				return false;

            case RequirementTypes.REPUTATION_POINT_REQUIREMENT:
				return database.Reputation >= ReputationPoints;
			case RequirementTypes.STORYQUEST_AVAILABLE_REQUIREMENT:
				return database.CurrentAvailableQuests.FirstOrDefault((quest) => quest.ID == SpecialQuest.ID) != null;
			case RequirementTypes.ALLY_REQUIREMENT:
				// The ally must be among AdditionalAllies and must still have hitpoints above
				// zero.
				return database.AdditionalAllies.FirstOrDefault((ally) => ally.GetID() == Ally.GetID() && ally.getCurrentHitpoints() > 0) != null;
			case RequirementTypes.QUESTLOCATION_REQUIREMENT:
				// CurrentQuest is null-checked first, so with no current quest this returns false.
				return database.CurrentQuest != null && database.CurrentQuest.QuestLocation.ID == QuestLocationRequirement.ID;
			case RequirementTypes.TRAINER_REQUIREMENT:
				return database.UnlockedTrainers.FirstOrDefault((trainer) => trainer.ID == Trainer.ID) != null;
			case RequirementTypes.ANY_ADVENTURER_REQUIREMENT:
				// Passes as soon as one recruited character meets AnyCharacterRequirement.
				foreach(Character character in database.GetRecruitedCharacters())
				{
					if (AnyCharacterRequirement.DoesCharacterFulfillRequirements(character))
						return true;
				}
				return false;
			case RequirementTypes.ONLY_ONE_CHARACTER_PER_RUN:
				int size = database.GetRecruitedCharacters().Where((character) => AnyCharacterRequirement.DoesCharacterFulfillRequirements(character)).ToList().Count;

				// Compares the number of recruited characters matching AnyCharacterRequirement
				// with NGPSetting.NPGTimes. Example: NPGTimes 1 allows up to one match, while 0
				// passes only when none match.
				return size <= database.NGPSetting.NPGTimes;

			case RequirementTypes.DIALOGUE_SCENE_REQUIREMENT:
				// Passes once the scene's ID is recorded in NotRepeatableDialogueScenes.
				return database.NotRepeatableDialogueScenes.Contains(DialogueSceneRequirement.ID);
			default:
				return false;
		}
	}

	public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
	{
		if (adventurerParty == null)
			return false;

		switch (RequirementType)
		{
			case RequirementTypes.EQUIPMENT_REQUIREMENT:
				// One member wearing any of the required items satisfies the whole party.
				foreach (Character character in adventurerParty.Members)
				{
					if (HasEquipment(character))
						return true;
				}
				return false;
			case RequirementTypes.PARTY_COUNT_REQUIREMENT:
				// Members.Count is compared with the float IntRequirement. Any comparison other
				// than EQUAL and GREATER_EQUAL_THAN falls through to strictly less than. Example:
				// with IntRequirement 3, two members pass that branch but fail EQUAL.
				switch (ValueComparison)
				{
					case UtilityClass.ValueComparisons.EQUAL:
						return adventurerParty.Members.Count == IntRequirement;
					case UtilityClass.ValueComparisons.GREATER_EQUAL_THAN:
						return adventurerParty.Members.Count >= IntRequirement;
					default:
						return adventurerParty.Members.Count < IntRequirement;
				}
			case RequirementTypes.PARTY_HAS_LEADER_REQUIREMENT:
				return adventurerParty.Leader != null;
			case RequirementTypes.PARTY_LEADER_HAS_CLASSREQUIREMENT:
				// The leader is null-checked before its class ID is compared.
				return adventurerParty.Leader != null && adventurerParty.Leader.CharacterClass.ID == CharacterClass.ID;
			default:
				return false;
		}
	}

	public override bool DoesFulfillRequirement(RelationShip relationShip)
	{

		switch (RequirementType)
		{
			case RequirementTypes.LOVE_TRIANGLE_EXIST:
				//Check if either is in a relationship already
				if (relationShip.RelatedCharacter1.IsInARelationship() || relationShip.RelatedCharacter2.IsInARelationship())
					return false;

				//Else check if they are both interested in someone who is not in a relationship
				List<Character> interested1 = relationShip.RelatedCharacter1.GetRomanticallyInterestedCharacters();
				List<Character> interested2 = relationShip.RelatedCharacter2.GetRomanticallyInterestedCharacters();

				// Passes only when both characters are unattached and some character in both
				// interest lists is also unattached. Example: both interested in a single
				// character C gives true; if C is in a relationship, it gives false.
				foreach(Character character in interested1)
				{
					if (interested2.Contains(character) && !character.IsInARelationship())
						return true;
				}
				return false;
			default:
				return false;
		}
	}

	private void OnValidate()
	{
		// Editor-time check that logs an error when custom text is filled in but its localization
		// key is empty.
		if(!string.IsNullOrEmpty(CustomRequirementText.Text) && CustomRequirementTextKey.IsEmpty)
		{
			Debug.LogError(name + ":Missing Key", this);
		}
	}

	public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
	{
		switch (RequirementType)
		{
			// No type is handled for character pairs, so this always returns false.
			default:
				return false;
		}
	}

	public override RequirementTypes GetRequirementType()
	{
		return RequirementType;
	}

	public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
	{
		if (RequirementType == RequirementTypes.ENEMY_PRESENCE_REQUIREMENT)
		{
			// Compares each main enemy's base character ID with the configured Enemy; other
			// requirement types return false.
			foreach(BattleCharacter character in battleManagerV2.GetMainEnemies())
			{
				if (character.GetBaseCharacter().GetID() == Enemy.GetID())
					return true;
			}
			return false;
		}
		return false;
	}
}
