/*
 * Shows one of five mood icons for a character and opens a tooltip that lists that character's
 * mood changes. SetMood must run first, because it stores the character and text manager that the
 * tooltip uses.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

public class MoodUI : TooltipHandler
{
    public GameObject Euphoric;
    public GameObject Happy;
    public GameObject Even;
    public GameObject Sad;
    public GameObject Despair;

    public Character Character;
    public TextManager TextManager;

    public void SetMood(Character character, TextManager textManager)
    {
        TextManager = textManager;
        this.Character = character;

        // All icons are hidden first so that at most one stays visible. A mood outside the five
        // cases leaves no icon shown.
        Euphoric.SetActive(false);
        Happy.SetActive(false);
        Even.SetActive(false);
        Sad.SetActive(false);
        Despair.SetActive(false);

        switch (Character.GetCurrentMood())
        {
            case Character.Moods.DESPAIR:
                Despair.SetActive(true);
                break;
            case Character.Moods.EUPHORIC:
                Euphoric.SetActive(true);
                break;
            case Character.Moods.HAPPY:
                Happy.SetActive(true);
                break;
            case Character.Moods.NORMAL:
                Even.SetActive(true);
                break;
            case Character.Moods.SAD:
                Sad.SetActive(true);
                break;
        }
    }

    public override void ShowTooltip()
    {
        ToolTip.ShowMoodTooltip(Character.GetAllMoodChanges(), Character, TextManager, this);
    }

    public void ShowControllerTooltip()
    {
        // On a controller this acts as a toggle: the first press opens the tooltip at this
        // transform and the next press hides it.
        if (!ToolTip.MoodTooltip.gameObject.activeSelf)
        {
            ToolTip.ControllerPosition = transform;
            ShowTooltip();
        }
        else
        {
            ToolTip.HideToolTip();
        }
    }
}
