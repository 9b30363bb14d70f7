/*
 * Serves as the base for map objects that an adventurer can interact with. Each one covers one or
 * more tiles, can restrict the sides it is approached from and can show an effect object at the
 * centre of its tiles. InitInteractableTile either registers the object on its tiles from scratch
 * or rebuilds the tile list and restores the saved state from an InteractableTileInformation
 * snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Kryz.CharacterStats;

public abstract class InteractableTile : MonoBehaviour
{
    /// <summary>
    /// Empty means interaction is allowed from every side.
    /// </summary>
    public List<InteractionDirections> PossibleInteractionDirections = new List<InteractionDirections>();
    public AdventurerFigure AdventurerFigure;

    /// <summary>
    /// The tiles this object covers; used for direction checks, the effect position and by
    /// subclasses.
    /// </summary>
    public List<TileV2> TileV2s = new List<TileV2>();

    public ButtonPromptUI ButtonPrompt;

    public TextManager TextManager;

    public GameObject InteractableEffect;

    public bool Interactable;

    public enum InteractionDirections
    {
        TOP,
        LEFT,
        RIGHT,
        DOWN
    }

    public abstract void OnInteract(AdventurerFigure adventurerFigure);

    protected virtual void OnValidate()
    {
        if (TileV2s.Contains(null))
        {
            Debug.LogError(name + ": contains null tiles", this);
        }
    }

    public bool IsCurrentDirectionFromValid(TileV2 tileV2)
    {
        if (PossibleInteractionDirections.Count == 0)
        {
            return true;
        }

        // DOWN is the fallback: a tile that is not the top, left or right neighbor of any own tile
        // counts as DOWN, even if it is not adjacent.
        InteractionDirections interactionDirection = InteractionDirections.DOWN;
        // Own tiles are checked in order, top, left and right within each, and the first match
        // wins. Example: with only TOP allowed, approaching from an own tile's LeftNeighbor gives
        // LEFT and returns false.
        foreach (TileV2 ownTile in TileV2s)
        {
            if (ownTile.TopNeighbor == tileV2)
            {
                interactionDirection = InteractionDirections.TOP;
                break;
            }

            if (ownTile.LeftNeighbor == tileV2)
            {
                interactionDirection = InteractionDirections.LEFT;
                break;
            }

            if (ownTile.RightNeighbor == tileV2)
            {
                interactionDirection = InteractionDirections.RIGHT;
                break;
            }
        }

        return PossibleInteractionDirections.Contains(interactionDirection);
    }

    protected void SetInteractable(bool interactable)
    {
        Interactable = interactable;
        // The effect object is optional; without one only the flag changes.
        if (InteractableEffect != null)
        {
            InteractableEffect.SetActive(interactable);
        }
    }

    public virtual void InitInteractableTile(TileV2 tileV2, bool interactionEffect)
    {
        // The list is emptied and the anchor and each covered neighbor are registered again
        // through SetInteractableTile.
        TileV2s.Clear();
        tileV2.SetInteractableTile(this);

        MultipleTileObject multipleTileObject = GetComponent<MultipleTileObject>();

        // Covers only the row to the right of the anchor and the column above it, stopping at the
        // map edge. Example: Width 3 and Height 2 register the anchor, two tiles to the right and
        // one above, four in all.
        if (multipleTileObject != null)
        {
            TileV2 nextTile = tileV2;
            for (int i = 1; i < multipleTileObject.Width; i++)
            {
                if (nextTile.RightNeighbor != null)
                {
                    nextTile.RightNeighbor.SetInteractableTile(this);
                    nextTile = nextTile.RightNeighbor;
                }
                else
                {
                    break;
                }
            }

            nextTile = tileV2;
            for (int i = 1; i < multipleTileObject.Height; i++)
            {
                if (nextTile.TopNeighbor != null)
                {
                    nextTile.TopNeighbor.SetInteractableTile(this);
                    nextTile = nextTile.TopNeighbor;
                }
                else
                {
                    break;
                }
            }
        }

        // The effect is placed at the mean position of TileV2s as it stands after registration.
        if (interactionEffect)
        {

            Vector3 position = new Vector3();
            foreach (var tile in TileV2s)
            {
                position += tile.transform.position;
            }

            position /= TileV2s.Count;
            InteractableEffect = Instantiate(GlobalVariableTable.GetInstance().InteractableEffect, transform);
            InteractableEffect.transform.position = position;
        }

        // A fresh init always starts interactable.
        SetInteractable(true);
    }

    public void SetPrompt(bool active, TextManager textManager, KeyCode interactKey)
    {
        TextManager = textManager;
        // The text manager is kept for later use, such as EventTile hiding the prompt in
        // OnInteract.
        ButtonPrompt.SetActive(active, textManager, interactKey);
    }

    [System.Serializable]
    public class InteractableTileInformation
    {
        public bool Interactable;
        public bool GameObjectActive;
    }

    /// <summary>
    /// A snapshot for the second InitInteractableTile overload to restore.
    /// </summary>
    public virtual InteractableTileInformation GetInteractableTileInformation()
    {
        return new InteractableTileInformation()
        {
            Interactable = Interactable,
            GameObjectActive = gameObject.activeSelf
        };
    }

    public virtual void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        // With saved information, tiles are added to TileV2s directly without SetInteractableTile,
        // and the saved flags replace the default of interactable.
        if (interactableTileInformation != null)
        {
            // If the anchor is already in the list the walk is skipped, so a repeated call adds no
            // duplicates.
            if (!TileV2s.Contains(tileV2))
            {
                TileV2s.Add(tileV2);

                MultipleTileObject multipleTileObject = GetComponent<MultipleTileObject>();

                if (multipleTileObject != null)
                {
                    TileV2 nextTile = tileV2;
                    for (int i = 1; i < multipleTileObject.Width; i++)
                    {
                        if (nextTile.RightNeighbor != null)
                        {
                            TileV2s.Add(nextTile.RightNeighbor);
                            nextTile = nextTile.RightNeighbor;
                        }
                        else
                        {
                            break;
                        }
                    }

                    nextTile = tileV2;
                    for (int i = 1; i < multipleTileObject.Height; i++)
                    {
                        if (nextTile.TopNeighbor != null)
                        {
                            TileV2s.Add(nextTile.TopNeighbor);
                            nextTile = nextTile.TopNeighbor;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }

            if (interactionEffect)
            {
                Vector3 position = new Vector3();
                foreach (var tile in TileV2s)
                {
                    if (tile != null)
                    {
                        position += tile.transform.position;
                    }
                }

                position /= TileV2s.Count;
                InteractableEffect = Instantiate(GlobalVariableTable.GetInstance().InteractableEffect, transform);
                InteractableEffect.transform.position = position;
            }

            SetInteractable(interactableTileInformation.Interactable);
            // The saved active flag can deactivate the object straight away.
            gameObject.SetActive(interactableTileInformation.GameObjectActive);
        }
        else
        {
            // No saved information, so a fresh init runs instead.
            InitInteractableTile(tileV2, interactionEffect);
        }
    }
}
