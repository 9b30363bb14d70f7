/*
 * A modal window for naming a save. InitWindow has to run first: it registers the window as the
 * controller handler, stores the target slot, clears the text, disables accept and opens text
 * entry. Every edit goes through OnChangeValue, which strips disallowed characters and enables
 * accept only when text remains. Accept writes the save through GlobalSceneManager. If the slot
 * already held a save, it deletes the old one and moves the slot to position 1; otherwise it hands
 * the new save to the slot window. Accept is reached by Return, the Start button or the accept
 * button.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Text.RegularExpressions;

public class NameSaveWindow : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public SaveSlotWindowUI SaveSlotWindowUI;
    public TMP_InputField InputField;
    public Button AcceptButton;
    GlobalSceneManager GlobalSceneManager;
    SaveSlotUI SaveSlotUI;
    public ControllerInputWindow ControllerInputWindow;

    public ControllerPrompt AcceptPrompt;

    public void InitWindow(GlobalSceneManager globalSceneManager, SaveSlotUI saveSlotUI)
    {
        ControllerInputWindow.SetHandler(this);
        SaveSlotUI = saveSlotUI;
        GlobalSceneManager = globalSceneManager;
        InputField.text = "";
        gameObject.SetActive(true);

        // Accept stays disabled until OnChangeValue sees text that is still non-empty after
        // filtering.
        AcceptButton.interactable = false;
        AcceptPrompt.SetInteractable(false);

        // Text entry opens right away, so the player can type without pressing the north button
        // first.
        OnNorthButton();
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public void Accept()
    {
        // The new save is written first, and the slot's old save is deleted only after that.
        SaveData saveData = GlobalSceneManager.SaveGame(InputField.text);

        if (SaveSlotUI.SaveData != null)
        {
            // The old save is deleted by its previous name, which the slot still holds until
            // UpdateSaveData runs.
            GlobalSceneManager.DeleteSave(SaveSlotUI.SaveData.SaveName);

            SaveSlotUI.UpdateSaveData(saveData);

            // The slot moves to index 1 both among its siblings and in SaveSlotUIs, so the
            // on-screen order and the list order stay the same.
            SaveSlotUI.transform.SetSiblingIndex(1);

            SaveSlotWindowUI.SaveSlotUIs.Remove(SaveSlotUI);
            SaveSlotWindowUI.SaveSlotUIs.Insert(1, SaveSlotUI);

            SaveSlotWindowUI.UpdateButtons();
        }
        else
        {
            SaveSlotWindowUI.OnNewSaveCreated(saveData);
        }
        SaveSlotWindowUI.PlaySaveWrittenSound();
        gameObject.SetActive(false);

        // Gives Escape back to the save slot window once this window closes.
        SaveSlotWindowUI.ToggleCanReturnWithEscape(true);
    }

    private void OnEnable()
    {
        // The listener is added on enable and removed on disable, so reopening the window never
        // registers it twice.
        InputField.onEndEdit.AddListener(OnEndEdit);
    }

    private void OnDisable()
    {
        InputField.onEndEdit.RemoveListener(OnEndEdit);
    }

    private void OnEndEdit(string inputString)
    {
        if (string.IsNullOrEmpty(inputString))
        {
            return;
        }

        // Saving happens only when editing ended with Return in this frame; other ways of ending
        // the edit leave the window open.
        if (Input.GetKeyDown(KeyCode.Return))
        {
            GlobalSceneManager.GetGlobalSoundManager().PlayButtonClickedSound();
            Accept();
        }
    }

    public void OnChangeValue(string value)
    {
        // Keeps only word characters, dots, underscores and spaces. For example, "My/Save:1"
        // becomes "MySave1". Writing the result back makes the field show the filtered text.
        string normalized = Regex.Replace(value, "[^\\w\\._ ]", "");
        InputField.text = normalized;

        if (string.IsNullOrEmpty(normalized))
        {
            AcceptButton.interactable = false;
        }
        else
        {
            AcceptButton.interactable = true;
        }

        // The controller prompt mirrors the button, so the Start press and the button are gated by
        // the same condition.
        AcceptPrompt.SetInteractable(AcceptButton.interactable);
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
        // Sends the field's rounded screen position and size to the controller manager for a
        // single-line floating gamepad text input. That call is skipped when the field has no
        // RectTransform, but focus is still given.
        RectTransform rect = InputField.GetComponent<RectTransform>();
        if (rect != null)
        {
            ControllerInputWindow.ControllerInputManager.OnTextInputfieldActivated(Steamworks.EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine, Mathf.RoundToInt(InputField.transform.position.x), Mathf.RoundToInt(InputField.transform.position.y), Mathf.RoundToInt(rect.rect.width), Mathf.RoundToInt(rect.rect.height));
        }
        InputField.ActivateInputField();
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

        // Start saves only when the filtered name is non-empty, the same condition that enables
        // the accept button.
        if (AcceptButton.interactable)
        {
            Accept();
        }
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
