/*
 * Runs the tavern recruitment window. It lists the currently available recruits in a reusable pool
 * of RecruitmentLineUI rows, shows the recruited count against the adventurer limit, and drives
 * the scouting flow. The window is registered as the handler of its OptimizedGridlayout, supplying
 * the item count and the items for a given range, and of its ControllerInputWindow, which forwards
 * controller buttons. Scouting moves through class selection, appearance and customization, and
 * only the final acceptance spends gold and adds the character. Init wires up the sub-windows,
 * class templates and row controllers that InitWindow relies on.
 */
using MyBox;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;

public class RecruitmentWindowUI : MonoBehaviour, ChangeAppearanceWindowUI.IChangeAppearanceWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public List<RecruitmentLineUI> RecruitmentLineUIs = new List<RecruitmentLineUI>();
    private List<int> LTDescrsIDs = new List<int>();
    public Transform RecruitsContent;
    public GameObject RecruitmentLineObject;
    public GameObject ClassSelectionObject;
    public AudioClip UISoundOpenClassSelection;
    public AudioClip UISoundOpenChangeAppearanceWindow;
    public OptimizedGridlayout OptimizedGridlayout;

    public List<ClassTemplateUI> ClassTemplateUIs;
    public HubManager HubManager;
    public Tavern Tavern;
    public RecruitOverview RecruitOverview;
    public TextManager TextManager;
    public LocalizedString AdventurerLimitGameTextKey;
    public GameText.GameTextStruct AdventurerLimitGameText;
    public TextMeshProUGUI AdventurerLimitText;
    public CharacterCustomizeWindow CharacterCustomizeWindow;
    public ChangeAppearanceWindowUI ChangeAppearanceWindowUI;
    public GeneralButtonUI ScoutButton;
    public TextMeshProUGUI ScoutButtonText;
    public TextMeshProUGUI ControllerScoutButtonText;
    public LocalizedString ScoutGameTextKey;
    public GameText.GameTextStruct ScoutGameText;
    public ControllerPrompt ScoutControllerPrompt;
    private Coroutine Coroutine;

    /// <summary>
    /// Holds the character built during scouting across the class, appearance and customization
    /// steps; InitWindow clears it.
    /// </summary>
    Character ScoutCharacter;
    public void Init(TextManager textManager, Database database, GlobalSoundManager globalSoundManager)
    {
        TextManager = textManager;
        // Registering as the handler lets the grid layout call GetItemsSize and SetItems on this
        // window.
        OptimizedGridlayout.SetHandler(this);
        CharacterCustomizeWindow.Init(globalSoundManager, textManager, database, this);
        ChangeAppearanceWindowUI.Init(database, TextManager, this);


        foreach (ClassTemplateUI classTemplateUI in ClassTemplateUIs)
        {
            classTemplateUI.Init(this, TextManager);
        }

        foreach (RecruitmentLineUI lineUI in RecruitmentLineUIs)
        {
            lineUI.ControllerInit();
        }
        ControllerInputWindow.SetHandler(this);


        // The #COST placeholder takes the global ScoutCost, and the same text goes to both the
        // mouse button and its controller label.
        ControllerScoutButtonText.text = ScoutButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ScoutGameTextKey, ScoutGameText, new List<VariableReplacer>() { new VariableReplacer("#COST", GlobalVariableTable.GetInstance().ScoutCost.ToString()) });
    }

    public void InitWindow()
    {
        // Scouting is offered only when the current difficulty setting allows it.
        ScoutButton.gameObject.SetActive(HubManager.Database.CurrentDifficultySetting.AdventurerScouting);
        ScoutCharacter = null;
        UpdateUI();
        gameObject.SetActive(true);
    }

    public void PublicUpdateUI()
    {
        // Refreshes only while the window is open, then has the controller window run its
        // selectable check against the refreshed rows.
        if (gameObject.activeSelf)
        {
            UpdateUI();
            ControllerInputWindow.CheckDisableControllerSelectable();
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    protected void UpdateUI()
    {
        // #AMOUNT is the recruited count and #LIMIT the adventurer limit, for example 3 and 8.
        AdventurerLimitText.text = UtilityClass.GetLocalizedStringTextWithVariables(AdventurerLimitGameTextKey, AdventurerLimitGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", HubManager.Database.GetRecruitedCharacters().Count.ToString()), new VariableReplacer("#LIMIT", HubManager.Database.AdventurerLimit.ToString()) });


        // Re-initializes the grid layout, then refreshes the scout button, whose state depends on
        // gold and the recruited count.
        OptimizedGridlayout.Init();
        UpdateScoutButton();
    }

    IEnumerator LoadRecruits(bool initial)
    {
        int recruitCount = 0;
        if (recruitCount < RecruitmentLineUIs.Count)
        {
            for (int otherRecruitCount = recruitCount; otherRecruitCount < RecruitmentLineUIs.Count; otherRecruitCount++)
            {
                RecruitmentLineUIs[otherRecruitCount].gameObject.SetActive(false);
            }
        }
        foreach (Character character in HubManager.Database.CurrentlyAvailableRecruits)
        {
            if (recruitCount < RecruitmentLineUIs.Count)
            {
                RecruitmentLineUIs[recruitCount].gameObject.SetActive(true);
                RecruitmentLineUIs[recruitCount].SetCharacter(character, HubManager, RecruitOverview, this, TextManager);
            }
            else
            {
                RecruitmentLineUI newRecruitmentLine = Instantiate(RecruitmentLineObject, RecruitsContent).GetComponent<RecruitmentLineUI>();
                newRecruitmentLine.SetCharacter(character, HubManager, RecruitOverview, this, TextManager);
                RecruitmentLineUIs.Add(newRecruitmentLine);
            }
            if (initial)
            {
                RecruitmentLineUIs[recruitCount].gameObject.transform.localScale = Vector3.zero;
                LTDescrsIDs.Add(LeanTween.scale(RecruitmentLineUIs[recruitCount].gameObject, Vector3.one, 0.5f).uniqueId);
                yield return new WaitForSeconds(0.1f);
            }
            recruitCount++;
        }

    }

    public void ScoutAdventurer()
    {
        // Resets the customization points to the global total before each scout, so every scout
        // starts from the same amount.
        CharacterCustomizeWindow.TotalPoints = GlobalVariableTable.GetInstance().TotalCustomizationPoints;
        HubManager.GlobalSoundManager.PlayEffectSound(UISoundOpenClassSelection);
        ClassSelectionObject.SetActive(true);
    }

    public void OnSelectClassTemplate(ClassTemplateUI classTemplateUI)
    {
        ClassSelectionObject.SetActive(false);
        // Draws a random character from the chosen template and passes it into the appearance
        // step.
        ScoutCharacter = classTemplateUI.CharacterTemplate.GetRandomCharacter(HubManager.Database, HubManager.TextManager);
        ChangeAppearanceWindowUI.InitWindow(ScoutCharacter);
        HubManager.GlobalSoundManager.PlayEffectSound(UISoundOpenChangeAppearanceWindow);
    }

    public void CloseClassSelectionObject()
    {
        ClassSelectionObject.SetActive(false);
    }

    public void OnAcceptChangeAppearance()
    {
        CharacterCustomizeWindow.InitWindow(ScoutCharacter);
    }

    public void OnAcceptCharacterCustomizeWindow()
    {
        // Gold is removed only here, at the end of the flow, so backing out of earlier steps costs
        // nothing. The button is refreshed afterwards because gold and the recruited count have
        // both changed.
        HubManager.RemoveGold(GlobalVariableTable.GetInstance().ScoutCost);
        HubManager.Database.RecruitCharacter(ScoutCharacter);
        HubManager.HubEffectScreenUI.TriggerCharacterUnlocked(ScoutCharacter, TextManager);
        UpdateScoutButton();
    }

    public void UpdateScoutButton()
    {
        // Needs enough gold and a free slot. With a cost of 100, 100 gold is enough and 99 is not,
        // and a full roster disables the button whatever the gold.
        ScoutButton.Button.interactable = HubManager.GetGold() >= GlobalVariableTable.GetInstance().ScoutCost && HubManager.Database.GetRecruitedCharacters().Count < HubManager.Database.AdventurerLimit;
        ScoutControllerPrompt.UpdateUI();
    }

    public void OnReturnCharacterCustomizeWindow()
    {
        // Going back from customization reopens the appearance step with the same scouted
        // character.
        ChangeAppearanceWindowUI.InitWindow(ScoutCharacter);
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return HubManager.Database.CurrentlyAvailableRecruits.Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        // Each pooled row i shows recruit lowerIndex + i. With 3 rows, 6 recruits and lowerIndex
        // 4, rows 0 and 1 show recruits 4 and 5, and row 2 is hidden.
        for (int index = 0; index < RecruitmentLineUIs.Count; index++)
        {
            if (lowerIndex + index < HubManager.Database.CurrentlyAvailableRecruits.Count)
            {
                RecruitmentLineUIs[index].gameObject.SetActive(true);
                RecruitmentLineUIs[index].SetCharacter(HubManager.Database.CurrentlyAvailableRecruits[lowerIndex + index], HubManager, RecruitOverview, this, TextManager);
            }
            else
            {
                RecruitmentLineUIs[index].gameObject.SetActive(false);
            }
        }
    }

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
        // The east button leaves the location through Tavern.
        Tavern.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
        // Both checks are needed: visibility comes from the difficulty setting, and
        // interactability from gold and the adventurer limit.
        if (ScoutButton.Button.interactable && ScoutButton.gameObject.activeSelf)
        {
            ScoutAdventurer();
        }
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        // A negative row index maps to -1. Otherwise the row's character is looked up in the
        // recruit list, so with lowerIndex 4, row 1 returns 5. A character not in the list gives
        // -1 from IndexOf.
        if(index < 0)
        {
            return -1;
        }
        return HubManager.Database.CurrentlyAvailableRecruits.IndexOf(RecruitmentLineUIs[index].Character);
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {}

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {}

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {}

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {}

    public void OnMoveUp()
    {}
    
    public void OnMoveDown()
    {}

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {}
}
