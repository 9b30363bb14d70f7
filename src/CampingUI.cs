/*
 * Runs the camping screen in two stages. In the first stage the party spends supplies on a meal;
 * in the second, characters spend shared camping points on camp actions. InitWindow saves the
 * game, reads supplies and points from QuestMapManager, locks the map and starts SetSupplyStage,
 * which reveals the supply buttons one at a time. OnSupply applies the chosen meal to stats and
 * inventory, and two seconds later SetUpCharacters opens the action stage. A camp action either
 * runs at once or waits for a target click; ExecuteCampAction then spends the points and
 * PlayCampActionEffect plays the visuals while input is blocked. Rest or BreakCamp releases the
 * map lock and hides the window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;


using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
/// <summary>
/// Implements the controller handler interface so that all four input windows send their button
/// events to this object.
/// </summary>
public class CampingUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// There is one controller window per input context: supply choice, action choice, extra
    /// actions and target choice. The OnXButton handlers check which window is active to decide
    /// what a button does.
    /// </summary>
    public ControllerInputWindow SelectSupplyControllerInputWindow;
    public ControllerInputWindow CampActionControllerInputWindow;
    public ControllerInputWindow CampAdditionalActionsInputWindow;
    public ControllerInputWindow CampActionSelectTargetControllerInputWindow;

    public ControllerPrompt CampPrompt;

    public GameMenu GameMenu;
    public LocalizedString DistributeSuppliesTextKey;
    public LocalizedString RemainingActionPointsTextKey;
    /// <summary>
    /// Each localized key is paired with one of these structs and passed to
    /// UtilityClass.GetLocalizedStringTextWithVariables, together with a #AMOUNT replacer carrying
    /// the number to show.
    /// </summary>
    public GameText.GameTextStruct DistributeSuppliesText;
    public GameText.GameTextStruct RemainingActionPointsText;

    public TextMeshProUGUI TitleLabel;

    /// <summary>
    /// Supply count read from QuestMapManager in InitWindow and shown in the title during the
    /// supply stage. OnSupply animates the displayed count down but leaves this field at the value
    /// read.
    /// </summary>
    public int AvailableSupplies;
    public bool SuppliesNeeded = false;
    public List<ItemStack> ItemsToAdd;

    public List<CampingCharacterUI> CampingCharacterUIs;

    public QuestMapManager QuestMapManager;
    public GameObject ButtonGroup;
    public GameObject SupplyGroup;
    public List<SupplyButtonUI> SupplyButtons;
    public List<Button> Buttons;
    public CanvasGroup SelectCharacterLabel;

    /// <summary>
    /// Character whose action buttons are open. It is null until a character is picked in the
    /// action stage. CancelCampingActionTarget, ExecuteCampAction and PlayCampActionEffect all
    /// dereference it, so a selection must exist before they run.
    /// </summary>
    public CampingCharacterUI CurrentSelectedCampingCharacter;
    /// <summary>
    /// Button of the action being resolved. It is set in OnCampingActionButtonPressed and read
    /// again when the target is clicked and when the effect shows the action's icon.
    /// </summary>
    public CampActionUIButton CurrentSelectedCampAction;

    public AudioClipScript AudioClipScript;


    public GeneralButtonUI BreakCampButton;
    public ControllerPrompt BreakCampPrompt;

    public TextMeshProUGUI AmbushChanceText;
    public LocalizedString AmbushChanceGameTextKey;
    public GameText.GameTextStruct AmbushChanceGameText;


    /// <summary>
    /// Points left for camp actions. InitWindow loads them, OnSupply adds 1 to 3 depending on the
    /// meal, and ExecuteCampAction subtracts each action's cost.
    /// </summary>
    public int CurrentCampingPoints;

    /// <summary>
    /// Ambush chance currently shown in AmbushChanceText. PlayCampActionEffect compares it with the
    /// database value to decide whether to animate the text.
    /// </summary>
    int OldAmbushChance;

    /// <summary>
    /// The stage decides three things: whether Update's right-click cancels, which title UpdateText
    /// shows, and what a character click means in OnCampingCharacterSelected (open that character's
    /// actions or pick it as the target).
    /// </summary>
    public enum CampingUIStages
    {
        RESOLVE_SUPPLYSTAGE,
        RESOLVE_ACTIONS_STAGE,
        ACTION_STAGE_SELECT_TARGET,
    }
    public CampingUIStages CurrentStage;

    /// <summary>
    /// Must run before the controller windows raise events, because it makes this object their
    /// handler. It also runs each supply button's controller setup.
    /// </summary>
    public void Init()
    {
        SelectSupplyControllerInputWindow.SetHandler(this);
        CampActionControllerInputWindow.SetHandler(this);
        CampAdditionalActionsInputWindow.SetHandler(this);
        CampActionSelectTargetControllerInputWindow.SetHandler(this);
        foreach (SupplyButtonUI SupplyButtonUI in SupplyButtons)
        {
            SupplyButtonUI.ControllerInit();
        }
    }

    void Update()
    {
        // Releasing the right mouse button during target selection backs out to the action stage;
        // the other stages ignore it.
        if (CurrentStage == CampingUIStages.ACTION_STAGE_SELECT_TARGET && Input.GetMouseButtonUp(1))
        {
            CancelCampingActionTarget();
        }
    }

    /// <summary>
    /// Undoes the targeting started in OnCampingActionButtonPressed. It shows the actor's action
    /// buttons again, restores the normal cursor through SetState and stops target-window input.
    /// The actor's own button stays non-interactable because that character is still the selection.
    /// </summary>
    public void CancelCampingActionTarget()
    {
        CurrentSelectedCampingCharacter.CampActionButtonsGroup.gameObject.SetActive(true);
        SetState(CampingUIStages.RESOLVE_ACTIONS_STAGE);
        CurrentSelectedCampingCharacter.GeneralButtonUI.Button.interactable = false;
        CampActionSelectTargetControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    /// Refreshes every label from the current values. The title shows supplies in the supply stage
    /// and remaining points in every other stage.
    /// </summary>
    public void UpdateText()
    {
        foreach (SupplyButtonUI SupplyButtonUI in SupplyButtons)
        {
            SupplyButtonUI.UpdateText();
        }

        AmbushChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(AmbushChanceGameTextKey, AmbushChanceGameText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", QuestMapManager.GlobalDatabase.CurrentAmbushChance.ToString())
            });

        if (CurrentStage == CampingUIStages.RESOLVE_SUPPLYSTAGE)
        {

            TitleLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(DistributeSuppliesTextKey, DistributeSuppliesText,
                new List<VariableReplacer>()
                {
                    new VariableReplacer("#AMOUNT", AvailableSupplies.ToString())
                });

            return;
        }

        TitleLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(RemainingActionPointsTextKey, RemainingActionPointsText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", CurrentCampingPoints.ToString())
            });
    }
    /// <summary>
    /// Entry point that opens the camp. It saves first, then turns saving off through GameMenu; in
    /// this class only BreakCamp turns saving back on.
    /// </summary>
    public void InitWindow()
    {
        QuestMapManager.GlobalSceneManager.SaveGame();
        GameMenu.SetDontSave(true);
        foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
        {
            campingCharacterUI.ResetActionsUsed();
        }
        // Hide the supply buttons and the break-camp button so that SetSupplyStage can reveal them
        // in order.
        SupplyGroup.SetActive(false);
        foreach (SupplyButtonUI SupplyButtonUI in SupplyButtons)
        {
            SupplyButtonUI.CanvasGroup.alpha = 0;
            SupplyButtonUI.gameObject.SetActive(false);
        }

        QuestMapManager.GlobalSoundManager.ChangeToCampingTheme();
        BreakCampButton.gameObject.SetActive(false);
        BreakCampPrompt.UpdateUI();

        ButtonGroup.SetActive(false);
        CampPrompt.UpdateUI();

        
        // Supplies and points are read fresh each time the camp opens, after every character's
        // used actions have been reset above.
        AvailableSupplies = QuestMapManager.GetSupplyAmount();
        CurrentCampingPoints = QuestMapManager.GetCampingPoints();

        SelectCharacterLabel.gameObject.SetActive(false);

        CurrentSelectedCampingCharacter = null;

        CurrentStage = CampingUIStages.RESOLVE_SUPPLYSTAGE;

        // Lock the quest map while the camp is open; Rest and BreakCamp both remove this lock.
        QuestMapManager.AddLock(this);

        gameObject.SetActive(true);

        TitleLabel.text =  UtilityClass.GetLocalizedStringTextWithVariables(DistributeSuppliesTextKey, DistributeSuppliesText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", AvailableSupplies.ToString())
            });
        // Remember the ambush chance shown now so that later actions can animate away from it.
        OldAmbushChance = QuestMapManager.GlobalDatabase.CurrentAmbushChance;
        AmbushChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(AmbushChanceGameTextKey, AmbushChanceGameText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", OldAmbushChance.ToString())
            });
        
        // Started after SetActive(true) because Unity cannot start a coroutine on an inactive
        // GameObject.
        StartCoroutine(SetSupplyStage());
    }

    /// <summary>
    /// Blocks all input while the stage appears. The controller manager is locked, the listed
    /// buttons are disabled, and the cursor is hidden and locked until the animation ends.
    /// </summary>
    public IEnumerator SetSupplyStage()
    {
        SelectSupplyControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        foreach (var button in Buttons)
        {
            button.interactable = false;
        }
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        SupplyGroup.SetActive(true);
        // Each button appears 0.2 s after the previous one, so n buttons take n × 0.2 s before the
        // break-camp button shows.
        foreach (SupplyButtonUI SupplyButtonUI in SupplyButtons)
        {
            SupplyButtonUI.gameObject.SetActive(true);
            SupplyButtonUI.Init(QuestMapManager.GlobalSoundManager);
  


            yield return new WaitForSeconds(0.2f);
        }

        BreakCampButton.gameObject.SetActive(true);
        BreakCampPrompt.UpdateUI();
        // The break-camp button is shifted one unit down and then tweened back up over 0.2 s. It
        // becomes interactable only when the tween completes.
        BreakCampButton.transform.position += Vector3.down;
        // Captured after the shift, so a tween value of 0 keeps the lowered spot and a value of 1
        // returns the button to where it started.
        Vector3 originalPosition = BreakCampButton.transform.position;
        LeanTween.value(gameObject, 0, 1f, 0.2f).setOnUpdate((value) =>
        {
            BreakCampButton.transform.position = originalPosition + value * Vector3.up;
        })
            .setOnComplete(()=>
            {
                BreakCampButton.CanvasGroup.interactable = true;
            });

        // Wait 0.3 s, a little longer than the 0.2 s tween, before handing input back to the mouse
        // and the controller.
        yield return new WaitForSeconds(0.3f);



        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        SelectSupplyControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
        SelectSupplyControllerInputWindow.StartControllerInput();
    }
/// <summary>
/// Called with the chosen supply button. It applies the meal to every living character and every
/// global ally, removes the supplies from the inventory and schedules SetUpCharacters.
/// </summary>
public void OnSupply(SupplyButtonUI supplyButtonUI)
    {
        BreakCampButton.gameObject.SetActive(false);

        foreach (SupplyButtonUI SupplyButtonUI in SupplyButtons)
        {
            SupplyButtonUI.FadeOut();
        }

        // morale3 scales hitpoints, morale scales max mana and morale2 is a flat morale change.
        // NONE is the only penalty, and each richer meal adds one more camping point.
        float morale3;
        float morale;
        int morale2;
        switch (supplyButtonUI.SupplyType)
        {
            case SupplyButtonUI.SupplyTypes.NONE:
                morale3 = -0.1f;
                morale = -0.1f;
                morale2 = -5;

                break;
            case SupplyButtonUI.SupplyTypes.MEAGER:
                morale3 = 0.1f;
                morale = 0.1f;
                morale2 = 5;
                CurrentCampingPoints += 1;
                break;
            case SupplyButtonUI.SupplyTypes.STANDARD:
                morale3 = 0.2f;
                morale = 0.2f;
                morale2 = 10;
                CurrentCampingPoints += 2;
                break;
            case SupplyButtonUI.SupplyTypes.HEARTY:
                morale3 = 0.3f;
                morale = 0.3f;
                morale2 = 15;
                CurrentCampingPoints += 3;
                break;
            default:
                morale3 = 0;
                morale = 0;
                morale2 = 0;
                break;
        }

        if (supplyButtonUI.SupplyType == SupplyButtonUI.SupplyTypes.NONE)
        {
            AudioClipScript.PlaySoundOf(0);
            foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
            {
                if (campingCharacterUI.gameObject.activeSelf)
                    campingCharacterUI.QuestPortraitUI.PlayNegativeMoraleEffect();
            }
        }
        else
        {
            AudioClipScript.PlaySoundOf(1);
            foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
            {
                if (campingCharacterUI.gameObject.activeSelf)
                    campingCharacterUI.QuestPortraitUI.PlayPositiveMoraleEffect();
            }
        }


        foreach (Character character in QuestMapManager.GetLivingCharacters())
        {
            
            // The change is a fraction of current hitpoints, not of the maximum. A character at 40
            // HP gains RoundToInt(40 × 0.2) = 8 with STANDARD and loses 4 with NONE.
            character.ChangeHitpoints(Mathf.RoundToInt(character.getHitpoints() * morale3), character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
            // Mana uses max mana instead: a character with 50 max mana gains RoundToInt(50 × 0.3)
            // = 15 with HEARTY.
            character.ChangeMana(Mathf.RoundToInt(character.GetMaxMana() * morale));
            character.ChangeMorale(morale2);
            // Finite quest-map status effects are cleared whatever meal is chosen, including NONE.
            character.RemoveFiniteQuestMapStatusEffects();
        }

        // Global allies get only the hitpoint change; their mana and morale are left alone.
        foreach (BaseNonPlayableCharacter ally in QuestMapManager.GetGlobalAllies())
        {
            ally.ChangeHitpoints(Mathf.RoundToInt(ally.getHitpoints() * morale3), ally.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
        }



        // Item fetched by a fixed id; the amount that the chosen button needs is removed from the
        // party inventory below.
        BaseItem supplies = QuestMapManager.GlobalDatabase.GetBaseItem("c1d798b7-2a01-40b0-a9e7-b2db30dd8e56");

        int amount = supplyButtonUI.GetSupplyAmountNeeded();

        // Only the title text is tweened, from AvailableSupplies down to the new count over 1.5 s;
        // the inventory removal below happens at once.
        LeanTween.value(AvailableSupplies, AvailableSupplies - amount, 1.5f).setOnUpdate((value) =>
        {
            TitleLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(DistributeSuppliesTextKey, DistributeSuppliesText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", Mathf.RoundToInt(value).ToString())
            });
        });

        QuestMapManager.GetPartyInventory().removeItem(supplies, amount);
        QuestMapManager.UpdateUI();

        // Invoke looks the method up by name, so renaming SetUpCharacters breaks this call without
        // a compile error. The 2 s delay outlasts the 1.5 s title tween.
        Invoke("SetUpCharacters", 2f);
    }

    /// <summary>
    /// Switches to the action stage. It re-enables the buttons, swaps the supply group for the
    /// action group, fades in the select-character label over 0.2 s and prepares each portrait for
    /// camping.
    /// </summary>
    public void SetUpCharacters()
    {
        foreach (Button button in Buttons)
        {
            button.interactable = true;
        }

        SupplyGroup.SetActive(false);

        ButtonGroup.SetActive(true);
        CampPrompt.UpdateUI();

        TitleLabel.text = UtilityClass.GetLocalizedStringTextWithVariables(RemainingActionPointsTextKey, RemainingActionPointsText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", CurrentCampingPoints.ToString())
            });
        SelectCharacterLabel.gameObject.SetActive(true);
        SelectCharacterLabel.alpha = 0;
        LeanTween.value(0, 1f, 0.2f).setOnUpdate((value) =>
        {
            SelectCharacterLabel.alpha = value;
        });

        List<Character> characters = QuestMapManager.GetLivingCharacters();
        for (int i = 0; i < CampingCharacterUIs.Count; i++)
        {
             CampingCharacterUIs[i].QuestPortraitUI.SetUpForCamping();
        }
        // The stage must be RESOLVE_ACTIONS_STAGE before controller input starts, so that a
        // character selection opens that character's action buttons.
        SetState(CampingUIStages.RESOLVE_ACTIONS_STAGE);
        CampActionControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// Targeted actions move to ACTION_STAGE_SELECT_TARGET and wait for OnCampingCharacterSelected
    /// to supply the target. Any other target type runs at once with a null target.
    /// </summary>
    public void OnCampingActionButtonPressed(CampActionUIButton campActionUIButton)
    {
        CurrentSelectedCampAction = campActionUIButton;
        CampingAction campingAction = campActionUIButton.CampingAction;
        if (campingAction.TargetType == CampingAction.TargetTypes.TARGETED_OTHER ||
            campingAction.TargetType == CampingAction.TargetTypes.TARGETED_SELF_OR_OTHER)
        {
            CurrentSelectedCampingCharacter.CampActionButtonsGroup.gameObject.SetActive(false);

            SetState(CampingUIStages.ACTION_STAGE_SELECT_TARGET);
            CampActionSelectTargetControllerInputWindow.StartControllerInput();
            // For TARGETED_SELF_OR_OTHER every character is unselected, the actor included. For
            // TARGETED_OTHER the actor is skipped and stays selected.
            foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
            {
                if (campingAction.TargetType == CampingAction.TargetTypes.TARGETED_SELF_OR_OTHER
                    || CurrentSelectedCampingCharacter != campingCharacterUI)
                    campingCharacterUI.Unselect();
            }
        }
        else
        {
            ExecuteCampAction(campingAction, null);
        }
    }

    /// <summary>
    /// Target selection swaps in the global target cursor with its hotspot at the texture centre,
    /// so a 32×32 texture gives (16, 16). Every other stage restores the default cursor.
    /// </summary>
    public void SetState(CampingUIStages campingUIStage)
    {
        if(campingUIStage == CampingUIStages.ACTION_STAGE_SELECT_TARGET)
        {
            Texture2D cursorTexture = GlobalVariableTable.GetInstance().TargetCursor;
            Cursor.SetCursor(cursorTexture, new Vector2(cursorTexture.width / 2f, cursorTexture.height / 2f), CursorMode.Auto);
        }
        else
        {
            Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        }
        CurrentStage = campingUIStage;
    }

    /// <summary>
    /// Plays one effect per target, with its sound played once for each target, and blocks input
    /// for 1.5 s. It then refreshes each active character UI and re-enables the buttons, the
    /// controller and the cursor.
    /// </summary>
    public IEnumerator PlayCampActionEffect(CampingAction.TargetParticleEffects targetParticleEffect, List<CampingCharacterUI> campingCharacterUIs)
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
        CampActionSelectTargetControllerInputWindow.StopControllerInput();
        CampActionControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        foreach (var button in Buttons)
        {
            button.interactable = false;
        }
        CurrentSelectedCampingCharacter.CampActionButtonsGroup.gameObject.SetActive(false);

        foreach (CampingCharacterUI campingCharacterUI in campingCharacterUIs)
        {
            switch (targetParticleEffect)
            {
                case CampingAction.TargetParticleEffects.HEALING:
                    campingCharacterUI.QuestPortraitUI.PlayHealingEffect();
                    AudioClipScript.PlaySoundOf(2);
                    break;
                case CampingAction.TargetParticleEffects.BUFF_EFFECT:
                    campingCharacterUI.QuestPortraitUI.PlayGenericIconEffect(CurrentSelectedCampAction.CampingAction.Icon.GetSprite());
                    campingCharacterUI.QuestPortraitUI.PlayBuffEffect();
                    AudioClipScript.PlaySoundOf(3);
                    break;
                case CampingAction.TargetParticleEffects.MORALE_EFFECT:
                    campingCharacterUI.QuestPortraitUI.PlayPositiveMoraleEffect();
                    AudioClipScript.PlaySoundOf(3);
                    break;
                case CampingAction.TargetParticleEffects.RELATIONSHIP_EFFECT:
                    campingCharacterUI.QuestPortraitUI.PlayRelationshipEffect(CurrentSelectedCampingCharacter.Character);
                    AudioClipScript.PlaySoundOf(4);
                    break;
                case CampingAction.TargetParticleEffects.MANA_EFFECT:
                    campingCharacterUI.QuestPortraitUI.PlayManaRestoreEffect();
                    AudioClipScript.PlaySoundOf(2);
                    break;
                case CampingAction.TargetParticleEffects.STANDARD:
                    campingCharacterUI.QuestPortraitUI.PlayGenericIconEffect(CurrentSelectedCampAction.CampingAction.Icon.GetSprite());
                    AudioClipScript.PlaySoundOf(3);
                    break;
            }
        }

        QuestMapManager.UpdateUI();
        // The ambush text animates only when an action changed the chance. Any tween still running
        // on the text is cancelled first so two tweens do not write the label at once.
        if(QuestMapManager.GlobalDatabase.CurrentAmbushChance != OldAmbushChance)
        {
            LeanTween.cancel(AmbushChanceText.gameObject);
            // The start value is copied to a local because the field is overwritten on the next
            // line and must hold the new value for the next action.
            int oldAmbushChance = OldAmbushChance;
            OldAmbushChance = QuestMapManager.GlobalDatabase.CurrentAmbushChance;
            LeanTween.value(AmbushChanceText.gameObject, oldAmbushChance, QuestMapManager.GlobalDatabase.CurrentAmbushChance, 0.5f).setOnUpdate((value) =>
            {
                int valueInt = Mathf.RoundToInt(value);
                AmbushChanceText.text = UtilityClass.GetLocalizedStringTextWithVariables(AmbushChanceGameTextKey, AmbushChanceGameText,
                    new List<VariableReplacer>()
                    {
                        new VariableReplacer("#AMOUNT", valueInt.ToString())
                    });
            });
        }
        yield return new WaitForSeconds(1.5f);
        foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
        {
            if(campingCharacterUI.gameObject.activeSelf)
                campingCharacterUI.UpdateUI();

        }
        CurrentSelectedCampingCharacter.CampActionButtonsGroup.gameObject.SetActive(true);
        CampActionControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
        // The actor's own button is kept non-interactable because it is still the selected
        // character.
        CurrentSelectedCampingCharacter.GeneralButtonUI.Button.interactable = false;
        foreach (var button in Buttons)
        {
            button.interactable = true;
        }
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    /// <summary>
    /// Works on an Instantiate copy of the action asset, so assigning the actor and target changes
    /// the copy and not the shared asset. The copy is resolved against QuestMapManager.
    /// </summary>
    public void ExecuteCampAction(CampingAction campingAction, Character target)
    {
        CampingAction newCampingAction = Instantiate(campingAction);
        newCampingAction.AssignCharacter(CurrentSelectedCampingCharacter.Character);
        newCampingAction.AssignTargetCharacter(target);
        newCampingAction.ResolveAction(QuestMapManager);
        SetState(CampingUIStages.RESOLVE_ACTIONS_STAGE);
        // The title counts down over 1 s while the field drops at once: with 5 points and a cost
        // of 2, the label runs 5→3 and CurrentCampingPoints is 3 immediately.
        LeanTween.value(CurrentCampingPoints, CurrentCampingPoints - campingAction.ActionCost, 1).setOnUpdate((value) =>
        {
            TitleLabel.text =
            UtilityClass.GetLocalizedStringTextWithVariables(RemainingActionPointsTextKey, RemainingActionPointsText,
            new List<VariableReplacer>()
            {
                new VariableReplacer("#AMOUNT", Mathf.RoundToInt(value).ToString())
            });
        });
        CurrentCampingPoints -= campingAction.ActionCost;
        CurrentSelectedCampAction.Used = true;
        // Targets come from the resolved copy and are mapped back to their UI entries for the
        // effect.
        StartCoroutine(PlayCampActionEffect(newCampingAction.TargetParticleEffect, GetCampingCharacterUIs(newCampingAction.GetTargets())));
    }

    /// <summary>
    /// Keeps the order of CampingCharacterUIs; characters that have no UI entry are dropped.
    /// </summary>
    public List<CampingCharacterUI> GetCampingCharacterUIs(List<Character> characters) => 
        CampingCharacterUIs.Where(campingCharacter => characters.Contains(campingCharacter.Character)).ToList();
    /// <summary>
    /// Ends the camp by resting. It disables the portrait buttons, restores the cursor, releases
    /// the map lock, hides the window, fades out the music and starts the map's camping animation.
    /// Unlike BreakCamp, it does not call GameMenu.SetDontSave.
    /// </summary>
    public void Rest()
    {
        foreach (CampingCharacterUI campingCharacterUI in CampingCharacterUIs)
        {
            campingCharacterUI.QuestPortraitUI.DisableButtonBehaviour();
        }
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        QuestMapManager.RemoveLock(this);
        gameObject.SetActive(false);
        QuestMapManager.GlobalSoundManager.PublicFadeOutBGM();

        QuestMapManager.StartCampingAnimation();
    }

    /// <summary>
    /// In the action stage a click opens that character's actions and closes the previous
    /// selection. In target selection the click is the target and runs the pending action. Clicks
    /// in the supply stage do nothing.
    /// </summary>
    public void OnCampingCharacterSelected(CampingCharacterUI campingCharacterUI)
    {
        switch (CurrentStage)
        {
            case CampingUIStages.RESOLVE_ACTIONS_STAGE:
                if(SelectCharacterLabel.gameObject.activeSelf)
                    SelectCharacterLabel.gameObject.SetActive(false);
                campingCharacterUI.ShowCampActionButtons();
                // The chosen character's own button is switched off while it is the selection.
                campingCharacterUI.GeneralButtonUI.Button.interactable = false;
                if (CurrentSelectedCampingCharacter != null && CurrentSelectedCampingCharacter != campingCharacterUI) 
                {
                    CurrentSelectedCampingCharacter.CampActionButtonsGroup.gameObject.SetActive(true);
                    CurrentSelectedCampingCharacter.HideCampActionButton();
                    CurrentSelectedCampingCharacter.Unselect();
                }

                CurrentSelectedCampingCharacter = campingCharacterUI;
                break;
            case CampingUIStages.ACTION_STAGE_SELECT_TARGET:
                ExecuteCampAction(CurrentSelectedCampAction.CampingAction, campingCharacterUI.Character);
                break;
        }
    }

    /// <summary>
    /// Leaves without resting. It restores the cursor, turns saving back on, releases the map lock,
    /// hides the window and hands over to QuestMapManager.BreakCamping.
    /// </summary>
    public void BreakCamp()
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
        GameMenu.SetDontSave(false);
        QuestMapManager.RemoveLock(this);
        gameObject.SetActive(false);

        QuestMapManager.BreakCamping();
    }

    public int GetRemainingPoints()
    {
        return CurrentCampingPoints;
    }

    /// <summary>
    /// Stops action-stage controller input whenever the window is hidden, including by Rest and
    /// BreakCamp.
    /// </summary>
    private void OnDisable()
    {
        CampActionControllerInputWindow.StopControllerInput();
    }

    #region Controller Events
    /// <summary>
    /// The empty handlers here and below satisfy the handler interface without doing anything.
    /// </summary>
    public void OnContinueInput()
    {
        
    }

    public void OnStartInput()
    {
        
    }

    public void OnSouthButton()
    {
     
    }

    /// <summary>
    /// East acts as back, checked in this order: in the supply window it breaks camp, otherwise it
    /// closes the extra-actions window, otherwise it cancels target selection.
    /// </summary>
    public void OnEastButton()
    {
        if (SelectSupplyControllerInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            BreakCamp();
        }
        else if(CampAdditionalActionsInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            DisableCampAdditionalActionsInputWindow();
        }
        else if (CampActionSelectTargetControllerInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            CancelCampingActionTarget();
        }

    }

    public void DisableCampAdditionalActionsInputWindow()
    {
        CampAdditionalActionsInputWindow.gameObject.SetActive(false);
    }

    public void OnNorthButton()
    {
        
    }

    public void OnWestButton()
    {
        // West rests, but only while the action-stage window is active.
        if (CampActionControllerInputWindow.IsActive())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            Rest();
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

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        // The back-left shoulder opens the extra-actions window during the supply or action stage;
        // East closes it again.
        if(SelectSupplyControllerInputWindow.IsActive() || CampActionControllerInputWindow.IsActive())
            CampAdditionalActionsInputWindow.gameObject.SetActive(true);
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

    public void OnMoveUp()
    {
        
    }

    public void OnMoveDown()
    {
        
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        
    }



    #endregion
}
