/*
 * Builds a localized, scrolling battle log and slides its panel in or out. The log methods fill a
 * message from a LocalizedString key and GameTextStruct pair through UtilityClass, inserting
 * character names coloured by side and numbers such as rolls and amounts. They then pass the
 * string to AddLogLine, which appends it, trims the oldest line past the cap, adjusts the text
 * rect height and schedules a scrollbar reset. Init must run first: it sizes the panel for
 * controller or mouse play, places it from the shared GlobalDatabase.CombatLogOut flag, and clears
 * the text and line count. ToggleCombatLog flips that flag and tweens the panel, and two
 * controller buttons call it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class CombatLog : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public CanvasGroup CanvasGroup;
    public VerticalLayoutGroup VerticalLayoutGroup;
    public Scrollbar Scrollbar;
    /// <summary>
    /// Supplies the TextManager for names, the GlobalDatabase flag for the panel state, the sound
    /// manager and the controller connect state.
    /// </summary>
    public BattleManagerV2 BattleManagerV2;
    /// <summary>
    /// Holds the whole log as one string of '\n'-separated lines; its rect height is changed line
    /// by line in AddLogLine rather than re-measured.
    /// </summary>
    public TextMeshProUGUI CombatLogText;


    /// <summary>
    /// Maps one attack result to its message. AddLogAttackResult uses the first entry whose
    /// AttackResult matches, and an entry with empty Description text logs nothing for that result.
    /// </summary>
    [Serializable] public struct AttackDescription { public BattleCharacter.AttackResults AttackResult; public GameText.GameTextStruct Description; public LocalizedString DescriptionKey; }
    
    /// <summary>
    /// Number of lines appended since Init. It stops rising at 101, after which each new line drops
    /// the oldest.
    /// </summary>
    private int Lines = 0;


    /// <summary>
    /// Each key is paired with the same-named GameTextStruct below, and the two are always passed
    /// together to UtilityClass.GetLocalizedStringTextWithVariables to build one kind of message.
    /// </summary>
    public LocalizedString UseSkillLogGameTextKey,
        OverwatchTriggeredLogGameTextKey,
        AttackOfOpportunityTriggeredLogGameTextKey,
        TookDamageLogGameTextKey,
        GainedHealthLogGameTextKey,
        GainedSPLogGameTextKey,
        MoraleLostLogGameTextKey,
        MoraleGainedLogGameTextKey,
        ChainAttackTriggeredLogGameTextKey,
        CounterAttackTriggeredLogGameTextKey,
        StandardStatusEffectResistedGameTextKey,
        StandardStatusEffectGainedGameTextKey,
        DeathResistedSuccededGameTextKey,
        DeathResistedFailedGameTextKey,
        DeathLogGameTextKey,
        DefeatedLogGameTextKey,
        DeathLogFledGameTextKey,
        SummonLogGameTextKey,
        TransformLogGameTextKey,
        FleeingFailedLogGameTextKey,
        CursedLogGameTextKey,
        CursedFailedLogGameTextKey;

    public GameText.GameTextStruct UseSkillLogGameText,
        OverwatchTriggeredLogGameText,
        AttackOfOpportunityTriggeredLogGameText,
        TookDamageLogGameText,
        GainedHealthLogGameText,
        GainedSPLogGameText,
        MoraleLostLogGameText,
        MoraleGainedLogGameText,
        ChainAttackTriggeredLogGameText,
        CounterAttackTriggeredLogGameText,
        StandardStatusEffectResistedGameText,
        StandardStatusEffectGainedGameText,
        DeathResistedSuccededGameText,
        DeathResistedFailedGameText,
        DeathLogGameText,
        DefeatedLogGameText,
        DeathLogFledGameText,
        SummonLogGameText,
        TransformLogGameText,
        FleeingFailedLogGameText,
        CursedLogGameText,
        CursedFailedLogGameText;

    /// <summary>
    /// Wraps a name in a TextMeshPro rich-text colour tag according to the character's side,
    /// checked in this order: hero is yellow, main enemy or enemy is red, main ally is green. Any
    /// other character keeps the bare name. For example, a hero named Knight becomes
    /// &lt;color=yellow&gt;Knight&lt;/color&gt;.
    /// </summary>
    private string AddColorTagCharacter(string name, BattleCharacter battleCharacter) 
    {
        if(battleCharacter.IsCharacterHero()) {
            name = $"<color=yellow>" + name + "</color>";
        }
        else if(battleCharacter.IsMainEnemy() || battleCharacter.IsEnemy()) 
        {
            name = $"<color=red>" + name + "</color>";
        }
        else if(battleCharacter.IsMainAlly()) 
        {
            name = $"<color=green>" + name + "</color>";
        }

        return name;
    }

    public void Init() 
    {
        // The panel starts non-interactive and is only made interactive below if the shared flag
        // says it is open.
        ControllerInputWindow.SetHandler(this);
        CanvasGroup.interactable = false;
        CanvasGroup.blocksRaycasts = false;

        float value = 0;

        // A connected controller forces the log closed and uses a 380 wide panel with size 12
        // text, so a controller session always starts with the panel hidden.
        if(BattleManagerV2.BattleManagerControllerSupport.ControllerInputManager.GetConnectState()) 
        {
            BattleManagerV2.GlobalDatabase.CombatLogOut = false;
            RectTransform.sizeDelta = new Vector2(380, RectTransform.sizeDelta.y);
            CombatLogText.fontSize = 12;
        }
        else 
        {
            // Without a controller the panel is 190 wide. The selected locale code picks the text
            // size: 9 for "ja" or "zh", 6 for every other locale.
            RectTransform.sizeDelta = new Vector2(190, RectTransform.sizeDelta.y);

            if(UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ja" || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh") 
            {
                CombatLogText.fontSize = 9;
            }
            else 
            {
                CombatLogText.fontSize = 6;
            }
        }

        // While closed, the panel's anchored x is its own width; while open it is 0.
        // ToggleCombatLog tweens between these same two values, so changing one place means
        // changing the other.
        if(!BattleManagerV2.GlobalDatabase.CombatLogOut) 
        {
            value = RectTransform.sizeDelta.x;
        }
        else 
        {
            CanvasGroup.interactable = true;
            CanvasGroup.blocksRaycasts = true;
        }

        RectTransform.anchoredPosition = new Vector2(value, RectTransform.anchoredPosition.y);
        // Text, line count and rect height are reset together. AddLogLine only adds and subtracts
        // per-line heights, so a stale height would stay too tall, and a stale count would trim
        // too early.
        CombatLogText.text = "";
        Lines = 0;
        CombatLogText.rectTransform.sizeDelta = new Vector2(CombatLogText.rectTransform.sizeDelta.x, 0);
    }

    #region Attack

    public List<AttackDescription> AttackDescriptions;

    public void AddLogUseSkill(BattleCharacter battleCharacter, ActiveSkill activeSkill)
    {
        // TextManager is needed to resolve the base character's display name for #CHARACTER.
        var TextManager = BattleManagerV2.TextManager;
        var usesSkill = UtilityClass.GetLocalizedStringTextWithVariables(UseSkillLogGameTextKey, UseSkillLogGameText,
            new()
            {
                new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                new("#SKILL", activeSkill.GetName())
            });
        AddLogLine(usesSkill);
    }

    public void AddLogAttackResult(BattleCharacter battleCharacter, BattleCharacter.AttackResults attackResult, int roll, int hitChance, int critChance)
    {
        var TextManager = BattleManagerV2.TextManager;
        // With no matching entry, FirstOrDefault yields default(AttackDescription), since it is a
        // struct, and the text check below decides whether anything is logged.
        var attackDescription = AttackDescriptions.FirstOrDefault(descr => descr.AttackResult == attackResult);
        if(!string.IsNullOrEmpty(attackDescription.Description.Text))
        {
            // #ROLL, #CHANCE and #CRIT are filled from the caller's numbers as given; no value is
            // computed here.
            var text = UtilityClass.GetLocalizedStringTextWithVariables(attackDescription.DescriptionKey, attackDescription.Description,
                new()
                {
                    new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                    new("#ROLL", roll.ToString()),
                    new("#CHANCE", hitChance.ToString()),
                    new("#CRIT", critChance.ToString())
                });

            AddLogLine(text);
        }
    }

    public void AddLogOverwatchTriggered(BattleCharacter battleCharacter, BattleCharacter source)
    {
        var TextManager = BattleManagerV2.TextManager;
        var text = UtilityClass.GetLocalizedStringTextWithVariables(OverwatchTriggeredLogGameTextKey, OverwatchTriggeredLogGameText,
            new()
            {
                new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                new("#SOURCE", AddColorTagCharacter(source.GetBaseCharacter().GetName(TextManager), battleCharacter))
            });

        AddLogLine(text);
    }

    public void AddLogAttackOfOpportunityTriggered(BattleCharacter battleCharacter, BattleCharacter source)
    {
        var TextManager = BattleManagerV2.TextManager;

        var text = UtilityClass.GetLocalizedStringTextWithVariables(AttackOfOpportunityTriggeredLogGameTextKey, AttackOfOpportunityTriggeredLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#SOURCE", AddColorTagCharacter(source.GetBaseCharacter().GetName(TextManager), battleCharacter))
        });

        AddLogLine(text);
    }

    public void AddLogTookDamage(BattleCharacter battleCharacter, int amount)
    {
        var TextManager = BattleManagerV2.TextManager;
        var tookDamage = UtilityClass.GetLocalizedStringTextWithVariables(TookDamageLogGameTextKey, TookDamageLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#AMOUNT", amount.ToString())
        });

        AddLogLine(tookDamage);
    }

    #endregion

    #region Skill

    public void AddLogCursed(BattleCharacter battleCharacter, int roll, bool success)
    {
        var TextManager = BattleManagerV2.TextManager;
        // One variable list serves both outcomes; only the chosen key and text differ.
        var variables = new List<VariableReplacer>()
            {
                new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                new("#ROLL", roll.ToString())
            };

        string text;
        // success picks the cursed text, otherwise the cursed-failed text; both receive the same
        // #CHARACTER and #ROLL.
        if(success)
        {
            text = UtilityClass.GetLocalizedStringTextWithVariables(CursedLogGameTextKey, CursedLogGameText, variables);
        }
        else
        {
            text = UtilityClass.GetLocalizedStringTextWithVariables(CursedFailedLogGameTextKey, CursedFailedLogGameText, variables);
        }

        AddLogLine(text);
    }

    public void AddLogGainedHealth(BattleCharacter battleCharacter, int amount)
    {
        var TextManager = BattleManagerV2.TextManager;
        var gainedHealth = UtilityClass.GetLocalizedStringTextWithVariables(GainedHealthLogGameTextKey, GainedHealthLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#AMOUNT", amount.ToString())
        });

        AddLogLine(gainedHealth);
    }

    public void AddLogGainedSP(BattleCharacter battleCharacter, int amount)
    {
        var TextManager = BattleManagerV2.TextManager;
        var gainedSP = UtilityClass.GetLocalizedStringTextWithVariables(GainedSPLogGameTextKey, GainedSPLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#AMOUNT", amount.ToString())
        });
        AddLogLine(gainedSP);
    }

    public void AddLogLostMorale(BattleCharacter battleCharacter, int amount)
    {
        var TextManager = BattleManagerV2.TextManager;
        var lostmorale = UtilityClass.GetLocalizedStringTextWithVariables(MoraleLostLogGameTextKey, MoraleLostLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#AMOUNT", amount.ToString())
        });
        AddLogLine(lostmorale);
    }

    public void AddLogGainedMorale(BattleCharacter battleCharacter, int amount)
    {
        var TextManager = BattleManagerV2.TextManager;
        var gainedmorale = UtilityClass.GetLocalizedStringTextWithVariables(MoraleGainedLogGameTextKey, MoraleGainedLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
            new("#AMOUNT", amount.ToString())
        });
        AddLogLine(gainedmorale);
    }

    #endregion

    #region Status Effect

    public void AddLogChainAttack(BattleCharacter battleCharacter, int roll, int chance)
    {
        var TextManager = BattleManagerV2.TextManager;
        var chainattack = UtilityClass.GetLocalizedStringTextWithVariables(ChainAttackTriggeredLogGameTextKey, ChainAttackTriggeredLogGameText,
        new()
        {
             new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
             new("#ROLL", roll.ToString()),
             new("#CHANCE", chance.ToString())
        });
        AddLogLine(chainattack);
    }

    public void AddLogCounterAttack(BattleCharacter battleCharacter, int remainingAmounts)
    {
        var TextManager = BattleManagerV2.TextManager;
        var counterattack = UtilityClass.GetLocalizedStringTextWithVariables(CounterAttackTriggeredLogGameTextKey, CounterAttackTriggeredLogGameText,
        new()
        {
             new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
             new("#AMOUNT", remainingAmounts.ToString()),
        });
        AddLogLine(counterattack);
    }

    /// <summary>
    /// Only SIMPLE and BUFF effects are logged. Other effect types fall through the switch and
    /// add no line.
    /// </summary>
    public void AddLogStatusEffectResult(BattleCharacter battleCharacter, int roll, int chance, bool resisted, StatusEffect statusEffect)
    {
        var TextManager = BattleManagerV2.TextManager;
        // These empty defaults are only replaced, and only read, inside the SIMPLE/BUFF case.
        LocalizedString localizedStringKey = new();
        GameText.GameTextStruct gameText = new();
        switch (statusEffect.GetStatusEffectType())
        {
            case StatusEffect.StatusEffectTypes.SIMPLE:
            case StatusEffect.StatusEffectTypes.BUFF:
                if (resisted)
                {
                    localizedStringKey = StandardStatusEffectResistedGameTextKey;
                    gameText = StandardStatusEffectResistedGameText;
                }
                else
                {
                    localizedStringKey = StandardStatusEffectGainedGameTextKey;
                    gameText = StandardStatusEffectGainedGameText;
                }

                var effectResult = UtilityClass.GetLocalizedStringTextWithVariables(localizedStringKey, gameText,
                new()
                {
                     new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                     new("#STATUSEFFECT", TextManager.GetStatusTypeDescription(statusEffect, battleCharacter.GetBaseCharacter())),
                     new("#ROLL", roll.ToString()),
                     new("#CHANCE", chance.ToString()),
                });
                AddLogLine(effectResult);
                break;
        }
    }

    #endregion

    #region Death and Resurrection

    public void AddLogDeathResistCheck(BattleCharacter battleCharacter, int roll, int chance, bool succeded)
    {
        var TextManager = BattleManagerV2.TextManager;
        var variables = new List<VariableReplacer>()
            {
                new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
                new("#ROLL", roll.ToString()),
                new("#CHANCE", chance.ToString())
            };

        GameText.GameTextStruct localizedText;
        LocalizedString localizedStringKey = new();

        // succeded selects the resisted-succeeded or resisted-failed text; the roll and chance
        // fill the same placeholders either way.
        if (succeded)
        {
            localizedStringKey = DeathResistedSuccededGameTextKey;
            localizedText = DeathResistedSuccededGameText;
        }
        else
        {
            localizedStringKey = DeathResistedFailedGameTextKey;
            localizedText = DeathResistedFailedGameText;
        }

        var deathResistCheck = UtilityClass.GetLocalizedStringTextWithVariables(localizedStringKey, localizedText, variables);
        AddLogLine(deathResistCheck);
    }

    public void AddLogDied(BattleCharacter battleCharacter)
    {
        var TextManager = BattleManagerV2.TextManager;
        GameText.GameTextStruct localizedText;
        LocalizedString localizedStringKey = new();
        // Heroes get the death text; every other character, allies and summons included, gets the
        // defeated text.
        if (battleCharacter.IsCharacterHero())
        {
            localizedStringKey = DeathLogGameTextKey;
            localizedText = DeathLogGameText;
        }
        else
        {
            localizedStringKey = DefeatedLogGameTextKey;
            localizedText = DefeatedLogGameText;
        }
        var death = UtilityClass.GetLocalizedStringTextWithVariables(localizedStringKey, localizedText,
        new()
        {
             new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter))
        });
        AddLogLine(death);
    }

    public void AddLogFled(BattleCharacter battleCharacter)
    {
        var TextManager = BattleManagerV2.TextManager;
        // The fled message has its own key and text and fills only #CHARACTER.
        var fled = UtilityClass.GetLocalizedStringTextWithVariables(DeathLogFledGameTextKey, DeathLogFledGameText,
        new()
        {
             new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter))
        });
        AddLogLine(fled);
    }
    #endregion

    #region Misc
    public void AddLogSummon(BattleCharacter battleCharacter)
    {
        var TextManager = BattleManagerV2.TextManager;
        var summonMsg = UtilityClass.GetLocalizedStringTextWithVariables(SummonLogGameTextKey, SummonLogGameText,
        new()
        {
            new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter))
        });
        AddLogLine(summonMsg);
    }

    public void AddTransformLog(BattleCharacter battleCharacter, BattleCharacter newBattleCharacter)
    {
        var TextManager = BattleManagerV2.TextManager;
        // #TRANSFORM holds the new character's name. Both names take their colour from the
        // original character's side, passed as battleCharacter.
        var transform = UtilityClass.GetLocalizedStringTextWithVariables(TransformLogGameTextKey, TransformLogGameText,
        new()
            {
             new("#CHARACTER", AddColorTagCharacter(battleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter)),
             new("#TRANSFORM", AddColorTagCharacter(newBattleCharacter.GetBaseCharacter().GetName(TextManager), battleCharacter))
            });
        AddLogLine(transform);
    }

    public void AddFleeingFailedLog(int roll, int chance)
    {
        // This message has no character placeholder; only the roll and chance of the failed
        // attempt are filled.
        var variables = new List<VariableReplacer>()
            {
                new("#ROLL", roll.ToString()),
                new("#CHANCE", chance.ToString())
            };

        var attemptFailed = UtilityClass.GetLocalizedStringTextWithVariables(FleeingFailedLogGameTextKey, FleeingFailedLogGameText, variables);
        AddLogLine(attemptFailed);
    }

    #endregion

    #region Misc

    private void AddLogLine(string line)
    {
        // A separator goes in only before the second and later lines, so the text never starts
        // with a blank line, and the first '\n' always ends the oldest line.
        if(!string.IsNullOrEmpty(CombatLogText.text))
        {
            CombatLogText.text += '\n';
        }
        CombatLogText.text += line;

        // Trace of the cap: the first 101 calls raise Lines from 0 to 101. From call 102 on, the
        // new line is appended and then the oldest is cut, so the text stays at 101 lines.
        if(Lines > 100) 
        {
            // The search runs after the append, so even with a single old line there is a
            // separator to find.
            int index = CombatLogText.text.IndexOf('\n');
            
            if(index >= 0) 
            {
                string removedLine = CombatLogText.text.Substring(0, index);
                CombatLogText.text = CombatLogText.text.Substring(index + 1);
                // The removed line's preferred size, measured at the current rect width, is
                // subtracted so the rect shrinks by roughly the space that line took.
                CombatLogText.rectTransform.sizeDelta -= UtilityClass.GetPrefferedValuesGivenWidth(CombatLogText, CombatLogText.rectTransform.rect.width, removedLine);
            }
        }
        else 
        {
            Lines++;
        }

        // Height grows by the preferred size of the new line alone. A trimmed line shrinks it by
        // its own preferred size, so after the cap the rect keeps a steady height.
        CombatLogText.rectTransform.sizeDelta += UtilityClass.GetPrefferedValuesGivenWidth(CombatLogText, CombatLogText.rectTransform.rect.width, line);
        // Each line starts its own coroutine, so several lines added in one frame each schedule
        // the same scrollbar reset.
        StartCoroutine(UpdateScrollBar());
    }

    /// <summary>
    /// Waits three fixed-update steps after the height change made in AddLogLine, then sets the
    /// scrollbar value to 0. Without the waits, the write would happen in the same frame as the
    /// size change.
    /// </summary>
    public IEnumerator UpdateScrollBar()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        yield return new WaitForFixedUpdate();
        Scrollbar.value = 0;
    }

    #endregion

    #region Toggle

    public Button ToggleButton;
    public void ToggleCombatLog()
    {
        // The input lock and the disabled button both last until the tween's completion callback
        // releases them.
        ControllerInputWindow.ControllerInputManager.AddLock(gameObject);
        BattleManagerV2.GlobalSoundManager.PlayButtonClickedSound();
        ToggleButton.interactable = false;
        float newValue;
        float oldValue;

        // The shared flag is flipped before the tween starts, so the canvas group and the
        // completion callback read the new state. Opening tweens x from the width to 0; closing
        // tweens from 0 to the width.
        if(!BattleManagerV2.GlobalDatabase.CombatLogOut)
        {
            newValue = 0;
            oldValue = RectTransform.sizeDelta.x;

            BattleManagerV2.GlobalDatabase.CombatLogOut = true;
        }
        else
        {
            BattleManagerV2.GlobalDatabase.CombatLogOut = false;
            newValue = RectTransform.sizeDelta.x;
            oldValue = 0;
        }

        CanvasGroup.interactable = BattleManagerV2.GlobalDatabase.CombatLogOut;
        CanvasGroup.blocksRaycasts = BattleManagerV2.GlobalDatabase.CombatLogOut;

        // Only anchoredPosition.x is animated, for 0.3 seconds; y is re-read on every update.
        LeanTween.value(oldValue, newValue, 0.3f).setOnUpdate((float value) =>
        {
            RectTransform.anchoredPosition = new Vector2(value, RectTransform.anchoredPosition.y);
        }).setOnComplete(() =>
        {
            ToggleButton.interactable = true;
            ControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);

            // Controller input runs only while the log is open, matching the canvas group's
            // interactivity.
            if(BattleManagerV2.GlobalDatabase.CombatLogOut) 
            {
                ControllerInputWindow.StartControllerInput();
            }
            else 
            {
                ControllerInputWindow.StopControllerInput();
            }
        });
    }

    #endregion

    #region Controller Input
    
    /// <summary>
    /// Panel rect whose sizeDelta.x is both the panel width and the slide distance, and whose
    /// anchoredPosition.x moves between 0 when open and that width when closed.
    /// </summary>
    public RectTransform RectTransform;

    public void OnContinueInput(){}
    public void OnStartInput(){}
    public void OnSouthButton()
    {
    }

    /// <summary>
    /// The east button and the front right shoulder both toggle the log; the other handler methods
    /// do nothing.
    /// </summary>
    public void OnEastButton()
    {
        ToggleCombatLog();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        ToggleCombatLog();
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
    #endregion
}
