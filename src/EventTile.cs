/*
 * Makes a map tile that, on interaction, starts the first world event the party qualifies for and
 * shows a bobbing event tag whenever its button prompt is hidden. OnInteract saves the game, takes
 * a lock on the QuestMapManager and starts the event with this tile as its handler, and
 * OnCloseWorldEvent releases that lock. Dissolve turns the covered tiles into another type and
 * fades every collected sprite out under a second lock, then deactivates the object. Init must run
 * before Update, because the tag and the renderer list are built there.
 */
using MyBox;
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using Kryz.CharacterStats;

public class EventTile : InteractableTile, IWorldEventHandler
{
    /// <summary>
    /// Checked in list order; the first event whose requirements are met is the one started.
    /// </summary>
    public List<WorldEvent> WorldEvents = new List<WorldEvent>();

    public bool ConnectToWall;

    public TileV2.TilesTypes TileTypeToChangeToAfterCompletion;
    private List<SpriteRenderer> SpriteRenderers = new List<SpriteRenderer>();

    /// <summary>
    /// Created during init; Update reads it every frame.
    /// </summary>
    private GameObject EvenTag;

    public void OnCloseWorldEvent(QuestBaseEvent worldEvent)
    {
        // Undoes OnInteract: drops this tile from the figure's current tiles, releases the lock
        // taken there, and lets the figure re-check nearby tiles.
        AdventurerFigure.CurrentInteractableTiles.Remove(this);
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
        AdventurerFigure.CheckInteractableTiles();
    }

    public override void InitInteractableTile(TileV2 tileV2, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactionEffect);

        // Renderers are collected before the tag is created, so the tag's renderers keep their own
        // material.
        GetAllSpriterenderers(transform);

        InstantiateEventTag();
    }

    public override void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);

        GetAllSpriterenderers(transform);

        InstantiateEventTag();
    }

    public void GetAllSpriterenderers(Transform transform)
    {
        // Depth-first: children are collected before the node itself.
        if (transform.childCount > 0)
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GetAllSpriterenderers(transform.GetChild(i));
            }
        }

        SpriteRenderer spriteRenderer = transform.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            // Each renderer found is switched to the dissolve material that Dissolve later drives.
            spriteRenderer.material = GlobalVariableTable.GetInstance().ShaderGraphDissolve;
            SpriteRenderers.Add(spriteRenderer);
        }
    }

    private void Update()
    {
        // The tag and the prompt are never shown together; the activeSelf checks avoid calling
        // SetActive every frame.
        if (ButtonPrompt.gameObject.activeSelf)
        {
            if (EvenTag.activeSelf)
            {
                EvenTag.SetActive(false);
            }

            return;
        }
        else
        {
            if (!EvenTag.activeSelf)
            {
                EvenTag.SetActive(true);
            }
        }
    }

    public void InstantiateEventTag()
    {
        EvenTag = Instantiate(GlobalVariableTable.GetInstance().EventTag, transform);
        Vector3 originalPosition = EvenTag.transform.position = ButtonPrompt.transform.position + Vector3.down * 0.5f;

        // The value runs from 0 to 2 over 3 seconds and back, and the offset 0.5 times |1 - value|
        // is 0.5 at 0, 0 at 1 and 0.5 at 2, so the tag bobs between 0.5 and 1 unit below the
        // prompt.
        LeanTween.value(gameObject, 0, 2, 3).setOnUpdate((float value) =>
        {
            EvenTag.transform.position = originalPosition + Vector3.down * 0.5f * Mathf.Abs(1 - value);
        }).setLoopPingPong();
    }

    public void Dissolve(QuestMapManager questMapManager)
    {
        foreach (TileV2 tile in TileV2s)
        {
            tile.ChangeTilesType(TileTypeToChangeToAfterCompletion);
        }
        // Set directly rather than through SetInteractable, so any InteractableEffect object stays
        // as it is.
        Interactable = false;
        questMapManager.AddLock(this);

        questMapManager.GlobalSoundManager.PlayDissolveSound();

        ButtonPrompt.gameObject.SetActive(false);
        // The dissolve amount falls from 1 to 0 over 2 seconds on every collected renderer, tinted
        // black, and the lock is released only when the fade completes.
        LeanTween.value(gameObject, 1, 0, 2f).setOnUpdate((float value) =>
        {
            foreach (var sprite in SpriteRenderers)
            {
                sprite.material.SetColor("_MainColor", Color.black);
                sprite.material.SetFloat("_DissolveAmount", value);
            }
        }).setOnComplete(() =>
        {
            questMapManager.RemoveLock(this);
            gameObject.SetActive(false);
        });
    }

    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        adventurerFigure.DungeonV2.QuestMapManager.GlobalSceneManager.SaveGame();

        // Stored for OnCloseWorldEvent and UpdateEventTile, which both read it.
        AdventurerFigure = adventurerFigure;

        adventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        adventurerFigure.DungeonV2.QuestMapManager.WorldEventManager.StartEvent(GetNextPossibleEvent(adventurerFigure.DungeonV2.QuestMapManager), this, TextManager, this);
        ButtonPrompt.SetActive(false, TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
    }

    public void UpdateEventTile()
    {
        if (gameObject.activeSelf)
        {
            // Needs AdventurerFigure, which OnInteract sets; hides the tile once no event
            // qualifies.
            if (GetNextPossibleEvent(AdventurerFigure.DungeonV2.QuestMapManager) == null)
            {
                gameObject.SetActive(false);
            }
        }
    }

    public WorldEvent GetNextPossibleEvent(QuestMapManager questMapManager)
    {
        foreach (var worldEvent in WorldEvents)
        {
            // This starts false, so with no living characters no event can qualify.
            bool anyCharacterRequirement = false;
            bool characterRequirement = true;
            foreach (var character in questMapManager.GetLivingCharacters())
            {
                // Every living character must meet CharacterRequirements; one failure rejects the
                // event.
                if (!worldEvent.CharacterRequirements.DoesCharacterFulfillRequirements(character))
                {
                    characterRequirement = false;
                    break;
                }
                if (!anyCharacterRequirement)
                {
                    // At least one character must meet AnyCharacterRequirements. Example: with
                    // three characters who all pass CharacterRequirements and only the third
                    // passing this check, the event is chosen if the state requirements also hold.
                    if (worldEvent.AnyCharacterRequirements.DoesCharacterFulfillRequirements(character))
                    {
                        anyCharacterRequirement = true;
                    }
                }
            }

            if (worldEvent.StateRequirements.DoesStateFulfillRequirements(questMapManager.GlobalDatabase) && characterRequirement && anyCharacterRequirement)
            {
                return worldEvent;
            }
        }

        // Null when no event qualifies.
        return null;
    }
}
