/*
 * Abstract base for report assets, holding localized title and description texts, a day stamp,
 * read and important flags, and the save contract each report type fills in. Only ID, TimeStamp
 * and Read are written to save data. On load, the image, texts and Important flag are copied back
 * from the database's report with the same ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Serialization;

public abstract class Report : BaseScriptableObject, IInfoObject, ISavable
{
    [SerializeField] private GameText ReportTitle;
    [SerializeField] private GameText ReportDescription;
    
    public int TimeStamp;
    public Sprite ReportImage;
    public bool Read;
    public bool Important;

    public abstract ReportTypes GetReportType();

    public abstract SaveDataType SaveData();

    public abstract void LoadData(SaveDataType saveDataType, Database globalDatabase);

    public abstract void LoadReferences(SaveDataType saveDataType, Database globalDatabase);

    public enum ReportTypes
    {
        SIMPLE,
        RELATIONSHIP_REPORT,
        RELATIONSHIP_CHANGE,
        EVENT_REPORT,
        ASSIGNMENT_REPORT
    }
    
    /// <summary>
    /// Text is resolved for the TextManager's current language, with optional replacers filling in
    /// variables.
    /// </summary>
    public virtual string GetReportDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        return ReportDescription.GetText(textManager.CurrentLanguage, variableReplacers);
    }
    
    public virtual string GetTitleDescription(TextManager textManager, List<VariableReplacer> variableReplacers = null)
    {
        return ReportTitle.GetText(textManager.CurrentLanguage, variableReplacers);
    }
    
    public SaveDataType SaveReportData(SaveDataReport saveDataReport)
    {
        saveDataReport.TimeStamp = TimeStamp;
        saveDataReport.ID = ID;
        saveDataReport.Read = Read;
        return saveDataReport;
    }
    
    /// <summary>
    /// If the database has no report with the saved ID, the image, title, description and Important
    /// keep whatever this instance already had.
    /// </summary>
    public void LoadReportData(SaveDataReport saveDataReport, Database globalDatabase)
    {
        TimeStamp = saveDataReport.TimeStamp;
        ID = saveDataReport.ID;
        Read = saveDataReport.Read;

        var baseReport = globalDatabase.GetReport(ID);
        if (baseReport != null)
        {
            ReportImage = baseReport.ReportImage;
            ReportTitle = baseReport.ReportTitle;
            ReportDescription = baseReport.ReportDescription;
            Important = baseReport.Important;
        }
    }

    /// <summary>
    /// Returns a clone made by Instantiate, so callers change a copy rather than this asset.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
    

    

    [System.Serializable]
    public abstract class SaveDataReport : SaveDataType
    {
        public string ID;
        public int TimeStamp;
        public bool Read;
    }
}
