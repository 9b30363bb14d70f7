using System.Collections;
using UnityEngine;

/// <summary>
/// Tool to zoom and move around in the hub map on the cinematic camera
/// </summary>
public class HubMapUI : MonoBehaviour
{
    public GameObject CityBaseMap;

    private Vector3 DragOrigin;

    public Camera Camera;

    public float MinZoom;
    public float StartingZoom;
    public float MaxZoom;
    public float ZoomStep;

    public float MoveTime = 1f;

    public QuestWindow QuestWindow;

    public AssignmentWindowUI AssignmentWindowUI;

    private TextManager TextManager;

    /// <summary>
    /// Closes the map and returns to the city base, the guildhall
    /// </summary>
    public void CloseMap()
    {
        CityBaseMap.SetActive(true);
        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Inits the map window
    /// </summary>
    /// <param name="textManager"></param>
    public void InitWindow(TextManager textManager)
    {
        this.TextManager = textManager;
        QuestWindow.Close();
        ResetCamera();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Resets the window to the initial position
    /// </summary>
    public void ResetCamera()
    {
        Camera.transform.position = new Vector3(0, 0, Camera.transform.position.z);
        Camera.orthographicSize = StartingZoom;
    }

    // Update is called once per frame
    void Update()
    {
        // Pan and zoom are blocked while the quest window is open, so scrolling or dragging in it
        // does not move the map.
        if (!QuestWindow.gameObject.activeSelf)
        {
            CameraInput();
        }
    }

    /// <summary>
    /// Checks for input to zoom and camera drag
    /// </summary>
    void CameraInput()
    {
        if (Input.GetMouseButtonDown(1))
        {
            DragOrigin = Camera.ScreenToWorldPoint(Input.mousePosition);
        }

        if (Input.GetMouseButton(1))
        {
            // Screen-to-world is sampled before and after the map moves, so the difference is how
            // far the map must shift to keep the grabbed point under the cursor.
            Vector3 dif = DragOrigin - Camera.ScreenToWorldPoint(Input.mousePosition);
            transform.position -= dif;
            // Taking a new origin every frame makes each shift relative to the previous frame
            // rather than to where the drag started.
            DragOrigin = Camera.ScreenToWorldPoint(Input.mousePosition);
        }

        if (Input.mouseScrollDelta != Vector2.zero)
        {
            Zoom(Input.mouseScrollDelta.y);
        }
    }

    /// <summary>
    /// Zooms in and out
    /// </summary>
    /// <param name="distance"></param>
    void Zoom(float distance)
    {
        // Scrolling up gives a positive y, which lowers orthographicSize and zooms in; for
        // example, size 5, ZoomStep 0.5 and one notch up give 4.5 before clamping.
        float size = Camera.orthographicSize - ZoomStep * distance;

        // MinZoom must not be greater than MaxZoom for the clamp to keep the size within the
        // range.
        Camera.orthographicSize = Mathf.Clamp(size, MinZoom, MaxZoom);
    }

    /// <summary>
    /// Moves the camera to a certain position
    /// </summary>
    /// <param name="worldPosition"></param>
    /// <returns></returns>
    public IEnumerator MoveToPosition(Vector3 worldPosition)
    {
        Vector3 distance = worldPosition - transform.position;
        // Z is zeroed so that the glide only changes x and y and the map keeps its depth.
        distance = new Vector3(distance.x, distance.y, 0);

        Vector3 OriginalPosition = transform.position;

        float currentTime = 0;

        // The position is interpolated linearly over MoveTime seconds; with MoveTime 1 and 0.25 s
        // gone, the map is a quarter of the way there.
        while (currentTime < MoveTime)
        {
            currentTime += Time.deltaTime;

            if (currentTime < MoveTime)
            {
                transform.position = OriginalPosition + (distance * (currentTime / MoveTime));
            }
            else
            {
                // The last step snaps to the exact target so that frame-time overshoot never
                // leaves it short or past the goal.
                transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
            }

            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// Is being called by mapLocationQuestGiver when pressed and opens the questbord window
    /// </summary>
    /// <param name="mapLocationQuestGiverUI"></param>
    public void OnMapLocationQuestGiverButtonPressed(MapLocationQuestGiverUI mapLocationQuestGiverUI)
    {
    }

    /// <summary>
    /// Is being called by Assignment UI when pressed and opens the party select window
    /// </summary>
    /// <param name="assignmentUI"></param>
    public void OnAssignmentUIButtonPressed(AssignmentUI assignmentUI)
    {
    }
}
