/*
 * A report asset that carries a list of relationship changes and saves and restores them alongside
 * the base report fields. Saving converts each change to its save form. Loading runs in two
 * passes: LoadData rebuilds the change objects, then LoadReferences resolves their references by
 * list position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "New RelationshipsReport", menuName = "Reports/RelationshipsReport")]
public class RelationshipReport : Report
{
    
    public List<RelationShipChange> RelationShipChanges = new List<RelationShipChange>();

    public override ReportTypes GetReportType()
    {
        return ReportTypes.RELATIONSHIP_REPORT;
    }

    public override SaveDataType SaveData()
    {
        var saveSaveDataRelationshipReport = new SaveDataRelationshipReport();

        foreach (var relationShipChange in RelationShipChanges)
        {
            saveSaveDataRelationshipReport.RelationShipChanges.Add(relationShipChange.SaveData() as RelationShipChange.SaveDataRelationShipChange);
        }
        
        return SaveReportData(saveSaveDataRelationshipReport);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        // A save object of another type leaves saveData null, and the loop then throws. Loaded
        // changes are appended to the existing list, and the base fields are restored last.
        var saveData = saveDataType as SaveDataRelationshipReport;

        foreach (var relationShipChange in saveData.RelationShipChanges)
        {
            RelationShipChanges.Add(relationShipChange.GetLoadedData(globalDatabase) as RelationShipChange);   
        }
        
        base.LoadReportData(saveData, globalDatabase);
    }

    public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        var saveData = saveDataType as SaveDataRelationshipReport;

        // Saved entries and loaded changes are paired by index; saved entries beyond the loaded
        // count are skipped.
        int i = 0;
        foreach (var RelationShipChange in saveData.RelationShipChanges)
        {
            if (i < RelationShipChanges.Count)
            {
                RelationShipChanges[i].LoadReferences(RelationShipChange,globalDatabase);
                i++;
            }
        }
    }
    
    [Serializable]
    public class SaveDataRelationshipReport : SaveDataReport
    {
        public List<RelationShipChange.SaveDataRelationShipChange> RelationShipChanges = new List<RelationShipChange.SaveDataRelationShipChange>();
            
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            // Creates the report by type name and fills it through LoadData; LoadReferences still
            // has to be called separately with the same save object.
            RelationshipReport relationshipReport = ScriptableObject.CreateInstance("RelationshipReport") as RelationshipReport;
            relationshipReport.LoadData(this, globalDatabase);
            return relationshipReport;
        }
    }
}
