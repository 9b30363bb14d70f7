/*
 * Shows one BattleCharacter in a panel: name, portrait, health bar and text, status effect lines,
 * combat stats and, for non-heroes, a skill list. setCharacter binds the character and fills
 * everything. updateUI later refreshes bars, status lines and stats without touching the name,
 * portrait or skills. Status lines come from a pool that grows as needed and hides unused entries.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterInfoPanelUI : MonoBehaviour
{
    public TextMeshProUGUI Name;
    public TextMeshProUGUI HealthText;
    public Image HealthBar;
    public PortraitUI Portrait;
    public BattleCharacter BattleCharacter;

    public GameObject StatusVerticalGroup;
    public GameObject StatusLine;
    /// <summary>
    /// Pooled status lines; the list only grows, and extra entries are hidden instead of destroyed.
    /// </summary>
    public List<StatusLineUI> statusLineUIs =  new List<StatusLineUI>();

    public TextMeshProUGUI Accuracy;
    public TextMeshProUGUI Crit;
    public TextMeshProUGUI Dodge;
    public TextMeshProUGUI Block;
    public TextMeshProUGUI Speed;
    public TextMeshProUGUI Morale;

    private TextManager TextManager;
    public List<SkillLineUI> SkillLineUIs;

    public void updateBars()
    {
        if (BattleCharacter != null)
        {
            // A character at 0 or fewer hitpoints gets an empty bar; otherwise, for example, 30 of
            // 120 gives 0.25. The float cast avoids integer division.
            if (BattleCharacter.GetCurrentHitPoints() > 0)
            {
                HealthBar.fillAmount = BattleCharacter.GetCurrentHitPoints() / (float) BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
            } else {
                HealthBar.fillAmount = 0;
            }
            HealthText.text = BattleCharacter.GetCurrentHitPoints().ToString() + "/" + BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
        }
    }

    public void UpdateStatusLines()
    {
        int counter = 0;
        if(BattleCharacter != null)
        {
            foreach (StatusEffect statusEffect in BattleCharacter.GetStatusEffects())
            {
                if (counter < statusLineUIs.Count)
                {
                    statusLineUIs[counter].gameObject.SetActive(true);
                    statusLineUIs[counter].setStatusEffect(statusEffect);
                }
                else
                {
                    GameObject newStatusLine = Instantiate(StatusLine, StatusVerticalGroup.transform);
                    StatusLineUI newStatusLineComponent = newStatusLine.GetComponent<StatusLineUI>();
                    newStatusLineComponent.setStatusEffect(statusEffect);
                    statusLineUIs.Add(newStatusLineComponent);
                }
                counter++;
            }

            if (counter < statusLineUIs.Count)
            {
                for (int i = counter; i < statusLineUIs.Count; i++)
                {
                    statusLineUIs[i].gameObject.SetActive(false);
                }
            }
        }
    }


    public void setCharacter(BattleCharacter battleCharacter)
    {
        // TextManager is filled through the ref before it is used for the name and portrait.
        UtilityClass.FindTextManager(ref TextManager);

        BattleCharacter = battleCharacter;
        
        Name.text = battleCharacter.GetBaseCharacter().GetName(TextManager);

        updateBars();

        Portrait.setBaseCharacter(battleCharacter.GetBaseCharacter(), TextManager);

        UpdateStatusLines();

        Accuracy.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.ACCURACY).ToString();
        Crit.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.CRITCHANCE).ToString();
        Dodge.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DODGE).ToString();
        Block.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK).ToString();
        Speed.text = battleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SPEED).ToString();

        // Skill lines are filled only for non-heroes and only when the list is assigned. The
        // counter is 1-based, so line n shows skill n-1. Lines beyond the skill count are hidden,
        // and skills beyond the line count are not shown.
        if(!battleCharacter.IsCharacterHero() && SkillLineUIs != null)
        {
            int counter = 0;
            foreach (SkillLineUI skillLineUI in SkillLineUIs)
            {
                counter++;
                if(counter <= battleCharacter.GetBaseCharacter().GetAllSkills().Count)
                {
                    skillLineUI.gameObject.SetActive(true);
                    skillLineUI.SetSkill(battleCharacter.GetBaseCharacter().GetAllSkills()[counter - 1], battleCharacter.GetBaseCharacter(), TextManager);
                }
                else
                {
                    skillLineUI.gameObject.SetActive(false);
                }
                
            }
        }
    }

    /// <summary>
    /// Does nothing until setCharacter has bound a character.
    /// </summary>
    public void updateUI()
    {
        if (BattleCharacter != null)
        {
            updateBars();
            UpdateStatusLines();
            Accuracy.text = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.ACCURACY).ToString();
            Crit.text = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.CRITCHANCE).ToString();
            Dodge.text = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.DODGE).ToString();
            Block.text = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.BLOCK).ToString();
            Speed.text = BattleCharacter.GetCurrentBattleStat(UtilityClass.BattleStats.SPEED).ToString();
        }
    }
}
