/*
 * Fills a party's summary panel with its name, leader, average rank and running statistics. The
 * panel slides in each time it is enabled, and setParty is called before it is shown.
 */
using UnityEngine;
using UnityEngine.Localization;
using TMPro;
public class PartyInformationUI : MonoBehaviour
{
    public LocalizedString NoLeaderTextKey;
    public GameText.GameTextStruct NoLeaderText;
    public RectTransform RectTransform;
    public CanvasGroup CanvasGroup;
    public TextMeshProUGUI PartyName;
    public TextMeshProUGUI AverageRankDescription;
    public TextMeshProUGUI Leader, MembersCount, DaysSinceCreation, QuestsCleared, QuestsFailed, GoldEarned, EnemiesKilled, StrongestEnemySlain, MembersLost, PartySynergy;
    public GameObject LeaderObject;
    /// <summary>
    /// The panel is reset to transparent and moved to y = 100 before BlendInWindow, so every enable
    /// starts the animation from the same place.
    /// </summary>
    private void OnEnable()
    {
        CanvasGroup.alpha = 0;
        RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, 100);
        UtilityClass.BlendInWindow(CanvasGroup, RectTransform, 0);
    }

    public void setParty(AdventurerParty party,TextManager textManager, Database database)
    {
        PartyName.text = party.Name;
        // The leader row is optional and is shown only when the database's LeaderUpgrade flag is
        // set.
        if(LeaderObject != null)
        {
            LeaderObject.SetActive(database.LeaderUpgrade);
        }

        if(party.Leader != null)
        {
            Leader.text = party.Leader.GetName(textManager);
        }else
        {
            Leader.text = UtilityClass.GetLocalizedStringTextWithVariables(NoLeaderTextKey, NoLeaderText);
        }
        // Integer average of member levels, truncated. Levels 3, 4 and 4 sum to 11, and 11 / 3
        // gives 3. With no members it stays 0 instead of dividing by zero.
        int avRank = 0;
        foreach (var item in party.Members)
        {
            avRank += item.GetLevel();
        }
    
        if(party.Members.Count > 0)
        {
            avRank = avRank / party.Members.Count;
        }

        AverageRankDescription.text = textManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(avRank));
        MembersCount.text = party.Members.Count.ToString();
        DaysSinceCreation.text = party.Age.ToString();
        QuestsCleared.text = party.QuestsCleared.ToString();
        QuestsFailed.text = party.QuestsFailed.ToString();
        GoldEarned.text = party.GoldsEarned.ToString();
        EnemiesKilled.text = party.EnemiesKilled.ToString();
        // The "#.##" format prints at most two decimals and drops trailing zeros, so 12.50 shows
        // as "12.5%".
        PartySynergy.text = party.GetPartySynergy(UtilityClass.GetDatabaseInstance()).ToString("#.##") + "%";
        if(party.StrongestFoeSlain != null)
        {
            StrongestEnemySlain.text = party.StrongestFoeSlain.GetName(textManager);
        }else
        {
            StrongestEnemySlain.text = "-";
        }
        MembersLost.text = party.LostMembers.ToString();

    }

}
