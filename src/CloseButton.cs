/*
 * Deactivates its own GameObject whenever CloseWindow is called.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
    public void CloseWindow()
    {
        gameObject.SetActive(false);
    }
}
