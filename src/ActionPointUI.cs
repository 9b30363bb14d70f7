/*
 * Drives one action point marker: Init shows it and plays the idle animation, RemoveActionPoint
 * plays the removal animation, and SetInactive hides the object again.
 */
using UnityEngine;

public class ActionPointUI : MonoBehaviour
{
    public Animator Animator;
    public const string ANIMATION_IDLE = "ActionPointIdle";
    public const string ANIMATION_REMOVE = "ActionPointRemove";

    public void Init()
    {
        this.gameObject.SetActive(true);
        Animator.Play(ANIMATION_IDLE);
    }

    public void RemoveActionPoint()
    {
        Animator.Play(ANIMATION_REMOVE);
    }

    public void SetInactive()
    {
        this.gameObject.SetActive(false);
    }
}
