/*
 * On a Space release, tweens this object to Vector3 over 50 seconds; Running blocks any further
 * start.
 */
using UnityEngine;

public class ShortCameraPan : MonoBehaviour
{
    public Vector3 Vector3;
    public bool Running;

    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyUp(KeyCode.Space) && !Running)
        {
            Running = true;
            LeanTween.move(gameObject, Vector3, 50);
        }
    }
}
