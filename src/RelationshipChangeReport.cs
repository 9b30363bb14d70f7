/*
 * Defines a report asset describing how the relationship between two characters moved from
 * OldStage to the relationship's current stage. GetReportDescription picks one transition text
 * from the old and current stage. GetOutcomeDescription puts a colored stage name into an outcome
 * sentence, and GetTitleDescription fills in both character names. Only the relationship ID and
 * OldStage are saved; LoadData copies every text from the database report with the same ID, and
 * LoadReferences resolves the relationship from its ID. Because the current stage is read from the
 * live relationship, the texts reflect that relationship's stage when they are built.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

[CreateAssetMenu(fileName = "New RelationshipChangeReport", menuName = "Reports/RelationshipChangeReport")]
public class RelationshipChangeReport : Report
{
    /// <summary>
    /// Its current RelationStage is the "new" stage in every text; after a load it is set only by
    /// LoadReferences.
    /// </summary>
    public RelationShip RelationShip;

    /// <summary>
    /// Stage before the change; paired with RelationShip.RelationStage to pick the transition text
    /// and the outcome color.
    /// </summary>
    public RelationShip.RelationStages OldStage;


    /// <summary>
    /// One text per stage pair, named by old stage then new stage; GetReportDescription reads only
    /// the pairs it has a case for.
    /// </summary>
    public GameText NemesisToRivalText;
    public GameText NemesisToAquaintanceText;
    public GameText NemesisToFriendText;
    public GameText NemesisToOathswornText;
    public GameText NemesisToLoverText;

    public GameText RivalToNemesisText;
    public GameText RivalToAquaintanceText;
    public GameText RivalToFriendText;
    public GameText RivalToOathswornText;
    public GameText RivalToLoverText;

    public GameText AquaintanceToNemesisText;
    public GameText AquaintanceToRivalText;
    public GameText AquaintanceToFriendText;
    public GameText AquaintanceToOathswornText;
    public GameText AquaintanceToLoverText;


    public GameText FriendToNemesisText;
    public GameText FriendToRivalText;
    public GameText FriendToAquaintanceText;
    public GameText FriendToOathswornText;
    public GameText FriendToLoverText;

    public GameText OathswornToNemesisText;
    public GameText OathswornToRivalText;
    public GameText OathswornAquaintanceText;
    public GameText OathswornToFriendText;
    public GameText OathswornToLoverText;


    public GameText LoverToNemesisText;
    public GameText LoverToRivalText;
    public GameText LoverToAquaintanceText;

    /// <summary>
    /// Each key is passed to UtilityClass.GetLocalizedStringTextWithVariables together with the
    /// matching GameTextStruct below.
    /// </summary>
    public UnityEngine.Localization.LocalizedString OutcomeDescriptionKey;
    public UnityEngine.Localization.LocalizedString AquaintancesStageTextKey;
    public UnityEngine.Localization.LocalizedString FriendsStageTextKey;
    public UnityEngine.Localization.LocalizedString OathswornsStageTextKey;
    public UnityEngine.Localization.LocalizedString LoversStageTextKey;
    public UnityEngine.Localization.LocalizedString RivalsStageTextKey;
    public UnityEngine.Localization.LocalizedString NemesisStageTextKey;

    public GameText.GameTextStruct OutcomeDescription;
    public GameText.GameTextStruct AquaintancesStageText;
    public GameText.GameTextStruct FriendsStageText;
    public GameText.GameTextStruct OathswornsStageText;
    public GameText.GameTextStruct LoversStageText;
    public GameText.GameTextStruct RivalsStageText;
    public GameText.GameTextStruct NemesisStageText;

    /// <summary>
    /// Builds the outcome sentence by turning the current stage's name into #STAGE, wrapped in
    /// color tags chosen by whether the move from OldStage counts as positive.
    /// </summary>
    public string GetOutcomeDescription(TextManager textManager)
    {
        List<VariableReplacer> variableReplacers = new List<VariableReplacer>();

        // Starts empty, so a stage with no case still produces a #STAGE replacer, just with empty
        // text.
        VariableReplacer variableReplacer = new VariableReplacer("#STAGE", "");

        switch (RelationShip.RelationStage)
        {
            case RelationShip.RelationStages.AQUAINTANCE:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(AquaintancesStageTextKey, AquaintancesStageText));
                break;
            case RelationShip.RelationStages.FRIEND:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(FriendsStageTextKey, FriendsStageText));
                break;
            case RelationShip.RelationStages.LOVER:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(LoversStageTextKey, LoversStageText));
                break;
            case RelationShip.RelationStages.NEMESIS:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(NemesisStageTextKey, NemesisStageText));
                break;
            case RelationShip.RelationStages.RIVAL:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(RivalsStageTextKey, RivalsStageText));
                break;
            case RelationShip.RelationStages.OATHSWORN:
                variableReplacer = new VariableReplacer("#STAGE", UtilityClass.GetLocalizedStringTextWithVariables(OathswornsStageTextKey, OathswornsStageText));
                break;
        }

        // Coloring is applied after the switch, so every branch, including the empty default, is
        // colored the same way; RelationShip.PositiveRelationshipChange decides the direction from
        // the old and new stage.
        variableReplacer.Replacer = UtilityClass.AddColorTags(variableReplacer.Replacer, RelationShip.PositiveRelationshipChange(OldStage, RelationShip.RelationStage), false);
        variableReplacers.Add(variableReplacer);

        return UtilityClass.GetLocalizedStringTextWithVariables(OutcomeDescriptionKey, OutcomeDescription, variableReplacers);
    }

    public override ReportTypes GetReportType()
    {
        return ReportTypes.RELATIONSHIP_CHANGE;
    }

    /// <summary>
    /// The title template receives a new list holding only #CHARACTER1 and #CHARACTER2 with both
    /// characters' names; replacers passed in by the caller are not forwarded.
    /// </summary>
    public override string GetTitleDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        List<VariableReplacer> variableReplacers1 = new List<VariableReplacer>();
        variableReplacers1.Add(new VariableReplacer("#CHARACTER1", RelationShip.RelatedCharacter1.GetName(textManager)));
        variableReplacers1.Add(new VariableReplacer("#CHARACTER2", RelationShip.RelatedCharacter2.GetName(textManager)));

        return base.GetTitleDescription(textManager, variableReplacers1);
    }

    /// <summary>
    /// Chooses one transition text by OldStage, then by current stage, and fills #CHARACTER1,
    /// #CHARACTER2 and #SIBLINGS. Pairs with no case, such as equal stages, return an empty string.
    /// </summary>
    public override string GetReportDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        string description = "";

        // The parameter is overwritten with a new list, so replacers supplied by the caller are
        // not used.
        variableReplacers = new List<VariableReplacer>();

        VariableReplacer char1Variable = new VariableReplacer("#CHARACTER1", RelationShip.RelatedCharacter1.GetName(textManager));
        VariableReplacer char2Variable = new VariableReplacer("#CHARACTER2", RelationShip.RelatedCharacter2.GetName(textManager));


        variableReplacers.Add(char1Variable);
        variableReplacers.Add(char2Variable);

        string siblingsText;

        // #SIBLINGS depends on gender: two MALE characters give BROTHERS, two FEMALE give SISTERS,
        // and any other combination gives the mixed text.
        if (RelationShip.RelatedCharacter1.Gender == Character.Genders.MALE && RelationShip.RelatedCharacter2.Gender == Character.Genders.MALE)
        {
            siblingsText = textManager.GetTextByID("BROTHERS");
        }
        else if (RelationShip.RelatedCharacter1.Gender == Character.Genders.FEMALE && RelationShip.RelatedCharacter2.Gender == Character.Genders.FEMALE)
        {
            siblingsText = textManager.GetTextByID("SISTERS");
        }
        else
        {
            siblingsText = textManager.GetTextByID("SISTERS&BROTHERS");
        }

        variableReplacers.Add(new VariableReplacer("#SIBLINGS", siblingsText));


        // Example: OldStage RIVAL with current stage FRIEND selects RivalToFriendText, filled with
        // all three replacers.
        switch (OldStage)
        {
            case RelationShip.RelationStages.AQUAINTANCE:
                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.FRIEND:
                        description = AquaintanceToFriendText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        description = AquaintanceToLoverText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.NEMESIS:
                        description = AquaintanceToNemesisText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.OATHSWORN:
                        description = AquaintanceToOathswornText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.RIVAL:
                        description = AquaintanceToRivalText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }

                break;
            case RelationShip.RelationStages.FRIEND:
                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.AQUAINTANCE:
                        description = FriendToAquaintanceText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        description = FriendToLoverText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.NEMESIS:
                        description = FriendToNemesisText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.OATHSWORN:
                        description = FriendToOathswornText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.RIVAL:
                        description = FriendToRivalText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }
                break;
            case RelationShip.RelationStages.OATHSWORN:
                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.FRIEND:
                        description = OathswornToFriendText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        description = OathswornToLoverText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.NEMESIS:
                        description = OathswornToNemesisText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.AQUAINTANCE:
                        description = OathswornAquaintanceText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.RIVAL:
                        description = OathswornToRivalText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }

                break;
            // From LOVER, only AQUAINTANCE, NEMESIS and RIVAL have a case; a new stage of FRIEND
            // or OATHSWORN leaves the description empty.
            case RelationShip.RelationStages.LOVER:
                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.AQUAINTANCE:
                        description = LoverToAquaintanceText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.NEMESIS:
                        description = LoverToNemesisText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.RIVAL:
                        description = LoverToRivalText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }
                break;
            case RelationShip.RelationStages.RIVAL:
                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.FRIEND:
                        description = RivalToFriendText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        description = RivalToLoverText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.NEMESIS:
                        description = RivalToNemesisText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.OATHSWORN:
                        description = RivalToOathswornText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.AQUAINTANCE:
                        description = RivalToAquaintanceText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }

                break;
            case RelationShip.RelationStages.NEMESIS:

                switch (RelationShip.RelationStage)
                {
                    case RelationShip.RelationStages.FRIEND:
                        description = NemesisToFriendText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.LOVER:
                        description = NemesisToLoverText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.AQUAINTANCE:
                        description = NemesisToAquaintanceText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.OATHSWORN:
                        description = NemesisToOathswornText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                    case RelationShip.RelationStages.RIVAL:
                        description = NemesisToRivalText.GetText(textManager.CurrentLanguage, variableReplacers);
                        break;
                }

                break;
        }

        return description;
    }

    //SAVE SYSTEM
    [System.Serializable]
    public class SaveDataRelationshipChangeReport : SaveDataReport
    {
        /// <summary>
        /// Only the relationship's ID and the old stage are stored; the texts come from the
        /// database template on load, and the relationship object comes from LoadReferences.
        /// </summary>
        public string RelationShip;
        public RelationShip.RelationStages OldStage;

        /// <summary>
        /// Creates a blank report by type name and fills it through LoadData; RelationShip stays
        /// unset until LoadReferences runs with the same data.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            var relationShipChangeReport = CreateInstance("RelationshipChangeReport") as RelationshipChangeReport;

            relationShipChangeReport.LoadData(this, globalDatabase);

            return relationShipChangeReport;
        }
    }

    /// <summary>
    /// Returns null when there is no relationship, so no save entry is produced; otherwise it
    /// stores the ID and OldStage, and SaveReportData adds the base report fields.
    /// </summary>
    public override SaveDataType SaveData()
    {
        if (RelationShip == null)
        {
            return null;
        }

        SaveDataRelationshipChangeReport saver = new SaveDataRelationshipChangeReport
        {
            RelationShip = RelationShip.ID,
            OldStage = OldStage,
        };

        return SaveReportData(saver);
    }
    /// <summary>
    /// Restores the base fields and OldStage, then copies every text field from the database report
    /// with the same ID, because none of the texts are stored in the save; if no such report
    /// exists, the texts keep the values this instance was created with.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        var data = (saveDataType as SaveDataRelationshipChangeReport);

        LoadReportData(data, globalDatabase);

        OldStage = data.OldStage;

        var report = globalDatabase.GetReport(ID);

        if (report != null)
        {
            var data2 = (report as RelationshipChangeReport);

            NemesisToRivalText = data2.NemesisToRivalText;
            NemesisToAquaintanceText = data2.NemesisToAquaintanceText;
            NemesisToFriendText = data2.NemesisToFriendText;
            NemesisToOathswornText = data2.NemesisToOathswornText;
            NemesisToLoverText = data2.NemesisToLoverText;

            RivalToNemesisText = data2.RivalToNemesisText;
            RivalToAquaintanceText = data2.RivalToAquaintanceText;
            RivalToFriendText = data2.RivalToFriendText;
            RivalToOathswornText = data2.RivalToOathswornText;
            RivalToLoverText = data2.RivalToLoverText;

            AquaintanceToNemesisText = data2.AquaintanceToNemesisText;
            AquaintanceToRivalText = data2.AquaintanceToRivalText;
            AquaintanceToFriendText = data2.AquaintanceToFriendText;
            AquaintanceToOathswornText = data2.AquaintanceToOathswornText;
            AquaintanceToLoverText = data2.AquaintanceToLoverText;

            FriendToNemesisText = data2.FriendToNemesisText;
            FriendToRivalText = data2.FriendToRivalText;
            FriendToAquaintanceText = data2.FriendToAquaintanceText;
            FriendToOathswornText = data2.FriendToOathswornText;
            FriendToLoverText = data2.FriendToLoverText;


            OathswornToNemesisText = data2.OathswornToNemesisText;
            OathswornToRivalText = data2.OathswornToRivalText;
            OathswornAquaintanceText = data2.OathswornAquaintanceText;
            OathswornToFriendText = data2.OathswornToFriendText;
            OathswornToLoverText = data2.OathswornToLoverText;

            FriendsStageTextKey = data2.FriendsStageTextKey;
            AquaintancesStageTextKey = data2.AquaintancesStageTextKey;
            OathswornsStageTextKey = data2.OathswornsStageTextKey;
            RivalsStageTextKey = data2.RivalsStageTextKey;
            NemesisStageTextKey = data2.NemesisStageTextKey;
            LoversStageTextKey = data2.LoversStageTextKey;
            OutcomeDescriptionKey = data2.OutcomeDescriptionKey;

            LoverToNemesisText = data2.LoverToNemesisText;
            LoverToRivalText = data2.LoverToRivalText;
            LoverToAquaintanceText = data2.LoverToAquaintanceText;
            FriendsStageText = data2.FriendsStageText;
            AquaintancesStageText = data2.AquaintancesStageText;
            OathswornsStageText = data2.OathswornsStageText;
            RivalsStageText = data2.RivalsStageText;
            NemesisStageText = data2.NemesisStageText;
            LoversStageText = data2.LoversStageText;
            OutcomeDescription = data2.OutcomeDescription;
        }
    }

    /// <summary>
    /// Looks the saved relationship ID up in the database; LoadData does not do this, so the
    /// relationship is resolved only in this pass.
    /// </summary>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        var data = (saveDataType as SaveDataRelationshipChangeReport);

        RelationShip = globalDatabase.GetRelationShip(data.RelationShip);
    }
}
