/*
 * Spins an object clockwise around Z, one turn per RotationTime seconds, starting over when
 * enabled.
 */
using UnityEngine;

public class RotatingObject : MonoBehaviour
{
    public GameObject RotateObject;
    public float RotationTime;

    private float Timer;

    private void Update()
    {
        Timer += Time.deltaTime;
        float newModValue = Timer / RotationTime;

        if (newModValue > 1)
        {
            newModValue -= 1;
        }

        // With RotationTime 2 and Timer 1, the fraction is 0.5, giving -180 degrees.
        RotateObject.transform.eulerAngles = new Vector3(0, 0, newModValue * -360);
    }

    private void OnEnable()
    {
        Timer = 0;
    }
}
