/*
 * Shows one of a character's resistance values in a text field, choosing the battle stat from the
 * Resistance set on the component. SetCharacter stores the character and refreshes at once.
 * PublicUpdateUI refreshes later, but only while this object is active, and needs SetCharacter to
 * have run first.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResistanceGroupUI : MonoBehaviour
{
    public UtilityClass.Resistances Resistance;
    private Character Character;
    public TextMeshProUGUI ResistanceValue;

    public void SetCharacter(Character character)
    {
        this.Character = character;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // Each resistance maps to its own battle stat, and that value is written as text; a
        // resistance not listed leaves the text unchanged.
        switch (this.Resistance)
        {
            case UtilityClass.Resistances.AIR:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.AIR_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.BLEEDING:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.BLEEDING_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.EARTH:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.EARTH_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.FIRE:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.FIRE_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.PHYSICAL:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.PHYSICAL_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.POISON:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.POISON_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.STUN:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.STUN_RESISTANCE).ToString();
                break;
            case UtilityClass.Resistances.WATER:
                this.ResistanceValue.text =
                    this.Character.GetBattleStat(UtilityClass.BattleStats.WATER_RESISTANCE).ToString();
                break;
            default:
                break;
        }
    }

    public void PublicUpdateUI()
    {
        // An inactive object skips the refresh, so its text stays as it was until a later refresh
        // while active or the next SetCharacter.
        if (this.gameObject.activeSelf)
        {
            UpdateUI();
        }
    }
}
