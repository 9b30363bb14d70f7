/*
 * Controls a character's eyes: ChangeEyeColor tints every renderer in EyeColorRenders, and
 * changeEyeState shows exactly one of the Attack, Hit, Idle and Casting1 objects for the given
 * face state.
 */
using System.Collections.Generic;
using UnityEngine;

public class EyeMonoB : MonoBehaviour
{
    public List<SpriteRenderer> EyeColorRenders;
    public GameObject Attack;
    public GameObject Hit;
    public GameObject Idle;
    public GameObject Casting1;

    public enum EyeStates
    {
        NORMAL, CLOSED, SERIOUS
    }

    /// <summary>
    /// Applies the same color to each listed renderer; an empty list changes nothing.
    /// </summary>
    public void ChangeEyeColor(Color eyeColor)
    {
        foreach (SpriteRenderer spriteRender in EyeColorRenders)
        {
            spriteRender.color = eyeColor;
        }
    }

    /// <summary>
    /// Each case hides the other three objects before showing its own, so only one expression is
    /// visible afterward; a face state not matched by these four cases leaves the objects as they
    /// were.
    /// </summary>
    public void changeEyeState(UtilityClass.FaceStates face)
    {
        switch (face)
        {
            case UtilityClass.FaceStates.ATTACK:
                Hit.SetActive(false);
                Idle.SetActive(false);
                Casting1.SetActive(false);
                Attack.SetActive(true);
                break;
            case UtilityClass.FaceStates.HIT:
                Attack.SetActive(false);
                Idle.SetActive(false);
                Casting1.SetActive(false);
                Hit.SetActive(true);
                break;
            case UtilityClass.FaceStates.IDLE:
                Attack.SetActive(false);
                Hit.SetActive(false);
                Casting1.SetActive(false);
                Idle.SetActive(true);
                break;
            case UtilityClass.FaceStates.CASTING_1:
                Attack.SetActive(false);
                Hit.SetActive(false);
                Idle.SetActive(false);
                Casting1.SetActive(true);
                break;
        }
    }
}
