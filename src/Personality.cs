/*
 * Defines a personality asset with a localized name, a type, personality traits and commentary
 * lines grouped by speech situation. GetLines picks the first group for the asked situation and
 * turns each localized key into text, filling in variables through the given replacers. Lines and
 * LinesKey in a group are parallel lists read by the same index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "New Personality", menuName = "Character/Personality")]
public class Personality : BaseScriptableObject
{
    public string TableTextEntry;

    [SerializeField] public LocalizedString NameKey;
    [SerializeField] public GameText.GameTextStruct Name;

    [SerializeField] public List<CommentaryLineStruct> CommentaryLines;

    [SerializeField] public PersonalityTypes PersonalityType;

    [SerializeField] public List<Trait> PersonalityTraits = new List<Trait>();

    public List<string> GetLines(SpeechSitutations speechSitutation, TextManager textManager, List<VariableReplacer> variableReplacers)
    {
        List<string> returnLines = new List<string>();

        // CommentaryLineStruct is a struct, so no match yields the default value with LinesKey
        // null, and the method returns an empty list.
        CommentaryLineStruct tempLine = CommentaryLines.FirstOrDefault(comment => comment.SpeechSitutation == speechSitutation);

        if(tempLine.LinesKey != null)
        {
            int i = 0;
            foreach(LocalizedString line in tempLine.LinesKey)
            {
                // Lines must hold at least as many entries as LinesKey, since both are read with
                // the same index.
                returnLines.Add(UtilityClass.GetLocalizedStringTextWithVariables(line, tempLine.Lines[i], variableReplacers));
                i++;
            }
        }

        return returnLines;
    }

    public void CheckSetTextLines()
    {

    }

    /// <summary>
    /// Returns a runtime clone so changes don't touch the asset.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    [System.Serializable]
    public struct CommentaryLineStruct
    {
        public SpeechSitutations SpeechSitutation;
        public List<GameText.GameTextStruct> Lines;
        public List<LocalizedString> LinesKey;
    }

    /// <summary>
    /// Situations that can select a commentary group in GetLines.
    /// </summary>
    public enum SpeechSitutations
    {
        CRITICAL_HIT,
        LOW_HEALTH,
        LOW_MORALE,
        NORMAL_ALLY_DEATH,
        RIVAL_ALLY_DEATH,
        FRIEND_ALLY_DEATH,
        LOVER_ALLY_DEATH,
        OATHSWORN_ALLY_DEATH,
        NEMESIS_ALLY_DEATH,
        DESPAIR,
        POSITIVE_BATTLE_RELATIONSHIP_EVENT_FRIEND,
        POSITIVE_BATTLE_RELATIONSHIP_EVENT_OATHSWORN,
        POSITIVE_BATTLE_RELATIONSHIP_EVENT_LOVER,
        NEGATIVE_BATTLE_RELATIONSHIP_EVENT_RIVAL,
        NEGATIVE_BATTLE_RELATIONSHIP_EVENT_NEMESIS,
        LOOT_BIGVALUE,
        LOW_VIGOR,
        TRAP_TRIGGERED,
        LOW_MORALE_QUESTMAP,
        AFTER_CAMPING,
        OBSTACLE_FAILED,
        FORCED_HEALING,
        DEATH_RESISTED,
        SKIP_TURN,
        BUY_DRINK,
        TRAINING,
        FLEE,
        CONFESSION,
        GREED_DISTRACTION,
        CHARMED
    }

    public enum PersonalityTypes
    {
        DEFAULT, KIND, CONFIDENT
    }
}
