/*
 * Runs the two-page report shown after a quest. The first page lists the quest rewards, auto-sells
 * qualifying loot into a gold total and reveals the rest of the loot. The second page hands
 * experience to each adventurer line. StartReport resets state, strips quest items and opens the
 * first page, whose fade-in ends by starting the StartShowingLoot coroutine; that coroutine
 * enables the first-page button, and OpenSecondPage then starts the experience distribution.
 * CanSkip and Skipped are shared by Update and the controller handlers, so a click or button press
 * can shorten the loot reveal or the experience animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Of the controller and filter callbacks, only the south and west buttons, filter changes and
/// auto-sort have behaviour here; the rest are empty.
/// </summary>
public class QuestReportUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, IItemFilterHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindow RewardControllerInputWindow;
    public ControllerInputWindow ValuablesControllerInputWindow;
    public ControllerInputWindow LootControllerInputWindow;
    public ControllerInputWindow FirstPageControllerInputWindow;
    public ControllerInputWindow SecondPageControllerInputWindow;

    public ControllerScrollviewSupport RewardScrollviewSupport;
    public ControllerScrollviewSupport ValuableScrollviewSupport;
    public ControllerScrollviewSupport LootScrollviewSupport;

    public ControllerPrompt FirstPagePrompt;
    public ControllerPrompt SecondPagePrompt;

    public GameObject FirstPageReport;
    public Transform RewardGroup;
    public GameObject RewardPrefab;
    /// <summary>
    /// Pooled reward rows: OpenFirstPage reuses existing rows, instantiates missing ones and only
    /// hides surplus rows, so this list never shrinks.
    /// </summary>
    public List<RewardUI> RewardUIs;
    public Transform SoldLootGroup;
    public GameObject SoldLootPrefab;
    public List<ItemUI> SoldItemUIs;
    /// <summary>
    /// Loot that was not auto-sold, rebuilt in OpenFirstPage; it is the source list for filtering
    /// and auto-sort.
    /// </summary>
    private List<ItemStack> RemainingLoot = new List<ItemStack>();
    public ItemFilterUI LootItemFilterUI;
    public Transform LootGroup;
    public GameObject LootPrefab;
    public List<ItemUI> ItemUIs;
    /// <summary>
    /// Holds the same list object passed to StartReport and edits it in place: collect-quest items
    /// and sold stacks are removed, and a gold stack may be appended.
    /// </summary>
    public List<ItemStack> Loots;
    private bool Success;
    public BaseItem GoldItem;

    public GameObject SecondPageReport;
    public List<QuestReportAdventurerLineUI> QuestReportAdventurerLineUIs;
    public List<Character> Characters;
    public BaseQuest Quest;
    public TextManager TextManager;
    public TMPro.TextMeshProUGUI ExperienceText;
    public GameObject ExperienceRewardCrossed;
    public TMPro.TextMeshProUGUI GoldText;

    private QuestMapManager QuestMapManager;

    public Button FirstPageButton;
    public Button SecondPageButton;
    /// <summary>
    /// Number of pooled sold rows filled for this report; StartShowingLoot reveals only these,
    /// because the pool may hold extra rows from earlier reports.
    /// </summary>
    private int SoldLootCount;
    /// <summary>
    /// Number of pooled loot rows filled for this report, read by StartShowingLoot for the same
    /// reason as SoldLootCount.
    /// </summary>
    private int RemainingLootCount;
    public CanvasGroup Window;
    /// <summary>
    /// CanSkip says whether input may skip the current animation; Skipped makes sure the skip is
    /// applied only once per phase.
    /// </summary>
    private bool CanSkip;
    private bool Skipped;
    /// <summary>
    /// Adventurer lines whose experience animation is still running; reaching zero unlocks the
    /// second-page button.
    /// </summary>
    private int DistributionsStarted;
    /// <summary>
    /// The entry point for the report. QuestMapManager is stored before OpenFirstPage because that
    /// method and the loot coroutine read it. Saving is disabled and a lock is added here; nothing
    /// in this class releases them.
    /// </summary>
    public void StartReport(List<Character> characters, List<ItemStack> loots, BaseQuest baseQuest, bool sucess, QuestMapManager questMapManager)
    {
        this.ControllerInputWindow.SetHandler(this);
        this.FirstPageControllerInputWindow.SetHandler(this);
        this.SecondPageControllerInputWindow.SetHandler(this);
        // Both page buttons stay locked until their page's animation finishes, whether it ends
        // normally or is skipped.
        FirstPageButton.interactable = false;
        SecondPageButton.interactable = false;

        RemainingLoot.Clear();
        LootItemFilterUI.gameObject.SetActive(false);
        LootItemFilterUI.Init(this);
        FirstPagePrompt.UpdateUI();
        SecondPagePrompt.UpdateUI();

        CanSkip = false;
        Skipped = false;

        QuestMapManager = questMapManager;
        Characters = characters;

        Quest = baseQuest;
        Loots = loots;
        Success = sucess;

        UtilityClass.FindTextManager(ref TextManager);

        Window.alpha = 0;

        // Runs before OpenFirstPage so collect-quest items are neither sold nor listed as loot.
        RemoveQuestItems();
        // The gold counter starts at zero and counts up as StartShowingLoot sells each item.
        GoldText.text = "0";

        OpenFirstPage();
        QuestMapManager.GameMenu.SetDontSave(true);
        QuestMapManager.AddLock(this);
    }

    /// <summary>
    /// Acts only for NORMAL quests of type COLLECT: every loot stack whose item ID matches the
    /// quest item is dropped, so the handed-in item is not also paid out as loot.
    /// </summary>
    public void RemoveQuestItems()
    {
        if (Quest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
        {
            NormalQuest normalQuest = Quest as NormalQuest;

            if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
            {
                CollectQuest collectQuest = normalQuest as CollectQuest;
                Loots.RemoveAll(itemStack => itemStack.BaseItem.ID == collectQuest.QuestItem.ID);
            }
        }
    }

    private void Update()
    {
        if (CanSkip && !Skipped)
        {
            // A held left mouse button or a released interact key counts as a skip. On the first
            // page this only sets Skipped, which makes StartShowingLoot stop waiting between
            // items, because Skip itself acts only while the second page is visible.
            if (Input.GetMouseButton(0) || Input.GetKeyUp(QuestMapManager.GetInteractKey()))
            {
                Skipped = true;
                Skip();
            }
        }
    }

    public void OpenFirstPage()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();

        SecondPageReport.SetActive(false);

        int i = 0;
        // Shows the base reward; the bonus multiplier and the split between adventurers are
        // applied later in DistributeExperiencePoints.
        ExperienceText.text = Quest.GetExperienceReward(QuestMapManager.GlobalDatabase).ToString();
        ExperienceRewardCrossed.SetActive(!Success);

        foreach (ItemStack rewardStack in Quest.Rewards)
        {
            RewardUI rewardUI = null;

            // Reuses a pooled row when one exists. Otherwise it creates one and registers it with
            // the reward input window and scroll view.
            if (i < RewardUIs.Count)
            {
                rewardUI = RewardUIs[i];
                RewardUIs[i].SetReward(rewardStack, TextManager);
                RewardUIs[i].gameObject.SetActive(true);
            }
            else
            {
                rewardUI = Instantiate(RewardPrefab, RewardGroup).GetComponent<RewardUI>();
                RewardControllerInputWindow.AddControllerSelectable(rewardUI.ControllerSelectable);
                RewardScrollviewSupport.AddControllerSelectable(rewardUI.ControllerSelectable);

                rewardUI.ControllerSelectable.RightNeighbor = null;
                rewardUI.SetReward(rewardStack, TextManager);
                RewardUIs.Add(rewardUI);
            }

            if (rewardUI != null)
            {
                // Chains rows left and right, e.g. three rewards link 0↔1↔2. A new row's right
                // link is cleared first, so the last row has no right neighbour.
                if (i > 0)
                {
                    rewardUI.ControllerSelectable.LeftNeighbor = RewardUIs[i - 1].ControllerSelectable;
                    RewardUIs[i - 1].ControllerSelectable.RightNeighbor = rewardUI.ControllerSelectable;
                }
            }

            // On a failed quest every shown reward is drawn crossed out, as is the experience
            // reward.
            RewardUIs[i].SetRewardCrossed(!Success);

            i++;
        }

        // Hides pooled rows left over from an earlier report with more rewards.
        if (i < RewardUIs.Count)
        {
            for (int j = i; j < RewardUIs.Count; j++)
            {
                RewardUIs[j].gameObject.SetActive(false);
            }
        }

        // Because && binds tighter than ||, a stack is sold if it has the one fixed item ID, or if
        // it is a MISC item not listed in NotAutomaticallySoldItems.
        List<ItemStack> sellableItems = Loots.Where(item => item.BaseItem.ID == "c1d798b7-2a01-40b0-a9e7-b2db30dd8e56" || item.BaseItem.GetItemType() == BaseItem.ItemTypes.MISC && globalVariableTable.NotAutomaticallySoldItems.FirstOrDefault(unsoldItem => unsoldItem.ID == item.BaseItem.ID) == null).ToList();
        // Everything not chosen for sale becomes the remaining loot, so each stack lands in
        // exactly one of the two lists.
        RemainingLoot = Loots.Where(item => sellableItems.Contains(item) == false).ToList();

        i = 0;
        foreach (ItemStack itemStack in sellableItems)
        {
            ControllerSelectable controllerSelectable = null;

            if (i < SoldItemUIs.Count)
            {
                controllerSelectable = SoldItemUIs[i].gameObject.GetComponent<ControllerSelectable>();
                SoldItemUIs[i].SetItem(itemStack, null, null, TextManager);
            }
            else
            {
                GameObject newItemUIGameObject = Instantiate(LootPrefab, SoldLootGroup);
                ItemUI itemUI = newItemUIGameObject.GetComponent<ItemUI>();
                controllerSelectable = newItemUIGameObject.GetComponent<ControllerSelectable>();

                if (controllerSelectable != null)
                {
                    controllerSelectable.RightNeighbor = null;
                    ValuablesControllerInputWindow.AddControllerSelectable(controllerSelectable);
                    ValuableScrollviewSupport.AddControllerSelectable(controllerSelectable);
                }

                itemUI.SetItem(itemStack, null, null, TextManager);
                SoldItemUIs.Add(itemUI);
            }

            if (controllerSelectable != null)
            {
                if (i > 0)
                {
                    // Links to the previous entry of the valuables window's selectable list, which
                    // gets new rows in the same order as SoldItemUIs.
                    controllerSelectable.LeftNeighbor = ValuablesControllerInputWindow.ControllerSelectables[i - 1];
                    ValuablesControllerInputWindow.ControllerSelectables[i - 1].RightNeighbor = controllerSelectable;
                }
            }

            i++;
        }

        SoldLootCount = i;

        // Every sold row starts hidden; StartShowingLoot reveals the first SoldLootCount of them
        // one by one.
        for (int j = 0; j < SoldItemUIs.Count; j++)
        {
            SoldItemUIs[j].gameObject.SetActive(false);
        }

        i = 0;
        foreach (ItemStack itemStack in RemainingLoot)
        {
            ControllerSelectable controllerSelectable = null;

            if (i < ItemUIs.Count)
            {
                controllerSelectable = ItemUIs[i].gameObject.GetComponent<ControllerSelectable>();
                ItemUIs[i].SetItem(itemStack, null, null, TextManager);
            }
            else
            {
                GameObject newItemUIGameObject = Instantiate(LootPrefab, LootGroup);
                ItemUI itemUI = newItemUIGameObject.GetComponent<ItemUI>();
                controllerSelectable = newItemUIGameObject.GetComponent<ControllerSelectable>();

                if (controllerSelectable != null)
                {
                    controllerSelectable.RightNeighbor = null;
                    controllerSelectable.BottomNeighbor = null;
                    LootControllerInputWindow.AddControllerSelectable(controllerSelectable);
                    LootScrollviewSupport.AddControllerSelectable(controllerSelectable);
                }

                itemUI.SetItem(itemStack, null, null, TextManager);
                ItemUIs.Add(itemUI);
            }

            if (controllerSelectable != null)
            {
                if (i > 0)
                {
                    controllerSelectable.LeftNeighbor = LootControllerInputWindow.ControllerSelectables[i - 1];
                    LootControllerInputWindow.ControllerSelectables[i - 1].RightNeighbor = controllerSelectable;

                    // From index 13 on, each slot gets the slot 13 places earlier as its top
                    // neighbour, e.g. slot 20 links up to slot 7. Vertical navigation therefore
                    // treats 13 slots as one row.
                    if (i > 12)
                    {
                        controllerSelectable.TopNeighbor = LootControllerInputWindow.ControllerSelectables[i - 13];
                        LootControllerInputWindow.ControllerSelectables[i - 13].BottomNeighbor = controllerSelectable;
                    }
                }
            }

            i++;
        }

        RemainingLootCount = i;

        // Loot rows start hidden and are revealed after the sold items.
        for (int j = 0; j < ItemUIs.Count; j++)
        {
            ItemUIs[j].gameObject.SetActive(false);
        }

        FirstPageReport.SetActive(true);
        // The window is raised 10 units, then moved back down over one second while its alpha
        // fades from 0 to 1. It ends where it started, and the fade's completion starts the loot
        // reveal.
        Window.transform.position += Vector3.up * 10;
        gameObject.SetActive(true);
        LeanTween.move(Window.gameObject, Window.transform.position + Vector3.down * 10, 1f);
        LeanTween.value(gameObject, 0, 1, 1f).setOnUpdate(value => Window.alpha = value).setOnComplete(() => StartCoroutine(StartShowingLoot()));
    }

    /// <summary>
    /// Reveals sold items while counting up gold, then reveals the remaining loot, then unlocks the
    /// first page. Skipping is allowed only once this starts.
    /// </summary>
    public IEnumerator StartShowingLoot()
    {
        yield return new WaitForSeconds(0.5f);

        CanSkip = true;
        Skipped = false;

        // A new gold stack is created for each report; its Amount adds up the value of every sold
        // stack.
        ItemStack goldStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
        goldStack.BaseItem = GoldItem;

        // Every living character with the fixed trait adds its potency as a percentage, e.g. two
        // characters with potency 10 give 1 + 0.1 + 0.1 = 1.2.
        float valueModifier = 1;

        foreach (Character character in QuestMapManager.GetLivingCharacters())
        {
            Trait trait = character.GetTrait("9bb39615-3fa2-492a-b0a5-5c6cab6c7bf7");

            if (trait != null)
            {
                valueModifier += UtilityClass.GetSimpleTraitPotency(trait, TraitSimpleEffect.SimpleEffectTypes.MERCHANT_EYE) / 100f;
            }
        }

        for (int i = 0; i < SoldLootCount; i++)
        {
            ItemStack itemStack = SoldItemUIs[i].ItemStack;

            SoldItemUIs[i].gameObject.SetActive(true);

            SoldItemUIs[i].CanvasGroup.alpha = 0;
            LeanTween.alphaCanvas(SoldItemUIs[i].CanvasGroup, 1, 0.5f);
            SoldItemUIs[i].transform.localScale = new Vector3(2, 2, 1);
            LeanTween.scale(SoldItemUIs[i].gameObject, Vector3.one, 0.5f).setEaseOutBack();

            // Sale value is item value × modifier × stack amount, rounded, e.g. value 10, modifier
            // 1.2 and amount 3 give 36 gold.
            goldStack.Amount += Mathf.RoundToInt(itemStack.BaseItem.Value * valueModifier * itemStack.Amount);
            // Sold stacks leave the loot list; the gold stack takes their place at the end.
            Loots.Remove(SoldItemUIs[i].ItemStack);
            GoldText.text = goldStack.Amount.ToString();
            LeanTween.scale(GoldText.gameObject, Vector3.one * 1.2f, 0.5f).setEasePunch();

            // Once skipped, the remaining rows all appear in the same frame, with only their
            // tweens still running.
            if (!Skipped)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        for (int i = 0; i < RemainingLootCount; i++)
        {
            ItemUIs[i].gameObject.SetActive(true);

            ItemUIs[i].CanvasGroup.alpha = 0;
            LeanTween.alphaCanvas(ItemUIs[i].CanvasGroup, 1, 0.5f);
            ItemUIs[i].transform.localScale = new Vector3(2, 2, 1);
            LeanTween.scale(ItemUIs[i].gameObject, Vector3.one, 0.5f).setEaseOutBack();

            if (!Skipped)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        // Gold is added only if something was sold, so an empty gold stack never enters the loot.
        if (goldStack.Amount > 0)
        {
            Loots.Add(goldStack);
        }

        yield return new WaitForSeconds(0.1f);

        // The filter appears only now, and OnFilterChanged ignores changes while it is hidden, so
        // filtering cannot reshuffle rows during the reveal.
        LootItemFilterUI.gameObject.SetActive(true);

        FirstPageButton.interactable = true;
        FirstPagePrompt.UpdateUI();
        FirstPageControllerInputWindow.StartControllerInput();

        yield return null;
    }

    public void OpenSecondPage()
    {
        FirstPageReport.SetActive(false);
        SetQuestReportAdventurerLines();
        SecondPageReport.SetActive(true);
        DistributeExperiencePoints();
    }

    /// <summary>
    /// Experience per adventurer is reward × (1 + BonusExp/100) ÷ living characters, rounded up;
    /// e.g. reward 100, BonusExp 25 and 3 living characters give ceil(41.67) = 42.
    /// </summary>
    public void DistributeExperiencePoints()
    {
        CanSkip = false;
        SecondPageButton.interactable = false;
        SecondPagePrompt.UpdateUI();

        // The counter restarts at zero so that OnExperienceDistributed can tell when the last line
        // has finished.
        DistributionsStarted = 0;

        float bonusExpMultiplier = QuestMapManager.GlobalDatabase.BonusExp * 0.01f + 1;
        int expReward = Mathf.CeilToInt(Quest.GetExperienceReward(QuestMapManager.GlobalDatabase) * bonusExpMultiplier / QuestMapManager.GetLivingCharacters().Count);

        foreach (QuestReportAdventurerLineUI questReportAdventurerLineUI in QuestReportAdventurerLineUIs)
        {
            // Lines with no character or a dead one get nothing, and a failed quest gives nobody
            // experience, so the counter can stay at zero.
            if (questReportAdventurerLineUI.Character != null && !questReportAdventurerLineUI.Character.IsCharacterDead() && Success)
            {
                DistributionsStarted++;
                // Experience is added before the line's animation coroutine starts, so stopping
                // that coroutine does not withhold it.
                questReportAdventurerLineUI.Character.AddExperiencePoints(expReward, false);
                StartCoroutine(questReportAdventurerLineUI.DistributeExperiencePoints(this, QuestMapManager.GlobalDatabase));
            }
        }

        // Evaluated 0.1 seconds later by SetSkippable. Skipped is cleared so the input that opened
        // this page is not treated as a skip of it.
        Invoke("SetSkippable", 0.1f);
        Skipped = false;
    }

    public void SetSkippable()
    {
        // With no distributions, skipping stays off and the continue button becomes usable at
        // once.
        CanSkip = DistributionsStarted > 0;
        SecondPageButton.interactable = DistributionsStarted == 0;

        if (SecondPageButton.interactable)
        {
            SecondPageControllerInputWindow.StartControllerInput();
        }

        SecondPagePrompt.UpdateUI();
    }

    public void OnExperienceDistributed()
    {
        // Each call counts down one distribution started in DistributeExperiencePoints; at zero
        // the page can be left.
        DistributionsStarted--;

        if (DistributionsStarted == 0)
        {
            SecondPageButton.interactable = true;
            SecondPageControllerInputWindow.StartControllerInput();
        }

        SecondPagePrompt.UpdateUI();
    }

    public void SetQuestReportAdventurerLines()
    {
        int i = 0;
        // Fills pooled lines in order of Characters; a character beyond the pool gets no line.
        // Surplus lines are hidden only when there are fewer characters than lines.
        foreach (Character character in Characters)
        {
            if (i < QuestReportAdventurerLineUIs.Count)
            {
                QuestReportAdventurerLineUIs[i].SetCharacter(character, TextManager, QuestMapManager.GlobalDatabase);
                QuestReportAdventurerLineUIs[i].gameObject.SetActive(true);
            }

            i++;
        }

        if (i < QuestReportAdventurerLineUIs.Count)
        {
            for (int j = i; j < QuestReportAdventurerLineUIs.Count; j++)
            {
                QuestReportAdventurerLineUIs[j].gameObject.SetActive(false);
            }
        }
    }

    public void ReloadLoot()
    {
        // Shows one loot row per entry of PlaceholderStacks and hides every other row, so the grid
        // mirrors the current filter or sort result.
        for (int i = 0; i < ItemUIs.Count; i++)
        {
            if (i < PlaceholderStacks.Count)
            {
                ItemUIs[i].gameObject.SetActive(true);
                ItemUIs[i].SetItem(PlaceholderStacks[i], null, null, TextManager);
            }
            else
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void Skip()
    {
        // Only acts on the second page. Stopping all coroutines ends every line's animation, the
        // lines are redrawn from their characters, and after 0.1 seconds the continue button is
        // unlocked.
        if (SecondPageReport.activeSelf)
        {
            StopAllCoroutines();
            SetQuestReportAdventurerLines();
            Invoke(nameof(SecondPageInteractabe), 0.1f);
        }
    }

    /// <summary>
    /// Unlocks leaving the second page after a skip, just as OnExperienceDistributed does when the
    /// count reaches zero.
    /// </summary>
    private void SecondPageInteractabe()
    {
        SecondPageButton.interactable = true;
        SecondPagePrompt.UpdateUI();
        SecondPageControllerInputWindow.StartControllerInput();
    }

    public void OnContinueInput() { }

    public void OnStartInput() { }

    /// <summary>
    /// The south button only skips; it never confirms a page.
    /// </summary>
    public void OnSouthButton()
    {
        if (CanSkip && !Skipped)
        {
            Skipped = true;
            Skip();
        }
    }

    public void OnEastButton() { }

    public void OnNorthButton() { }

    public void OnWestButton()
    {
        // The west button confirms the active page: the first page leads to the second, and the
        // second returns to the city. It also triggers a skip when one is allowed.
        if (FirstPageControllerInputWindow.IsActive() && FirstPageButton.interactable)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            OpenSecondPage();
        }
        else if (SecondPageControllerInputWindow.IsActive() && SecondPageButton.interactable)
        {
            QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
            QuestMapManager.ReturnToCity();
        }

        if (CanSkip && !Skipped)
        {
            Skipped = true;
            Skip();
        }
    }

    public void OnMoveRight() { }

    public void OnMoveLeft() { }

    public void OnMoveUp() { }

    public void OnMoveDown() { }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow) { }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow) { }

    public void OnStartPress(ControllerInputWindow controllerInputWindow) { }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow) { }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow) { }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow) { }

    /// <summary>
    /// Filters the remaining loot rather than all loot, so sold items and the gold stack never
    /// appear in the grid.
    /// </summary>
    public void OnFilterChanged(ItemFilterUI itemFilterUI)
    {
        if (LootItemFilterUI.gameObject.activeSelf)
        {
            LootItemFilterUI.Filter(RemainingLoot);
            PlaceholderStacks = LootItemFilterUI.GetFilteredItemStacks();
            ReloadLoot();
        }
    }

    public TextManager GetTextManager()
    {
        return TextManager;
    }

    private List<ItemStack> PlaceholderStacks = new List<ItemStack>();
    /// <summary>
    /// Sorts the remaining loot with the shared helper, copies the result into PlaceholderStacks
    /// for ReloadLoot, and returns the same sorted list to the filter UI.
    /// </summary>
    public List<ItemStack> OnAutoSort(ItemFilterUI itemFilterUI)
    {
        List<ItemStack> sortedList = UtilityClass.SortItemBy(-2, 1, TextManager, RemainingLoot);

        PlaceholderStacks.Clear();
        PlaceholderStacks.AddRange(sortedList);
        ReloadLoot();
        return sortedList;
    }
}
