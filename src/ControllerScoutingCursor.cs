/*
 * Moves a cursor over the quest map with the left stick and lets the player scout a monster by
 * confirming while the cursor overlaps its tile. Enabling the cursor hides the listed canvases,
 * registers it as an input handler and places it on the adventurer figure. Disabling it, which
 * cancel does, clears the target, unregisters it and shows the canvases again. The 2D trigger
 * callbacks keep one remembered monster and toggle the inspect hint, which Update keeps pinned to
 * the cursor's screen position, and scouting needs the scout upgrade in the global database.
 */
using System.Collections.Generic;
using UnityEngine;

public class ControllerScoutingCursor : MonoBehaviour, ControllerInputManager.IControllerInputHandler
{
    public ControllerInputManager ControllerInputManager;
    public List<GameObject> Canvases;
    /// <summary>
    /// The monster under the cursor, or null. It is set on trigger enter and cleared on leaving its
    /// own tile or on disable.
    /// </summary>
    private MonsterFigure MonsterFigure;
    public QuestMapManager QuestMapManager;
    public List<GameObject> Prompts;

    /// <summary>
    /// ControllerInputManager must be set, here or in the inspector, before the object is enabled,
    /// since OnEnable and OnDisable both use it.
    /// </summary>
    public void Init(ControllerInputManager controllerInputManager)
    {
        ControllerInputManager = controllerInputManager;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        TileV2 tile = collision.gameObject.GetComponent<TileV2>();
        if(tile != null)
        {
            MonsterFigure monsterFigure = tile.GetMonsterFigure();
            // Defeated monsters are ignored, and so is everything when the scout upgrade is
            // missing. If the cursor reaches a second monster tile before leaving the first, the
            // target switches to the new monster.
            if (monsterFigure != null && !monsterFigure.IsDefeated() && QuestMapManager.GlobalDatabase.ScoutUpgrade)
            {
                QuestMapManager.GlobalSoundManager.PlayEffectSound(QuestMapManager.GlobalSoundManager.HoverOverSoundAlternate, false);
                // Punch easing briefly pushes the scale toward 1.5 over 0.2 seconds as feedback.
                LeanTween.scale(gameObject, Vector3.one * 1.5f, 0.2f).setEasePunch();
                MonsterFigure = monsterFigure;
                if (!QuestMapManager.InspectHint.activeSelf)
                {
                    QuestMapManager.InspectHint.SetActive(true);
                }
            }
        }
    }

    private void OnEnable()
    {
        foreach (GameObject gameObject in Canvases)
        {
            gameObject.SetActive(false);
        }
        ControllerInputManager.AddInputHandler(this);
        transform.position = QuestMapManager.Dungeon.AdventurerFigure.transform.position;
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        // Only leaving the tile that holds the remembered monster clears the target.
        TileV2 tile = collision.gameObject.GetComponent<TileV2>();
        if (tile == null || tile.GetMonsterFigure() != MonsterFigure)
        {
            return;
        }
        MonsterFigure = null;
        if (QuestMapManager.InspectHint.activeSelf)
        {
            QuestMapManager.InspectHint.SetActive(false);
        }
    }

    private void Update()
    {
        if (QuestMapManager.InspectHint.activeSelf)
        {
            // Camera.main converts the cursor's world position to screen pixels, and the hint is
            // drawn at that point.
            QuestMapManager.InspectHint.transform.position = Camera.main.WorldToScreenPoint(transform.position);
        }
    }

    public Canvas GetCurrentCanvasForCursor()
    {
        return null;
    }

    public GameObject GetInfoPrompt()
    {
        return null;
    }

    public bool HasGameMenuOnStart()
    {
        return true;
    }

    public void OnCancel()
    {
        QuestMapManager.GlobalSoundManager.PlayButtonClickedSound();
        // Disabling the object runs OnDisable, which restores the canvases and unregisters the
        // handler.
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        MonsterFigure = null;
        ControllerInputManager.RemoveInputHandler(this);
        foreach (GameObject gameObject in Canvases)
        {
            gameObject.SetActive(true);
        }
    }

    public void OnConfirm()
    {
        // The upgrade is checked again here, not only when the target was stored.
        if(MonsterFigure != null && QuestMapManager.GlobalDatabase.ScoutUpgrade)
        {
            QuestMapManager.ScoutMonsterFigure(MonsterFigure);
        }
    }

    public void OnContinueControllerInput()
    {
        
    }

    public void OnControlsBlocked(bool blocked)
    {
        
    }

    public void OnFocus()
    {
        // Prompts are shown while this handler has focus and hidden again in OnFocusLost.
        foreach(GameObject gameObject in Prompts)
        {
            gameObject.SetActive(true);
        }
    }

    public void OnFocusLost()
    {
        foreach (GameObject gameObject in Prompts)
        {
            gameObject.SetActive(false);
        }
    }

    public void OnLeftStickPress()
    {
        
    }

    public void OnMove(Vector2 vector2)
    {
        // Moves 0.3 world units per call at full deflection; for example, input (0.5, -1) shifts
        // the cursor by (0.15, -0.3).
        transform.position += 0.3f * new Vector3(vector2.x, vector2.y, 0);
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnMoveRightStick(Vector2 vector2)
    {
        
    }

    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnNorthButton()
    {
        
    }

    public void OnRightStickPress()
    {
        
    }

    public void OnSelectPress()
    {
        
    }

    public void OnShoulderBackLeft(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnShoulderBackRight(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnShoulderFrontLeft(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnShoulderFrontRight(UnityEngine.InputSystem.InputAction.CallbackContext context)
    {
        
    }

    public void OnStartControllerInput()
    {
        
    }

    public void OnStartPress()
    {
        
    }

    public void OnWestButton()
    {
        
    }
}
