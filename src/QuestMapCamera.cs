/*
 * Moves a map view with the mouse. Right-drag pans it, the scroll wheel changes the camera's
 * orthographic size, and MoveToPosition glides it to a point over MoveTime seconds when run as a
 * coroutine. Panning adds, every frame, the gap between the world point grabbed on press and the
 * world point now under the cursor.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QuestMapCamera : MonoBehaviour
{
    Vector3 DragOrigin;

    public Camera Camera;

    public float MinZoom;
    public float MaxZoom;
    public float ZoomStep;

    public float MoveTime = 1f;

    void Start()
    {

    }

    void Update()
    {
        CameraInput();
    }

    void CameraInput()
    {
        if (Input.GetMouseButtonDown(1))
        {
            DragOrigin = Camera.ScreenToWorldPoint(Input.mousePosition);
        }
        if (Input.GetMouseButton(1))
        {
            Vector3 Difference = DragOrigin - Camera.ScreenToWorldPoint(Input.mousePosition);
            transform.position += Difference;
        }
        if (Input.mouseScrollDelta != Vector2.zero)
        {
            Zoom(Input.mouseScrollDelta.y);
        }
    }

    void Zoom(float distance)
    {
        // Positive scroll shrinks the size, which zooms in. Size 10, step 2 and delta 1 give 8,
        // which is then clamped to MinZoom..MaxZoom.
        float Zoom = Camera.orthographicSize - (ZoomStep * distance);
        Camera.orthographicSize = Mathf.Clamp(Zoom, MinZoom, MaxZoom);
    }


    /// <summary>
    /// Moves linearly on x and y while keeping z. The last step snaps exactly to the target. If
    /// MoveTime is zero or less, the loop never runs and nothing moves.
    /// </summary>
    public IEnumerator MoveToPosition(Vector3 worldPosition)
    {
        Vector3 distance = worldPosition - transform.position;
        distance = new Vector3(distance.x, distance.y, 0);
        Vector3 OriginalPosition = this.transform.position;
        float currentTime = 0;
        while (currentTime < MoveTime)
        {
            currentTime += Time.deltaTime;
            if(currentTime < MoveTime)
            {
                this.transform.position = OriginalPosition + (distance * (currentTime / MoveTime));
            }
            else
            {
                this.transform.position = new Vector3(worldPosition.x, worldPosition.y, this.transform.position.z);
            }
            yield return null;
        }
    }
}
