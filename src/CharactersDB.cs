/*
 * Serves as an editor-made asset that holds every list of character content, from traits and face
 * parts to names, titles and mood changes, and answers lookups against it. Most getters do a
 * linear search and return the first entry whose ID matches, or the type's default (null for
 * references) when none does. The random pickers draw a uniform index with Unity's integer
 * Random.Range, whose upper bound is exclusive, so a list of 5 yields indexes 0 to 4. Name picking
 * reads the selected locale from the localization settings.
 */
using MyBox;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

[CreateAssetMenu(fileName = "New CharactersDB", menuName = "Databases/CharactersDB")]
public class CharactersDB : ScriptableObject
{
    public List<Character> AllCustomCharacters = new List<Character>();
    public List<NPC> AllNPCs = new List<NPC>();
    public List<AdventurerTitle> AdventurerTitles = new List<AdventurerTitle>();
    public List<Trait> AllTraits = new List<Trait>();
    public List<Eyes> AllEyes = new List<Eyes>();
    public List<Mouth> AllMouths = new List<Mouth>();
    public List<Personality> AllPersonalities = new List<Personality>();
    public List<Trainer> AllTrainers = new List<Trainer>();
    public List<CharacterClass> AllCharacterClasses = new List<CharacterClass>();
    public List<MoodChange> AllMoodChanges = new List<MoodChange>();
    public List<RelationShipChange> AllRelationShipChanges = new List<RelationShipChange>();

    /// <summary>
    /// Name lists per language; entry 0 of each list is the fallback when the selected locale's
    /// entry has no names.
    /// </summary>
    public List<Database.CharacterNames> MaleNames;
    public List<Database.CharacterNames> FemaleNames;

    public List<Face> AllFaces = new List<Face>();
    public List<FaceExtra> AllFaceExtras = new List<FaceExtra>();

    public Face DefaultFace;

    /// <summary>
    /// Resolves each ID through GetTrait and drops IDs that match nothing; a repeated ID returns
    /// the same first-match object, so it is added once, e.g. ["a","x","a"] with no trait "x" gives
    /// [a].
    /// </summary>
    public List<Trait> GetTraits(List<string> IDs)
    {
        List<Trait> traits = new List<Trait>();

        foreach (string ID in IDs)
        {
            Trait trait = GetTrait(ID);

            if (trait != null && !traits.Contains(trait))
                traits.Add(trait);
        }
        return traits;
    }

    public Trait GetTrait(string ID)
    {
        return AllTraits.FirstOrDefault(trait => trait.ID == ID);
    }

    /// <summary>
    /// Keeps a trait only if its ID is absent from currentList and excludedTraits and no trait in
    /// currentList names it in IncompatibleTraits; e.g. with currentList [Brave] where Brave lists
    /// Coward as incompatible, both Brave and Coward are left out. Results keep AllTraits order.
    /// </summary>
    public List<Trait> GetValidTraits(List<Trait> currentList, List<Trait> excludedTraits)
    {
        return AllTraits.Where(traitWeight => currentList.FirstOrDefault(trait => trait.ID == traitWeight.ID) == null &&
        excludedTraits.FirstOrDefault(trait => trait.ID == traitWeight.ID) == null &&
        currentList.FirstOrDefault(trait => trait.IncompatibleTraits.FirstOrDefault(incompatibleTrait => incompatibleTrait.ID == traitWeight.ID) != null) == null).ToList();
    }


    /// <summary>
    /// Takes the list whose LanguageCode equals the selected locale's code, falls back to the first
    /// list when that one has no names, then returns a uniformly chosen name, or the empty string
    /// if the chosen list's Names is null.
    /// </summary>
    public string GetRandomName(Character.Genders gender, TextManager textManager)
    {
        string name = "";

        Database.CharacterNames names;
        if (gender == Character.Genders.FEMALE)
        {
            names = FemaleNames.FirstOrDefault(name => name.LanguageCode == LocalizationSettings.SelectedLocale.Identifier.Code);
            if (names.Names == null || names.Names.Count <= 0)
            {
                names = FemaleNames[0];
            }
        }
        else
        {
            names = MaleNames.FirstOrDefault(name => name.LanguageCode == LocalizationSettings.SelectedLocale.Identifier.Code);
            if (names.Names == null || names.Names.Count <= 0)
            {
                names = MaleNames[0];
            }
        }

        if (names.Names != null)
        {
            name = names.Names[UnityEngine.Random.Range(0, names.Names.Count)];
        }

        return name;
    }

    public Eyes GetRandomEyes()
    {
        return AllEyes[UnityEngine.Random.Range(0, AllEyes.Count)];
    }

    public Eyes GetEyes(string ID)
    {
        return AllEyes.FirstOrDefault(eyes => eyes.ID == ID);
    }

    public Face GetFace(string ID)
    {
        return AllFaces.FirstOrDefault(face => face.ID == ID);
    }

    public List<Face> GetNonCustomFaces()
    {
        return AllFaces.Where(face => face.GenderState != Hair.HairGenderStates.CUSTOM).ToList();
    }

    public FaceExtra GetFaceExtra(string ID)
    {
        return AllFaceExtras.FirstOrDefault(face => face.ID == ID);
    }
    
    public Mouth GetRandomMouth()
    {
        return AllMouths[UnityEngine.Random.Range(0, AllMouths.Count)];
    }

    public Mouth GetMouth(string ID)
    {
        return AllMouths.FirstOrDefault(mouth => mouth.ID == ID);
    }

    public Personality GetPersonality(string ID)
    {
        return AllPersonalities.FirstOrDefault(personality => personality.ID == ID);
    }

    public Trainer GetTrainer(string ID)
    {
        return AllTrainers.FirstOrDefault(trainer => trainer.ID == ID);
    }

    public CharacterClass GetCharacterClass(string ID)
    {
        return AllCharacterClasses.FirstOrDefault(characterClass => characterClass.ID == ID);
    }

    public MoodChange GetMoodChange(string ID)
    {
        return AllMoodChanges.FirstOrDefault(mood => mood.ID == ID);
    }

    public RelationShipChange GetRelationShipChange(string ID)
    {
        return AllRelationShipChanges.FirstOrDefault(relChange => relChange.ID == ID);
    }

    /// <summary>
    /// Returns a fresh list so callers can add or remove entries without changing the asset's own
    /// list; the title objects themselves are shared.
    /// </summary>
    public List<AdventurerTitle> GetAllAdventurerTitles()
    {
        List<AdventurerTitle> titles = new List<AdventurerTitle>();
        titles.AddRange(AdventurerTitles);

        return titles;
    }

    public AdventurerTitle GetAdventurerTitle(string ID)
    {
        return AdventurerTitles.FirstOrDefault(title => title.ID == ID);
    }

    /// <summary>
    /// Matches on GetID() rather than on an ID field.
    /// </summary>
    public Character GetCustomCharacter(string ID)
    {
        return AllCustomCharacters.FirstOrDefault(charac => charac.GetID() == ID);
    }
}
