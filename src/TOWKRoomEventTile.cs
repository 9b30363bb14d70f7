/*
 * MonoBehaviour whose Start and Update bodies are both empty.
 */
using UnityEngine;

public class TOWKRoomEventTile : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
