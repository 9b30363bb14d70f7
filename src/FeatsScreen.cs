/*
 * Lets the player browse feats and buy them with reputation points, either for one character or
 * for a whole party. One of the two InitWindow overloads picks the mode, stores the owner and its
 * available points, and opens the window. Selecting a FeatLineUI fills the title, description,
 * requirements and purchase label for that feat. Purchasability is checked against the character
 * or the party depending on CharacterReputation.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FeatsScreen : MonoBehaviour
{
    public List<Feat> AllPersonalFeats;
    public List<Feat> AllPartyFeats;
    public TextMeshProUGUI AvailableReputationPoints;
    /// <summary>
    /// Points read once at InitWindow; UpdateUI only displays this value and nothing in this class
    /// recomputes it.
    /// </summary>
    private int CurrentAvailableReputationPoints;

    public List<FeatLineUI> FeatLineUIs;
    public GameObject FeatLineUIPrefab;

    public Transform FeatGroup;

    public GameObject RequirementsGroup;
    public GameObject TitleOverview;
    public GameObject TitlesScrollview;

    public TextMeshProUGUI FeatMechanicDescription;
    public TextMeshProUGUI RequirementsText;
    public TextMeshProUGUI NoAvailableFeatText;

    public ForceLayoutRefresh ForceLayoutRefresh;

    private FeatLineUI CurrentFeatLineUI;
    private Character CurrentCharacter;
    private AdventurerParty CurrentAdventurerParty;

    /// <summary>
    /// True in character mode and false in party mode; it selects which owner IsPurchasable is
    /// checked against.
    /// </summary>
    private bool CharacterReputation;

    public TextMeshProUGUI TitleText;
    public TextMeshProUGUI DescriptionText;
    public Button PurchaseButton;
    public TextMeshProUGUI PurchaseText;

    public GameText PurchaseGameText;
    public GameText NoAvailableFeatGameText;
    public GameText FeatMechanicGameText;
    TextManager TextManager;
    EventManager EventManager;

    public void InitWindow(Character character, TextManager textManager, EventManager eventManager)
    {
        BaseInit(textManager, eventManager);

        CharacterReputation = true;
        CurrentCharacter = character;
        CurrentAvailableReputationPoints = character.GetAvaileReputationPoints();

        UpdateUI();
        this.gameObject.SetActive(true);
    }

    public void InitWindow(AdventurerParty adventurerParty, TextManager textManager, EventManager eventManager)
    {
        BaseInit(textManager, eventManager);

        CharacterReputation = false;
        CurrentAdventurerParty = adventurerParty;
        CurrentAvailableReputationPoints = adventurerParty.GetAvaileReputationPoints();

        UpdateUI();
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shared start for both modes. It clears the selection, localizes the fixed texts for the
    /// current language, and moves the window to the last sibling so it draws above its sibling UI.
    /// </summary>
    void BaseInit(TextManager textManager, EventManager eventManager)
    {
        this.EventManager = eventManager;

        CurrentFeatLineUI = null;
        TextManager = textManager;
        NoAvailableFeatText.text = NoAvailableFeatGameText.GetText(textManager.CurrentLanguage);
        FeatMechanicDescription.text = FeatMechanicGameText.GetText(textManager.CurrentLanguage);
        this.transform.SetAsLastSibling();
    }

    /// <summary>
    /// With no selection, the feat mechanic description shows and the title overview is hidden.
    /// With a selection the overview is switched off and then on, so its components are disabled
    /// and re-enabled even when it was already active.
    /// </summary>
    public void UpdateUI()
    {
        AvailableReputationPoints.text = CurrentAvailableReputationPoints.ToString();

        if (CurrentFeatLineUI == null)
        {
            TitleOverview.SetActive(false);
            FeatMechanicDescription.gameObject.SetActive(true);
        }
        else
        {
            TitleOverview.SetActive(false);
            TitleOverview.SetActive(true);
            FeatMechanicDescription.gameObject.SetActive(false);
        }
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnReputationLineSelected(FeatLineUI featLineUI)
    {
        if (CurrentFeatLineUI != null)
        {
            // The previous row is only unselected when a different row is chosen.
            if (featLineUI != CurrentFeatLineUI)
            {
                CurrentFeatLineUI.UnSelect();
            }
        }

        CurrentFeatLineUI = featLineUI;

        TitleText.text = CurrentFeatLineUI.Feat.GetName(TextManager);
        DescriptionText.text = CurrentFeatLineUI.Feat.GetDescription(TextManager);

        if (CurrentFeatLineUI.Feat.ObjectRequirement != null)
        {
            // Requirements are joined with newlines, and the empty-string check avoids a leading
            // newline; three requirements give "a\nb\nc".
            string requirementString = "";

            foreach (SingleRequirement requirement in CurrentFeatLineUI.Feat.ObjectRequirement.Requirements)
            {
                if (requirementString != "")
                {
                    requirementString += "\n";
                }

                requirementString += TextManager.GetRequirementDescription(requirement, CurrentCharacter);
            }

            RequirementsText.text = requirementString;
            RequirementsGroup.SetActive(true);
        }
        else
        {
            RequirementsGroup.SetActive(false);
        }

        // The #COST placeholder in the purchase text is replaced by the feat's reputation cost.
        VariableReplacer costReplacer =
            new VariableReplacer("#COST", CurrentFeatLineUI.Feat.ReputationCost.ToString());
        PurchaseText.text = PurchaseGameText.GetText(TextManager.CurrentLanguage,
            new List<VariableReplacer>() { costReplacer });
        
        bool purchasable;
        
        if (CharacterReputation)
        {
            purchasable = CurrentFeatLineUI.Feat.IsPurchasable(CurrentCharacter);
        }
        else
        {
            purchasable = CurrentFeatLineUI.Feat.IsPurchasable(CurrentAdventurerParty);
        }

        // The purchase button is interactable only when the feat can be bought by the current
        // owner.
        if (purchasable)
        {
            PurchaseButton.interactable = true;
        }
        else
        {
            PurchaseButton.interactable = false;
        }

        UpdateUI();
    }
}
