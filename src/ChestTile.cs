/*
 * A treasure chest on the quest map. A common chest opens at once, while higher tiers need a key
 * or the inherited skill check. InitChest turns the tier into difficulty, experience and a
 * closed/opened sprite pair, and InitInteractableTile restores saved state before that runs.
 * Interacting takes a lock on the quest map manager. The lock is released by a failed result, a
 * cancel, or GetChestContent after it hands loot to the preview. GetChestContent builds loot from
 * a tier-scaled value, a rarity range and guaranteed rarities, or from a fixed list when Static is
 * set. GetInteractableTileInformation writes the state back for saving.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using Kryz.CharacterStats;

public class ChestTile : SkillcheckTile, IMessageBoxHandler
{
#region properties

#region references

    public UtilityClass.Tiers ChestTier;
    public SpriteRenderer SpriteRenderer;
    /// <summary>
    /// Set only by InitChest from the tier, then shown on a successful open or when a chest loads
    /// already opened.
    /// </summary>
    private Sprite UnlockedSprite;

    public Animator Animator;

    public AudioClipScript AudioClipScript;

#endregion

#region loot

    /// <summary>
    /// Shown in the inspector only when Static is ticked; GetChestContent uses this list instead of
    /// a random roll.
    /// </summary>
    [ConditionalField(nameof(Static))]
    public List<ItemStack.ItemStackStruct> StaticItems;
    public bool Static = false;

#endregion

    /// <summary>
    /// Set by a successful result and saved/restored, so a reloaded chest keeps its opened sprite.
    /// </summary>
    private bool Unlocked = false;

#region sprites

    public Sprite CommonChest;
    public Sprite UncommonChest;
    public Sprite RareChest;
    public Sprite EpicChest;
    public Sprite LegendaryChest;

    public Sprite UnlockedCommonChest;
    public Sprite UnlockedUncommonChest;
    public Sprite UnlockedRareChest;
    public Sprite UnlockedEpicChest;
    public Sprite UnlockedLegendaryChest;

#endregion

#region localization

    public LocalizedString KeyAvailableTitleTextKey;
    public LocalizedString KeyAvailableTextKey;
    public LocalizedString UseKeyKey;
    public LocalizedString LockPickTextKey;

    /// <summary>
    /// Each struct is passed with its matching LocalizedString to
    /// GetLocalizedStringTextWithVariables.
    /// </summary>
    public GameText.GameTextStruct KeyAvailableTitleText;
    public GameText.GameTextStruct KeyAvailableText;
    public GameText.GameTextStruct UseKey;
    public GameText.GameTextStruct LockPickText;

#endregion

    /// <summary>
    /// Its ValueLimit is the base loot value, before the tier modifier and the quest map's loot
    /// modifier are applied.
    /// </summary>
    public LootTableValueDriven LootChestTable;

#endregion

    /// <summary>
    /// Interaction is switched off whatever the result, so a chest gets one attempt. The
    /// interactable tiles are rechecked at the end in both cases.
    /// </summary>
    public override void HandleResult( bool success, List<Character> characters )
    {
        SetInteractable(false);
        if ( success )
        {
            // The animation runs three times faster when the fast-animation setting is on.
            if ( AdventurerFigure.DungeonV2.QuestMapManager.GlobalDatabase.RessourceFastAnimationSpeed )
                Animator.speed = 3;
            else
                Animator.speed = 1;

            Animator.Play("OpenChest");
            // The sprite changes right away, not when the animation ends.
            SpriteRenderer.sprite = UnlockedSprite;
            Unlocked = true;

        }
        else
        {
            // On failure the lock is released here, because no loot step follows.
            AudioClipScript.PlaySoundOf(1);
            AdventurerFigure.DungeonV2.QuestMapManager.QuickMessageManager.AddLockJammedMessage();
            AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
        }

        AdventurerFigure.CheckInteractableTiles();
    }

    /// <summary>
    /// The figure is stored because the dialog callback HandleOption later reads AdventurerFigure.
    /// </summary>
    public override void OnInteract(AdventurerFigure adventurerFigure)
    {
        AdventurerFigure = adventurerFigure;
        ButtonPrompt.SetActive(false, TextManager, adventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());

        // Common chests take the lock and succeed straight away, with no roll and no key.
        if ( ChestTier == UtilityClass.Tiers.COMMON )
        {
            AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
            HandleResult(true, null);
        }
        else
        {
            if ( HasUsableKey() )
            {
                var cancelText = TextManager.GetTextByID("CANCEL");

                // The order of these entries must match the indices in HandleOption: 0 uses a key,
                // 1 picks the lock, 2 cancels.
                List<string> options = new List<string>()
                {
                    UtilityClass.GetLocalizedStringTextWithVariables(UseKeyKey,  UseKey),
                    UtilityClass.GetLocalizedStringTextWithVariables(LockPickTextKey, LockPickText),
                    cancelText
                };
                // The text fills in #DIFFICULTY and #MODIFIER so the player can weigh lockpicking
                // against spending a key. This object receives the chosen option.
                AdventurerFigure.DungeonV2.QuestMapManager.MessageBox.InitWindow(UtilityClass.GetLocalizedStringTextWithVariables(KeyAvailableTitleTextKey, KeyAvailableTitleText), UtilityClass.GetLocalizedStringTextWithVariables( KeyAvailableTextKey, KeyAvailableText, new List<VariableReplacer>() { new VariableReplacer("#DIFFICULTY", GetDifficulty().ToString()), new VariableReplacer("#MODIFIER", adventurerFigure.GetHighestAbilityModifier(AttributeToCheck).ToString())}), options, this);
            }
            else
            {
                base.OnInteract(adventurerFigure);
            }
        }
    }

    /// <summary>
    /// Reads AdventurerFigure, so it needs OnInteract to have set it first.
    /// </summary>
    public bool HasUsableKey()
    {
        return AdventurerFigure.DungeonV2.QuestMapManager.GetLowestTierKey(ChestTier) != null;
    }

    /// <summary>
    /// The tier's difficulty and experience are set before the base initialisation runs.
    /// </summary>
    public override void InitSkillCheckTile( BaseQuest baseQuest )
    {
        InitChest();
        base.InitSkillCheckTile(baseQuest);
    }

    public void InitChest()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        // A tier outside these five cases leaves difficulty, experience and both sprites as they
        // were.
        switch ( ChestTier )
        {
            case UtilityClass.Tiers.COMMON:
                Difficulty = 0;
                ExperienceValue = 0;
                SpriteRenderer.sprite = CommonChest;
                UnlockedSprite = UnlockedCommonChest;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                ExperienceValue = globalVariableTable.ChestUncommonExperience;
                Difficulty = globalVariableTable.ChestUncommonDifficulty;
                SpriteRenderer.sprite = UncommonChest;
                UnlockedSprite = UnlockedUncommonChest;
                break;
            case UtilityClass.Tiers.RARE:
                ExperienceValue = globalVariableTable.ChestRareExperience;
                Difficulty = globalVariableTable.ChestRareDifficulty;
                SpriteRenderer.sprite = RareChest;
                UnlockedSprite = UnlockedRareChest;
                break;
            case UtilityClass.Tiers.EPIC:
                ExperienceValue = globalVariableTable.ChestEpicExperience;
                Difficulty = globalVariableTable.ChestEpicDifficulty;
                SpriteRenderer.sprite = EpicChest;
                UnlockedSprite = UnlockedEpicChest;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                ExperienceValue = globalVariableTable.ChestLegendaryExperience;
                Difficulty = globalVariableTable.ChestLegendaryDifficulty;
                SpriteRenderer.sprite = LegendaryChest;
                UnlockedSprite = UnlockedLegendaryChest;
                break;
        }
        // A saved opened state overrides the closed sprite picked above.
        if ( Unlocked )
            SpriteRenderer.sprite = UnlockedSprite;
    }

    public override void InitInteractableTile( TileV2 tileV2, InteractableTile.InteractableTileInformation interactableTileInformation, bool interactionEffect )
    {
        // With null information (a fresh tile), the inspector's tier and state stay and only
        // InitChest runs. Saved information must be a ChestTileInformation.
        if ( interactableTileInformation != null )
        {
            base.InitInteractableTile(tileV2, interactableTileInformation, interactionEffect);
            var chestTileInformation = interactableTileInformation as ChestTileInformation;
            SetInteractable(chestTileInformation.Interactable);
            Unlocked = chestTileInformation.Unlocked;
            // The tier is restored before InitChest so the sprite and difficulty match the saved
            // chest.
            ChestTier = chestTileInformation.Tier;
        }
        InitChest();
    }

    /// <summary>
    /// Starts from the common defaults (range COMMON to COMMON, base value, no guaranteed items),
    /// which a COMMON chest keeps because no case matches it. Higher tiers widen the upper rarity
    /// and add a value modifier. Example: ValueLimit 100, modifier 50 and loot modifier 1.2 give
    /// RoundToInt(150 * 1.2) = 180.
    /// </summary>
    public void GetChestContent()
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        QuestMapManager questMapManager = AdventurerFigure.DungeonV2.QuestMapManager;

        // Tier for Chance to have
        UtilityClass.Tiers lowerTier = UtilityClass.Tiers.COMMON;
        UtilityClass.Tiers upperTier = UtilityClass.Tiers.UNCOMMON;

        List<LootTableBase.GuaranteedRarityAmountStruct> guaranteedItems = new List<LootTableBase.GuaranteedRarityAmountStruct>();

        int itemValue = LootChestTable.ValueLimit;

        List<ItemStack> itemStacks;

        switch ( ChestTier )
        {
            case UtilityClass.Tiers.UNCOMMON:
                guaranteedItems.AddRange(globalVariableTable.UncommonGuaranteedRarities);
                lowerTier = UtilityClass.Tiers.COMMON;
                upperTier = UtilityClass.Tiers.UNCOMMON;
                itemValue += globalVariableTable.UncommonChestValueModifier;
                break;
            case UtilityClass.Tiers.RARE:
                guaranteedItems.AddRange(globalVariableTable.RareGuaranteedRarities);
                lowerTier = UtilityClass.Tiers.COMMON;
                upperTier = UtilityClass.Tiers.RARE;
                itemValue += globalVariableTable.RareChestValueModifier;
                break;
            case UtilityClass.Tiers.EPIC:
                guaranteedItems.AddRange(globalVariableTable.EpicGuaranteedRarities);
                lowerTier = UtilityClass.Tiers.COMMON;
                upperTier = UtilityClass.Tiers.EPIC;
                itemValue += globalVariableTable.EpicChestValueModifier;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                guaranteedItems.AddRange(globalVariableTable.LegendaryGuaranteedRarities);
                lowerTier = UtilityClass.Tiers.COMMON;
                upperTier = UtilityClass.Tiers.LEGENDARY;
                itemValue += globalVariableTable.LegendaryChestValueModifier;
                break;
        }

        // Static chests skip the value and rarity settings entirely.
        if ( !Static )
            itemStacks = LootChestTable.GetRandomRewardsWithValue(Mathf.RoundToInt(itemValue * questMapManager.GetLootModifier()), upperTier, lowerTier, guaranteedItems);
        else
            itemStacks = UtilityClass.ConvertItemstackStruct(StaticItems);

        AdventurerFigure.DungeonV2.QuestMapManager.AddItemsPreview(itemStacks);
        // Releases the lock taken when the chest was opened.
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);

        // Refreshes the UI of each map tile this chest occupies so it shows as opened.
        foreach ( var stack in TileV2s )
            stack.QuestMapTileUI.UpdateUI();
    }

    /// <summary>
    /// The active state of the GameObject is saved along with the chest fields.
    /// </summary>
    public override InteractableTile.InteractableTileInformation GetInteractableTileInformation()
    {
        return new ChestTileInformation()
        {
            Interactable = Interactable,
            Unlocked = Unlocked,
            Tier = ChestTier,
            GameObjectActive = gameObject.activeSelf
        };
    }

    /// <summary>
    /// Cancelling the skill check releases the lock without changing the chest.
    /// </summary>
    public override void SkillCheckTileHandleCancel()
    {
        AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
    }

    #region MessageBoxHandling

    /// <summary>
    /// Called by the message box with the index of the chosen option.
    /// </summary>
    public void HandleOption( int index )
    {
        switch ( index )
        {
            case 0: // Use Key
                // Uses the lowest-tier key that fits this chest, which HasUsableKey confirmed when
                // the dialog opened, and removes one of it from the party inventory.
                var lowestKey = AdventurerFigure.DungeonV2.QuestMapManager.GetLowestTierKey(ChestTier);
                AdventurerFigure.DungeonV2.QuestMapManager.GetPartyInventory().removeItem(lowestKey.BaseItem, 1);
                // The lock is taken before HandleResult and stays held until GetChestContent.
                AdventurerFigure.DungeonV2.QuestMapManager.AddLock(this);
                HandleResult(true, null);
                ButtonPrompt.SetActive(false, TextManager, AdventurerFigure.DungeonV2.QuestMapManager.GetInteractKey());
                // Key counts are refreshed after the removal.
                AdventurerFigure.DungeonV2.QuestMapManager.UpdateKeys();
                break;

            case 1: // PickLock
                // Falls back to the inherited skill check for the figure stored in OnInteract.
                base.OnInteract(AdventurerFigure);
                break;

            case 2: // Cancel
                AdventurerFigure.DungeonV2.QuestMapManager.RemoveLock(this);
                break;
        }
    }

    /// <summary>
    /// Confirm has no effect; only option indices matter for this dialog.
    /// </summary>
    public void HandleConfirm()
    {
    }

#endregion

#region Saving and Loading

    /// <summary>
    /// Adds the opened flag and tier to the base saved tile data.
    /// </summary>
    [System.Serializable]
    public class ChestTileInformation : InteractableTile.InteractableTileInformation
    {
        public bool Unlocked;
        public UtilityClass.Tiers Tier;
    }

#endregion
}
