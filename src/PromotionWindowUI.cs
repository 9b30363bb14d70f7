/*
 * Runs the level-up window for one character. InitWindow counts how many levels the stored
 * experience covers, resets the UI and plays two intro tweens. The second tween's completion
 * starts StartLevelUp, which shows the first new level, slides the panel up, fades the window in
 * and then starts RollStats to roll each upgrade line in turn. After a roll the buttons appear:
 * OnAccept keeps the roll and either commits or moves on one more level, Reroll rolls the same
 * level again, and StopLeveling commits at the level reached. Escape or the controller south
 * button sets SkipAnimation while CanSkip is true, which cuts the waits and tweens short.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization;

public class PromotionWindowUI: MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;

    public LocalizedString PromotionGameTextKey, LevelUpGameTextKey, AttributeTitleGameTextKey, RerollGameTextKey, NoRerollGameTextKey; 
    public GameText.GameTextStruct PromotionGameText, LevelUpGameText, AttributeTitleGameText, RerollGameText, NoRerollGameText;
    public int AvailablePoints;
    public TextMeshProUGUI AvailablePointsText;
    public Character Character;
    public List<UpgradeLineUI> UpgradeLineUIs;
    public GameObject ButtonGroup;
    public Button AcceptButton, StopRollingButton, RerollButton;
    public TextMeshProUGUI RerollButtonText;
    EventManager EventManager;
    TextManager TextManager;
    GlobalSoundManager GlobalSoundManager;
    public MessageBox MessageBox;
    public HubManager HubManager;
    public CharacterClassDetailsUI CharacterClassDetailsUI;
    public CanvasGroup WindowObject;
    public AudioClip LevelChangeSound;
    public TextMeshProUGUI AttributeTitleText;
    public LevelObject LevelObject;
    public RectTransform LevelWindow;
    public GameObject LevelChangeEffect;
    public GameObject PromotedEffect;
    public TextMeshProUGUI LevelUpText;
    /// <summary>
    /// TargetLevel is the highest level the experience reaches, capped at the max level;
    /// CurrentLevel is the level shown, raised by one for each level that gets rolled.
    /// </summary>
    int TargetLevel, CurrentLevel;
    public GameObject SkipPrompts;
    public AudioClipScript    PromotionSound;
    public SimpleCharacterClassUI SimpleCharacterClassUI;
    public Database Database;
    public void InitWindow(Character character, TextManager textManager, EventManager eventManager,
        GlobalSoundManager globalSoundManager, Database database)
    {
        ControllerInputWindow.SetHandler(this);

        Database = database;
        
        LevelUpText.text = UtilityClass.GetLocalizedStringTextWithVariables(LevelUpGameTextKey, LevelUpGameText);
        LevelChangeEffect.gameObject.SetActive(false);
        GlobalSoundManager = globalSoundManager;
        // Rerolling is offered only when the difficulty does not use static stat growth.
        RerollButton.gameObject.SetActive(!database.CurrentDifficultySetting.StaticStatGrowth);
        RerollButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(RerollGameTextKey, RerollGameText);
        
        CurrentLevel = TargetLevel = character.GetLevel();
        int experiencePoints = character.ExperiencePoints;
        PromotedEffect.gameObject.SetActive(false);
        
        // The loop spends experience level by level without changing the character, and it stops
        // at the max level. For example, a level 3 character has 250 points, and the next-level
        // cost is 100 at level 3 and 120 at level 4. The loop leaves 150 points at level 4, then
        // 30 points at level 5, where 30 is less than the next cost, so TargetLevel is 5.
        while (experiencePoints >= UtilityClass.GetExperienceAmountNextlevel(TargetLevel) && TargetLevel < UtilityClass.GetMaxLevel(database))
        {
            experiencePoints -= UtilityClass.GetExperienceAmountNextlevel(TargetLevel);
            TargetLevel++;
        }

        LevelObject.SetCharacter(character);
        AttributeTitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(AttributeTitleGameTextKey, AttributeTitleGameText, 
            new List<VariableReplacer>()
        {
            new("#CHARACTER1", character.GetName(textManager)),
        });
        TextManager = textManager;
        EventManager = eventManager;
        Character = character;
        foreach (UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            upgradeLineUI.InitLine(character);
        }

        ButtonGroup.SetActive(false);
        AcceptButton.interactable = true;
        StopRollingButton.interactable = true;
        RerollButton.interactable = true;

        WindowObject.alpha = 0;
        LevelUpText.color = new Color(0, 0, 0, 1f);
        LevelObject.transform.localScale = Vector3.zero;
        LevelWindow.anchoredPosition = Vector2.zero;
        
        // The cursor is hidden and locked while the window animates, and RollStats releases it
        // once the buttons are shown.
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        
        SkipAnimation = false;
        
        gameObject.SetActive(true);

        LTDescrOne = null;
        CanSkip = true;
        SkipPrompts.SetActive(true);
        
        // The text scales from 3 down to 1 while fading in to yellow. On skip, setPassed jumps the
        // tween to its end and the handle is cleared, so the snap to final values runs only once.
        LTDescrOne = LeanTween.value(0f, 1, 0.3f).setOnUpdate(value =>
        {
            LevelUpText.rectTransform.localScale = Vector3.one * (3f - (2f * value));
            LevelUpText.color = Color.yellow * value;
            if (SkipAnimation)
            {
                if (LTDescrOne != null)
                {
                    LTDescrOne.setPassed(0.3f);
                    LTDescrOne = null;
                    LevelUpText.rectTransform.localScale = Vector3.one;
                    LevelUpText.color = Color.yellow;
                }
            }
        }).setEaseOutBack();
        // Only this tween's completion starts StartLevelUp, whether it finishes on its own or is
        // skipped, so the level-up sequence starts once per InitWindow call.
        LTDescrTwo = LeanTween.value(0f, 1, 0.5f).setOnUpdate(value =>
        {
            LevelObject.transform.localScale = Vector3.one * value;
            if (SkipAnimation)
            {
                if (LTDescrTwo != null)
                {
                    LTDescrTwo.setPassed(0.5f);
                    LTDescrTwo = null;
                    LevelObject.transform.localScale = Vector3.one;
                }
            }
                
        }).setEaseOutQuint().setOnComplete(() =>
        {
            StartCoroutine(StartLevelUp());
        });
        
        SimpleCharacterClassUI.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each wait adds Time.deltaTime while yielding to fixed updates, and SkipAnimation ends it at
    /// once. SkipAnimation stays set until RollStats finishes, so one skip press cuts every
    /// remaining step of the sequence.
    /// </summary>
    public IEnumerator StartLevelUp()
    {
        float timer = 0;
        while (!SkipAnimation && timer < 1f)
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        CurrentLevel++;
        LevelChangeEffect.gameObject.SetActive(true);
        
        // When UpdateToNewLevel returns true, the text switches to the promotion message and gets
        // a punch-scale effect. OnAccept repeats this same check for each later level.
        if (LevelObject.UpdateToNewLevel(CurrentLevel))
        {
            PromotedEffect.gameObject.SetActive(true); 
            LevelUpText.text = UtilityClass.GetLocalizedStringTextWithVariables(PromotionGameTextKey, PromotionGameText);
            LeanTween.scale(LevelUpText.gameObject, Vector3.one * 1.2f, 0.2f).setEasePunch();
        }
        GlobalSoundManager.PlayEffectSound(LevelChangeSound);

        timer = 0;
        while (!SkipAnimation && timer < 0.9f)
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        // This fade has no stored handle, so a skip does not snap it to its end.
        LeanTween.value(1f, 0, 0.3f).setOnUpdate(value =>
        {
            LevelUpText.color = Color.yellow * value;
        });
        timer = 0;
        while (!SkipAnimation && timer < 0.10f)
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }

        LTDescrOne = null;
        // LTDescrOne is reused for the slide and then for the window fade. It is cleared before
        // each assignment so that the skip branch acts only on the tween currently running.
        LTDescrOne = LeanTween.value(0f, 155, 1).setOnUpdate(value =>
        {
            LevelWindow.anchoredPosition = new Vector2(0, value);
            if (SkipAnimation)
            {
                if (LTDescrOne != null)
                {
                    LTDescrOne.setPassed(1f);
                    LTDescrOne = null;
                    LevelWindow.anchoredPosition = new Vector2(0, 155);
                }
            }
        }).setEaseOutQuint().setOnComplete(() =>
        {
            LTDescrOne = null;
            LTDescrOne = LeanTween.value(0f, 1, 0.3f).setOnUpdate(value =>
            {
                WindowObject.alpha = value;
                if (SkipAnimation)
                {
                    if (LTDescrOne != null)
                    {
                        LTDescrOne.setPassed(0.3f);
                        LTDescrOne = null;
                        WindowObject.alpha = 1;
                    }
                }
                
            }).setOnComplete(() =>
            {
                // The stat rolls start only after the window has fully faded in, or after a skip
                // snaps the fade to its end.
                StartCoroutine(RollStats(0.5f));
            });

            // The class panel is shown only when the character has a target class. It fades in
            // alongside the window.
            if (Character.TargetClass != null)
            {
                SimpleCharacterClassUI.CanvasGroup.alpha = 0;
                SimpleCharacterClassUI.gameObject.SetActive(true);
                SimpleCharacterClassUI.SetClass(Character.TargetClass, Character, TextManager, CharacterClassDetailsUI);
                LeanTween.value(0f, 1, 0.3f).setOnUpdate(value =>
                {
                    SimpleCharacterClassUI.CanvasGroup.alpha = value;
                });
            }
        });
    }

    /// <summary>
    /// Waits time seconds, then rolls each upgrade line in list order and waits the duration
    /// returned by RollStat before moving to the next. For example, RollStats(0.5f) with three
    /// lines that each return 1 runs for about 3.5 seconds when not skipped.
    /// </summary>
    public IEnumerator RollStats(float time)
    {
        float timer = 0;
        while (!SkipAnimation && timer < time)
        {
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        foreach (UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            timer = 0;
            var waitTime = upgradeLineUI.RollStat();
            while (!SkipAnimation && timer < waitTime)
            {
                timer += Time.deltaTime;
                yield return new WaitForFixedUpdate();
            }
        }

        // The single frame yield comes before the cursor is released and the buttons are shown.
        yield return null;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        ButtonGroup.SetActive(true);
        // The stop button appears only while levels remain. For example, it shows when
        // CurrentLevel is 4 and TargetLevel is 5, and is hidden once both are 5.
        StopRollingButton.gameObject.SetActive(TargetLevel != CurrentLevel);
        // Both flags are cleared so the next roll starts unskipped, and Escape does nothing while
        // the buttons are up.
        SkipAnimation = false;
        CanSkip = false;
        SkipPrompts.SetActive(false);
    }

    /// <summary>
    /// Accepts the current roll on every line first. If the target level is reached, it commits.
    /// Otherwise it advances one level, resets the buttons and rolls again after 1.5 seconds.
    /// Restoring the reroll button and its text gives each new level one reroll.
    /// </summary>
    public void OnAccept()
    {
        foreach(UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            upgradeLineUI.AcceptRoll();
        }
        
        if (CurrentLevel >= TargetLevel)
        {
            CommitChanges();
            return;
        }
        
        CurrentLevel++;
        LevelChangeEffect.gameObject.SetActive(true);
        
        if (LevelObject.UpdateToNewLevel(CurrentLevel))
        {
            PromotedEffect.gameObject.SetActive(true);
            LevelUpText.text = UtilityClass.GetLocalizedStringTextWithVariables(PromotionGameTextKey, PromotionGameText);
            LeanTween.scale(LevelUpText.gameObject, Vector3.one * 1.2f, 0.2f).setEasePunch();
        }
        PromotionSound.PlaySound();
        GlobalSoundManager.PlayEffectSound(LevelChangeSound);
        
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        
        RerollButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(RerollGameTextKey, RerollGameText);
        ButtonGroup.SetActive(false);
        AcceptButton.interactable = true;
        StopRollingButton.interactable = true;
        RerollButton.interactable = true;
        foreach (UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            upgradeLineUI.DisableUpgradeIcon();
        }
        SkipPrompts.SetActive(true);
        CanSkip = true;
        StartCoroutine(RollStats(1.5f));
    }

    /// <summary>
    /// SkipAnimation is read by the coroutines and the tween callbacks; CanSkip controls when input
    /// may set it.
    /// </summary>
    private bool SkipAnimation;
    private bool CanSkip;

    private void Update()
    {
        if (CanSkip && Input.GetKeyUp(KeyCode.Escape))
        {
            SkipAnimation = true;
        }
    }

    /// <summary>
    /// Disabling the reroll button and showing the no-reroll text allows one reroll per level,
    /// until OnAccept enables it again. Unlike OnAccept, it does not call AcceptRoll before rolling
    /// again, and it rolls with no lead-in wait.
    /// </summary>
    public void Reroll()
    {
        RerollButton.interactable = false;
        RerollButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(NoRerollGameTextKey, NoRerollGameText);
        ButtonGroup.SetActive(false);
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        CanSkip = true;
        SkipPrompts.SetActive(true);
        
        foreach (UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            upgradeLineUI.DisableUpgradeIcon();
        }
        
        StartCoroutine(RollStats(0f));
    }

    /// <summary>
    /// These are handles to the skippable tweens. Callbacks set them to null after snapping to the
    /// end state.
    /// </summary>
    private LTDescr LTDescrOne, LTDescrTwo;

    /// <summary>
    /// Applies the accepted results: LevelUp is called with no argument, then each line's
    /// TotalValue and CurrentGrowth are written to its attribute. The UPDATE_UI event is fired and
    /// the window is hidden.
    /// </summary>
    public void CommitChanges()
    {
        Character.LevelUp();
        
        foreach(UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            Character.IncreaseAttribute(upgradeLineUI.Attribute, upgradeLineUI.TotalValue);
            Character.SetGrowthOverflow(upgradeLineUI.Attribute, upgradeLineUI.CurrentGrowth);
        }
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Accepts the current roll and levels the character to CurrentLevel rather than TargetLevel,
    /// so any levels not yet rolled are not applied. The attribute updates and the event match
    /// CommitChanges.
    /// </summary>
    public void StopLeveling()
    {
        foreach(UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            upgradeLineUI.AcceptRoll();
        }

        Character.LevelUp(CurrentLevel);
        foreach (UpgradeLineUI upgradeLineUI in UpgradeLineUIs)
        {
            Character.IncreaseAttribute(upgradeLineUI.Attribute, upgradeLineUI.TotalValue);
            Character.SetGrowthOverflow(upgradeLineUI.Attribute, upgradeLineUI.CurrentGrowth);
        }
        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, new List<InfoObject>());
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The handlers with empty bodies leave those inputs without effect in this window.
    /// </summary>
    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    /// <summary>
    /// Matches the Escape check in Update for controller input.
    /// </summary>
    public void OnSouthButton()
    {
        if (CanSkip)
            SkipAnimation = true;
    }

    public void OnEastButton()
    {
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
