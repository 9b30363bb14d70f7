/*
 * Shows one quest inventory loadout as a clickable line: SetLoadout fills in the name and item
 * slots and resets the selection, a click selects the line and hands it to PreparationWindowUI,
 * and Unselect returns it to the unselected colour. The line never unselects itself.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QuestInventoryLoadoutLine : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public TextMeshProUGUI LoadoutNameText;
    public Image Background;
    public Image Highlight;

    public PreparationWindowUI PreparationWindowUI;

    public Database.QuestInventoryLoadoutStruct QuestInventoryLoadoutStruct;

    public List<ItemUI> ItemUIs;

    /// <summary>
    /// While true, repeat clicks and hover highlighting are ignored.
    /// </summary>
    private bool Selected;

    public void SetLoadout(Database.QuestInventoryLoadoutStruct questInventoryLoadoutStruct, PreparationWindowUI preparationWindowUI)
    {
        PreparationWindowUI = preparationWindowUI;
        Selected = false;
        Background.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        Highlight.gameObject.SetActive(false);
        LoadoutNameText.text = questInventoryLoadoutStruct.LoadoutName;
        QuestInventoryLoadoutStruct = questInventoryLoadoutStruct;
        // Slots beyond the loadout's item count are hidden. With five ItemUIs and three items,
        // slots 0 to 2 show items and slots 3 and 4 are hidden; items past the slot count are not
        // shown at all.
        for (var i = 0; i < ItemUIs.Count; i++)
        {
            if (i < questInventoryLoadoutStruct.Loadout.Count)
            {
                // Reads PreparationWindowUI.TextManager, so PreparationWindowUI has to be assigned
                // first, as the opening line of this method does.
                ItemUIs[i].SetItem(questInventoryLoadoutStruct.Loadout[i], null, null, PreparationWindowUI.TextManager);
                ItemUIs[i].gameObject.SetActive(true);
            }
            else
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnSelect()
    {
        Selected = true;
        // Selected is set before the window callback, so OnPointerClick ignores any further click
        // on this line from then on.
        PreparationWindowUI.OnSelectLoadout(this);
        Background.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
    }

    public void Unselect()
    {
        Background.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
        Selected = false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (!Selected)
        {
            PreparationWindowUI.GlobalSoundManager.PlayButtonClickedSound();
            OnSelect();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            Highlight.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Hides the highlight even on a selected line, because entering a selected line never
        // shows it.
        Highlight.gameObject.SetActive(false);
    }
}
