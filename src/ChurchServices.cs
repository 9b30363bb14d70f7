/*
 * Church service panel where heal opens the HealWindow; the bless, resurrect and animation-done
 * handlers are empty and InitWindow only defers to LocationServices.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChurchServices : LocationServices
{
    public HealWindow HealWindow;
    public Button HealButton;
    public Button BlessingButton;

    public HubManager HubManager;

    public override void InitWindow()
    {
        base.InitWindow();
    }

    public void OnHeal()
    {
        HealWindow.InitWindow();
    }

    public void OnBless()
    {

    }

    public void OnResurrect()
    {

    }

    public override void HandleServiceAnimationDone()
    {
    }
}
