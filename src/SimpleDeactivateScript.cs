/*
 * Hides its own GameObject whenever Deactivate is called.
 */
using UnityEngine;

public class SimpleDeactivateScript : MonoBehaviour
{
    public void Deactivate() 
    {
        gameObject.SetActive(false);
    }
}
