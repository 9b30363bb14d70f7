/*
 * Holds text fields for knowledge, trickery, perception and athletics; both setters have empty
 * bodies and change nothing.
 */
using UnityEngine;
using TMPro;

public class SkillsTableUI : MonoBehaviour
{
    public TextMeshProUGUI KnowledgeText;
    public TextMeshProUGUI TrickeryText;
    public TextMeshProUGUI PerceptionText;
    public TextMeshProUGUI AthleticsText;
    public void SetCharacter(Character character)
    {
    }

    public void SetCharacterClass(CharacterClass characterClass)
    {
    }
}
