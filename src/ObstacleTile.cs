/*
 * Handles a map obstacle that is cleared with a skill check. When the party carries the shovel
 * item, interacting opens a message box offering the shovel, removal by hand (the normal skill
 * check) or cancel; without a shovel it goes straight to the base skill check. Any attempt plays
 * the clear animation, and RemoveObstacle then frees the covered tiles, charges vigor and morale
 * if the attempt failed, and releases this tile's lock.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static BattleManagerV2;
using Kryz.CharacterStats;

public class ObstacleTile : SkillcheckTile, IMessageBoxHandler
{
    public Animator Animator;
    public int FailureCost;
    /// <summary>
    /// Set by HandleResult or by the shovel option, and read by RemoveObstacle to decide whether
    /// the penalty applies.
    /// </summary>
    private bool Success = false;

    public override void HandleResult(bool success, List<Character> characters)
    {
        ButtonPrompt.gameObject.SetActive(false);
        SkillCheckDifficultyPrompt.gameObject.SetActive(false);
        Success = success;
        Animator.Play("ObstacleClear");

        // Only a failed check with at least one participant makes a random one of them comment.
        if (!success && characters.Count > 0)
        {
            AdventurerFigure.DungeonV2.QuestMapManager.CharacterGivesCommentary(Personality.SpeechSitutations.OBSTACLE_FAILED,null,characters[UnityEngine.Random.Range(0, characters.Count)]);
        }
    }

    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        this.AdventurerFigure = adventurerFigure;

        // A non-null lookup means the party holds at least one shovel.
        if(AdventurerFigure.DungeonV2.QuestMapManager.GetPartyInventory().FindItem(GlobalVariableTable.GetInstance().ShovelItem.ID) != null)
        {
            List<string> options = new List<string>
            {
                TextManager.GetTextByID("USE_SHOVEL"),
                TextManager.GetTextByID("REMOVE_BY_HAND"),
                TextManager.GetTextByID("CANCEL")
            };
            // The prompt shows the check difficulty and the party's best modifier for the checked
            // attribute, so the player can compare before choosing.
            AdventurerFigure.DungeonV2.QuestMapManager.MessageBox.InitWindow(TextManager.GetTextByID("SHOVEL_AVAILABLE_TITLE"), TextManager.GetTextByID("SHOVEL_AVAILABLE",new List<VariableReplacer>
            {
                new VariableReplacer("#DIFFICULTY",GetDifficulty().ToString()),
                new VariableReplacer("#MODIFIER",adventurerFigure.GetHighestAbilityModifier(AttributeToCheck).ToString())
            }), options, this);
            return;
        }

        base.OnInteract(adventurerFigure);
    }

    public void RemoveObstacle()
    {
        SetInteractable(false);
        foreach (var tile in TileV2s)
        {
            tile.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }

        AdventurerFigure.CurrentInteractableTiles.Remove(this);

        if(!Success)
        {
            AdventurerFigure.DungeonV2.QuestMapManager.ReduceVigor(this.FailureCost);
            AdventurerFigure.DungeonV2.QuestMapManager.QuickMessageManager.AddVigourLostMessage(FailureCost);
            // Failure costs FailureCost vigor plus a random morale loss drawn from the range with
            // bounds 2 and 8.
            AdventurerFigure.DungeonV2.QuestMapManager.ReduceMorale(new UtilityClass.RandomRange() { MinValue = 2, MaxExclValue = 8 });
        }

        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    public void DeactivateGameObject()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// An obstacle loaded as no longer interactable is hidden at once and its tile made free.
    /// </summary>
    public override void InitInteractableTile(TileV2 tileV2, InteractableTile.InteractableTileInformation interactableTileInformation, bool interactionEffect)
    {
        base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
        if (!Interactable)
        {
            gameObject.SetActive(false);
            tileV2.ChangeTilesType(TileV2.TilesTypes.FREE_TILE);
        }
    }

    public override void SkillCheckTileHandleCancel()
    {
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    /// <summary>
    /// Indices follow the order of the options list: 0 uses the shovel for a guaranteed clear and
    /// consumes one shovel, 1 runs the normal skill check, and 2 cancels and releases the lock.
    /// </summary>
    public void HandleOption(int index)
    {
        switch (index)
        {
            case 0:
                SkillCheckDifficultyPrompt.gameObject.SetActive(false);
                ButtonPrompt.gameObject.SetActive(false);
                Success = true;
                Animator.Play("ObstacleClear");
                AdventurerFigure.DungeonV2.QuestMapManager.GetPartyInventory().removeItem(GlobalVariableTable.GetInstance().ShovelItem, 1);
                break;
            case 1:
                base.OnInteract(AdventurerFigure);
                break;
            case 2:
                AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
                break;
        }
    }

    public void HandleConfirm()
    {
    }
}
