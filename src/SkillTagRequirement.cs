/*
 * Requirement asset that checks a character's available skill tags against a list of required
 * tags; only the character contexts are evaluated, and the database, party, relationship and
 * battle contexts fail.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New SkillTagRequirement", menuName = "Requirement/SkillTagRequirements")]
public class SkillTagRequirement : SingleRequirement
{
    public List<SkillTagPassive.SkillTags> RequiredSkillTags;

    /// <summary>
    /// Passes when at least one required tag is met, not all of them, so an empty list fails.
    /// Arcane and divine levels 1 and 2 are also met by any higher level; level 3 and all other
    /// tags need an exact match. E.g. requiring DIVINE_LEVEL1 passes a character holding only
    /// DIVINE_LEVEL3, while requiring DIVINE_LEVEL2 fails one holding only DIVINE_LEVEL1.
    /// </summary>
    public override bool DoesFulfillRequirement(Character character)
    {
        bool doesFulfillRequirement = false;
        var hasSkillTags = character.GetAllAvailableSkillTags();
        // The loop does not stop at the first match, but later tags never reset the result to
        // false, so the outcome equals an any-match test.
        foreach (var requiredTag in RequiredSkillTags)
        {
            switch(requiredTag)
            {
                case SkillTagPassive.SkillTags.ARCANE_LEVEL1:
                    if (hasSkillTags.Contains(requiredTag) || hasSkillTags.Contains(SkillTagPassive.SkillTags.ARCANE_LEVEL2) || hasSkillTags.Contains(SkillTagPassive.SkillTags.ARCANE_LEVEL3))
                    {
                        doesFulfillRequirement = true;
                        
                    }
                    break;
                case SkillTagPassive.SkillTags.ARCANE_LEVEL2:
                    if (hasSkillTags.Contains(SkillTagPassive.SkillTags.ARCANE_LEVEL2) || hasSkillTags.Contains(SkillTagPassive.SkillTags.ARCANE_LEVEL3))
                    {
                        doesFulfillRequirement = true;
                        
                    }
                    break;
                case SkillTagPassive.SkillTags.DIVINE_LEVEL1:
                    if (hasSkillTags.Contains(requiredTag) || hasSkillTags.Contains(SkillTagPassive.SkillTags.DIVINE_LEVEL2) || hasSkillTags.Contains(SkillTagPassive.SkillTags.DIVINE_LEVEL3))
                    {
                        doesFulfillRequirement = true;

                    }
                    break;
                case SkillTagPassive.SkillTags.DIVINE_LEVEL2:
                    if (hasSkillTags.Contains(requiredTag) || hasSkillTags.Contains(SkillTagPassive.SkillTags.DIVINE_LEVEL3))
                    {
                        doesFulfillRequirement = true;

                    }
                    break;
                default:
                    if (hasSkillTags.Contains(requiredTag))
                    {
                        doesFulfillRequirement = true;

                    }
                    break;
            }
        }
        return doesFulfillRequirement;
    }

    public override bool DoesFulfillRequirement(Database database)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(AdventurerParty adventurerParty)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(RelationShip relationShip)
    {
        return false;
    }

    public override bool DoesFulfillRequirement(BattleManagerV2 battleManagerV2)
    {
        return false;
    }

    /// <summary>
    /// The related character is ignored; the pair check reduces to the single-character skill-tag
    /// test.
    /// </summary>
    public override bool DoesFullFillRequirement(Character character, Character relatedCharacter)
    {
        return DoesFulfillRequirement(character);
    }

    public override RequirementTypes GetRequirementType()
    {
        return RequirementTypes.SKILLTAG;
    }
}
