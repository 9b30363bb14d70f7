/*
 * A library service panel that holds a trading window reference; its handlers do nothing.
 */
using UnityEngine;

public class LibraryServices : LocationServices
{
    public LibraryTradingWindowUI LibraryTradingWindowUI;

    public void OpenBookTradingWindow()
    {
    }

    public override void HandleServiceAnimationDone()
    {
    }
}
