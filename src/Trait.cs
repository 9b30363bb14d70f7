/*
 * Character trait definition with a localized name, description, effects, relations to other
 * traits and commentary lines for each speech situation. GetDescription and GetEffectDescription
 * build display text, and the latter joins each effect's description with rich-text colors chosen
 * by its kind. Copies with an empty Icon fall back to the database entry with the same ID, both in
 * GetNewInstance and when GetIcon fills the icon lazily.
 */
using static GameText;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New Trait", menuName = "Character/Traits")]
public class Trait : BaseScriptableObject
{
    public GameTextStruct Name;
    public LocalizedString NameKey;
    public List<TraitEffect> Effects = new List<TraitEffect>();
    public List<Trait> IncompatibleTraits = new List<Trait>();
    public List<Trait> LikedTraits = new List<Trait>();
    public List<Trait> DislikedTraits = new List<Trait>();
    public float Weight;
    public int TraitCustomizeCost;
    [SerializeField] protected Sprite Icon;
    public FaceExtra FaceExtra;
    [SerializeField] public GameTextStruct Description;
    public LocalizedString DescriptionKey;
    public StatusEffect RelatedStatusEffect;
    public List<Personality.CommentaryLineStruct> CommentaryLines;

    public string GetPureDescriptionString()
    {
        return Description.Text;
    }
    /// <summary>
    /// Without a character, the name is the text manager's generic adventurer string and the
    /// pronouns use the female set. Pronoun replacers and #CHARACTER1 are applied, and a newline is
    /// appended.
    /// </summary>
    public string GetDescription(TextManager textManager,Character character)
    {
        string charactername = textManager.Adventurer.GetLocalizedString();
        Character.Genders charactergender = Character.Genders.FEMALE;

        if(character != null)
        {
            charactername = character.GetName(textManager);
            charactergender = character.Gender;
        }

        List<VariableReplacer> variables = textManager.GetPronounReplacers(charactergender);
        variables.Add(new VariableReplacer("#CHARACTER1", charactername));
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionKey, Description,variables) + "\n";
    }

    /// <summary>
    /// Descriptions are separated by newlines. Negative effects are wrapped in a light red color
    /// tag, positive ones in green, and neutral ones are left plain. No battle character is passed
    /// to the effects, and an empty Effects list gives an empty string.
    /// </summary>
    public string GetEffectDescription(TextManager textManager, Character character)
    {
        string effectDescription = "";

        foreach (TraitEffect traitEffect in Effects)
        {
            if (effectDescription != "")
            {
                effectDescription = effectDescription + "\n";
            }
            if (traitEffect.TraitEffectKind == TraitEffect.TraitEffectKinds.NEGATIVE)
            {
                effectDescription = effectDescription + "<color=" + UtilityClass.LIGHTRED_HEX_COLOR + ">" + traitEffect.GetDescription(textManager, character,null) + "</color>";
            }
            else if (traitEffect.TraitEffectKind == TraitEffect.TraitEffectKinds.POSITIVE)
            {
                effectDescription = effectDescription + "<color=green>" + traitEffect.GetDescription(textManager, character,null) + "</color>";
            }
            else
            {
                effectDescription = effectDescription + traitEffect.GetDescription(textManager, character,null);
            }
        }
        return effectDescription;
    }

    private void OnValidate()
    {
        if (Icon == null)
        {
            Debug.LogWarning(name + " has no Sprite", this);
        }
        foreach (Personality.CommentaryLineStruct commentaryLine in CommentaryLines)
        {
            if (commentaryLine.LinesKey == null || commentaryLine.LinesKey.Count == 0)
            {
                Debug.LogError(name + ": Text missing", this);
            }
        }
    }

    /// <summary>
    /// An instance with no icon is copied from the database entry with the same ID rather than from
    /// itself.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        if(Icon == null)
        {
            return Instantiate(UtilityClass.GetDatabaseInstance().GetTrait(ID));
        }
        else
        {
            return Instantiate(this);
        }
    }

    /// <summary>
    /// Uses the first commentary entry for the situation; if none matches, the default struct has a
    /// null LinesKey and an empty list is returned. Lines is read at the same index as LinesKey, so
    /// the two lists must line up.
    /// </summary>
    public List<string> GetLines(Personality.SpeechSitutations speechSitutation, TextManager textManager,List<VariableReplacer> variableReplacers)
    {
        List<string> lines = new List<string>();

        Personality.CommentaryLineStruct commentaryLineStruct = CommentaryLines.FirstOrDefault((Personality.CommentaryLineStruct comment) => comment.SpeechSitutation == speechSitutation);

        if (commentaryLineStruct.LinesKey != null)
        {
            int i = 0;

            foreach (LocalizedString localizedString in commentaryLineStruct.LinesKey)
            {
                lines.Add(UtilityClass.GetLocalizedStringTextWithVariables(localizedString, commentaryLineStruct.Lines[i], variableReplacers));
                i++;
            }
        }

        return lines;
    }

    public Sprite GetIcon()
    {
        if(Icon == null)
        {
            // The icon is cached on this instance, so the database lookup happens only once.
            Icon = UtilityClass.GetDatabaseInstance().GetTrait(ID).Icon;
        }

        return Icon;
    }
}
