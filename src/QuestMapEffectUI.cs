/*
 * Shows one map effect (its name, its icon and, for a temporary battle effect, its remaining
 * duration) and opens the effect's tooltip on hover or on a controller request. It holds either a
 * QuestMapEffect or a BattleMapEffect. Each setter clears the other, so after either setter runs
 * at most one is set, and ShowTooltip picks the tooltip from whichever is present. NameText and
 * DurationText may be left unassigned and are null-checked, while IconImage is used unchecked. The
 * TextManager passed to a setter or to SetTextManager is kept for the tooltip calls.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class QuestMapEffectUI : TooltipHandler, ControllerSelectable.IControllerSelectableHandler
{
    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlight;
    public TextMeshProUGUI NameText;
    public Image IconImage;
    [SerializeField] private QuestMapEffect QuestMapEffect;
    [SerializeField] private BattleMapEffect BattleMapEffect;
    public TextMeshProUGUI DurationText;

    private TextManager TextManager;
    public UnityEngine.Localization.LocalizedString NoEffectTextKey;
    public GameText.GameTextStruct NoEffectText;

    private void Awake()
    {
        // Registers with controller navigation only when a ControllerSelectable is assigned.
        if (ControllerSelectable != null)
        {
            ControllerSelectable.Init(this);
        }
    }

    public BattleMapEffect GetBattlemapEffect()
    {
        return BattleMapEffect;
    }

    public void SetTextManager(TextManager textManager)
    {
        TextManager = textManager;
    }

    /// <summary>
    /// DurationText is always hidden here, since only temporary battle effects show a duration.
    /// </summary>
    public void SetQuestMapEffect(QuestMapEffect questMapEffect, TextManager textManager)
    {
        if (DurationText != null)
        {
            DurationText.gameObject.SetActive(false);
        }

        BattleMapEffect = null;
        QuestMapEffect = questMapEffect;
        if (NameText != null)
        {
            // A null effect shows the localized no-effect text, and the branch below hides the
            // icon and clears its sprite.
            if (questMapEffect == null)
            {
                NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(NoEffectTextKey, NoEffectText);
            }
            else
            {
                NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(questMapEffect.EffectNameKey, questMapEffect.EffectName);    
            }
        }

        if (questMapEffect != null)
        {
            IconImage.gameObject.SetActive(true);
            IconImage.sprite = questMapEffect.Icon;
        }
        else
        {
            IconImage.gameObject.SetActive(false);
            IconImage.sprite = null;
        }

        TextManager = textManager;
    }

    public bool HasQuestMapEffect()
    {
        return QuestMapEffect != null;
    }

    public void UpdateDurationText()
    {
        // Writes text only for a temporary battle effect; otherwise the text keeps its last value.
        // Calling this again after the effect's duration changes refreshes the number without
        // resetting the rest of the slot.
        if (DurationText != null && BattleMapEffect != null && BattleMapEffect.Temporary)
        {
            DurationText.text = BattleMapEffect.GetDuration().ToString();
        }
    }

    public void SetBattleMapEffect(BattleMapEffect battleMapEffect, TextManager textManager)
    {
        QuestMapEffect = null;
        BattleMapEffect = battleMapEffect;
        
        if (DurationText != null)
        {
            // For a temporary effect the duration text is shown and filled at once; for a
            // permanent or null effect it is hidden.
            if (battleMapEffect != null && battleMapEffect.Temporary)
            {
                DurationText.gameObject.SetActive(true);
                UpdateDurationText();
            }
            else
            {
                DurationText.gameObject.SetActive(false);
            }
        }
        
        if (NameText != null)
        {
            if (battleMapEffect == null)
            {
                NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(NoEffectTextKey, NoEffectText);
            }
            else
            {
                NameText.text = UtilityClass.GetLocalizedStringTextWithVariables(battleMapEffect.EffectNameLocalizedKey, battleMapEffect.EffectName);    
            }
        }

        if (BattleMapEffect != null)
        {
            IconImage.gameObject.SetActive(true);
            IconImage.sprite = BattleMapEffect.Icon;
        }
        else
        {
            IconImage.gameObject.SetActive(false);
            IconImage.sprite = null;
        }

        TextManager = textManager;
    }

    public override void ShowTooltip()
    {
        // The quest effect takes precedence; with neither effect set, no tooltip opens.
        if (QuestMapEffect != null)
        {
            ToolTip.ShowQuestMapEffectTooltip(QuestMapEffect, TextManager, this);
        } else if (BattleMapEffect != null)
        {
            ToolTip.ShowBattleEffectTooltip(BattleMapEffect, TextManager, this);
        }
    }
    
    public void OnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(true);
    }

    public void OnPress(ControllerSelectable controllerSelectable)
    {
    }

    public void UnSelect(ControllerSelectable controllerSelectable)
    {
        ControllerHighlight.SetActive(false);
    }

    public void OnControllerStateChanged(bool connected)
    {
    }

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

    /// <summary>
    /// Returns true even when no effect is set, in which case ShowTooltipController opens nothing.
    /// </summary>
    public bool HasTooltip()
    {
        return true;
    }

    public void ShowTooltipController()
    {
        // Gives the tooltip this slot's transform as its anchor before opening it.
        ToolTip.ControllerPosition = transform;
        ShowTooltip();
    }
}
