/*
 * Tavern location services: opening recruitment initializes the recruitment window, InitWindow
 * only defers to the base, and the animation-done hook does nothing.
 */
using UnityEngine;

public class TavernServices : LocationServices
{
    public RecruitmentWindowUI RecruitmentWindowUI;
    public HubManager HubManager;

    public UnityEngine.UI.Button RecruitButton;

    public void OpenRecruitmentWindow()
    {
        RecruitmentWindowUI.InitWindow();
    }

    public override void InitWindow()
    {
        base.InitWindow();

    }

    public override void HandleServiceAnimationDone()
    {
    }
}
