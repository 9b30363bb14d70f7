/*
 * Draws one quest entry in the quest list and reports selection to QuestWindow. SetQuest fills in
 * the location, title, expiry counter, difficulty stars and type icon from a BaseQuest, and resets
 * the line to unselected. A mouse click goes through OnSelect, which colours the line and calls
 * QuestWindow.HandleQuestlineSelected. A controller press calls the same handler with a click
 * sound but does not colour the line itself. The controller highlight is a separate object from
 * the mouse hover highlight, and it is toggled only by the ControllerSelectable callbacks, which
 * ControllerInit registers.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QuestLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public BaseQuest BaseQuest;

    public TextMeshProUGUI QuestLocationText;
    public TextMeshProUGUI QuestTitleText;
    public Image QuestIcon;
    public List<GameObject> DifficultyStars;

    public Sprite HuntIcon;
    public Sprite CollectIcon;
    public Sprite ClearIcon;
    public Sprite ExploreIcon;
    public Sprite StoryQuestIcon;
    public Sprite SurvivalIcon;

    public QuestWindow QuestWindow;

    public Image HighlightImage;
    public Image BackgroundImage;

    /// <summary>
    /// While true, left clicks and hover highlighting are ignored.
    /// </summary>
    public bool Selected;

    /// <summary>
    /// Mouse path: marks the line as selected, then informs the window.
    /// </summary>
    public void OnSelect()
    {
        SimpleSelect();
        QuestWindow.HandleQuestlineSelected(this);
    }

    /// <summary>
    /// Controller focus only: shows the controller highlight without selecting the quest.
    /// </summary>
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(true);
    }

    public void ControllerInit()
    {
        ControllerSelectable.Init(this);
    }

    public void SimpleSelect()
    {
        // Hides the hover highlight, which OnPointerExit would otherwise leave visible because it
        // skips selected lines.
        HighlightImage.gameObject.SetActive(false);
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineSelectedColor;
        Selected = true;
    }

    public void UnSelect()
    {
        Selected = false;
        BackgroundImage.color = GlobalVariableTable.GetInstance().GenericLineUnselectedColor;
    }

    public UnityEngine.UI.HorizontalLayoutGroup HorizontalLayoutGroup;

    public GameText.GameTextStruct ExpireGameText;
    public UnityEngine.Localization.LocalizedString ExpireGameTextKey;
    public TextMeshProUGUI ExpireCounter;
    
    public void SetQuest(BaseQuest baseQuest, QuestWindow questWindow, TextManager textManager)
    {
        QuestWindow = questWindow;
        BaseQuest = baseQuest;
        Selected = false;
        QuestLocationText.text = baseQuest.QuestLocation.Name.GetText(textManager.CurrentLanguage, null);
        QuestTitleText.text = textManager.GetQuestTitle(baseQuest);
        UnSelect();
        // The counter appears only for a positive day count; #DURATION in the localized text is
        // replaced by DaysUntilExpired.
        if (baseQuest.DaysUntilExpired > 0)
        {
            ExpireCounter.gameObject.SetActive(true);
            ExpireCounter.text = UtilityClass.GetLocalizedStringTextWithVariables(ExpireGameTextKey, ExpireGameText,
                new List<VariableReplacer> {new VariableReplacer("#DURATION", baseQuest.DaysUntilExpired)});
        }
        else
        {
            ExpireCounter.gameObject.SetActive(false);
        }

        // Difficulties 8 and 9 tighten the star spacing by 2 and 4 units; every other difficulty
        // uses no extra spacing.
        if (baseQuest.Difficulty == 8)
        {
            HorizontalLayoutGroup.spacing = -2;
        }else if (baseQuest.Difficulty == 9)
        {
            HorizontalLayoutGroup.spacing = -4;
        }
        else
        {
            HorizontalLayoutGroup.spacing = 0;
        }

        // Difficulty is zero-based, so stars 0 through Difficulty are shown: Difficulty 2 shows
        // three stars and hides the rest. A Difficulty at or above the star count shows every
        // star.
        if (baseQuest.Difficulty < DifficultyStars.Count)
        {
            for (var i = 0; i <= baseQuest.Difficulty; i++)
            {
                DifficultyStars[i].SetActive(true);
            }

            for (var i = baseQuest.Difficulty + 1; i < DifficultyStars.Count; i++)
            {
                DifficultyStars[i].SetActive(false);
            }
        }
        else
        {
            foreach (var star in DifficultyStars)
            {
                star.SetActive(true);
            }
        }
        
        // Only the NORMAL and SPECIAL categories set a sprite. For ESCORT, unlisted normal types
        // and other categories, the icon keeps the sprite it already had, which may come from a
        // quest shown earlier on this line.
        switch (baseQuest.GetQuestCategory())
        {
            case BaseQuest.QuestCategories.NORMAL:
                // A NORMAL quest has to be a NormalQuest; otherwise the as-cast yields null and
                // the call throws.
                switch ((baseQuest as NormalQuest).GetQuestType())
                {
                    case NormalQuest.QuestTypes.COLLECT:
                        QuestIcon.sprite = CollectIcon;
                        break;
                    case NormalQuest.QuestTypes.CLEAR:
                        QuestIcon.sprite = ClearIcon;
                        break;
                    case NormalQuest.QuestTypes.EXPLORE:
                        QuestIcon.sprite = ExploreIcon;
                        break;
                    case NormalQuest.QuestTypes.HUNT:
                        QuestIcon.sprite = HuntIcon;
                        break;
                    case NormalQuest.QuestTypes.ESCORT:
                        //no icon
                        break;
                    case NormalQuest.QuestTypes.SURVIVAL:
                        QuestIcon.sprite = SurvivalIcon;
                        break;
                    default:
                        break;
                }
                break;
            case BaseQuest.QuestCategories.SPECIAL:
                QuestIcon.sprite = StoryQuestIcon;
                break;
            default:
                break;
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Right and middle clicks, and clicks on a line that is already selected, do nothing.
        if (eventData.button == PointerEventData.InputButton.Left && !Selected)
        {
            OnSelect();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!Selected)
        {
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

    /// <summary>
    /// Always selectable by controller; the empty handlers below take no action of their own for
    /// movement or for the north and west buttons, and HasTooltip reports no tooltip.
    /// </summary>
    public bool CanBeSelected()
    {
        return true;
    }
    
    public void OnMoveUp(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveDown(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveRight(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnMoveLeft(UnityEngine.InputSystem.InputAction.CallbackContext context, ControllerSelectable controllerSelectable)
    {
    }

    public void OnButtonNorth()
    {
    }

    public void OnButtonWest()
    {
    }

    public bool HasTooltip()
    {
        return false;
    }

    public void ShowTooltipController()
    {
    }
    
    /// <summary>
    /// Unlike OnSelect, this does not call SimpleSelect or check Selected, so pressing a line that
    /// is already chosen still plays the sound and notifies the window again.
    /// </summary>
    public void OnPress(ControllerSelectable controllerSelectable)
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();

        QuestWindow.HandleQuestlineSelected(this);
    }

    /// <summary>
    /// Clears only the controller highlight; the selection colour set by SimpleSelect stays.
    /// </summary>
    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlightImage.SetActive(false);
    }
}
