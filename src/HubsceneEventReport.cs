/*
 * Wraps one hubscene event as a report, answering its title and description with the wrapped
 * event's own text. Saving nests the event's save record inside a report save record; loading runs
 * in two passes, LoadData rebuilding the event and LoadReferences then letting that event resolve
 * its links through the database.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

/// <summary>
/// A report class that contains all the content for an hub scene event
/// </summary>
public class HubsceneEventReport : Report
{
    /// <summary>
    /// the hubscene event this report is related to
    /// </summary>
    private HubsceneEvent HubsceneEvent;

    public override ReportTypes GetReportType()
    {
        // Every report of this class is typed EVENT_REPORT, whatever kind of event it holds.
        return ReportTypes.EVENT_REPORT;
    }

    //SaveDataHubsceneEventReport
    [System.Serializable]
    public class SaveDataHubsceneEventReport : Report.SaveDataReport
    {
        public HubsceneEvent.SaveDataHubsceneEvent HubsceneEvent;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            HubsceneEventReport savable = ScriptableObject.CreateInstance("HubsceneEventReport") as HubsceneEventReport;
            savable.LoadData(this, globalDatabase);

            return savable;
        }
    }

    public void SetEvent(HubsceneEvent hubsceneEvent)
    {
        this.HubsceneEvent = hubsceneEvent;
    }

    public HubsceneEvent GetHubsceneEvent()
    {
        return this.HubsceneEvent;
    }

    public override string GetReportDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        // The event must already be set by SetEvent or LoadData; variableReplacers is ignored
        // here.
        return this.HubsceneEvent.GetEventDescription(textManager);
    }

    public override string GetTitleDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        return this.HubsceneEvent.GetEventTitle(textManager);
    }

    public override SaveDataType SaveData()
    {
        SaveDataHubsceneEventReport dataReport = new SaveDataHubsceneEventReport();

        // If the event's save record is not a SaveDataHubsceneEvent, the cast leaves this field
        // null.
        dataReport.HubsceneEvent = (this.HubsceneEvent.SaveData() as HubsceneEvent.SaveDataHubsceneEvent);

        return SaveReportData(dataReport);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataHubsceneEventReport saveData = (saveDataType as SaveDataHubsceneEventReport);

        LoadReportData(saveData, globalDatabase);

        this.HubsceneEvent = saveData.HubsceneEvent.GetLoadedData(globalDatabase) as HubsceneEvent;
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataHubsceneEventReport saveData = (saveDataType as SaveDataHubsceneEventReport);
        // Uses the event instance LoadData created, so LoadData must run first on the same record.
        this.HubsceneEvent.LoadReferences(saveData.HubsceneEvent, globalDatabase);
    }

}
