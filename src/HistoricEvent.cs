/// <summary>
/// Records one historic event as a type plus an integer Timestamp. GetDescription returns fixed
/// text for FOUNDING and an empty string for any other type, and subclasses may override it.
/// SaveData and LoadData copy only those two fields through the nested SaveDataHistoricEvent. Its
/// GetLoadedData builds a new event and fills it. LoadReferences has nothing to restore.
/// </summary>
public class HistoricEvent : ISavable 
{
    public enum HistoricEventTypes
    {
        FOUNDING
    }

    public HistoricEventTypes HistoricEventType;
    public int Timestamp;
    public virtual string GetDescription()
    {
        string description = "";

        if(HistoricEventType == HistoricEventTypes.FOUNDING)
        {
            description = "Party was founded";
        }

        return description;
    }

    public SaveDataType SaveData()
    {
        return new SaveDataHistoricEvent() { HistoricEventType = HistoricEventType, Timestamp = Timestamp };
    }

    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataHistoricEvent saveDataHistoricEvent = saveDataType as SaveDataHistoricEvent;
        HistoricEventType = saveDataHistoricEvent.HistoricEventType;
        Timestamp = saveDataHistoricEvent.Timestamp;
    }

    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {}

    [System.Serializable]
    public class SaveDataHistoricEvent : SaveDataType
    {
        public HistoricEventTypes HistoricEventType;
        public int Timestamp;

        public override ISavable GetLoadedData(Database globalDatabase)
        {
            HistoricEvent historicEvent = new HistoricEvent();
            historicEvent.LoadData(this, globalDatabase);
            return historicEvent;
        }
    }
}
