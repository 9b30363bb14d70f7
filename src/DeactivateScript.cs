/*
 * Deactivate switches off the GameObject this component sits on.
 */
using UnityEngine;

public class DeactivateScript : MonoBehaviour
{
    public void Deactivate()
    {
        gameObject.SetActive(false);
    }
}
