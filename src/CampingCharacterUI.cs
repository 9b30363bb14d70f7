/*
 * The camp panel for one character, showing a button for each of its class's bonus camping
 * actions. SetCharacter fills and sizes the buttons and stacks them on the panel.
 * ShowCampActionButtons animates them out into a row, and HideCampActionButton animates them back.
 * Controller input on the action window is locked while they move and unlocked by a delayed
 * Invoke, so both methods depend on that timed call. Of the controller callbacks, only the east
 * button does anything: it closes the row and unselects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CampingCharacterUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public Character Character;
    public QuestPortraitUI QuestPortraitUI;
    public CanvasGroup CanvasGroup;
    public CampingUI CampingUI;
    public List<CampActionUIButton> CampActionUIButtons;
    public RectTransform CampActionButtonsGroup;
    public GeneralButtonUI GeneralButtonUI;
    public ControllerInputWindow CampingActionControllerInputwindow;


    /// <summary>
    /// Call this first: it registers this panel as the input window's handler and sets the fields
    /// the other methods use.
    /// </summary>
    public void SetCharacter(Character character, TextManager textManager, CampingUI campingUI)
    {
        CampingActionControllerInputwindow.SetHandler(this);
        CampingUI = campingUI;
        Character = character;
        List<CampingAction> campingActions = new List<CampingAction>();
        // Only class bonus actions are listed. Any beyond the number of buttons get no button.
        campingActions.AddRange(character.CharacterClass.BonusCampingActions);
        float width = 0;
        for (int i = 0; i < CampActionUIButtons.Count; i++)
        {
            if (i < campingActions.Count)
            {
                CampActionUIButtons[i].SetCampingAction(campingActions[i], textManager, campingUI);
                CampActionUIButtons[i].gameObject.SetActive(true);
                // Each shown button adds its width plus a 3-unit gap.
                width += CampActionUIButtons[i].RectTransform.rect.width + 3;
            }
            else
            {
                CampActionUIButtons[i].gameObject.SetActive(false);
            }
        }
        CampActionButtonsGroup.gameObject.SetActive(true);
        // The trailing gap is removed; three 50-wide buttons give 3 × 53 − 3 = 156.
        CampActionButtonsGroup.sizeDelta = new Vector2(width - 3, CampActionButtonsGroup.sizeDelta.y);
        // The buttons start stacked on the panel, so showing them always animates outward from
        // here.
        SetInitialCampActionButtonsPosition();
    }

    public void OnSelect()
    {
        CampingUI.OnCampingCharacterSelected(this);
    }

    public void Unselect()
    {
        // The button is re-enabled only for a character that is still on the quest.
        if (Character != null && !Character.IsCharacterGoneFromQuest())
        {
            GeneralButtonUI.Button.interactable = true;
        }
    }

    public void ResetActionsUsed()
    {
        foreach(CampActionUIButton campActionUIButton in CampActionUIButtons)
        {
            campActionUIButton.Used = false;
        }
    }

    public void UpdateUI()
    {
        foreach (CampActionUIButton campActionUIButton in CampActionUIButtons)
        {
            campActionUIButton.UpdateUI();
        }
    }

    public void ShowCampActionButtons()
    {
        // The lock blocks input on the action window until the animation has finished.
        CampingActionControllerInputwindow.ControllerInputManager.AddLock(gameObject);
        // The first button's centre sits at half its width, and each next one follows at the
        // previous width plus 3.
        float xPosition = CampActionUIButtons[0].RectTransform.rect.width / 2;
        float waitTime = 0;
        foreach(CampActionUIButton campActionUIButton in CampActionUIButtons)
        {
            if (campActionUIButton.gameObject.activeSelf)
            {
                // NextXPosition is stored on the button because the completion callback reads it
                // only after the first tween ends.
                campActionUIButton.NextXPosition = xPosition;
                // A two-step tween: rise to y = 0 in 0.1 s, then slide to the stored x in 0.1 s,
                // which gives the 0.2 s wait.
                LeanTween.value(campActionUIButton.RectTransform.anchoredPosition.y, 0, 0.1f).setOnUpdate((float value) => {
                        campActionUIButton.RectTransform.anchoredPosition = new Vector2(campActionUIButton.RectTransform.anchoredPosition.x, value);
                            }).setOnComplete(() =>
                            {
                                LeanTween.value(campActionUIButton.RectTransform.anchoredPosition.x, campActionUIButton.NextXPosition, 0.1f).setOnUpdate((float value) => { campActionUIButton.RectTransform.anchoredPosition = new Vector2(value, 0); });
                            }
                        );
                xPosition += campActionUIButton.RectTransform.rect.width + 3;
                waitTime = 0.2f;
            }
        }
        CampingActionControllerInputwindow.StartControllerInput();
        // Invoke names the method as a string, so renaming it breaks the unlock. With no active
        // buttons the wait is 0 and the unlock comes on the next frame.
        Invoke("StartCampingActionControllerInputWindow", waitTime);
    }

    private void StartCampingActionControllerInputWindow()
    {
        CampingActionControllerInputwindow.ControllerInputManager.RemoveLock(gameObject);
    }
    private void StopCampingActionControllerInputWindow()
    {
        CampingActionControllerInputwindow.ControllerInputManager.RemoveLock(gameObject);
        // The lock is released before input on the window is stopped.
        CampingActionControllerInputwindow.StopControllerInput();

    }
    public void HideCampActionButton()
    {
        CampingActionControllerInputwindow.ControllerInputManager.AddLock(gameObject);
        float waitTime = 0;
        foreach (CampActionUIButton campActionUIButton in CampActionUIButtons)
        {
            if (campActionUIButton.gameObject.activeSelf)
            {
                // Hiding works in world positions, unlike showing: it moves x to the panel's x,
                // then y to the panel's y.
                LeanTween.value(campActionUIButton.transform.position.x, transform.position.x, 0.1f).setOnUpdate((float value) => { campActionUIButton.transform.position = new Vector2(value, campActionUIButton.transform.position.y); }).setOnComplete(() =>
                {
                    LeanTween.value(campActionUIButton.transform.position.y, transform.position.y, 0.1f).setOnUpdate((float value) => { campActionUIButton.transform.position = new Vector2(transform.position.x, value); });
                }
                );
                waitTime = 0.2f;
            }
        }
        // Input stops only after the 0.2 s return animation, and the lock stays on until then.
        Invoke("StopCampingActionControllerInputWindow", waitTime);
    }

    public void SetInitialCampActionButtonsPosition()
    {
        foreach (CampActionUIButton campActionUIButton in CampActionUIButtons)
        {
            campActionUIButton.transform.position = transform.position;
        }
    }

    /// <summary>
    /// The callbacks from here on, apart from the east button, do nothing for this window.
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

    public void OnEastButton()
    {
        // This runs only while the action window is active, so a press after hiding has no effect.
        if (CampingActionControllerInputwindow.IsActive())
        {
            HideCampActionButton();
            Unselect();
        }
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
