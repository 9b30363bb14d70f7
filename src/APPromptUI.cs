/*
 * A pop-up offers to trade the selected battle character's morale for extra action points.
 * InitBattleCharacter registers the pop-up for controller input, remembers the cancel prompt's
 * state, resets the pending count and opens with a tween and sound. The left/right buttons, or the
 * controller's left/right moves, change CurrentAdditionalAPPoints, and UpdateUI redraws the texts
 * and sets button limits after each change. OnConfirm spends the points, or with zero returns to
 * the action ring. Right-click and the east button close the pop-up without spending anything.
 */
using Cinemachine;
using MyBox;
using Steamworks;
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class APPromptUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// InitBattleCharacter hands this object to the window as its handler, which routes gamepad
    /// input to the On... methods below.
    /// </summary>
    public ControllerInputWindow ControllerInputWindow;
    public BattleManagerV2 BattleManager;
    public Button LeftButton;
    public Button RightButton;
    public TextMeshProUGUI APText, BPText;

    public LocalizedString APGameTextKey, BPGameTextKey;
    public GameText.GameTextStruct APGameText, BPGameText;

    public AudioClip OpenSound;

    /// <summary>
    /// The number of extra points pending; it is reset to 0 on each InitBattleCharacter and changed
    /// only by OnLeftButton and OnRightButton.
    /// </summary>
    int CurrentAdditionalAPPoints;
    /// <summary>
    /// Template asset that is cloned on confirm; the clone becomes the status effect and sets the
    /// real morale cost.
    /// </summary>
    public MoraleAction InstaneousMoraleAction;
    BattleCharacter BattleCharacter;
    /// <summary>
    /// Records whether the cancel prompt was visible before this pop-up forced it on, so closing
    /// can restore it.
    /// </summary>
    bool CancelPromptActiveBefore;

    public void InitBattleCharacter(BattleCharacter battleCharacter)
    {
        ControllerInputWindow.SetHandler(this);
        // This must be read before the SetActive(true) below, or it would always record true.
        CancelPromptActiveBefore = BattleManager.CancelPrompt.activeSelf;
        BattleCharacter = battleCharacter;
        transform.position = battleCharacter.transform.position + Vector3.down;
        CurrentAdditionalAPPoints = 0;
        BattleManager.CancelPrompt.SetActive(true);
        UpdateUI();

        // The pop-up grows from zero scale to 0.05 over 0.3 s with a bounce.
        transform.localScale = Vector3.one * 0f;
        gameObject.SetActive(true);
        LeanTween.scale(gameObject, Vector3.one * 0.05f, 0.3f).setEaseOutBounce();
        BattleManager.GlobalSoundManager.PlayEffectSound(OpenSound);
    }

    private void Update()
    {
		// Releasing the right mouse button closes without spending and restores the ring and the
		// cancel prompt.
		if (Input.GetMouseButtonUp(1))
		{
            BattleManager.RadialActionMenu.SetActionRingActive(true);
            BattleManager.CancelPrompt.SetActive(CancelPromptActiveBefore);
            gameObject.SetActive(false);
        }
    }

    public void UpdateUI()
    {
        // A fresh default MoraleAction is created only to ask for this character's per-point
        // morale loss; for example, 2 points at a loss of 5 show 10.
        MoraleAction instanteneousAction = ScriptableObject.CreateInstance("MoraleAction") as MoraleAction;
        instanteneousAction.MoraleActionType = MoraleAction.MoraleActionTypes.INSTANTENOUS;
        APText.text = UtilityClass.GetLocalizedStringTextWithVariables(APGameTextKey, APGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", CurrentAdditionalAPPoints.ToString()) });
        BPText.text = UtilityClass.GetLocalizedStringTextWithVariables(BPGameTextKey, BPGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", (CurrentAdditionalAPPoints * instanteneousAction.GetMoraleLoss(BattleCharacter)).ToString()) });

        if (CurrentAdditionalAPPoints <= 0)
        {
            LeftButton.interactable = false;
        }
        else
        {
            // The red minus appears only when points are actually being bought.
            BPText.text = "<color=red>-" + BPText.text;
            LeftButton.interactable = true;
        }

        // Stacks already held by the character's existing INSTANTENOUS action, or 0 if it has
        // none.
        int instanteneousApCurrentAmount = 0;

        MoraleAction instanteneousActionCheck = BattleCharacter.GetMoraleAction(MoraleAction.MoraleActionTypes.INSTANTENOUS);

        if (instanteneousActionCheck != null)
        {
            instanteneousApCurrentAmount = instanteneousActionCheck.StackAmount;
        }

        // One more point is allowed only if morale covers (n+1)×loss, the action pool plus n+1
        // stays ≤ 6 and existing stacks plus n+1 ≤ MaxAPBraveryRecovery; with morale 12 and loss
        // 5, n=1 passes (10) and n=2 fails (15).
        if ((CurrentAdditionalAPPoints + 1) * instanteneousAction.GetMoraleLoss(BattleCharacter) <= BattleCharacter.GetCurrentMorale()
            && CurrentAdditionalAPPoints + 1 + BattleCharacter.GetCurrentActionPool() <= 6
            && CurrentAdditionalAPPoints + 1 + instanteneousApCurrentAmount <= GlobalVariableTable.GetInstance().MaxAPBraveryRecovery)
        {
            RightButton.interactable = true;
        }
        else
        {
            RightButton.interactable = false;
        }
    }

    /// <summary>
    /// There is no floor check here; OnMoveLeft only calls this while LeftButton is interactable,
    /// and UpdateUI disables that button at 0.
    /// </summary>
    public void OnLeftButton()
	{
        CurrentAdditionalAPPoints--;
        UpdateUI();
    }

    public void OnRightButton()
    {
        CurrentAdditionalAPPoints++;
        UpdateUI();
    }

    public void OnConfirm()
    {
        // The cancel prompt is restored on both branches.
        BattleManager.CancelPrompt.SetActive(CancelPromptActiveBefore);
        if (CurrentAdditionalAPPoints > 0)
        {
            BattleCharacter.IncreaseActionPool(CurrentAdditionalAPPoints);

            // A copy is used so that setting StackAmount does not change the template asset.
            MoraleAction instanteneousActionFromPrefab = Instantiate(InstaneousMoraleAction);
            instanteneousActionFromPrefab.MoraleActionType = MoraleAction.MoraleActionTypes.INSTANTENOUS;
            BattleCharacter.ReduceMoraleBase(CurrentAdditionalAPPoints * instanteneousActionFromPrefab.GetMoraleLoss(BattleCharacter));
            instanteneousActionFromPrefab.StackAmount = CurrentAdditionalAPPoints;
            // The effect carries StackAmount = the chosen count, which UpdateUI reads back on a
            // later opening to cap further purchases.
            BattleCharacter.AddEffects(new List<StatusEffect> { instanteneousActionFromPrefab });
            
            BattleManager.PlayMoraleActionEffect();
            BattleManager.ChangeBattleStage(BattleManagerV2.BattleMenuStages.TURN_EXECUTING);
        }
        else
        {
            // With no points chosen, the pop-up returns to the action ring without spending.
            BattleManager.RadialActionMenu.SetActionRingActive(true);
        }
        gameObject.SetActive(false);
    }
    /// <summary>
    /// This and the other empty handlers exist only to satisfy the controller interface.
    /// </summary>
    public void OnContinueInput()
    {

    }

    public void OnStartInput()
    {

    }

    public void OnSouthButton()
    {
        OnConfirm();
    }

    /// <summary>
    /// Closes without spending; unlike right-click, it leaves the cancel prompt as it is.
    /// </summary>
    public void OnEastButton()
    {
        BattleManager.GlobalSoundManager.PlayButtonClickedSound();
        BattleManager.RadialActionMenu.SetActionRingActive(true);
        gameObject.SetActive(false);
    }

    public void OnNorthButton()
    {

    }

    public void OnWestButton()
    {

    }

    /// <summary>
    /// Moves are gated on interactable, so controller input obeys the same limits UpdateUI sets.
    /// </summary>
    public void OnMoveRight()
    {
        if (RightButton.interactable)
        {
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            OnRightButton();
        }
    }

    public void OnMoveLeft()
    {
        if (LeftButton.interactable)
        {
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            OnLeftButton();
        }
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
