/*
 * Places a cursor marker on a chosen UI target and moves it to that target's position every frame.
 */
using UnityEngine;

public class ControllerCursor : MonoBehaviour
{
    public Transform CursorTarget;

    public void SetTarget(Transform transformTarget, bool reverse, bool lookingDown)
    {
        CursorTarget = transformTarget;
        float zRotation = 0;
        float yRotation = 0;
        // reverse turns the cursor 180 degrees about the Y axis and lookingDown turns it 90
        // degrees about Z. Both can apply together, giving (0, 180, 90).
        if (reverse)
        {
            zRotation = 180;
        }

        if (lookingDown)
        {
            yRotation = 90;
        }
        transform.eulerAngles = new Vector3(0, zRotation, yRotation);
    }
    private void Update()
    {
        // The position is copied every frame, so the cursor follows a moving target; with no
        // target it stays where it last was.
        if(CursorTarget != null)
        {
            transform.position = CursorTarget.position;
        }
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }
}
