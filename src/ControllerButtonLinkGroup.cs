/*
 * Refreshes a set of ControllerButtonLinks together, either on demand through UpdateUI or each
 * time this object is enabled when UpdateOnEnable is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerButtonLinkGroup : MonoBehaviour
{
    public List<ControllerButtonLink> ControllerButtonLinks = new List<ControllerButtonLink>();
    public bool UpdateOnEnable;

    private void OnEnable()
    {
        if (UpdateOnEnable)
        {
            UpdateUI();
        }
    }

    public void UpdateUI()
    {
        foreach(ControllerButtonLink controllerButtonLink in ControllerButtonLinks)
        {
            controllerButtonLink.UpdateUI();
        }
    }

}
