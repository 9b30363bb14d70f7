using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Assignment board. It shows one line for every assignment on the board, that is every state in
/// HubManager.Database.ActiveAssignments, whether still open or already underway. Line objects are
/// reused and extended but never destroyed.
/// </summary>
public class AssignmentBoardUI : MonoBehaviour
{
    public HubManager HubManager;
    public AssignmentWindowUI AssignmentWindowUI;

    public List<AssignmentLineUI> AssignmentLineUIs = new List<AssignmentLineUI>();
    public GameObject AssignmentLinePrefab;
    public Transform AssignmentGroup;
    public GameObject NoAssignmentsObject;

    public void InitWindow()
    {
        UpdateUI();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Rebinds the lines to the assignments in list order and hides the lines left over.
    /// </summary>
    public void UpdateUI()
    {
        int i = 0;

        foreach (Assignment.AssignmentState assignmentState in HubManager.Database.ActiveAssignments)
        {
            if (i < AssignmentLineUIs.Count)
            {
                AssignmentLineUIs[i].SetAssignmentState(assignmentState, this);
                AssignmentLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                AssignmentLineUI assignmentLineUI = Instantiate(AssignmentLinePrefab, AssignmentGroup).GetComponent<AssignmentLineUI>();
                assignmentLineUI.SetAssignmentState(assignmentState, this);
                AssignmentLineUIs.Add(assignmentLineUI);
            }

            i++;
        }

        for (int j = i; j < AssignmentLineUIs.Count; j++)
        {
            AssignmentLineUIs[j].gameObject.SetActive(false);
        }

        NoAssignmentsObject.SetActive(i == 0);
    }

    /// <summary>
    /// Opens the detail window; for an assignment already underway it shows who was sent.
    /// </summary>
    public void OpenAssignment(Assignment.AssignmentState assignmentState)
    {
        AssignmentWindowUI.InitWindow(assignmentState, HubManager.TextManager);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }
}
