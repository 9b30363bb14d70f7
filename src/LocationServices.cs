/*
 * Base for location service panels: opening activates the object, closing deactivates it, and
 * subclasses handle animation completion.
 */
using UnityEngine;

public abstract class LocationServices : MonoBehaviour
{
    public abstract void HandleServiceAnimationDone();
    public virtual void InitWindow()
    {
        gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        gameObject.SetActive(false);
    }
}
