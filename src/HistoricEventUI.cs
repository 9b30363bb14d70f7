/*
 * Displays one historic event: SetHistoricEvent stores the event and calls UpdateUI, which writes
 * the day label with the timestamp and the event's description.
 */
using TMPro;
using UnityEngine;

public class HistoricEventUI : MonoBehaviour
{
	public TextMeshProUGUI TimestampText;
	public TextMeshProUGUI EventText;
	public GameText DayText;

	public HistoricEvent HistoricEvent;

	public void SetHistoricEvent(HistoricEvent historicEvent)
    {
		HistoricEvent = historicEvent;

		UpdateUI();
	}

	public void UpdateUI()
    {
        TimestampText.text = DayText.Text + " " + HistoricEvent.Timestamp + ":";

        EventText.text = HistoricEvent.GetDescription();
	}
}
