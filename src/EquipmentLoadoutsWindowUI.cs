/*
 * Runs the loadout window for one character's class in either save mode, where a pressed slot
 * saves a loadout for the character under that slot number, or load mode, where a pressed slot
 * applies the stored loadout to the character. Init fills the slot UIs from the Database's
 * loadouts for that class and shows the window's parent object. Pressing a slot or the
 * controller's east button hides the window again. Deleting goes through a confirm message box:
 * ClearLoadout remembers the slot in DeleteNumber, and HandleOption acts on it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EquipmentLoadoutsWindowUI : MonoBehaviour, IMessageBoxHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public UnityEngine.Localization.LocalizedString DeleteWarningTitleGameTextKey;
    public UnityEngine.Localization.LocalizedString DeleteWarningDescriptionGameTextKey;
    public GameText.GameTextStruct DeleteWarningTitleGameText;
    public GameText.GameTextStruct DeleteWarningDescriptionGameText;

    public CanvasGroup CanvasGroup;
    public RectTransform RectTransform;
    public bool SaveMode;
    public TextMeshProUGUI TitleText;


    public UnityEngine.Localization.LocalizedString TitleGameTextKey;

    public GameText.GameTextStruct TitleGameText;
    public List<EquipmentLoadoutSlotUI> EquipmentSlotUIs;
    private Character Character;
    public HubManager HubManager;

    public ControllerInputWindow ControllerInputWindow;

    /// <summary>
    /// Holds the slot number between ClearLoadout opening the message box and HandleOption
    /// receiving the answer.
    /// </summary>
    private int DeleteNumber;

    public ControllerPrompt SelectPrompt;
    public ControllerPrompt DeletePrompt;

    /// <summary>
    /// Registers the controller handler and re-inits every slot's controller selection on each
    /// call, so the Init that runs after a clear repeats these steps.
    /// </summary>
    public void Init(Character character, bool savemode)
    {
        ControllerInputWindow.SetHandler(this);


        foreach (EquipmentLoadoutSlotUI equipmentLoadoutSlotUI in EquipmentSlotUIs)
        {
            equipmentLoadoutSlotUI.ControllerInit();
        }


        Character = character;
        TitleText.text = UtilityClass.GetLocalizedStringTextWithVariables(TitleGameTextKey, TitleGameText, new List<VariableReplacer>() { new VariableReplacer("#CLASSNAME", Character.CharacterClass.GetClassName(HubManager.TextManager)) });
        SaveMode = savemode;

        // A class with no stored loadouts gets six null entries, so every slot shows empty.
        Database.ClassLoadout[] classLoadouts = HubManager.Database.ClassLoadOuts.GetValueOrDefault(character.CharacterClass);
        if (classLoadouts == null)
        {
            classLoadouts = new Database.ClassLoadout[6];
        }

        // Loadouts beyond the number of slot UIs are skipped. For example, six loadouts and four
        // slot UIs fill only the first four.
        for (int i = 0; i < classLoadouts.Length; i += 1)
        {
            if (i < EquipmentSlotUIs.Count)
            {
                EquipmentSlotUIs[i].InitSlot(classLoadouts[i], savemode, character, HubManager.TextManager);

            }

        }
        this.gameObject.transform.parent.gameObject.SetActive(true);

    }

    /// <summary>
    /// In save mode, the pressed slot is redrawn from the loadout just saved and
    /// EQUIPMENTLOADOUT_SAVED is fired. In load mode, the slot's loadout goes to the character.
    /// Both modes then refresh the UI and close the window.
    /// </summary>
    public void OnSlotPressed(EquipmentLoadoutSlotUI equipmentLoadoutSlotUI)
    {
        if (SaveMode == true)
        {
            Database.ClassLoadout classLoadout = HubManager.Database.SaveClassLoadout(Character, equipmentLoadoutSlotUI.SlotNumber);
            equipmentLoadoutSlotUI.InitSlot(classLoadout, SaveMode, Character, HubManager.TextManager);
            HubManager.EventManager.triggerEvent(Event.EventTypes.EQUIPMENTLOADOUT_SAVED);
        }
        else
        {
            Character.LoadClassout(equipmentLoadoutSlotUI.ClassLoadout, HubManager, true);
        }
        HubManager.EventManager.UpdateUI();
        Close();
    }


    public void ClearLoadout(int number)
    {
        DeleteNumber = number;
        // The option order matters: CONFIRM is index 0 and CANCEL is index 1. The answer arrives
        // in HandleOption because this window is passed as the handler.
        HubManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(DeleteWarningTitleGameTextKey, DeleteWarningTitleGameText), UtilityClass.GetLocalizedStringTextWithVariables(DeleteWarningDescriptionGameTextKey, DeleteWarningDescriptionGameText), new List<string>() { HubManager.TextManager.GetTextByID("CONFIRM"), HubManager.TextManager.GetTextByID("CANCEL") }, this);

    }

    public void Close()
    {
        this.gameObject.transform.parent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only index 0, CONFIRM, deletes; cancelling changes nothing. After deletion, Init rebuilds
    /// all slots so icons, buttons and clear states reflect the removal.
    /// </summary>
    public void HandleOption(int index)
    {
        if (index == 0)
        {
            HubManager.Database.ClearClassLoadout(Character, DeleteNumber);
            Init(Character, SaveMode);

        }
    }

    public void HandleConfirm()
    {

    }

    /// <summary>
    /// Prompts follow the focused slot: delete matches its clear button and select matches its main
    /// button.
    /// </summary>
    public void OnControllerButtonSelect(EquipmentLoadoutSlotUI equipmentLoadoutSlotUI)
    {
        DeletePrompt.SetInteractable(equipmentLoadoutSlotUI.ClearButton.interactable);
        SelectPrompt.SetInteractable(equipmentLoadoutSlotUI.Button.Button.interactable);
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

    /// <summary>
    /// The east button closes the window without saving or loading.
    /// </summary>
    public void OnEastButton()
    {
        this.Close();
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
