/*
 * Holds the modifier page's NGPSettings and its modifier lines. Init hands each line this page so
 * their OnCost calls reach NewGamePlusSetting, and SetSettings starts a fresh settings record.
 */
using System.Collections.Generic;
using UnityEngine;

public class NGPSettingModifierPage : MonoBehaviour
{
    public Database.NGPSettings NGPSettings;
    public List<NGPlusModifierLineUI> NGPlusModifierLineUIs = new List<NGPlusModifierLineUI>();

    private NewGamePlusSetting NewGamePlusSetting;
    public void Init(GlobalSoundManager globalSoundManager, NewGamePlusSetting newGamePlusSetting)
    {
        this.NewGamePlusSetting = newGamePlusSetting;
        foreach (var modifier in NGPlusModifierLineUIs)
        {
            modifier.Init(this, globalSoundManager);
        }
    }
    public void OnCost(int cost) 
    {
        NewGamePlusSetting.OnCost(cost);
    }
    public void SetSettings(int times)
    {
        // Replaces any earlier settings with a new record that stores times in NPGTimes and has
        // empty skill and stat modifier collections.
        NGPSettings = new Database.NGPSettings();
        NGPSettings.NPGTimes = times;
        NGPSettings.EnemyNGPAdditionalSkills = new HashSet<string>();
        NGPSettings.StatModifiers = new Dictionary<UtilityClass.BattleStats, Database.StatModifierStruct>();
    }
    public void InitWindow()
    {
        this.gameObject.SetActive(true);
    }
}
