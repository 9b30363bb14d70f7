/*
 * Shows a character's equipped active and passive skills as pooled skill line rows, or their
 * talent tree instead, with one button switching between the two views. LoadSkills fills the rows,
 * grows each pool from a prefab when needed, hides the surplus and links the rows as controller
 * navigation neighbours in a five-column grid. Init must run before SetCharacter. SetCharacter and
 * UpdateUI rebuild both the talent tree and the rows, while UPDATE_LANGUAGE events only relabel
 * the toggle button.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewSO : MonoBehaviour, IListener
{
    public UnityEngine.Localization.LocalizedString ShowSkillTreeGameTextKey;
    public UnityEngine.Localization.LocalizedString ShowAllSkillsGameTextKey;
    public GameText.GameTextStruct ShowSkillTreeGameText;
    public GameText.GameTextStruct ShowAllSkillsGameText;

    public TextMeshProUGUI ToggleButtonText;

    public GameObject ActiveSkillsGroup;
    public GameObject PassiveSkillsGroup;

    public TalentTree TalentTree;
    public Character Character;

    public Toggle ShowSubSkillsToggle;
    public GameObject SkillLinePrefab;

    public List<SkillLineUI> LearnedSkills;
    public Transform LearnedSkillsTransform;
    public List<SkillLineUI> AllSkills;
    public Transform AllSkillsTransform;
    public MessageBox MessageBox;

    private TextManager TextManager;
    private EventManager EventManager;
    private GlobalSoundManager GlobalSoundManager;

    public ControllerInputWindow ActiveSkillsControllerInputWindow;
    public ControllerScrollviewSupport ActiveSkillsControllerScrollviewSupport;

    public ControllerInputWindow PassiveSkillsControllerInputWindow;
    public ControllerScrollviewSupport PassiveSkillsControllerScrollviewSupport;

    public OrganizeSkillWindow OrganizeSkillWindow;

    public void Init(EventManager eventManager, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
        EventManager = eventManager;
        TextManager = textManager;
        // The initial label is the ShowSkillTree text, the same one ToggleBetweenSOANDST sets when
        // the talent tree is hidden.
        ToggleButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ShowSkillTreeGameTextKey, ShowSkillTreeGameText);
        EventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);

        // Rows that already exist in the pools get their controller setup here.
        foreach (SkillLineUI skillLine in LearnedSkills) {
            skillLine.ControllerInit();
        }
        foreach (SkillLineUI skillLine in AllSkills) {
            skillLine.ControllerInit();
        }

        if (OrganizeSkillWindow != null) {
            OrganizeSkillWindow.Init(textManager, globalSoundManager, eventManager);
        }
    }

    public void OrganiseSkills() {
        if (OrganizeSkillWindow != null) {
            OrganizeSkillWindow.InitWindow(Character);
        }
    }

    public void SetCharacter(Character character)
    {
        Character = character;
        // The talent tree is rebuilt before the rows, whichever view is visible.
        TalentTree.Init(Character, TextManager);
        LoadSkills();
    }

    public void ToggleBetweenSOANDST()
    {
        GlobalSoundManager.PlayButtonClickedSound();
        // Branches on the talent tree's activeSelf, and the list groups are shown exactly when the
        // tree is hidden. The label uses the ShowSkillTree text while the tree is hidden and the
        // ShowAllSkills text while it is shown. handleEvent applies the same rule on a language
        // change.
        if (TalentTree.gameObject.activeSelf)
        {
            TalentTree.gameObject.SetActive(false);
            ActiveSkillsGroup.SetActive(true);
            PassiveSkillsGroup.SetActive(true);
            ToggleButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ShowSkillTreeGameTextKey, ShowSkillTreeGameText);
        }
        else
        {
            TalentTree.gameObject.SetActive(true);
            ActiveSkillsGroup.SetActive(false);
            PassiveSkillsGroup.SetActive(false);
            ToggleButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ShowAllSkillsGameTextKey, ShowAllSkillsGameText);
        }
    }

    private void UpdateUI()
    {
        LoadSkills();
        TalentTree.Init(Character, TextManager);
    }

    public void PublicUpdateUI()
    {
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }
    public void OnShowSubSkillsToggle(bool value)
    {
        GlobalSoundManager.PlayButtonClickedSound();
        // LoadSkills reads ShowSubSkillsToggle.isOn directly, so the toggle's current state
        // decides whether sub-skills are listed.
        LoadSkills();
    }
    public void LoadSkills()
    {
        // The sub-skill toggle applies only to active skills; the passive query is not given it.
        List<ActiveSkill> characterSkills = Character.GetAllEquippedActiveSkills(true, ShowSubSkillsToggle.isOn);

        List<PassiveSkill> allSkills = Character.GetAllEquippedPassiveSkills(true);

        // Rows are pooled: existing LearnedSkills entries are reused, and a row is instantiated
        // from SkillLinePrefab only when the skill count exceeds the pool. With 3 pooled rows and
        // 5 skills, rows 3 and 4 are created and added.
        for (int i = 0; i < characterSkills.Count; i++)
        {
            SkillLineUI skillLine = null;
            if (i < LearnedSkills.Count)
            {
                skillLine = LearnedSkills[i];
                LearnedSkills[i].SetSkill(characterSkills[i], Character, TextManager);
                LearnedSkills[i].gameObject.SetActive(true);
            }
            else
            {
                skillLine = Instantiate(SkillLinePrefab, LearnedSkillsTransform).GetComponent<SkillLineUI>();
                skillLine.SetSkill(characterSkills[i], Character, TextManager);
                LearnedSkills.Add(skillLine);
                // New rows are registered with the controller input window and the scroll support,
                // so controller navigation and scrolling include them.
                ActiveSkillsControllerInputWindow.AddControllerSelectable(skillLine.ControllerSelectable);
                ActiveSkillsControllerScrollviewSupport.AddControllerSelectable(skillLine.ControllerSelectable);
            }
            // Rows form a five-column grid for controller navigation. Each row links left to the
            // previous one, and from index 5 on, up to the row five before it. For example, row 7
            // gets left neighbour 6 and top neighbour 2, and those rows get the reverse links.
            if (skillLine != null && i > 0) {
                skillLine.ControllerSelectable.LeftNeighbor = LearnedSkills[i - 1].ControllerSelectable;
                LearnedSkills[i - 1].ControllerSelectable.RightNeighbor = skillLine.ControllerSelectable;
                if (i > 4) {
                    skillLine.ControllerSelectable.TopNeighbor = LearnedSkills[i - 5].ControllerSelectable;
                    LearnedSkills[i - 5].ControllerSelectable.BottomNeighbor = skillLine.ControllerSelectable;
                }
            }
        }
        // Surplus rows are hidden, not destroyed, so the pool only grows.
        for (int i = characterSkills.Count; i < LearnedSkills.Count; i++)
        {
            LearnedSkills[i].gameObject.SetActive(false);
        }

        // Passive skills follow the same pooling and navigation pattern, using AllSkills and the
        // passive controller windows.
        for (int i = 0; i < allSkills.Count; i++)
        {
            SkillLineUI skillLine = null;
            if (i < AllSkills.Count)
            {
                skillLine = AllSkills[i];
                AllSkills[i].SetSkill(allSkills[i], Character, TextManager);
                AllSkills[i].gameObject.SetActive(true);
            }
            else
            {
                skillLine = Instantiate(SkillLinePrefab, AllSkillsTransform).GetComponent<SkillLineUI>();
                skillLine.SetSkill(allSkills[i], Character, TextManager);
                AllSkills.Add(skillLine);
                PassiveSkillsControllerInputWindow.AddControllerSelectable(skillLine.ControllerSelectable);
                PassiveSkillsControllerScrollviewSupport.AddControllerSelectable(skillLine.ControllerSelectable);
            }
            if (skillLine != null && i > 0) {
                skillLine.ControllerSelectable.LeftNeighbor = AllSkills[i - 1].ControllerSelectable;
                AllSkills[i - 1].ControllerSelectable.RightNeighbor = skillLine.ControllerSelectable;
                if (i > 4) {
                    skillLine.ControllerSelectable.TopNeighbor = AllSkills[i - 5].ControllerSelectable;
                    AllSkills[i - 5].ControllerSelectable.BottomNeighbor = skillLine.ControllerSelectable;
                }
            }
        }
        for (int i = allSkills.Count; i < AllSkills.Count; i++)
        {
            AllSkills[i].gameObject.SetActive(false);
        }
    }
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Only the toggle label depends on the language here, and the null check covers a missing
        // label.
        if (eventType == Event.EventTypes.UPDATE_LANGUAGE && ToggleButtonText != null)
        {
            if (!TalentTree.gameObject.activeSelf)
            {
                ToggleButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ShowSkillTreeGameTextKey, ShowSkillTreeGameText);
            }
            else
            {
                ToggleButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ShowAllSkillsGameTextKey, ShowAllSkillsGameText);
            }
        }
    }
}
