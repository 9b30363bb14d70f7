using UnityEngine;
using Steamworks;
using UnityEngine.InputSystem;

/// <summary>
/// Empty component; adding it to a scene has no runtime effect.
/// </summary>
public class TestStart : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
