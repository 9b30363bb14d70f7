/*
 * Hidden trap tile on the quest map that must be spotted before it can be disarmed. TryToSpot
 * compares a d20 plus the spot modifier with a scaled difficulty and reveals the trap on success.
 * HandleResult then either plays the disarm animation or calls TriggerTrap. TriggerTrap locks the
 * quest map and starts the trigger animation, and RemoveTrap releases that lock, frees the tiles
 * and hides the trap. Saved state records whether the spot check was made and whether the trap is
 * visible.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Kryz.CharacterStats;

public class TrapTile : SkillcheckTile
{
    public Animator Animator;
    public float Damage;
    public GameObject ParticleEffect;
    public int SpotDifficulty;
    public bool AlreadySkillChecked = false;

    /// <summary>
    /// A fresh trap marks its tiles as TRAP_TILE but stays inactive and non-interactable until a
    /// successful TryToSpot.
    /// </summary>
    public override void InitInteractableTile(TileV2 tileV2, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactionEffect);
        tileV2.ChangeTilesType(TileV2.TilesTypes.TRAP_TILE);
        SetInteractable(false);
        gameObject.SetActive(false);
    }

    [Serializable]
    public class TrapTileInformation : InteractableTileInformation
    {
        public bool AlreadySkillChecked;
        public bool Spotted;
    }

    public override void InitInteractableTile(TileV2 tileV2, InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        // Null information means there is no saved state, so the fresh setup runs; otherwise the
        // trap's visibility is restored from Spotted.
        if (interactableTileInformation != null)
        {
            base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
            TrapTileInformation trapTileInformation = interactableTileInformation as TrapTileInformation;
            AlreadySkillChecked = trapTileInformation.AlreadySkillChecked;
            gameObject.SetActive(trapTileInformation.Spotted);
        }
        else
        {
            InitInteractableTile(tileV2, interactionEffect);
        }
    }

    public override void HandleResult(bool success, List<Character> characters)
    {
        if (success)
        {
            Animator.Play("Disarm");
        } else
        {
            TriggerTrap(this.AdventurerFigure);
        }
        // The adventurer's nearby interactable tiles are rechecked after either outcome; this is
        // skipped when no figure is set.
        if (this.AdventurerFigure != null)
        {
            this.AdventurerFigure.CheckInteractableTiles();
        }
    }

    /// <summary>
    /// Scales SpotDifficulty by the tile's difficulty level and rounds, then applies the difficulty
    /// setting's skill-check modifier and rounds again. For example, level 2, modifier 0.1 and
    /// SpotDifficulty 10 give 12, and a setting modifier of 0.25 makes that 15.
    /// </summary>
    public int GetSpotDifficulty()
    {
        return Mathf.RoundToInt(Mathf.RoundToInt(((1 + DifficultyLevel * GlobalVariableTable.GetInstance().SkillCheckDifficultyModifier)) * SpotDifficulty) * (1 + UtilityClass.GetDatabaseInstance().CurrentDifficultySetting.SkillCheckModifier));
    }
    /// <summary>
    /// Random.Range(1, 21) on ints yields 1 to 20. With spot modifier 3 against difficulty 15, the
    /// roll must be 12 or more, 9 chances in 20. AlreadySkillChecked is set even when the check
    /// fails.
    /// </summary>
    public bool TryToSpot(AdventurerFigure adventurerFigure)
    {
        this.AdventurerFigure = adventurerFigure;
        AlreadySkillChecked = true;
        if((adventurerFigure.DungeonV2.QuestMapManager.GetSpotModifier()) + UnityEngine.Random.Range(1, 21) >= GetSpotDifficulty())
        {
            SetInteractable(true);
            gameObject.SetActive(true);
            foreach(TileV2 tileV2 in TileV2s)
            {
                tileV2.QuestMapTileUI.UpdateUI();
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Takes a quest map lock keyed on this tile and frees the tiles so the trap no longer occupies
    /// them; RemoveTrap releases the lock.
    /// </summary>
    public void TriggerTrap(AdventurerFigure adventurerFigure)
    {
        this.AdventurerFigure = adventurerFigure;
        AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
        foreach (TileV2 tileV2 in TileV2s)
        {
            tileV2.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }
        SetInteractable(false);
        gameObject.SetActive(true);
        Animator.Play("TriggerTrap");
        
    }

    public override InteractableTileInformation GetInteractableTileInformation()
    {
        TrapTileInformation trapTileInformation = new TrapTileInformation();
        trapTileInformation.Interactable = base.Interactable;
        trapTileInformation.AlreadySkillChecked = AlreadySkillChecked;
        // Read from whether the trap object is active, which TryToSpot and TriggerTrap set.
        trapTileInformation.Spotted = gameObject.activeSelf;
        return trapTileInformation;
    }

    public void MoveEffect()
    {
        ParticleEffect.transform.position = AdventurerFigure.transform.position;
    }

    public void TriggerDamage()
    {
        AdventurerFigure.DamageFigure(Damage);
        AdventurerFigure.DungeonV2.QuestMapManager.PlayRandomCommentary(Personality.SpeechSitutations.TRAP_TRIGGERED);
    }

    public void RemoveTrap()
    {
        foreach (TileV2 tileV2 in TileV2s)
        {
            tileV2.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }
        SetInteractable(false);
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Releases the lock keyed on this tile when the skill check is cancelled.
    /// </summary>
    public override void SkillCheckTileHandleCancel()
    {
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }
}
