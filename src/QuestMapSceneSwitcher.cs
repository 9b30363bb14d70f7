/*
 * Runs a two-phase animated transition between two quest-map views. StartSwitchPart1 takes a
 * game-menu save lock and a map lock, stores the origin and next handlers, and plays part 1 of the
 * BLEND or CIRCLE animation. The done methods notify both handlers, the origin with true and the
 * next with false. OnSwitchPart2Done releases both locks.
 */
using UnityEngine;

public class QuestMapSceneSwitcher : MonoBehaviour
{
    public Animator Animator;
    public QuestMapManager QuestMapManager;
    public const string CircleSwitchPart1 = "CircleSwitchPart1";
    public const string CircleSwitchPart2 = "CircleSwitchPart2";
    public const string BlendSwitchPart1 = "BlendSwitchPart1";
    public const string BlendSwitchPart2 = "BlendSwitchPart2";
    /// <summary>
    /// Set by StartSwitchPart1 and cleared by InterruptSwitch; while either is null, the done
    /// methods skip the handler calls.
    /// </summary>
    private IQuestMapSceneHandler OriginHandler;
    private IQuestMapSceneHandler NextHandler;
    public Switches CurrentSwitch;
    public enum Switches
    {
        BLEND,
        CIRCLE
    }

    public void StartSwitchPart1(IQuestMapSceneHandler firstHandler, IQuestMapSceneHandler secondHandler, Switches sceneSwitch)
    {
        QuestMapManager.GameMenu.AddGameMenuSaveLock(gameObject);
        QuestMapManager.AddLock(this);
        CurrentSwitch = sceneSwitch;
        OriginHandler = firstHandler;
        NextHandler = secondHandler;
        switch (CurrentSwitch)
        {
            case Switches.BLEND:
                Animator.Play(BlendSwitchPart1);
                break;
            case Switches.CIRCLE:
                Animator.Play(CircleSwitchPart1);
                break;
            default:
                break;
        }
    }

    public void OnSwitchPart1Done()
    {
        if (OriginHandler != null && NextHandler != null)
        {
            OriginHandler.HandleSwitchPart1Done(true);
            NextHandler.HandleSwitchPart1Done(false);
        }
    }

    public void InterruptSwitch()
    {
        OriginHandler = null;
        NextHandler = null;
        Animator.Play("Idle");
    }

    public void StartSwitchPart2()
    {
        // Uses the style stored in StartSwitchPart1, so part 2 matches part 1.
        switch (CurrentSwitch)
        {
            case Switches.BLEND:
                Animator.Play(BlendSwitchPart2);
                break;
            case Switches.CIRCLE:
                Animator.Play(CircleSwitchPart2);
                break;
            default:
                break;
        }
    }

    public void OnSwitchPart2Done()
    {
        QuestMapManager.GameMenu.RemoveGameMenuSaveLock(gameObject);
        if (OriginHandler != null && NextHandler != null)
        {
            OriginHandler.HandleSwitchPart2Done(true);
            NextHandler.HandleSwitchPart2Done(false);
        }
        QuestMapManager.RemoveLock(this); //Zum Schulss, ansonsten könnten beide gleichzeitig einen Switch anfangen
    }
}
