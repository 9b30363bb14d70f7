/*
 * Runs the window for founding a new adventurer party. InitWindow builds a fresh AdventurerParty
 * and resets the name, emblem and background to the first database entries with preset colors. The
 * cycle methods step wrapping indices through the database lists. The color pickers and the custom
 * images window call back into this class to restyle the preview. Accept copies the chosen
 * settings into the party, adds it to the database and hands it to PartyOverviewUI. Controller
 * events arrive through the handler callbacks once Init has registered this window.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Localization;

public class PartyCreationWindow : MonoBehaviour, ColorPicker.IColorPickerHandler, CustomPortraitsWindow.ICustomPortraitsWindowHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public List<ControllerPrompt> ControllerPrompts = new List<ControllerPrompt>();
    public ControllerSelectable ChoseIconSelectable;
    public ControllerSelectable ChoseBackgroundSelectable;

    public TMP_InputField NameInput;
    public Image EmblemBackground, Emblem;

    public LocalizedString PartyIconCountGameTextKey;
    public LocalizedString PartyBackgroundCountGameTextKey;
    public GameText.GameTextStruct PartyIconCountGameText;
    public GameText.GameTextStruct PartyBackgroundCountGameText;
    public TextMeshProUGUI CountText, BackgroundCountText;
    /// <summary>
    /// Zero-based positions into Database.PartyEmblems and PartyBackgrounds. The wrap-around in the
    /// cycle methods keeps them in range, and Accept reads them even while a user image is shown.
    /// </summary>
    int CurrentIndex, CurrentIndexBackground;

    EventManager EventManager;
    HubManager HubManager;

    public Button AcceptButton;
    public PartyOverviewUI PartyOverviewUI;

    public ColorPicker ColorPickerBackground;
    public ColorPicker ColorPickerEmblem;

    public CustomPortraitsWindow CustomPortraitsWindow;
    /// <summary>
    /// The party under construction. It is created anew in InitWindow and only added to the
    /// database by Accept, so Cancel simply drops it.
    /// </summary>
    AdventurerParty AdventurerParty;

    public List<Button> EmblemButtons;
    public List<Button> BackgroundButtons;

    /// <summary>
    /// Must run before controller input is used, because it registers this window as the handler
    /// that ControllerInputWindow forwards button and stick events to.
    /// </summary>
    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
    }

    public void InitWindow(EventManager eventManager, HubManager hubManager)
    {
        // A new party is made on every open, so nothing from a cancelled attempt, including user
        // images, carries over.
        AdventurerParty = new AdventurerParty("");

        HubManager = hubManager;
        EventManager = eventManager;
        this.transform.SetAsLastSibling();

        NameInput.text = "";
        // Both database lists must be non-empty, since index 0 is read directly.
        Emblem.sprite = HubManager.Database.PartyEmblems[0].GetSprite();
        EmblemBackground.sprite = HubManager.Database.PartyBackgrounds[0].GetSprite();
        CurrentIndex = 0;
        CurrentIndexBackground = 0;
        UpdateCountText();
        gameObject.SetActive(true);
        // Accept starts disabled because the name was just cleared; OnChangeName enables it again.
        AcceptButton.interactable = false;

        // Each picker is initialised with the color of one fixed button, index 8 for the
        // background and 5 for the emblem. That button is then picked, which reports back through
        // OnHandleColorPicked and tints the preview.
        ColorPickerBackground.Init(this, ColorPickerBackground.ColorButtons[8].image.color);
        ColorPickerBackground.OnColorPicked(8);
        ColorPickerEmblem.Init(this, ColorPickerEmblem.ColorButtons[5].image.color);
        ColorPickerEmblem.OnColorPicked(5);

        // On a fresh party both user images are null, so these loops enable every preset button;
        // OnCustomPortraitChanged reapplies the same rule.
        foreach (var item in EmblemButtons)
        {
            item.interactable = AdventurerParty.UserEmblem == null;
        }
        foreach (var item in BackgroundButtons)
        {
            item.interactable = AdventurerParty.UserBackground == null;
        }

        UpdatePrompts();
    }


    public void UpdatePrompts()
    {
        foreach (var item in ControllerPrompts)
        {
            item.UpdateUI();
        }
    }

    public void UpdateCountText()
    {
        // Fills the #COUNT placeholder with a one-based position over the list size. For example,
        // CurrentIndex 2 with 10 emblems gives "3/10".
        CountText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyIconCountGameTextKey, PartyIconCountGameText, new List<VariableReplacer>() { new VariableReplacer("#COUNT", (CurrentIndex + 1).ToString() + "/" + HubManager.Database.PartyEmblems.Count.ToString()) });
        BackgroundCountText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyBackgroundCountGameTextKey, PartyBackgroundCountGameText, new List<VariableReplacer>() { new VariableReplacer("#COUNT", (CurrentIndexBackground + 1).ToString() + "/" + HubManager.Database.PartyBackgrounds.Count.ToString()) });
    }

    public void CycleBack()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();

        // Wraps around: stepping back from index 0 jumps to the last emblem, so with ten emblems 0
        // becomes Count - 1 = 9.
        if (CurrentIndex > 0)
        {
            CurrentIndex--;
        }
        else
        {
            CurrentIndex = HubManager.Database.PartyEmblems.Count - 1;
        }

        // A user-supplied emblem overrides the preset. The index still moves and the counter still
        // updates, but the shown sprite stays the same.
        if (AdventurerParty.UserEmblem == null)
        {
            Emblem.sprite = HubManager.Database.PartyEmblems[CurrentIndex].GetSprite();
        }else
        {
            Emblem.sprite = AdventurerParty.UserEmblem;
        }
        UpdateCountText();
    }

    public void CycleForward()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();

        // Stepping forward wraps from the last index back to 0. With ten emblems, 9 + 1 is not
        // below 10, so the index becomes 0.
        if (CurrentIndex + 1 < HubManager.Database.PartyEmblems.Count)
        {
            CurrentIndex++;
        }
        else
        {
            CurrentIndex = 0;
        }

        if (AdventurerParty.UserEmblem == null)
        {
            Emblem.sprite = HubManager.Database.PartyEmblems[CurrentIndex].GetSprite();
        }else
        {
            Emblem.sprite = AdventurerParty.UserEmblem;
        }
        UpdateCountText();
    }

    public void CycleBackBackground()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();

        // Same wrap-around as CycleBack, applied to the background list.
        if (CurrentIndexBackground > 0)
        {
            CurrentIndexBackground--;
        }
        else
        {
            CurrentIndexBackground = HubManager.Database.PartyBackgrounds.Count - 1;
        }

        if (AdventurerParty.UserBackground == null)
        {
            EmblemBackground.sprite = HubManager.Database.PartyBackgrounds[CurrentIndexBackground].GetSprite();
        }else
        {
            EmblemBackground.sprite = AdventurerParty.UserBackground;
        }

        UpdateCountText();
    }

    /// <summary>
    /// Opens the custom images window on the party being built, with this window as its handler.
    /// The controller handlers pass true for the west button and false for the north button.
    /// </summary>
    public void OnCustomPartyImages(bool partyLogo)
    {
        CustomPortraitsWindow.InitWindow(AdventurerParty, this, partyLogo);
    }


    public void CycleForwardBackground()
    {
        HubManager.GlobalSoundManager.PlayButtonClickedSound();

        // Same wrap-around as CycleForward, applied to the background list.
        if (CurrentIndexBackground + 1 < HubManager.Database.PartyBackgrounds.Count)
        {
            CurrentIndexBackground++;
        }
        else
        {
            CurrentIndexBackground = 0;
        }

        if (AdventurerParty.UserBackground == null)
        {
            EmblemBackground.sprite = HubManager.Database.PartyBackgrounds[CurrentIndexBackground].GetSprite();
        }else
        {
            EmblemBackground.sprite = AdventurerParty.UserBackground;
        }

        UpdateCountText();
    }

    /// <summary>
    /// The preset at each current index is stored even when a user image is shown, together with
    /// the tint currently on each preview image.
    /// </summary>
    public void Accept()
    {
        AdventurerParty.Name = NameInput.text;
        AdventurerParty.SetEmblem(HubManager.Database.PartyEmblems[CurrentIndex]);
        AdventurerParty.SetEmblemColor(Emblem.color);
        AdventurerParty.SetEmblemBackground(HubManager.Database.PartyBackgrounds[CurrentIndexBackground]);
        AdventurerParty.SetBackgroundColor(EmblemBackground.color);
        HubManager.Database.AdventurerParties.Add(AdventurerParty);


        // Only the first party ever created raises this story point; the flag stops later
        // creations from raising it again.
        if (!HubManager.Database.FirstPartyCreated)
        {
            HubManager.Database.FirstPartyCreated = true;
            HubManager.Database.OnStoryPointReached(StoryManager.StoryPoints.FIRST_PARTY_CREATED);
        }

        // The window hides before UPDATE_UI is broadcast, so listeners such as the party list
        // refresh and show the new party. The overview then opens on it.
        this.gameObject.SetActive(false);

        EventManager.triggerEvent(Event.EventTypes.UPDATE_UI, null);
        PartyOverviewUI.InitWindow(AdventurerParty);
    }

    public void Cancel()
    {
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Bound to the name field. An empty or null name disables Accept, and the controller prompts
    /// are redrawn after the button state changes.
    /// </summary>
    public void OnChangeName(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            AcceptButton.interactable = false;
        }else
        {
            AcceptButton.interactable = true;
        }
        UpdatePrompts();
    }

    /// <summary>
    /// Callback from both pickers. The sender decides which preview image is tinted; a picker that
    /// matches neither is ignored.
    /// </summary>
    public void OnHandleColorPicked(Color color, ColorPicker colorPicker)
    {
        if (ColorPickerBackground == colorPicker)
        {
            EmblemBackground.color = color;
        }
        else if (ColorPickerEmblem == colorPicker)
        {
            Emblem.color = color;
        }
    }

    /// <summary>
    /// Called back by the custom images window. Where a user image is present, its tint and its
    /// picker are reset to white so the image shows its own colors. Otherwise the preset at the
    /// current index is shown again.
    /// </summary>
    public void OnCustomPortraitChanged()
    {
        if (AdventurerParty.UserEmblem == null)
        {
            Emblem.sprite = HubManager.Database.PartyEmblems[CurrentIndex].GetSprite();
        }else
        {
            Emblem.sprite = AdventurerParty.UserEmblem;
            Emblem.color = Color.white;
            ColorPickerEmblem.Init(this, Color.white);

        }

        if (AdventurerParty.UserBackground == null)
        {
            EmblemBackground.sprite = HubManager.Database.PartyBackgrounds[CurrentIndexBackground].GetSprite();
        }else
        {
            EmblemBackground.sprite = AdventurerParty.UserBackground;
            EmblemBackground.color = Color.white;
            ColorPickerBackground.Init(this, Color.white);
        }

        // Preset buttons are disabled while a user image replaces that layer, and enabled again
        // once the user image is gone.
        foreach (var item in EmblemButtons)
        {
            item.interactable = AdventurerParty.UserEmblem == null;
        }
        foreach (var item in BackgroundButtons)
        {
            item.interactable = AdventurerParty.UserBackground == null;
        }
    }

    public void OnWindowDisabled()
    {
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
    }

    public void OnNorthButton()
    {
        // The north and west buttons open the custom images window, but only when not running on
        // the Steam Deck.
        if (!UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnCustomPartyImages(false);
        }
    }

    public void OnWestButton()
    {
        if (!UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnCustomPartyImages(true);
        }
    }

    /// <summary>
    /// Right and left only cycle when the controller focus is on one of the two chooser
    /// selectables; anywhere else they do nothing here.
    /// </summary>
    public void OnMoveRight()
    {
        if (ControllerInputWindow.CurrentSelected == ChoseIconSelectable)
        {
            CycleForward();
        }
        else if (ControllerInputWindow.CurrentSelected == ChoseBackgroundSelectable)
        {
            CycleForwardBackground();
        }
    }

    public void OnMoveLeft()
    {
        if (ControllerInputWindow.CurrentSelected == ChoseIconSelectable)
        {
            CycleBack();
        }
        else if (ControllerInputWindow.CurrentSelected == ChoseBackgroundSelectable)
        {
            CycleBackBackground();
        }
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    /// <summary>
    /// The start button accepts only while the Accept button is enabled, meaning a name has been
    /// entered, matching the mouse path.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        if (AcceptButton.interactable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            Accept();
        }
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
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
}
