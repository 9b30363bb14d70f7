/*
 * Shows one slot in a character's learned-skill list: the skill line when a skill is given, or
 * else an optional locked marker. The tooltip gives the unlock level, filled into #LEVEL from
 * LevelLocked, only while the slot shows the locked marker and no skill.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Localization;

public class LearnedSkillsGroupUI : TooltipHandler {

    public LocalizedString UnlockedAtLevelTextKey;
    [HideInInspector] public GameText.GameTextStruct UnlockedAtLevelText;
    public SkillLineUI SkillLineUI;
    public GameObject LockedObject;
    private int LevelLocked;
    private TextManager TextManager;

    public void SetSkill(Character character, BaseSkill baseSkill, TextManager textManager, int count, bool passive) {
        DetermineLevelLocked(count, passive);
        TextManager = textManager;
        LockedObject.SetActive(false);
        if (baseSkill != null) {
            SkillLineUI.SetSkill(baseSkill, character, textManager);
            SkillLineUI.gameObject.SetActive(true);
        }
        else {
            SkillLineUI.gameObject.SetActive(false);
            // The locked marker appears only when LevelLocked is above the character's level. At
            // an equal level, the slot stays empty with no marker.
            if(LevelLocked > character.GetLevel()) {
                LockedObject.SetActive(true);
            }
        }
    }

    public void DetermineLevelLocked(int count, bool passive) {
    }

    public override void ShowTooltip() {
        if (!SkillLineUI.gameObject.activeInHierarchy && LockedObject.activeInHierarchy) {
            ToolTip.ShowSimpleTooltip(UnlockedAtLevelTextKey, UnlockedAtLevelText, TextManager, this, new List<VariableReplacer> { new VariableReplacer("#LEVEL", LevelLocked.ToString()) });
        }
    }

}
