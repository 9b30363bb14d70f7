/*
 * Pages through result text and, on the last page, damages or restores health and morale for every
 * popup target. With no text at all, this happens on the first call. It then refreshes the quest
 * map UI and shows the adventurers panel with a localized outcome line. Later calls move to
 * NextEvent when one is set, otherwise they close the popup.
 */
using UnityEngine;
public class DecisionHealthMoraleResult : EventDecisionResult
{
    public int HealthAmount;
    public float RelativeHealthAmount;
    public int HealthVariance;
    public int MoraleAmount;
    public int MoraleVariance;
    public bool Restore;
    public override void HandleNextPage()
    {

        // The second condition lets a result with no text still apply its effect once. For
        // example, with 0 pages, call 1 applies the effects and sets NextIndex to 1, and call 2
        // falls through to the follow event or close.
        if (NextIndex < ResultText.Count || NextIndex == 0)
        {
            if (NextIndex < ResultText.Count)
            {
                EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            }
            if (NextIndex == ResultText.Count - 1 || ResultText.Count == 0)
            {

                foreach (Character character in EventPopup.GetTargets())
                {
                    // Health is the flat amount plus a fraction of getHitpoints(), scaled by a
                    // random percentage. For example, 10 + 0.1×50 = 15 with variance 20 rolls an
                    // integer in 80..119 (the int Range excludes the top), giving 12 to 18 after
                    // rounding.
                    int healthAmount = Mathf.RoundToInt((HealthAmount + RelativeHealthAmount * character.getHitpoints()) * UnityEngine.Random.Range(100 - HealthVariance, 100 + HealthVariance) / 100f);
                    int moraleAmount = Mathf.RoundToInt(MoraleAmount * UnityEngine.Random.Range(100 - MoraleVariance, 100 + MoraleVariance) / 100f);

                    if (!Restore)
                    {

                        // Losses are capped at one below getHitpoints() and one below
                        // GetMaxMorale().
                        if (healthAmount >= character.getHitpoints())
                        {
                            healthAmount = character.getHitpoints() - 1;
                        }

                        character.DamageCharacter(healthAmount);

                        if (moraleAmount >= character.GetMaxMorale())
                        {
                            moraleAmount = character.GetMaxMorale() - 1;
                        }

                        character.ReduceMorale(moraleAmount);
                    }
                    else
                    {
                        character.HealCharacter(healthAmount, character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
                        character.IncreaseMorale(moraleAmount);
                    }

                }

				EventPopup.QuestMapManager.UpdateUI();

                string outcomeTextKey;
                if (Restore)
                {
                    outcomeTextKey = "HEALTHMORALERESTORE_EVENT_RESULT";
                }
                else
                {
                    outcomeTextKey = "HEALTHMORALEDAMAGE_EVENT_RESULT";
                }
                string description = EventPopup.TextManager.GetTextByID(outcomeTextKey, null);

                EventPopup.SetAdventurersPanel(description, null, null, EventPopup.GetTargets(), this);

            }
            NextIndex++;
        }
        else if (NextEvent != null)
        {

            EventPopup.SetFollowEvent(NextEvent, EventPopup.CurrentEventHandler, EventPopup.TextManager, EventPopup.GetActors(), EventPopup.GetCurrentEventTile());
        }
        else
        {
            NextIndex++;
            EventPopup.CloseEventPopup(PreserveEventTile);
        }
    }
}
