using UnityEngine;

public class DebugMouseEnter : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// Unity sends these mouse callbacks only to objects with a collider.
    /// </summary>
    void OnMouseEnter()
    {
        Debug.Log("Mouse Enter");
    }
    void OnMouseExit()
    {
        Debug.Log("Mouse Exit");
    }
}
