/*
 * Acts on the end of a blacksmith service animation according to the current state: in the
 * CRAFTING state it tells the crafting window to craft its item, and the MODIFY state triggers
 * nothing here.
 */
using UnityEngine;

public class BlacksmithServices : LocationServices
{
    public CraftingWindowUI CraftingWindowUI; 
    public enum BlacksmithServiceStates
    {
        CRAFTING = 0, 
        MODIFY = 1
    }

    public BlacksmithServiceStates BlacksmithServiceState;

    public override void HandleServiceAnimationDone()
    {
        switch(BlacksmithServiceState)
        {
            case BlacksmithServiceStates.CRAFTING: CraftingWindowUI.CraftItem(); break; 
        }
    }

    public void OpenCraftingWindow()
    {
        
    }
}
