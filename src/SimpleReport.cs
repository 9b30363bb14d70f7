using UnityEngine;


/// <summary>
/// This report only contains default report data, with nothing else
/// </summary>
[CreateAssetMenu(fileName = "New SimpleReport", menuName = "Reports/SimpleReport")]
public class SimpleReport : Report
{
    /// <summary>
    /// The SIMPLE type tells loading code that no extra fields follow the base report data.
    /// </summary>
    public override ReportTypes GetReportType()
    {
        return ReportTypes.SIMPLE;
    }

    /// <summary>
    /// Saves no additional data, uses the saveDataSimpleReport
    /// Will call SaveReportData() in the base class to get all the base data and put it into the saveData
    /// </summary>
    /// <returns></returns>
    public override SaveDataType SaveData()
    {
        // The empty subclass still matters: its GetLoadedData is what rebuilds a SimpleReport when
        // loading.
        SaveDataSimpleReport saveData = new SaveDataSimpleReport();
        return SaveReportData(saveData);
    }

    [System.Serializable]
    public class SaveDataSimpleReport : SaveDataReport
    {
        /// <summary>
        /// Builds a fresh SimpleReport asset instance and fills it from this save data.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            SimpleReport savable = CreateInstance("SimpleReport") as SimpleReport;
            savable.LoadData(this, globalDatabase);
            return savable;
        }
    }

    /// <summary>
    /// The cast gives null if a save of another report type is passed in.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        ///Cast the generic saveDataType into its more specfic type
        SaveDataSimpleReport saveData = saveDataType as SaveDataSimpleReport;

        ///This will handle all of the data within report
        LoadReportData(saveData, globalDatabase);
    }

    /// <summary>
    /// All of the report data has loaded, nothing else to do
    /// </summary>
    /// <param name="saveDataType"></param>
    /// <param name="globalDatabase"></param>
    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
    }
}
