/*
 * Runs the church's donation tab: it shows the donate cost, takes gold to replace the active
 * blessing with a random one from PossibleBlessings, and displays that blessing. Init must run
 * first, because it stores the TextManager that every later UpdateUI uses and registers this
 * object as the controller handler. InitWindow then shows the panel and refreshes it. On a
 * controller, north donates, east leaves the church and a right-stick press toggles the blessing
 * tooltip.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ChurchDonateBoxUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerPrompt DetailsPrompt;

    public Church Church;
    public HubManager HubManager;

    public List<QuestMapEffect> PossibleBlessings;
    public Button DonateButton;
    public ControllerPrompt DonatePrompt;
    public GameObject CurrentBlessingObject;
    public HubEffectScreenUI HubEffectScreenUI;
    public List<QuestMapEffectUI> QuestMapEffectUIs;
    public QuestMapEffectUI QuestMapEffectUI;

    private TextManager TextManager;

    public LocalizedString DonateGameTextKey;
    public GameText.GameTextStruct DonateGameText;
    public TMPro.TextMeshProUGUI DonateButtonText;

    public void Init(TextManager textManager)
    {
        TextManager = textManager;
        ControllerInputWindow.SetHandler(this);
    }

    public void InitWindow()
    {
        gameObject.SetActive(true);
        UpdateUI();
    }

    public void OnDonate()
    {
        // Random.Range with int bounds excludes the upper bound, so the pick is an index from 0 to
        // Count - 1; any earlier blessing is overwritten.
        HubManager.Database.CurrentActiveBlessing = PossibleBlessings[Random.Range(0, PossibleBlessings.Count)];
        // Whether the player can afford it is decided in UpdateUI through
        // DonateButton.interactable, which OnNorthButton checks before calling this method.
        HubManager.RemoveGold(GlobalVariableTable.GetInstance().DonateCost);
        // Refreshes after paying so the button turns off if the remaining gold is now below the
        // cost.
        UpdateUI();

        HubEffectScreenUI.TriggerBlessingReceivedEffect(HubManager.Database.CurrentActiveBlessing, TextManager);
    }

    public void UpdateUI()
    {
        DonateButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(DonateGameTextKey, DonateGameText, new List<VariableReplacer>() {
            new VariableReplacer("#COST", GlobalVariableTable.GetInstance().DonateCost)
        });
        // With a cost of 50, holding 49 gold disables the button and holding 50 enables it.
        if(HubManager.GetGold() < GlobalVariableTable.GetInstance().DonateCost)
        {
            DonateButton.interactable = false;
        }
        else
        {
            DonateButton.interactable = true;
        }
        DonatePrompt.UpdateUI();
        foreach(var questMapEffectUI in QuestMapEffectUIs)
        {
            questMapEffectUI.SetQuestMapEffect(HubManager.Database.CurrentActiveBlessing, TextManager);
        }
        // The details prompt follows only the single QuestMapEffectUI, not the list above, and
        // stays hidden while no blessing is set.
        DetailsPrompt.gameObject.SetActive(QuestMapEffectUI.HasQuestMapEffect());
    }

    #region Controller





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
        Church.ControllerExitLocation();
    }

    public void OnNorthButton()
    {
        if (DonateButton.interactable)
        {
            OnDonate();
        }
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

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }
    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        // A second press while the tooltip is open hides it, so the stick press works as a toggle;
        // with no blessing set it does nothing.
        if (QuestMapEffectUI.HasQuestMapEffect())
        {
            if (QuestMapEffectUI.ToolTip.IsShowingTooltip())
            {
                QuestMapEffectUI.ToolTip.HideToolTip();
            }
            else
            {
                QuestMapEffectUI.ShowTooltipController();
            }
        }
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
