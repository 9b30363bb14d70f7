/*
 * A single toggleable new-game-plus modifier row. Values set in the inspector decide which field
 * of the page's NGPSettings the toggle edits: ModifierType picks the field, and Amount,
 * Percentile, BattleStats and Enemies appear only for the types that use them. Init has to run
 * first, because it stores the page and the sound manager, writes the cost label and switches the
 * toggle off. OnToggle then applies or undoes the row's change and charges or refunds its Cost
 * through the page's OnCost. Settings and points stay paired only as long as on and off events
 * alternate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Numerics;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using MyBox;

public class NGPlusModifierLineUI : MonoBehaviour
{
    public TextMeshProUGUI CostText;

    public Toggle Toggle;

    public enum ModifierTypes
    {
        NOT3LIMIT,
        STARTING_GOLD,
        DEATH_RESIST_REDUCTION,
        RESTART_GROWTH,
        ENEMY_NG_SKILLS,
        STAT_MODIFIER,
        BOSS_ADDITIONAL_TURN,
        SECOND_IN_COMMAND,
        BANDIT_KING_REMNANTS,
        KEEP_PROPOSALS,
        BODYGUARDS
    }

    public ModifierTypes ModifierType;
    
    /// <summary>
    /// Passed negated to the page's OnCost when the row is switched on, and unchanged when it is
    /// switched off.
    /// </summary>
    public int Cost;
    /// <summary>
    /// Used by the additive types, which add it when the row is switched on and subtract it when
    /// switched off.
    /// </summary>
    [ConditionalField(nameof(ModifierType), false, ModifierTypes.STARTING_GOLD, ModifierTypes.DEATH_RESIST_REDUCTION, ModifierTypes.STAT_MODIFIER, ModifierTypes.BOSS_ADDITIONAL_TURN)]
    public int Amount = 0;
    [ConditionalField(nameof(ModifierType), false, ModifierTypes.STAT_MODIFIER)]
    public bool Percentile = false;

    [ConditionalField(nameof(ModifierType), false, ModifierTypes.STAT_MODIFIER)]
    public CollectionWrapper<UtilityClass.BattleStats> BattleStats = new CollectionWrapper<UtilityClass.BattleStats>();

    [ConditionalField(nameof(ModifierType), false, ModifierTypes.ENEMY_NG_SKILLS)]
    public CollectionWrapper<BaseNonPlayableCharacter> Enemies = new CollectionWrapper<BaseNonPlayableCharacter>();

    public NGPSettingModifierPage NGPSettingModifierPage;
    GlobalSoundManager GlobalSoundManager;

    public void Init(NGPSettingModifierPage nGPSettingModifierPage, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;

        NGPSettingModifierPage = nGPSettingModifierPage;

        // Zero and negative costs are shown as they are, for example "-20" or "0". Positive costs
        // get a leading plus sign, so 30 shows as "+30".
        if (Cost <= 0)
        {
            CostText.text = Cost.ToString();
        }
        else
        {
            CostText.text = "+" + Cost.ToString();
        }

        // Every row starts switched off. Because OnToggle does nothing while the row is inactive
        // in the hierarchy, a reset made while hidden leaves settings and points untouched.
        Toggle.isOn = false;
    }

    public void PlayButtonClickedSound()
    {
        // No click sound plays for toggles changed while the row is hidden.
        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
        }
    }
   
    public void OnToggle(bool value)
    {
        // Events from an inactive row change neither the settings nor the points, and the cost
        // branch below is skipped as well.
        if (gameObject.activeInHierarchy)
        {
            switch (ModifierType)
            {
                // Flag types copy the toggle value straight into their setting.
                case ModifierTypes.NOT3LIMIT:
                    NGPSettingModifierPage.NGPSettings.NoT3ClassLimit = value;
                    break;
                // Additive types stack. For example, two STARTING_GOLD rows with Amounts of 100
                // and 200, both switched on, raise StartingGold by 300 over its previous value.
                case ModifierTypes.STARTING_GOLD:
                    if (value)
                    {
                        NGPSettingModifierPage.NGPSettings.StartingGold += Amount;
                    }
                    else
                    {
                        NGPSettingModifierPage.NGPSettings.StartingGold -= Amount;
                    }
                    break;
                case ModifierTypes.DEATH_RESIST_REDUCTION:
                    if (value)
                    {
                        NGPSettingModifierPage.NGPSettings.DeathResistReduction += Amount;
                    }
                    else
                    {
                        NGPSettingModifierPage.NGPSettings.DeathResistReduction -= Amount;
                    }
                    break;
                case ModifierTypes.RESTART_GROWTH:
                    NGPSettingModifierPage.NGPSettings.RestartGrowth = value;
                    break;
                // Each configured enemy's ID is added when the row is switched on and removed when
                // it is switched off.
                case ModifierTypes.ENEMY_NG_SKILLS:
                    if (value)
                    {
                        foreach (BaseNonPlayableCharacter enemy in Enemies.Value)
                        {
                            NGPSettingModifierPage.NGPSettings.EnemyNGPAdditionalSkills.Add(enemy.GetID());
                        }
                    }
                    else
                    {
                        foreach (BaseNonPlayableCharacter enemy in Enemies.Value)
                        {
                            NGPSettingModifierPage.NGPSettings.EnemyNGPAdditionalSkills.Remove(enemy.GetID());
                        }
                    }
                    break;
                // StatModifiers is keyed by battle stat, so switching off removes the entry for
                // each listed stat by key alone, whichever row added it.
                case ModifierTypes.STAT_MODIFIER:
                    if (value)
                    {
                        foreach (UtilityClass.BattleStats battleStat in BattleStats.Value)
                        {
                            // Each entry carries this row's Amount and Percentile flag for that
                            // stat.
                            NGPSettingModifierPage.NGPSettings.StatModifiers.Add(battleStat, new Database.StatModifierStruct() { Amount = Amount, BattleStat = battleStat, Percentile = Percentile });
                        }
                    }
                    else
                    {
                        foreach (UtilityClass.BattleStats battleStat in BattleStats.Value)
                        {
                            NGPSettingModifierPage.NGPSettings.StatModifiers.Remove(battleStat);
                        }
                    }
                    break;
                // Additional boss turns stack across rows in the same way as starting gold.
                case ModifierTypes.BOSS_ADDITIONAL_TURN:
                    if (value)
                    {
                        NGPSettingModifierPage.NGPSettings.BossAdditionalTurns += Amount;
                    }
                    else
                    {
                        NGPSettingModifierPage.NGPSettings.BossAdditionalTurns -= Amount;
                    }
                    break;

                case ModifierTypes.SECOND_IN_COMMAND:
                    NGPSettingModifierPage.NGPSettings.SecondInCommand = value;
                    break;

                case ModifierTypes.BANDIT_KING_REMNANTS:
                    NGPSettingModifierPage.NGPSettings.BanditRemnants = value;
                    break;

                case ModifierTypes.KEEP_PROPOSALS:
                    NGPSettingModifierPage.NGPSettings.KeepProposals = value;
                    break;

                case ModifierTypes.BODYGUARDS:
                    NGPSettingModifierPage.NGPSettings.BodyGuards = value;
                    break;
            }

            // Switching on passes -Cost and switching off passes Cost, so one on-off cycle leaves
            // the page's point total where it began.
            if (value)
            {
                NGPSettingModifierPage.OnCost(-Cost);
            }
            else
            {
                NGPSettingModifierPage.OnCost(Cost);
            }
        }
    }
}
