/*
 * Holds an ordered list of SingleRequirement assets and checks them together as a logical AND
 * against a character, a character pair, database state, a party, a relationship or a battle
 * manager. Each check walks its list and returns false at the first requirement whose result
 * equals its own Not flag. If no requirement does that, the check returns true, so an empty list
 * passes. The nested serializable struct has its own list and an Active switch for use inside
 * other objects, and it treats a null list or Active set to false as passing. The asset-level
 * methods have neither guard.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New ObjectRequirements", menuName = "Requirement/ObjectRequirements")]
public class ObjectRequirements : ScriptableObject
{
    /// <summary>
    /// The asset-level methods below iterate this list without a null check, and each requirement's
    /// Not flag inverts that requirement's own result.
    /// </summary>
    public List<SingleRequirement> Requirements = new List<SingleRequirement>();

    /// <summary>
    /// Inline form of the same AND check, for objects that carry their own requirement list; when
    /// Active is false, every check passes without asking any requirement.
    /// </summary>
    [System.Serializable]
    public struct ObjectRequirementStruct
    {
        public List<SingleRequirement> Requirements;
        public bool Active;

        public bool DoesBattleManagerFulfillRequirements(BattleManagerV2 battleManagerV2)
        {
            // A null battle manager also counts as passing here, while the character, party and
            // relationship checks guard only the list and Active.
            if (Requirements == null || !Active || battleManagerV2 == null)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                // The check fails when the result equals Not: false with Not false, or true with
                // Not true. For example, a requirement that returns true while Not is set makes
                // the whole check false. When the first call returns true, DoesFulfillRequirement
                // runs a second time for the right-hand clause, so that requirement is evaluated
                // twice.
                if (!singleRequirement.DoesFulfillRequirement(battleManagerV2) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(battleManagerV2) && singleRequirement.Not)
                {
                    return false;
                }
            }

            return true;
        }

        public bool DoesStateFulfillRequirements(Database database)
        {
            // A null database returns true before any requirement is asked, just as a null battle
            // manager does.
            if (Requirements == null || !Active || database == null)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                if (!singleRequirement.DoesFulfillRequirement(database) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(database) && singleRequirement.Not)
                {
                    return false;
                }
            }

            return true;
        }

        public bool DoesCharacterFulfillRequirements(Character character)
        {
            // The character is never null-checked here; it goes straight to each requirement,
            // which decides how to handle null.
            if (Requirements == null || !Active)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                if (!singleRequirement.DoesFulfillRequirement(character) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(character) && singleRequirement.Not)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same loop and database overload as DoesStateFulfillRequirements, except that a
        /// null database is not turned into an automatic pass.
        /// </summary>
        public bool DoesHubmanagerFulfillRequirements(Database database)
        {
            if (Requirements == null || !Active)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                if (!singleRequirement.DoesFulfillRequirement(database) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(database) && singleRequirement.Not)
                {
                    return false;
                }
            }

            return true;
        }

        public bool DoesPartyFullfillRequirements(AdventurerParty adventurerParty)
        {
            if (Requirements == null || !Active)
            {
                return true;
            }
            foreach (SingleRequirement singleRequirement in Requirements)
            {
                if (!singleRequirement.DoesFulfillRequirement(adventurerParty) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(adventurerParty) && singleRequirement.Not)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Like the other struct checks, a null list or an inactive struct counts as passing.
        /// </summary>
        public bool DoesPairCharacterFulfillRequirements(Character character, Character relatedCharacter)
        {
            if (Requirements == null || !Active)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                // Each requirement receives both characters through the two-argument
                // DoesFullFillRequirement overload, spelled with a capital F, unlike the
                // single-context overloads.
                if (!singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && !singleRequirement.Not ||
                    singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && singleRequirement.Not)
                {
                    return false;
                }
            }
            return true;
        }

        public bool DoesRelationShipFullfillRequirements(RelationShip relationShip)
        {
            if (Requirements == null || !Active)
            {
                return true;
            }

            foreach (SingleRequirement singleRequirement in Requirements)
            {
                if (!singleRequirement.DoesFulfillRequirement(relationShip) && !singleRequirement.Not ||
                    singleRequirement.DoesFulfillRequirement(relationShip) && singleRequirement.Not)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Asset-level check with no Active flag and no null guard on Requirements, so the list must
    /// exist; an empty list returns true.
    /// </summary>
    public bool DoesCharacterFulfillRequirements(Character character)
    {
        foreach (SingleRequirement singleRequirement in Requirements)
        {
            if (!singleRequirement.DoesFulfillRequirement(character) && !singleRequirement.Not ||
                singleRequirement.DoesFulfillRequirement(character) && singleRequirement.Not)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Pair form of the asset-level AND, using the same fail-when-equal-to-Not rule as the struct
    /// versions.
    /// </summary>
    public bool DoesPairCharacterFulfillRequirements(Character character, Character relatedCharacter)
    {
        foreach (SingleRequirement singleRequirement in Requirements)
        {
            if (!singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && !singleRequirement.Not ||
                singleRequirement.DoesFullFillRequirement(character, relatedCharacter) && singleRequirement.Not)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Unlike the struct version, a null database is passed on to each requirement rather than
    /// passing automatically.
    /// </summary>
    public bool DoesStateFulfillRequirements(Database database)
    {
        foreach (SingleRequirement singleRequirement in Requirements)
        {
            if (!singleRequirement.DoesFulfillRequirement(database) && !singleRequirement.Not ||
                singleRequirement.DoesFulfillRequirement(database) && singleRequirement.Not)
            {
                return false;
            }
        }
        return true;
    }

    public bool DoesPartyFullfillRequirements(AdventurerParty adventurerParty)
    {
        foreach (SingleRequirement singleRequirement in Requirements)
        {
            if (!singleRequirement.DoesFulfillRequirement(adventurerParty) && !singleRequirement.Not ||
                singleRequirement.DoesFulfillRequirement(adventurerParty) && singleRequirement.Not)
            {
                return false;
            }
        }
        return true;
    }

    public bool DoesRelationShipFullfillRequirements(RelationShip relationShip)
    {
        foreach (SingleRequirement singleRequirement in Requirements)
        {
            if (!singleRequirement.DoesFulfillRequirement(relationShip) && !singleRequirement.Not ||
                singleRequirement.DoesFulfillRequirement(relationShip) && singleRequirement.Not)
            {
                return false;
            }
        }
        return true;
    }
}
