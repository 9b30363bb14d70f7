/*
 * A trap outcome shown over several pages that damages each character who failed the preceding
 * skill check. HandleResult shows the first result page and records the failures from the skill
 * check window. HandleNextPage walks the remaining pages, then applies damage and shows the hurt
 * adventurers, and closes the popup on the call after that. NextIndex tracks which of these stages
 * comes next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New TrapFailureResult", menuName = "WorldEvent/TrapFailureResult")]
public class TrapFailureResult : EventDecisionResult
{
    public int Damage;
    private List<DiceUI> DiceResults = new List<DiceUI>();
    private List<Character> FailedCharacters = new List<Character>();

    public override void HandleResult()
    {
        // Cleared so failures from an earlier run of this result are not damaged again.
        FailedCharacters.Clear();
        EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[0], ResultText[0],GetCustomVariableReplacers()),this);
        NextIndex = 1;
        foreach(Character character in EventPopup.SkillCheckWindowUI.Characters)
        {
            if (!EventPopup.SkillCheckWindowUI.GetSingleResult(character))
            {
                FailedCharacters.Add(character);
            }
        }
    }

    public override void HandleNextPage()
    {
        if (NextIndex < ResultText.Count)
        {
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex += 1;
        }
        else
        {
            if(NextIndex == ResultText.Count)
            {
                foreach(Character character in FailedCharacters)
                {
                    int damage = Damage;
                    // Damage is capped so the trap never kills: with Damage 5 and 3 hit points,
                    // the character takes 2 and keeps 1.
                    if (Damage >= character.getCurrentHitpoints())
                    {
                        damage = character.getCurrentHitpoints() - 1;
                    }
                    character.DamageCharacter(damage);
                }
                EventPopup.QuestMapManager.UpdateUI();
                VariableReplacer damageReplacer = new VariableReplacer("#DAMAGE", Damage.ToString());
                var eventResultText = EventPopup.TextManager.GetTextByID("DAMAGE_EVENT_RESULT", new List<VariableReplacer>() { damageReplacer });
                EventPopup.SetAdventurersPanel(eventResultText,null,null,FailedCharacters, this);
                NextIndex++;
            }
            else
            {
                NextIndex += 1;
                EventPopup.CloseEventPopup(PreserveEventTile);
            }            
        }
    }
}
