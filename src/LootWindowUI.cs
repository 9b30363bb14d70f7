/*
 * Runs the end-of-battle reward screen in two phases: an experience phase where the reward is
 * split evenly across living characters and shown on animated portraits, then a loot phase that
 * fills item slots, checks inventory space and reveals the action buttons. InitWindow must be
 * called first; it stores the loot, inventory and reward, blocks every hotkey and hides both
 * groups. Each phase clears RunningTweens, queues its staggered LeanTween animations there and
 * sets CanSkip, so Update can fast-forward them on a click or the interact key. ContinueToLoot
 * fades out the experience phase and then calls ShowLoot. Continue ends the battle at once when
 * there is no loot, and otherwise asks for confirmation through a message box whose first option
 * ends the battle.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using MyBox;
using System;
using UnityEngine.Localization;
using static GameText;

public class LootWindowUI : MonoBehaviour, IMessageBoxHandler
{
    [SerializeField]
    ControllerInputWindow ExperienceRewardControllerInputWindow;
    [SerializeField]
    ControllerInputWindow LootRewardControllerInputWindow;
    [SerializeField]
    LocalizedString LootLabelKey, NoLootLabeLKey, ContinueLabeKeyl;
    [SerializeField]
    private List<ItemStack> Loots = new List<ItemStack>();
    [SerializeField]
    public BattleManagerV2 BattleManager;
    [SerializeField]
    private GameObject LootGroup;
    [SerializeField]
    private List<LootUI> LootUIs;
    [SerializeField]
    private TextMeshProUGUI InsufficientSpaceText, LootLabel, ContinueText;
    [SerializeField]
    private Hotkey ContinueHotkey;
    [SerializeField]
    private Button TakeAllButton, OpenInventoryButton;
    [SerializeField]
    private List<Button> LootButtons;
    [SerializeField]
    private List<Hotkey> Hotkeys;
    private Inventory Inventory;

    [SerializeField]
    private List<ExperiencePortraitUI> ExperiencePortraitUIs;
    [SerializeField]
    private List<RawImage> RawImageExperiencePortraitUIs;
    [SerializeField]
    private Button ExperienceContinueButton;
    [SerializeField]
    private GameObject ExperienceGroup;
    [SerializeField]
    private TextMeshProUGUI ExperienceLabel;
    [SerializeField]
    private CanvasGroup ExperienceCanvasGroup;

    /// <summary>
    /// Total experience for the whole party; ShowExperienceReward divides it among the living
    /// characters.
    /// </summary>
    private int ExperienceReward;

    /// <summary>
    /// Tweens of the current phase that Skip can jump to their end. Each phase clears the list
    /// before it fills it.
    /// </summary>
    List<LTDescr> RunningTweens = new List<LTDescr>();

    private TextManager TextManager;
    [SerializeField]
    private LocalizedString LootWarningTitleKey, LootWarningDescrKey;
    [SerializeField]
    private GameTextStruct LootWarningTitle, LootWarningDescr;

    /// <summary>
    /// True only while a phase's intro animation is playing; it is cleared by Skip or by the
    /// completion callback of the phase's last tween.
    /// </summary>
    bool CanSkip;

    /// <summary>
    /// Hotkeys blocked here stay blocked until ShowLoot's intro finishes, so nothing can be
    /// triggered during the experience phase.
    /// </summary>
    public void InitWindow(List<ItemStack> loots, TextManager textManager, Inventory inventory, int experienceReward) {
        RunningTweens.Clear();
        CanSkip = false;
        ExperienceReward = experienceReward;
        Loots = loots;
        TextManager = textManager;
        Inventory = inventory;
        foreach (var item in Hotkeys)
        {
            item.SetBlocked(true);
        }
        ExperienceGroup.SetActive(false);
        LootGroup.SetActive(false);
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Zeroing the delay and setting the elapsed time to the full duration makes every queued
    /// tween, including those not yet started, jump to its end. Their completion callbacks still
    /// run, so input is enabled as usual.
    /// </summary>
    public void Skip() {
        if (CanSkip) {
            CanSkip = false;
            foreach (var item in RunningTweens)
            {
                item.setDelay(0);
                item.setPassed(item.time);
            }
            RunningTweens.Clear();
        }
    }

    private void Update()
    {
        if (CanSkip) {
            // Only polled while CanSkip is set, so clicks after the animations finish do nothing
            // here.
            if (Input.GetMouseButtonUp(0) || Input.GetKeyUp(BattleManager.QuestMapManager.GetInteractKey()))
            {
                Skip();
            }
        }
    }

    public void ShowExperienceReward() {
        RunningTweens.Clear();
        
        ExperienceContinueButton.interactable = false;
        ExperienceCanvasGroup.alpha = 1.0f;
        ExperienceGroup.SetActive(true);

        float fDelay = 0.0f;

        // Remembers the label's resting position, moves it 10 units left, then tweens it back
        // while the alpha fades from 0 to 1 over 0.1 s.
        Vector3 pos = ExperienceLabel.transform.parent.position;
        ExperienceLabel.transform.parent.position += Vector3.left * 10.0f;

        RunningTweens.Add(LeanTween.value(0, 1.0f, 0.1f).setOnUpdate((float value) => {
            ExperienceLabel.color = new Color(ExperienceLabel.color.r, ExperienceLabel.color.g, ExperienceLabel.color.b, value);
        }));
        RunningTweens.Add(LeanTween.move(ExperienceLabel.transform.parent.gameObject, pos, 0.3f).setEaseOutQuint());
        fDelay += 0.2f;

        List<Character> lstCharacters = BattleManager.QuestMapManager.GetLivingCharacters();
        // Rounded up so no one gets less than an even share; 100 experience over 3 living
        // characters gives Ceil(33.33) = 34 each.
        int nExperience = Mathf.CeilToInt(ExperienceReward / (float)lstCharacters.Count);
        for (int i = 0; i < ExperiencePortraitUIs.Count; i++)
        {
            if (i < lstCharacters.Count) {
                RawImageExperiencePortraitUIs[i].gameObject.SetActive(true);
                // The tween returned by the portrait is added to RunningTweens so Skip also
                // finishes its experience animation.
                RunningTweens.Add(ExperiencePortraitUIs[i].SetCharacter(lstCharacters[i], nExperience, fDelay, TextManager));
                RawImageExperiencePortraitUIs[i].transform.localScale = Vector3.zero;
                RunningTweens.Add(LeanTween.scale(RawImageExperiencePortraitUIs[i].gameObject, Vector3.one, 0.4f).setEaseOutBack().setDelay(fDelay));
                fDelay += 0.2f;
            } else {
                RawImageExperiencePortraitUIs[i].gameObject.SetActive(false);
            }
        }

        // Portraits start at 0.2 s and are spaced 0.2 s apart, so with 3 characters the delay is
        // 0.8 s, and the Continue button appears at 2.3 s.
        fDelay += 1.5f;

        ExperienceContinueButton.transform.localScale = Vector3.zero;
        // Controller input and the Continue button are only enabled when this last tween
        // completes, whether it plays out or is skipped.
        RunningTweens.Add(LeanTween.scale(ExperienceContinueButton.gameObject, Vector3.one, 0.3f).setEaseOutBack().setDelay(fDelay).setOnComplete(() => {
            ExperienceRewardControllerInputWindow.StartControllerInput();
            ExperienceContinueButton.interactable = true;
            CanSkip = false;
         }));

         // Set after all tweens are queued, so a skip always sees the complete list.
         CanSkip = true;
    }

    public void ContinueToLoot() {
        // Holds a controller input lock during the fade so no input reaches the window between the
        // two phases.
        ExperienceRewardControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        LeanTween.alphaCanvas(ExperienceCanvasGroup, 0, 0.1f).setOnComplete(() => {
            ExperienceGroup.SetActive(false);
            ShowLoot();
            // This runs after ShowLoot has already added its own lock on the same object, so the
            // lock from ShowLoot is what holds until its intro ends.
            ExperienceRewardControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
        });
    }

    public void ShowLoot() {
        RunningTweens.Clear();

        ExperienceRewardControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        OpenInventoryButton.gameObject.SetActive(true);
        LootGroup.SetActive(true);
        float fDelay = 0.0f;

        Vector3 pos = LootLabel.transform.parent.position;
        LootLabel.transform.parent.position += Vector3.left * 10.0f;

        RunningTweens.Add(LeanTween.value(0, 1.0f, 0.1f).setOnUpdate((float value) => {
            LootLabel.color = new Color(LootLabel.color.r, LootLabel.color.g, LootLabel.color.b, value);
        }));
        RunningTweens.Add(LeanTween.move(LootLabel.transform.parent.gameObject, pos, 0.3f).setEaseOutQuint());
        fDelay += 0.2f;

        // Collects every loot stack, including those beyond the number of slots, so the space
        // check covers all of the loot.
        List<ItemStack> itemStacks = new List<ItemStack>();
        int i = 0;
        foreach (ItemStack item in Loots)
        {
            itemStacks.Add(item);
            // Only as many stacks as there are LootUI slots are shown; i still counts every stack,
            // so it ends as the total loot count.
            if (i < LootUIs.Count) {
                LootUIs[i].SetLoot(item, TextManager);
                LootUIs[i].gameObject.SetActive(true);
                LootUIs[i].transform.localScale = Vector3.zero;
                RunningTweens.Add(LeanTween.scale(LootUIs[i].gameObject, Vector3.one, 0.4f).setEaseOutBack().setDelay(fDelay));
                fDelay += 0.2f;
            }
            i++;
        }

        // Hides slots left over from a previous, longer loot list.
        if (i < LootUIs.Count) {
            for (int j = i; j < LootUIs.Count; j++)
            {
                LootUIs[j].gameObject.SetActive(false);
            }
        }

        if (i > 0) {
            ContinueHotkey.enabled = false;
            ContinueText.text = ContinueLabeKeyl.GetLocalizedString();
            LootLabel.text = LootLabelKey.GetLocalizedString();
            // When the inventory cannot hold the whole loot, Take All is hidden and the warning
            // text scales in after the item slots.
            if (!Inventory.EnoughSpaceForLoot(itemStacks)) {
                InsufficientSpaceText.gameObject.SetActive(true);
                RunningTweens.Add(LeanTween.scale(InsufficientSpaceText.gameObject, Vector3.one, 0.4f).setEaseOutBack().setDelay(fDelay));
                fDelay += 0.2f;
                TakeAllButton.gameObject.SetActive(false);
            } else {
                InsufficientSpaceText.gameObject.SetActive(false);
                TakeAllButton.gameObject.SetActive(true);
            }
        } else {
            ContinueHotkey.enabled = true;
            InsufficientSpaceText.gameObject.SetActive(false);
            LootLabel.text = NoLootLabeLKey.GetLocalizedString();
            TakeAllButton.gameObject.SetActive(false);
            OpenInventoryButton.gameObject.SetActive(false);
            // With a controller connected the label has no key hint; with a keyboard the bound key
            // is appended in brackets.
            if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState()) {
                ContinueText.text = ContinueLabeKeyl.GetLocalizedString();
            } else {
                ContinueText.text = ContinueLabeKeyl.GetLocalizedString() + "[" + TextManager.GetKeyCodeString(ContinueHotkey.GetCurrentKeycode()) + "]";
            }
        }

        LTDescr lastTween = null;
        foreach (Button item in LootButtons)
        {
            // Only buttons whose own active flag is set are animated, so the visibility set in the
            // branches above has to be settled before this loop.
            if (item.gameObject.activeSelf) {
                item.transform.localScale = Vector3.zero;
                lastTween = LeanTween.scale(item.gameObject, Vector3.one, 0.4f).setEaseOutBack().setDelay(fDelay);
                RunningTweens.Add(lastTween);
                fDelay += 0.2f;
            }
        }

        // The last button's tween carries the unlock step (unblock hotkeys, release the lock,
        // start controller input); if no button was animated, the same step runs immediately.
        if (lastTween != null) {
            CanSkip = true;
            lastTween.setOnComplete(() => {
                foreach (Hotkey item in Hotkeys)
                {
                    item.SetBlocked(false);
                }
                ExperienceRewardControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
                LootRewardControllerInputWindow.StartControllerInput();
                CanSkip = false;
            });
        } else {
            CanSkip = false;
            foreach (Hotkey item in Hotkeys)
            {
                item.SetBlocked(false);
            }
            ExperienceRewardControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
            LootRewardControllerInputWindow.StartControllerInput();
        }
    }

    public void Continue()
    {
        // No loot means nothing can be lost, so the battle ends without asking.
        if (Loots.Count <= 0) {
            BattleManager.EndBattle();
        } else {
            // Option 0 is CONFIRM and option 1 is CANCEL; the choice comes back through
            // HandleOption.
            BattleManager.QuestMapManager.MessageBox.InitWindow(
                UtilityClass.GetLocalizedStringTextWithVariables(LootWarningTitleKey, LootWarningTitle),
                UtilityClass.GetLocalizedStringTextWithVariables(LootWarningDescrKey, LootWarningDescr),
                 new List<string> {TextManager.GetTextByID("CONFIRM"), TextManager.GetTextByID("CANCEL")},
                this);
        }
    }
    /// <summary>
    /// Only CONFIRM (index 0) ends the battle; CANCEL leaves the loot window open.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0) {
            BattleManager.EndBattle();
        }
    }

    public void HandleConfirm()
    {
        
    }
}
