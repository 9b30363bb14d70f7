/*
 * Builds and runs the full quest map overlay. CreateMap runs as a coroutine: it places one
 * QuestMapTileUI per dungeon tile, sizes the grid, and then marks the scene initializer as done.
 * While the overlay is open, the player can pan it with the right mouse button or the right
 * thumbstick, and zoom it with the scroll wheel or up/down. OpenMap and CloseMap switch between
 * the interactive full view and a small half-scale view under the Compass. Both depend on
 * PlayerTile, which a tile UI sets during CreateMap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestMapUI : MonoBehaviour, ControllerInputWindowInputListeners.IControllerInputWindowListenerHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerInputWindowInputListeners ControllerInputWindowInputListeners;

    private bool InputReady;
    public Hotkey Hotkey;
    public GameMenu GameMenu;
    public Camera Camera;
    public GameObject MapTilePrefab;
    public GridLayoutGroup GridLayout;
    public Transform DragTarget;
    public float ZoomStep;
    public float MaxZoom;
    public float MinZoom;
    public QuestMapManager QuestMapManager;
    private Vector3 DragOrigin;
    public QuestMapTileUI PlayerTile;
    public CanvasGroup CanvasGroup;
    public Transform Compass;
    public Transform Map;
    private RectTransform GridRectransform;

    public AudioClipScript AudioClipScript;

    /// <summary>
    /// Registers this object as the controller handler and listener before building tiles. The
    /// tiles are sorted first, so they are instantiated in the order TileV2 defines.
    /// </summary>
    public IEnumerator CreateMap(DungeonV2 dungeonV2, QuestMapSceneInitSceneManager questMapSceneInitSceneManager)
    {
        ControllerInputWindow.SetHandler(this);
        ControllerInputWindowInputListeners.Init(this);

        List<TileV2> tileList = new List<TileV2>();
        tileList.AddRange(dungeonV2.AllTiles);
        tileList.Sort();       

        // The bounds start at zero, so the computed area always includes the origin even when
        // every tile coordinate is positive.
        int highestWidth = 0;
        int lowestWidth = 0;
        int highestHeight = 0;
        int lowestHeight = 0;

        float time = 0;


        foreach (TileV2 tile in tileList)
        {
            if (tile.Location.x > highestWidth)
            {
                highestWidth = tile.Location.x;
            }
            if (tile.Location.x < lowestWidth)
            {
                lowestWidth = tile.Location.x;
            }
            if (tile.Location.y > highestHeight)
            {
                highestHeight = tile.Location.y;
            }
            if (tile.Location.y < lowestHeight)
            {
                lowestHeight = tile.Location.y;
            }
        }

        foreach (TileV2 tile in tileList)
        {

            GameObject mapTile = Instantiate(MapTilePrefab, GridLayout.transform);
            // Each grid step is 20 units. Coordinates are shifted by the lowest x and y, so for
            // example a tile at (-2, 3) with lows of (-2, 0) is placed at (0, 60).
            mapTile.transform.localPosition = new Vector3((tile.Location.x - lowestWidth) * 20, (tile.Location.y - lowestHeight) * 20);

            mapTile.GetComponent<QuestMapTileUI>().SetTile(tile, dungeonV2, this);
            // Spreads the work over frames. Frame time is added up per tile, and the coroutine
            // yields once the total passes 0.3 s. At a steady 0.016 s per frame, the total reaches
            // 0.304 after 19 tiles, so the 20th tile yields and the count resets.
            if (time > 0.3f)
            {
                time = 0;
                yield return new WaitForFixedUpdate();
            } else
            {
                time += Time.deltaTime;
            }
        }
        GridRectransform = GridLayout.GetComponent<RectTransform>();
        // The grid size comes from the coordinate span times 20. For spans of 10 by 4, that gives
        // 200 by 80.
        GridRectransform.sizeDelta = new Vector2((highestWidth - lowestWidth) * 20, (highestHeight - lowestHeight) * 20);
        // This flag is set only after every tile has been built and the grid has been sized.
        questMapSceneInitSceneManager.CoroutineDone = true;
    }

    /// <summary>
    /// In the open, interactable view, centring waits one fixed update and then aligns the player
    /// tile with this object's position. In the closed view, it aligns the player tile with the
    /// Compass position at once. Both branches need PlayerTile to be set.
    /// </summary>
    public void CenterMapOnPlayer()
    {


        if (CanvasGroup.interactable)
        {
            QuestMapManager.StartCoroutine(CenterMapOnPlayerRoutine());
        } else
        {
            Vector3 offset = Compass.position - PlayerTile.transform.position;
            DragTarget.position += offset;
        }
    }
    public IEnumerator CenterMapOnPlayerRoutine()
    {
        yield return new WaitForFixedUpdate();

        Vector3 offset = transform.position - PlayerTile.transform.position;
        DragTarget.position += offset;
    }

    public void Update()
    {
        if (CanvasGroup.interactable)
        {

        

            // The drag origin is reset every frame the button is held, so each frame moves the map
            // only by that frame's mouse movement.
            if (Input.GetMouseButtonDown(1))
            {
                DragOrigin = Input.mousePosition;
            }
            if (Input.GetMouseButton(1))
            {
                Vector3 Difference = DragOrigin - Input.mousePosition;


                DragTarget.position -= Difference;

                DragOrigin = Input.mousePosition;
            }

            if (Input.mouseScrollDelta != Vector2.zero)
            {
                Zoom(Input.mouseScrollDelta.y);
            }

            // Escape and the hotkey are ignored until SetInputReady runs 0.01 s after OpenMap. A
            // key released in the frame the map opens therefore does not close it.
            if (InputReady)
            {
                if (Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(Hotkey.GetCurrentKeycode()))
                {
                    CloseMap();
                }
            }

        }
    }

    private void Zoom(float distance)
    {
        // Passes the player tile's local position and the current scale to SetPivot before
        // scaling. Each scroll unit then adds ZoomStep to the scale, clamped per axis to
        // MinZoom..MaxZoom. With ZoomStep 0.1, scale 1 and a scroll of 1, the new scale is 1.1.
        UtilityClass.SetPivot(GridRectransform, PlayerTile.transform.localPosition, GridLayout.transform.localScale.x);

        Vector3 zoom = new Vector3(ZoomStep * distance, ZoomStep  * distance, 0);
        Vector3 newZoom = GridLayout.transform.localScale + zoom;

        GridLayout.transform.localScale = new Vector3(Mathf.Clamp(newZoom.x, MinZoom, MaxZoom), Mathf.Clamp(newZoom.y, MinZoom, MaxZoom), 1);
    }


    public void OpenMap()
    {
        ControllerInputWindow.StartControllerInput();
        QuestMapManager.AddLock(this);
        AudioClipScript.PlaySoundOf(0);
        GameMenu.SetAvailable(false);
        // Moves the map under the full-size Map parent at scale 1 before centring, so the offset
        // is worked out in the open layout.
        DragTarget.SetParent(Map);
        DragTarget.localScale = Vector3.one;
        
        CanvasGroup.alpha = 1;
        CanvasGroup.interactable = true;
        CanvasGroup.blocksRaycasts = true;
        CenterMapOnPlayer();

        Invoke("SetInputReady", 0.01f);
    }

    private void SetInputReady()
    {
        InputReady = true;
    }

    public void CloseMap()
    {
        AudioClipScript.PlaySoundOf(1);
        InputReady = false;
        GameMenu.SetAvailable(true);

        QuestMapManager.RemoveLock(this);
        // Returns the map to the Compass at half scale and hides it. The delayed CenterMapOnPlayer
        // runs after interactable is already false, so it takes the Compass branch.
        DragTarget.SetParent(Compass);
        DragTarget.localScale = Vector3.one * 0.5f;
        CanvasGroup.alpha = 0;
        CanvasGroup.interactable = false;
        CanvasGroup.blocksRaycasts = false;
        Invoke("CenterMapOnPlayer", 0.01f);
        ControllerInputWindow.StopControllerInput();
    }

    /// <summary>
    /// Stick input pans opposite to the stick direction, at 10 units per unit of input, each time
    /// this is called.
    /// </summary>
    public void OnMoveRightThumb(Vector2 vector2)
    {
        DragTarget.position -= new Vector3(vector2.x, vector2.y, 0) * 10;
    }

    public void OnButtonNorth()
    {
       
    }
    public void OnBackLeftShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
       
    }

    public void OnBackRightShoulder(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
       
    }

    public void OnLeftStickPress(ControllerInputWindowInputListeners controllerInputWindowInputListener)
    {
       
    }

    public void OnContinueInput()
    {
       
    }

    public void OnStartInput()
    {
       
    }

    public void OnSouthButton()
    {

    }

    public void OnEastButton()
    {
        CloseMap();
    }

    public void OnNorthButton()
    {
       
    }

    public void OnWestButton()
    {
       
    }

    public void OnMoveRight()
    {
        
    }

    public void OnMoveLeft()
    {
       
    }

    /// <summary>
    /// The up and down directions zoom by one step, the same as one scroll unit.
    /// </summary>
    public void OnMoveUp()
    {
        Zoom(1);
    }

    public void OnMoveDown()
    {
        Zoom(-1);
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
       
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
        
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        
    }
}
