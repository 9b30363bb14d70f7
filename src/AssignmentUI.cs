/*
 * Shows one assignment as a marker on the hub map and keeps it in step with its shared
 * AssignmentState. SetAssignmentState stores the state, hub manager and map UI, then redraws
 * through UpdateUI. UpdateUI switches between two looks. An assignment in progress shows its
 * assigned characters in circles and the completion time left, with the button locked. An open
 * assignment shows the turns until expiry, or no timer, with the button enabled. Pressing the
 * marker hands it to HubMapUI, and hovering toggles the info box.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class AssignmentUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public RectTransform RectTransform;
    public Button ButtonPart;
    public Assignment.AssignmentState CurrentState;
    public TextMeshProUGUI ExpireTimer;
    public TextMeshProUGUI AssignmentText;
    public List<AdventurerUICircle> AdventurerUICircles;
    public HubManager HubManager;
    public GameObject AssignmentImage;
    public GameObject InprogressImage;
    public GameObject AssignedGroup;
    public GameObject InfoBox;
    public GameObject NotifyEffect;
    public Canvas Canvas;
    HubMapUI HubMapUI;

    public void SetAssignmentState(Assignment.AssignmentState assignmentState, HubManager hubManager, HubMapUI hubMapUI)
    {
        HubMapUI = hubMapUI;

        // Reads the camera from the map UI stored on the line above, so these two lines must stay
        // in this order.
        Canvas.worldCamera = HubMapUI.Camera;
        CurrentState = assignmentState;
        HubManager = hubManager;
        InfoBox.SetActive(false);
        UpdateUI();
    }

    public void UpdateUI()
    {
        ExpireTimer.gameObject.SetActive(true);
        AssignmentText.text = UtilityClass.GetLocalizedStringTextWithVariables(CurrentState.Assignment.NameLocalizedString,
            CurrentState.Assignment.NameText);
        if (CurrentState.Assigned)
        {
            InprogressImage.SetActive(true);
            AssignmentImage.SetActive(false);
            // count keeps rising past the number of circles, so extra characters are skipped
            // rather than overflowing. With 5 characters and 3 circles, 3 circles are filled,
            // count ends at 5 and the hiding loop below does nothing.
            int count = 0;
            foreach (Character character in CurrentState.AssignedCharacters)
            {
                if (count < AdventurerUICircles.Count)
                {
                    AdventurerUICircles[count].SetCharacter(character, HubManager.TextManager, HubManager);
                    AdventurerUICircles[count].gameObject.SetActive(true);
                }
                count++;
            }

            // Hides circles left over from a larger earlier group. With 1 character and 3 circles,
            // circles 1 and 2 are turned off.
            if (count < AdventurerUICircles.Count)
            {
                for (int i = count; i < AdventurerUICircles.Count; i++)
                {
                    AdventurerUICircles[i].gameObject.SetActive(false);
                }
            }

            AssignedGroup.SetActive(true);
            ExpireTimer.text = CurrentState.CompletionTImeLeft.ToString();
            // The button is locked while the assignment runs, so OnPress can only be reached for
            // an unassigned marker.
            ButtonPart.interactable = false;
        } else
        {
            InprogressImage.SetActive(false);
            AssignmentImage.SetActive(true);
            AssignedGroup.SetActive(false);
            // Any value of -1 or lower means the assignment has no expiry, so the timer is hidden.
            // Zero is still shown.
            if (CurrentState.TurnsUntilExpired > -1)
            {
                ExpireTimer.text = CurrentState.TurnsUntilExpired.ToString();
            } else
            {
                ExpireTimer.gameObject.SetActive(false);
            }
            ButtonPart.interactable = true;
        }
    }

    private void OnEnable()
    {
        // Noted is stored on the state, so the notify effect plays only on the first enable after
        // the state is created. Every later enable hides it.
        if (!CurrentState.Noted)
        {
            NotifyEffect.SetActive(true);
            CurrentState.Noted = true;
        } else
        {
            NotifyEffect.SetActive(false);
        }
    }

    public void OnPress()
    {
        HubMapUI.OnAssignmentUIButtonPressed(this);
        // Closes the hover box, which would otherwise stay open after the press.
        InfoBox.SetActive(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        InfoBox.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        InfoBox.SetActive(false);
    }
}
