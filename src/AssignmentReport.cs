/*
 * Report entry for a finished assignment that wraps its AssignmentState. SetAssignment stores the
 * state and marks the report important when the assignment is set to report immediately. The title
 * fills #TITLE with the assignment's localized name. Saving nests the state's own save data inside
 * SaveDataAssignmentReport. Loading runs in two passes: LoadData rebuilds the report and its
 * state, then LoadReferences lets the state resolve its links against the database.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New AssignmentReport", menuName = "Reports/AssignmentReport")]
public class AssignmentReport : Report
{
    public Assignment.AssignmentState AssignmentState;

    /// <summary>
    /// Builds its own replacer list holding only #TITLE and passes that list to the base
    /// implementation.
    /// </summary>
    public override string GetTitleDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        List<VariableReplacer> variableReplacers1 = new List<VariableReplacer>();
        variableReplacers1.Add(new VariableReplacer("#TITLE", UtilityClass.GetLocalizedStringTextWithVariables(AssignmentState.Assignment.NameLocalizedString, AssignmentState.Assignment.NameText)));
        return base.GetTitleDescription(textManager, variableReplacers1);
    }

    public void SetAssignment(Assignment.AssignmentState assignmentState)
    {
        AssignmentState = assignmentState;
        Important = assignmentState.Assignment.ReportImmediately;
    }

    public override ReportTypes GetReportType()
    {
        return ReportTypes.ASSIGNMENT_REPORT;
    }

    #region LoadingSaving
    [System.Serializable]
    public class SaveDataAssignmentReport : SaveDataReport
    {
        public Assignment.AssignmentState.SaveDataAssignmentState AssignmentState;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // The report is created by class name through CreateInstance and then filled from this
            // save data.
            AssignmentReport AssignmentReport = ScriptableObject.CreateInstance("AssignmentReport") as AssignmentReport;
            AssignmentReport.LoadData(this, globalDatabase);
            return AssignmentReport;
        }
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {

        SaveDataAssignmentReport SaveData = saveDataType as SaveDataAssignmentReport;

        // Base report fields are restored before the nested assignment state is rebuilt.
        LoadReportData(SaveData, globalDatabase);

        AssignmentState = SaveData.AssignmentState.GetLoadedData(globalDatabase) as Assignment.AssignmentState;
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataAssignmentReport SaveData = saveDataType as SaveDataAssignmentReport;
        // Relies on AssignmentState created in LoadData, so this pass must run after it.
        AssignmentState.LoadReferences(SaveData.AssignmentState, globalDatabase);

    }

    public override SaveDataType SaveData()
    {
        SaveDataAssignmentReport SaveData = new SaveDataAssignmentReport();

        // Nests the state's save data here before SaveReportData adds the shared report fields and
        // returns the result.
        SaveData.AssignmentState = AssignmentState.SaveData() as Assignment.AssignmentState.SaveDataAssignmentState;

        return SaveReportData(SaveData);
    }
    #endregion
}
