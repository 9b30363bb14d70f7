/*
 * Holds integer Width, Height and a Decoration flag set in the inspector.
 */
using UnityEngine;

public class MultipleTileObject : MonoBehaviour
{
    public int Width;
    public int Height;

    public bool Decoration;
}
