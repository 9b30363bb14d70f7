/*
 * Represents one hotkey slot in a skill loadout, bound to position Index of the character's
 * SkillHotkeys array of skill IDs. SetSkillHotkey stores the managers and widens an array shorter
 * than 10 entries to 10. It then shows the equipped skill or subskill whose ID sits in this slot,
 * hiding the slot's SkillLineUI when none matches. While the pointer is over a filled slot,
 * releasing the right mouse button clears it. Pointer enter and exit, and drag start and end,
 * change the highlight image.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SkillLoadoutHotkeyButton : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler
{
    public AdventurerOverviewSO AdventurerOverviewSO;

    public Character Character;
    public int Index;

    public SkillLineUI SkillLineUI;

    TextManager TextManager;
    GlobalSoundManager GlobalSoundManager;

    public Image HighlightImage;
    /// <summary>
    /// This is set by OnPointerEnter and OnPointerExit, and read each frame by Update.
    /// </summary>
    bool Inside;
    private void Update()
    {
        if (SkillLineUI.gameObject.activeSelf && Inside)
        {
            if (Input.GetMouseButtonUp(1))
            {
                // Clears the slot by writing an empty ID into the character's array, then hides
                // the line.
                Character.SkillHotkeys[Index] = "";
                SkillLineUI.gameObject.SetActive(false);
                GlobalSoundManager.PlayDropSoundEffect();
            }
        }
    }

    public void SetSkillHotkey(Character character, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        TextManager = textManager;
        GlobalSoundManager = globalSoundManager;
        Character = character;


        BaseSkill skill = null;

        /// If the length of the hotkey list at the character is not the same as 
        /// used when the UI only had 4 skills, which is horrible programming (thanks past me) slightly fix the list.
        if (character.SkillHotkeys.Length < 10)
        {
            // Entries past the old length stay null; a 4-entry array becomes 10 entries with
            // indexes 4 to 9 null.
            string[] copiedSkillHotkeys = new string[10];

            for (int i = 0; i < character.SkillHotkeys.Length; i++)
            {
                copiedSkillHotkeys[i] = character.SkillHotkeys[i];
            }

            character.SkillHotkeys = copiedSkillHotkeys;
        }

        // An Index of 10 or more would still be out of range, so the skill stays null and the line
        // is hidden.
        if (Index < character.SkillHotkeys.Length)
        {
            // This takes the first equipped skill or subskill whose ID equals the stored one, or
            // null when none matches.
            skill = Character.GetAllEquippedSkillsAndSubskills(true).FirstOrDefault(skill => skill.ID == character.SkillHotkeys[Index]);
        }

        if (skill != null)
        {
            SkillLineUI.SetSkill(skill, Character, TextManager);
            SkillLineUI.gameObject.SetActive(true);
        }
        else
        {
            SkillLineUI.gameObject.SetActive(false);
        }
    }

    public void OnDragStarted()
    {
        HighlightImage.gameObject.SetActive(true);
        HighlightImage.color = new Color(1, 1, 1, 0.5f);
    }

    public void OnDragEnd()
    {
        HighlightImage.gameObject.SetActive(false);
    }

    public void OnDrop(PointerEventData eventData)
    {

    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Inside = true;
        // The hover sound plays only when the slot is highlighted for a drag or already holds a
        // skill.
        if (HighlightImage.gameObject.activeSelf || SkillLineUI.gameObject.activeSelf)
        {
            GlobalSoundManager.PlayHoverOverSound();
        }
        // Hovering raises the highlight alpha to 0.75, and exiting returns it to the 0.5 used
        // during a drag.
        HighlightImage.color = new Color(1, 1, 1, 0.75f);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        Inside = false;
        HighlightImage.color = new Color(1, 1, 1, 0.5f);
    }
}
