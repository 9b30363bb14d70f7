using Febucci.UI.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// Base for spontaneous character actions; subclasses decide when the action is possible and what
/// it does.
/// </summary>
public abstract class OutAction : BaseScriptableObject
{
    [SerializeField] protected GameText.GameTextStruct ActionName;
    public bool HeroicAction; //To differentiate the actions that are considered unjust to be able to obfuscate when performed on self
    public enum Severities
    {
        MINOR,
        MAJOR
    }
    public Severities Severity; //Severity of the out action
    public List<LocalizedString> GenericLinesKey; //The generic texts that can be used, inspector readable, takes prio over GenericLines
    public List<GameText.GameTextStruct> GenericLines; //The generic texts that can be used
    public bool NotRepeatable; //For actions that have been performed already (Friend, Rival,...)

    [SerializeField] private List<BattleCharacter> CurrentTargets = new List<BattleCharacter>(); //The current targets

    //Personality specific lines
    public List<PersonalityLines> PersonalitySpecificLines = new List<PersonalityLines>(); //personality specific lines
    public struct PersonalityLines
    {
        public Personality.PersonalityTypes PersonalityType;
        public List<GameText.GameTextStruct> SpecificLines; //The personality specific texts that can be used
        public List<LocalizedString> SpecificLinesKey; //The personality specific texts that can be used
    }

    //Which type of target can this outaction be used on
    public enum OutActionTargetTypes
    {
        USE_ON_NEMESIS,
        USE_ON_RIVAL_OR_LESS,
        USE_ON_LOVER,
        USE_ON_FRIEND_OR_MORE,
        USE_ON_OATHSWORN_OR_MORE,
        USE_ON_ALLY,
        USE_ON_ENEMY,
        USE_ON_SELF,
        USE_ON_ALL_ALLY,
    }
    public OutActionTargetTypes OutActionTargetType;


    // Abstract functions
    public abstract void ExecuteAction(BattleCharacter battleCharacter);

    public abstract bool ActionPossible(BattleCharacter battleCharacter);

    /// <summary>
    /// Personality lines replace the generic lists only when non-empty; both the key list and the
    /// text list must hold at least one entry or indexing throws.
    /// </summary>
    public string GetRandomSpeechLine(Personality.PersonalityTypes personalityType, TextManager textManager, BattleCharacter battleCharacter)
    {
        List<LocalizedString> genericLinesKey = GenericLinesKey;
        List<GameText.GameTextStruct> genericLines = GenericLines;
        //Get possible personality lines
        PersonalityLines possiblePersonaliteLine = PersonalitySpecificLines.FirstOrDefault(persLine => persLine.PersonalityType == personalityType);
        if (possiblePersonaliteLine.SpecificLinesKey != null && possiblePersonaliteLine.SpecificLinesKey.Count > 0)
        {
            genericLinesKey = possiblePersonaliteLine.SpecificLinesKey;
        }
        if (possiblePersonaliteLine.SpecificLines != null && possiblePersonaliteLine.SpecificLines.Count > 0)
        {
            genericLines = possiblePersonaliteLine.SpecificLines;
        }
        // Random.Range with int bounds excludes the upper bound, so a count of 3 picks index 0, 1
        // or 2.
        return UtilityClass.GetLocalizedStringTextWithVariables(genericLinesKey[UnityEngine.Random.Range(0, genericLinesKey.Count)], genericLines[UnityEngine.Random.Range(0, genericLines.Count)]);
    }

    public List<VariableReplacer> GetVariableReplacers(BattleCharacter battleCharacter)
    {
        return null;
    }

    /// <summary>
    /// Targets are cached; once filled they are returned unchanged on later calls, so
    /// ActionPossible and ExecuteAction see the same random pick.
    /// </summary>
    public List<BattleCharacter> GetTargetsByRelationship(BattleCharacter battleCharacter)
    {
        // Relationship target types (nemesis, lover, friend and so on) add nothing here, leaving
        // the list empty.
        if (CurrentTargets.Count == 0)
        {
            BattleManagerV2 battleManagerV2 = battleCharacter.BattleManager;
            BaseCharacter baseCharacter = battleCharacter.GetBaseCharacter();
            switch (OutActionTargetType)
            {
                case OutActionTargetTypes.USE_ON_SELF:
                    CurrentTargets.Add(battleCharacter);

                    break;
                case OutActionTargetTypes.USE_ON_ALL_ALLY:
                    CurrentTargets.AddRange(battleManagerV2.GetAllies(battleCharacter));
                    break;
                case OutActionTargetTypes.USE_ON_ALLY:
                    // An empty ally list makes Range(0, 0) return 0 and the indexer throw.
                    CurrentTargets.Add(battleManagerV2.GetAllies(battleCharacter)[UnityEngine.Random.Range(0, battleManagerV2.GetAllies(battleCharacter).Count)]);
                    break;
                case OutActionTargetTypes.USE_ON_ENEMY:
                    CurrentTargets.Add(battleManagerV2.GetEnemies(battleCharacter)[UnityEngine.Random.Range(0, battleManagerV2.GetEnemies(battleCharacter).Count)]);
                    break;
                default:
                    break;
            }
        }


        return CurrentTargets;
    }


}
