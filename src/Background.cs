/*
 * Defines a character background asset with a localized description, the personalities it allows,
 * traits it grants or excludes, talent attributes and a gender state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Background", menuName = "Templates/CharacterBackground")]
public class Background : ScriptableObject
{
    [SerializeField] public LocalizedString BackgroundDescriptionKey;

    [SerializeField] public GameText.GameTextStruct BackgroundDescription;

    [SerializeField] public List<Personality> PossiblePersonalities;

    public List<Trait> Traits = new List<Trait>();
    public List<Trait> ExcludedTraits = new List<Trait>();
    public List<UtilityClass.Attributes> Talents = new List<UtilityClass.Attributes>();

    [SerializeField] public Hair.HairGenderStates GenderState;


}
