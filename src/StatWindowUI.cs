/*
 * Shows one character's stats across seven table panels and toggles two object lists when selected
 * with a controller. SetCharacter stores the character and pushes it to every table;
 * PublicUpdateUI repeats that push only while this object is active.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatWindowUI : MonoBehaviour
{
    public Character Character;
    public AttributeTableUI AttributeTableUI;
    public BattleStatsTableUI BattleStatsTableUI;
    public DotResistanceTableUI DotResistanceTableUI;
    public DamageResistanceTableUI DamageResistanceTableUI;
    public EmpowerementTable EmpowerementTable;
    public PenetrationTable PenetrationTable;
    public AttributeGrowthTableUI AttributeGrowthTableUI;

    public List<GameObject> ControllerObjectsToHide = new List<GameObject>();
    public List<GameObject> ControllerObjectsToShow = new List<GameObject>();
    public List<ControllerSelectable> ControllerSelectables = new List<ControllerSelectable>();

    public void SetCharacter(Character character)
    {
        Character = character;
        UpdateUI();
    }

    public void SetControllerSelectableListeners(ControllerSelectable.IControllerSelectableListener listener)
    {
        // Registers the same listener on every controller selectable of the window.
        foreach (var controllerSelectable in ControllerSelectables)
        {
            controllerSelectable.AddListener(listener);
        }
    }

    private void UpdateUI()
    {
        BattleStatsTableUI.SetCharacter(Character);
        AttributeTableUI.SetCharacter(Character);
        DotResistanceTableUI.SetCharacter(Character);
        DamageResistanceTableUI.SetCharacter(Character);
        EmpowerementTable.SetCharacter(Character);
        PenetrationTable.SetCharacter(Character);
        AttributeGrowthTableUI.SetCharacter(Character);
    }

    public void PublicUpdateUI()
    {
        // activeSelf checks only this object's own flag, so an inactive parent does not stop the
        // refresh.
        if (gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    public void OnSelect()
    {
        // OnSelect hides one list and shows the other; OnUnselect reverses both.
        foreach (var item in ControllerObjectsToHide)
        {
            item.SetActive(false);
        }
        foreach (var item in ControllerObjectsToShow)
        {
            item.SetActive(true);
        }
    }

    public void OnUnselect()
    {
        foreach (var item in ControllerObjectsToHide)
        {
            item.SetActive(true);
        }
        foreach (var item in ControllerObjectsToShow)
        {
            item.SetActive(false);
        }
    }

}
