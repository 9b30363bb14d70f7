/*
 * Base for drop targets: it reports whether a drag is active and handles the drop.
 */
using UnityEngine;

public abstract class DropAreaHandler : MonoBehaviour
{
    public abstract bool IsDragging();
    public abstract void OnDrop();
}
