/*
 * When a gamepad selects a skill button, this shows the skill's name in the button text and then
 * runs the base selection. Buttons that are not skills skip the name.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SkillActionButtonUIControllerSupport : ActionButtonUIControllerSupport
{
    public override void OnSelect(ControllerSelectable controllerSelectable)
    {
        SkillUI skillUI = ActionButtonUI as SkillUI;
        if (skillUI != null)
        {
            TextMeshProUGUI.text = skillUI.Skill.GetName();
            StartCoroutine(SubmeshMask());
        }

        base.OnSelect(controllerSelectable);
    }

    private IEnumerator SubmeshMask()
    {
        // Waits until after the next fixed update, then marks every TMP submesh under the text as
        // not maskable.
        yield return new WaitForFixedUpdate();

        // Bug with TMP one frame after selection
        foreach (TMP_SubMeshUI subMesh in TextMeshProUGUI.GetComponentsInChildren<TMP_SubMeshUI>())
        {
            subMesh.maskable = false;
        }
    }
}
