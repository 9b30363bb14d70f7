/*
 * Controls a character's face: ChangeEyeColor tints the listed eye renderers, and changeFaceState
 * shows exactly one of the Attack, Hit, Idle and Chanting objects for the given face state.
 */
using System.Collections.Generic;
using UnityEngine;

public class FaceMonoB : MonoBehaviour
{
    public List<SpriteRenderer> EyeColorRenders;
    public GameObject Attack;
    public GameObject Hit;
    public GameObject Idle;
    public GameObject Chanting;

    public void ChangeEyeColor(Color eyeColor)
    {
        // A null list is skipped, so a face without tintable eyes can leave EyeColorRenders unset.
        if (EyeColorRenders != null)
        {
            foreach (SpriteRenderer spriteRender in EyeColorRenders)
            {
                spriteRender.color = eyeColor;
            }
        }
    }

    /// <summary>
    /// Each case hides the other three objects before showing its own; CASTING_1 maps to the
    /// Chanting object, and a face state not matched by these four cases changes nothing.
    /// </summary>
    public void changeFaceState(UtilityClass.FaceStates face)
    {
        switch (face)
        {
            case UtilityClass.FaceStates.ATTACK:
                Hit.SetActive(false);
                Idle.SetActive(false);
                Chanting.SetActive(false);
                Attack.SetActive(true);
                break;
            case UtilityClass.FaceStates.HIT:
                Attack.SetActive(false);
                Idle.SetActive(false);
                Chanting.SetActive(false);
                Hit.SetActive(true);
                break;
            case UtilityClass.FaceStates.IDLE:
                Attack.SetActive(false);
                Hit.SetActive(false);
                Chanting.SetActive(false);
                Idle.SetActive(true);
                break;
            case UtilityClass.FaceStates.CASTING_1:
                Attack.SetActive(false);
                Hit.SetActive(false);
                Idle.SetActive(false);
                Chanting.SetActive(true);
                break;
        }
    }
}
