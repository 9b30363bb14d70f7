using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//light for the entire hubscene to show day and nighttime
public class HubsceneGlobalLightUI : MonoBehaviour
{
    public AudioClipScript AudioClipScript;

    public HubManager HubManager;

    public Animator Animator;

    public GameObject InteractionBlocker;

    private Coroutine SafetyCoroutine;

    /// <summary>
    /// Idea is to not allow to exit the game menu or make an assignment after the day and until nightfall is completed
    /// also called by endday event button when used
    /// </summary>
    public void OnEndDay()
    {
        // Any earlier safety check is stopped before a new one starts, so only one is ever
        // pending.
        StopSafetyCoroutine();
        SafetyCoroutine = StartCoroutine(StartSafetyCoroutine());

        if (!HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            Cursor.visible = false;
        }

        Animator.Play("NightFall");
        InteractionBlocker.SetActive(true);
        HubManager.GameMenu.SetAvailable(false);
        // This lock is released in OnAnimationDone, or by the safety coroutine if NightFall never
        // started playing.
        HubManager.GlobalSceneManager.ControllerInputManager.AddLock(gameObject);
    }

    /// <summary>
    /// called on complete of the nightfall animation
    /// </summary>
    public void OnAnimationDone()
    {
        StopSafetyCoroutine();
        AudioClipScript.StopSound();
        // The day advances before the menu and input are unlocked, so the player cannot act during
        // the switch.
        HubManager.ProgressASingleDay();
        //show what happened in the day and allow user to enter game menu and assignments again after daytime
        HubManager.GameMenu.SetAvailable(true);
        InteractionBlocker.SetActive(false);

        if (!HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
        {
            Cursor.visible = true;
        }

        Animator.Play("Idle");
        HubManager.GlobalSceneManager.ControllerInputManager.RemoveLock(gameObject);
    }

    /// <summary>
    /// a safety measure to stop the game in case the last day already faded away but the game is not ready to start a new day
    /// </summary>
    private void StopSafetyCoroutine()
    {
        if (SafetyCoroutine != null)
        {
            StopCoroutine(SafetyCoroutine);
            SafetyCoroutine = null;
        }
    }

    private IEnumerator StartSafetyCoroutine()
    {
        // Waiting 0.1 s gives the Animator time to enter the NightFall state before it is checked.
        yield return new WaitForSeconds(0.1f);

        // If NightFall is not playing, OnAnimationDone will never fire, so this unblocks the UI
        // here; the day is not advanced in that case.
        if (!Animator.GetCurrentAnimatorStateInfo(0).IsName("NightFall"))
        {
            InteractionBlocker.SetActive(false);
            //show what happened in the day and allow user to enter game menu and assignments again after daytime
            HubManager.GameMenu.SetAvailable(true);

            if (!HubManager.GlobalSceneManager.ControllerInputManager.GetConnectState())
            {
                Cursor.visible = true;
            }

            HubManager.GlobalSceneManager.ControllerInputManager.RemoveLock(this.gameObject);
        }
    }
}
