/*
 * Shows the character's class name and image, opens the class details window on right-click, and
 * shows a class tooltip once the pointer rests on it. Hover events from CustomUIClickable start a
 * timer that Update advances while the cursor is inside. Leaving hides the tooltip and resets the
 * flags. SetCharacter must run first, since it registers this handler and supplies the character
 * and the text manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewClasses : MonoBehaviour, ICustomUIClickableHandler
{
    public Text CharacterClassName;
    public Image CharacterClassImage;
    public Character Character;
    public EventManager EventManager;
    private GlobalSoundManager GlobalSoundManager;
    public TextManager TextManager;
    public CustomUIClickable CustomUIClickable;
    public CharacterClassDetailsUI CharacterClassDetailsUI;
    private float Timer;
    /// <summary>
    /// Hover delay, in seconds, before the tooltip appears.
    /// </summary>
    private float Delay = .5f;

    private ToolTip ToolTip;
    private bool ShowingTooltip;
    private bool CursorInside;


    public void SetCharacter(Character character, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
        TextManager = textManager;

        Character = character;
        CustomUIClickable.Init(this);
        UpdateUI();
    }

    void Update()
    {
        if (CursorInside)
        {
            // The tooltip shows once per hover: after Timer passes 0.5 seconds, ShowingTooltip
            // blocks repeats until HandlePointerExit clears it.
            if (Timer > Delay && !ShowingTooltip)
            {
                ShowingTooltip = true;


                UtilityClass.FindToolTip(ref ToolTip);
                ToolTip.ShowClassTooltip(Character.CharacterClass, null, TextManager);
            }
            else
            {
                Timer += Time.deltaTime;
            }

        }
    }

    private void UpdateUI()
    {
        CharacterClassName.text = Character.CharacterClass.GetClassName(TextManager);
        CharacterClassImage.sprite = Character.CharacterClass.ClassImage;
    }

    public void PublicUpdateUI()
    {
        if(this.gameObject.activeSelf)
        {
            UpdateUI();
        }
    }

    public void HandleLeftClicked(CustomUIClickable customUIClickable)
    {
        
    }

    public void HandleRightClicked(CustomUIClickable customUIClickable)
    {
        this.CharacterClassDetailsUI.Init(Character.CharacterClass, Character, TextManager);
    }


    public void HandlePointerEnter(CustomUIClickable customUIClickable)
    {
        // Restarting the timer makes each new hover wait the full delay.
        Timer = 0;
        CursorInside = true;
    }

    public void HandlePointerExit(CustomUIClickable customUIClickable)
    {
        UtilityClass.FindToolTip(ref ToolTip);
        ToolTip.HideToolTip();

        CursorInside = false;
        ShowingTooltip = false;
    }
}
