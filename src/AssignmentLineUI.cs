using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One line of the assignment board: name, image and a day counter, which counts down to the
/// expiry of an open assignment or to the return of the adventurers sent. A left click opens the
/// assignment.
/// </summary>
public class AssignmentLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Assignment.AssignmentState AssignmentState;
    public TextMeshProUGUI AssignmentTitle;
    public Image AssignmentImage;
    public TextMeshProUGUI TimerText;
    public GameObject InProgressObject;
    public GameObject HighlightImage;

    private AssignmentBoardUI AssignmentBoardUI;

    public void SetAssignmentState(Assignment.AssignmentState assignmentState, AssignmentBoardUI assignmentBoardUI)
    {
        AssignmentState = assignmentState;
        AssignmentBoardUI = assignmentBoardUI;
        HighlightImage.SetActive(false);
        UpdateUI();
    }

    public void UpdateUI()
    {
        Assignment assignment = AssignmentState.Assignment;
        AssignmentTitle.text = UtilityClass.GetLocalizedStringTextWithVariables(assignment.NameLocalizedString, assignment.NameText);
        AssignmentImage.sprite = assignment.Image;
        InProgressObject.SetActive(AssignmentState.Assigned);

        if (AssignmentState.Assigned)
        {
            TimerText.text = AssignmentState.CompletionTImeLeft.ToString();
            TimerText.gameObject.SetActive(true);
        }
        // A value of -1 or below means the assignment never expires, so the counter is hidden.
        else if (AssignmentState.TurnsUntilExpired > -1)
        {
            TimerText.text = AssignmentState.TurnsUntilExpired.ToString();
            TimerText.gameObject.SetActive(true);
        }
        else
        {
            TimerText.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            AssignmentBoardUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            HighlightImage.SetActive(false);
            AssignmentBoardUI.OpenAssignment(AssignmentState);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        HighlightImage.SetActive(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        HighlightImage.SetActive(false);
    }
}
