/*
 * Coordinates dragging skills between the equipped and available skill panels. OnStartDrag records
 * the dragged object, highlights both panels, sets IsDragging and hides the error text. OnEndDrag
 * clears the object and flag and removes both highlights, so each drag start needs a matching end.
 * Cancel only deactivates the window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillSelectionWindowUI : MonoBehaviour
{
    public Character Character;

    public Sprite OffensiveIcon;
    public Sprite DefensiveIcon;
    public Sprite SupportIcon;
    public Sprite UtilityIcon;

    public Image SkillTypeIcon;

    SkillDragObject CurrentlyDraggedObject;

    public EquippedSkillsUI EquippedSkillsUI;
    public AvailableSkillsUI AvailableSkillsUI;

    EventManager EventManager;

    public TextMeshProUGUI ErrorText;

    /// <summary>
    /// This is public so other components can tell whether a drag is in progress; while it is
    /// false, GetCurrentlyDragged returns null once a drag has ended.
    /// </summary>
    public bool IsDragging;
    public SkillDragObject GetCurrentlyDragged()
    {
        return CurrentlyDraggedObject;
    }

    public void OnStartDrag(SkillDragObject skillDragObject)
    {
        CurrentlyDraggedObject = skillDragObject;
        EquippedSkillsUI.HighLight();
        AvailableSkillsUI.HighLight();
        IsDragging = true;
        ErrorText.gameObject.SetActive(false);

    }
    public void OnEndDrag()
    {
        IsDragging = false;
        CurrentlyDraggedObject = null;
        EquippedSkillsUI.UnHighLight();
        AvailableSkillsUI.UnHighLight();
    }
    public bool CheckSkillEquippable(SkillDragObject skillDragObject)
    {
        return false;
    }
    public void Accept()
    {
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }
}
