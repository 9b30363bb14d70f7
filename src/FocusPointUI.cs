/*
 * Holds the character, the owning overview and a sound manager for one focus kind's point counter.
 * The sound manager is looked up in Awake. IncreasePoint, DecreasePoint and Update have empty
 * bodies, so buttons bound to them change nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FocusPointUI : MonoBehaviour
{
    public enum FocusKinds
    {
        FREE,
        OFFENSE,
        DEFENSE,
        SUPPORT,
        UTILITY
    }

    public Character Character;
    public FocusPointUI.FocusKinds FocusKind;

    public GameObject IncreaseButton;
    public GameObject DecreaseButton;
    public TextMeshProUGUI PointsText;

    public AdventurerOverviewSL AdventurerOverviewSL = null;

    private GlobalSoundManager GlobalSoundManager;

    private void Awake()
    {
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
    }

    public void SetCharacter(Character character, AdventurerOverviewSL adventurerOverviewSL)
    {
        AdventurerOverviewSL = adventurerOverviewSL;
        Character = character;
    }

    private void Update()
    {
    }

    public void IncreasePoint()
    {
    }

    public void DecreasePoint()
    {
    }
}
