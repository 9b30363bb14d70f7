/*
 * Registers for UPDATE_UI events in Init and forwards them to UpdateUI; PublicUpdateUI does the
 * same, but only while the GameObject is active. The serialized fields hold the offensive,
 * defensive, support and utility skill line groups, the focus point views and a skill selection
 * window.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdventurerOverviewSL : MonoBehaviour, ISkillSelectionHandler, IListener
{
    public Character Character;
    public Transform OffensiveGroup;

    public List<SkillLineUI> OffensiveSkillsUI;

    public Transform DefensiveGroup;
    public List<SkillLineUI> DefensiveSkillsUI;

    public Transform SupportGroup;
    public List<SkillLineUI> SupportSkillsUI;

    public Transform UtilityGroup;
    public List<SkillLineUI> UtilitySkillsUI;

    public List<FocusPointUI> FocusPointUIs;

    public SkillSelectionWindowUI SkillSelectionWindowUI;
    public TextManager TextManager;
    public GameObject SkillObject;

    public void Init(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
    }


    public void SetCharacter(Character character)
    {
    }

    private void UpdateUI()
    {
    }

    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    public void OpenSkillSelectionWindow(int i)
    {
    }

    public void RemoveSkill(BaseSkill skill)
    {
    }

    public void HandleSkillSelection(BaseSkill skill)
    {
    }

    /// <summary>
    /// Unlike PublicUpdateUI, the event path calls UpdateUI without checking whether the GameObject
    /// is active.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            UpdateUI();
        }
    }
}
