/*
 * A skill-check tile that acts as a locked door. Interacting starts a skill check, or opens the
 * door at once when Difficulty is 0 or below. On success it plays a sound, turns its tiles free,
 * hides itself and sets Unlocked. Either way it stops being interactable and releases its lock on
 * the QuestMapManager. Saved state goes through DoorTileInformation, so an unlocked door stays
 * hidden after reload.
 */
using System.Collections.Generic;
using UnityEngine;
using Kryz.CharacterStats;

public class DoorTile : SkillcheckTile
{
    /// <summary>
    /// Adds the Unlocked flag to the saved tile information; "new" hides the base class's nested
    /// type of the same name.
    /// </summary>
    [System.Serializable]
    new public class DoorTileInformation : InteractableTile.InteractableTileInformation
    {
        public bool Unlocked;
    }

    public AudioClipScript UnlockDoorSound;

    public bool Unlocked;

    public override void HandleResult(bool success, List<Character> characters)
    {
        if(success)
        {
            UnlockDoorSound.PlaySound();
            foreach (TileV2 tileV2i in TileV2s)
            {
                tileV2i.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
            }
            this.gameObject.SetActive(false);
            Unlocked = true;
        }

        SetInteractable(false);

        // Runs after success or failure, and also after the zero-difficulty path, which never
        // added a lock.
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    public override void InitInteractableTile(TileV2 tileV2, InteractableTile.InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
        if(interactableTileInformation != null)
        {
            // Expects the DoorTileInformation that GetInteractableTileInformation produces.
            DoorTile.DoorTileInformation doorTileInformation = interactableTileInformation as DoorTile.DoorTileInformation;
            Unlocked = doorTileInformation.Unlocked;
            this.gameObject.SetActive(!doorTileInformation.Unlocked);
        }
    }
    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        AdventurerFigure = adventurerFigure;

        if (Interactable)
        {
            if (Difficulty > 0)
            {
                // The lock is taken before the check starts. It is released in HandleResult, or in
                // SkillCheckTileHandleCancel when the check is cancelled.
                adventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
                adventurerFigure.StartSkillCheck(AttributeToCheck, Difficulty, this, SkillTagRequirements, ExperienceValue, BonusDifficultyPerDifficultyLevel);
            }
            else
            {
                // No skill check runs, so no character list is passed.
                HandleResult(true, null);
            }
        }

        // The prompt is hidden whether or not the door could be interacted with.
        ButtonPrompt.SetActive(false, TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
    }

    public override InteractableTile.InteractableTileInformation GetInteractableTileInformation()
    {
        return new DoorTile.DoorTileInformation() { Interactable = Interactable, Unlocked = Unlocked, GameObjectActive = this.gameObject.activeSelf };
    }

    public override void SkillCheckTileHandleCancel()
    {
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }
}
