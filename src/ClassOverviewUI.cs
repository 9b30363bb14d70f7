/*
 * Fills a class summary panel with the class's description, weapon and armor type, one row per
 * bonus skill and one row per bonus camping action. The rows come from fixed lists. Entries beyond
 * a list's size are not shown, and rows without an entry are hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class ClassOverviewUI : MonoBehaviour
{
    public TextMeshProUGUI ClassDescription;
    public ArmorTypeUI ArmorTypeUI;
    public WeaponTypeUI WeaponTypeUI;
    public List<SkillLineUI> SkillGroupUIs;
    public List<CampingActionSimpleUI> CampingActionSimpleUIs;
    TextManager TextManager;


    public void Init(CharacterClass characterClass){
        // Fetched through a ref argument before any text is built, since every setter below needs
        // it.
        UtilityClass.FindTextManager(ref TextManager);
        ClassDescription.text = characterClass.GetClassDescription(TextManager);
        WeaponTypeUI.SetWeapon(characterClass.WeaponType, TextManager);
        ArmorTypeUI.SetArmor(characterClass.ArmorType, TextManager);
        int i = 0;
        foreach(BaseSkill baseSkill in characterClass.BonusSkills){
            // With more bonus skills than rows, the extra skills are skipped. i still counts them,
            // so the hiding loop below then hides nothing.
            if(i < SkillGroupUIs.Count){
                SkillGroupUIs[i].SetSkill(baseSkill, null, TextManager);
                SkillGroupUIs[i].gameObject.SetActive(true);
            }
            i += 1;
        }
        if(i < SkillGroupUIs.Count){
            for(int j = i; j < SkillGroupUIs.Count; j++){
                // hide the rest
                SkillGroupUIs[j].gameObject.SetActive(false);
            }
        }

        // Walks the rows rather than the actions, so each row is either filled or hidden.
        for(int i1 = 0; i1 < CampingActionSimpleUIs.Count; i1++){
            CampingActionSimpleUI action = CampingActionSimpleUIs[i1];
            if(i1 < characterClass.BonusCampingActions.Count){
                action.gameObject.SetActive(true);
                action.SetCampingAction(characterClass.BonusCampingActions[i1], TextManager);
            }else{
                // hide the unused ones
                action.gameObject.SetActive(false);
            }
        }
    }
}
