/*
 * Shows the guild's reputation rank as text and fills a bar with the progress toward the next
 * rank. Init must run before UpdateUI.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ReputationMeterUI : MonoBehaviour
{
    Database Database;
    TextManager TextManager;
    public Image ReputationBar;
    public TextMeshProUGUI ReputationText;
    public void Init(TextManager textManager, Database database)
    {
        TextManager = textManager;
        Database = database;
    }
    public void UpdateUI()
    {        
        UtilityClass.ReputationRanks rep = UtilityClass.GetReputationRank(Database.Reputation);
        ReputationText.text = TextManager.GetReputationDescription(rep);
        if (rep != UtilityClass.ReputationRanks.EXALTED)
        {
            // With a threshold of 100 for the current rank, 300 for the next and reputation 150,
            // curr is 50, diff is 200 and the fill is 0.25. rep + 1 is taken as the next rank in
            // enum order. EXALTED skips this and shows a full bar.
            int curr = Database.Reputation - UtilityClass.GetNecessaryReputationPointsForRank(rep);
            int diff = UtilityClass.GetNecessaryReputationPointsForRank(rep + 1) - UtilityClass.GetNecessaryReputationPointsForRank(rep);
            ReputationBar.fillAmount = (float)curr / (float)diff;
            return;
        }
        ReputationBar.fillAmount = 1f;
    }
}
