/*
 * Shows the end-of-battle screen for an outcome. A win fills the loot window with loot and
 * experience and plays the victory animation. The three defeat outcomes play the defeat animation
 * and show a continue button. PARTY_FLED only activates the screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PostBattleScreenUI : MonoBehaviour
{
    public ControllerInputWindow DefeatControllerInputWindow;
    public LootWindowUI LootWindowUI;
    public Animator Animator;
    public Button DefeatContinueButton;
    public TextManager TextManager;
    public void InitScreen(List<ItemStack> loots, int experienceRewards, BattleManagerV2.BattleOutcomes battleOutcome, TextManager textManager, Inventory inventory)
    {
        TextManager = textManager;
        // The loot window is hidden first, and only the win branch gives it data.
        LootWindowUI.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
        switch (battleOutcome)
        {
            case BattleManagerV2.BattleOutcomes.BATTLE_WON:
                DefeatContinueButton.gameObject.SetActive(false);
                LootWindowUI.InitWindow(loots, TextManager, inventory, experienceRewards);
                Animator.Play("PostBattleVictoryAnimation");
                break;
            case BattleManagerV2.BattleOutcomes.TIMER_OVER:
            case BattleManagerV2.BattleOutcomes.PARTY_WIPE:
            case BattleManagerV2.BattleOutcomes.PROTECT_TARGET_DIED:
                LootWindowUI.gameObject.SetActive(false);
                Animator.Play("PostBattleDefeatAnimation");
                DefeatContinueButton.gameObject.SetActive(true);
                break;
            case BattleManagerV2.BattleOutcomes.PARTY_FLED:
                // A fled party gets the active screen with the loot window hidden and no
                // animation.
                break;
        }
    }

    /// <summary>
    /// Hides the loot window whenever the screen is turned off.
    /// </summary>
    private void OnDisable()
    {
        LootWindowUI.gameObject.SetActive(false);
    }

    public void ShowExperienceRewards()
    {
        LootWindowUI.ShowExperienceReward();
    }

    public void StartDefeatControllerInputWindow()
    {
        DefeatControllerInputWindow.StartControllerInput();
    }
    public void OnConfirmDefeat()
    {
        // Ends the battle through the battle manager held by the loot window, then stops
        // controller input on the defeat window.
        LootWindowUI.BattleManager.EndBattle();
        DefeatControllerInputWindow.StopControllerInput();
    }
}
