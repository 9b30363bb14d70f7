/*
 * Acts as a single tooltip host: each Show method fills one prebuilt panel, adds that panel to
 * CurrentTooltips if it is not already there and sets ShowToolTipBool. Panels are not activated by
 * the Show methods. Update runs ShowTooltips every frame; it activates the collected panels,
 * scales them, and lines them up side by side at the mouse or at the controller anchor, flipping
 * pivots and shifting them so the group stays on screen. HideToolTip ends the pass by deactivating
 * and clearing everything. ShowTooltips dereferences ControllerInputManager, so
 * SetControllerInputManager must run before any Show call reaches an Update.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class ToolTip : MonoBehaviour
{
    /// <summary>
    /// Panels to lay out in the current pass, in the order they were added; that order is their
    /// left-to-right (or right-to-left) order on screen. The Contains checks in each Show method
    /// keep entries unique.
    /// </summary>
    public List<GameObject> CurrentTooltips = new List<GameObject>();
    /// <summary>
    /// Extra scale applied to every panel and to all width and height sums in ShowTooltips: 1.25
    /// with a controller connected, 1 without.
    /// </summary>
    public float ScaleFactor = 1;

    public BattleStatCompositionTooltip BattleStatCompositionTooltip;
    public BraveActionTooltip BraveActionTooltip;
    public MainActionTooltip MainActionTooltip;
    public SkillTooltip SkillTooltip;
    public SimpleTooltip SimpleTooltip;
    public ActionTooltip ActionTooltip;
    public ItemTooltip ItemTooltip;
    /// <summary>
    /// Together with EquippedGameText, produces the label appended to the name of the comparison
    /// panels in ShowItemTooltip.
    /// </summary>
    public LocalizedString EquippedGameTextKey;
    public GameText.GameTextStruct EquippedGameText;
    /// <summary>
    /// The two comparison panels hold the currently equipped item or items; only accessories can
    /// fill both.
    /// </summary>
    public ItemTooltip ItemCompareTooltip;
    public ItemTooltip Item2CompareTooltip;
    public StatusEffectTooltip StatusEffectTooltip;
    public TraitTooltip TraitTooltip;
    public RelationshipTooltip RelationshipTooltip;
    public Canvas Canvas;
    public ClassTooltip ClassTooltip;
    public MoraleTooltip MoraleTooltip;
    public QuestMapEffectTooltipUI QuestMapEffectTooltipUI;
    public MoodTooltip1 MoodTooltip;
    public ResearchTooltip ResearchTooltip;
    public InjuryTooltip InjuryTooltip;

    public SpecialStatusEffectTooltip SpecialStatusEffectTooltip;

    [Header("Skill overview")]
    public GameObject BoundSkillsWindow;
    public List<SkillLineUI> SkillLineUIs;
    public Image SmallLoadingBar;
    public AudioClipScript BoundSkillsAudioClipScript;
    /// <summary>
    /// Set by every Show method that adds a panel and cleared only by HideToolTip; ShowTooltips
    /// does nothing while it is false.
    /// </summary>
    bool ShowToolTipBool = false;
    /// <summary>
    /// Screen anchor used when a controller is connected, assigned by controller-driven callers
    /// before they show a tooltip; when it is null the group is placed at screen origin.
    /// </summary>
    public Transform ControllerPosition;
    /// <summary>
    /// Cached screen-space version of ControllerPosition, valid while CanvasChecked is true.
    /// </summary>
    Vector3 ControllerEndPosition;
    bool CanvasChecked = false;
    ControllerInputManager ControllerInputManager;





    /// <summary>
    /// The link is made both ways, so the input manager can reach this tooltip. The connection
    /// state is only read here, so ScaleFactor stays as it is after a controller connects or
    /// disconnects until this is called again.
    /// </summary>
    public void SetControllerInputManager(ControllerInputManager controllerInputManager)
    {
        ControllerInputManager = controllerInputManager;
        ControllerInputManager.ToolTip = this;

        if (ControllerInputManager.GetConnectState() == true)
        {
            ScaleFactor = 1.25f;
        }
        else
        {
            ScaleFactor = 1f;
        }
    }

    /// <summary>
    /// Resetting CanvasChecked makes the next controller-driven pass recompute the anchor's screen
    /// position, so a new ControllerPosition takes effect.
    /// </summary>
    public void HideToolTip()
    {
        foreach (GameObject tooltip in CurrentTooltips)
        {
            tooltip.SetActive(false);
        }

        CurrentTooltips.Clear();

        ShowToolTipBool = false;
        CanvasChecked = false;
    }

    /// <summary>
    /// Most Show methods follow this order: mark the handler as showing (when it is given), fill
    /// the panel, add it once and raise the flag. The panel becomes visible on the next
    /// ShowTooltips pass.
    /// </summary>
    public void ShowInjuryTooltip(int daysToHeal, Character character , TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        InjuryTooltip.SetCharacter(daysToHeal, character, textManager);

        if (!CurrentTooltips.Contains(InjuryTooltip.gameObject))
        {
            CurrentTooltips.Add(InjuryTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    public void ShowResearchTooltip(GuildUpgrade guildUpgrade, HubManager hubManager, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        ResearchTooltip.SetGuildUpgrade(guildUpgrade, hubManager,textManager);

        if (!CurrentTooltips.Contains(ResearchTooltip.gameObject))
        {
            CurrentTooltips.Add(ResearchTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    public bool IsShowingTooltip()
    {
        return ShowToolTipBool;
    }

    public void ShowMoodTooltip(List<MoodChange> moodChanges, Character character, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        MoodTooltip.SetMoodChanges(moodChanges, character, textManager);

        if (!CurrentTooltips.Contains(MoodTooltip.gameObject))
        {
            CurrentTooltips.Add(MoodTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    public void ShowMoraleTooltip(Character.MoraleStates moraleState, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        MoraleTooltip.SetMoraleTooltip(moraleState, textManager);

        if (!CurrentTooltips.Contains(MoraleTooltip.gameObject))
        {
            CurrentTooltips.Add(MoraleTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    public void ShowQuestMapEffectTooltip(QuestMapEffect questMapEffect, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        QuestMapEffectTooltipUI.SetQuestMapEffect(questMapEffect, textManager);

        if (!CurrentTooltips.Contains(QuestMapEffectTooltipUI.gameObject))
        {
            CurrentTooltips.Add(QuestMapEffectTooltipUI.gameObject);
        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// Uses the same panel as the quest map effect tooltip, so if both are requested before one
    /// pass, the panel shows only the later content.
    /// </summary>
    public void ShowBattleEffectTooltip(BattleMapEffect battleMapEffect, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        QuestMapEffectTooltipUI.SetBattleMapEffect(battleMapEffect,textManager);

        if (!CurrentTooltips.Contains(QuestMapEffectTooltipUI.gameObject))
        {
            CurrentTooltips.Add(QuestMapEffectTooltipUI.gameObject);
        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// Adds the panel and marks the handler only when SetSpecialStatusEffectTooltip returns true.
    /// With false, nothing in this method changes, and any earlier panels stay as they were.
    /// </summary>
    public void ShowSpecialStatusEffectTooltip(List<StatusEffect> statusEffects, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (SpecialStatusEffectTooltip.SetSpecialStatusEffectTooltip(statusEffects, textManager)==true)
        {
            if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

            if (!CurrentTooltips.Contains(SpecialStatusEffectTooltip.gameObject))
            {
                CurrentTooltips.Add(SpecialStatusEffectTooltip.gameObject);
            }

            ShowToolTipBool = true;
        }
    }

    public void ShowRelationshipTooltip(RelationShip relationship, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        RelationshipTooltip.SetRelationship(relationship, textManager);

        if (!CurrentTooltips.Contains(RelationshipTooltip.gameObject))
        {
            CurrentTooltips.Add(RelationshipTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// The three skill overloads differ in the context they pass to SetSkill and
    /// GetContainingStatusEffects: (null, character) here, (null, null) for a party and (character,
    /// null) for a battle character. Special effects are appended after the skill panel, so they
    /// sit beside it.
    /// </summary>
    public void ShowSkillTooltip(BaseSkill skill, BaseCharacter character, TextManager textManager, bool showRequirements, TooltipHandler tooltipHandler, bool showIcon, bool battleContext)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        SkillTooltip.SetSkill(skill, character, textManager, showRequirements, showIcon, battleContext);

        if (!CurrentTooltips.Contains(SkillTooltip.gameObject))
        {
            CurrentTooltips.Add(SkillTooltip.gameObject);
        }

        ShowToolTipBool = true;

        ShowSpecialStatusEffectTooltip(skill.GetContainingStatusEffects(null, character), textManager, tooltipHandler);
    }
    public void ShowSkillTooltip(BaseSkill skill, AdventurerParty adventurerParty, TextManager textManager, bool showRequirements, TooltipHandler tooltipHandler, bool showIcon = false, bool battleContext = false)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        SkillTooltip.SetSkill(skill, adventurerParty, textManager, showRequirements, showIcon, battleContext);

        if (!CurrentTooltips.Contains(SkillTooltip.gameObject))
        {
            CurrentTooltips.Add(SkillTooltip.gameObject);
        }

        ShowToolTipBool = true;

        ShowSpecialStatusEffectTooltip(skill.GetContainingStatusEffects(null, null), textManager, tooltipHandler);
    }

    /// <summary>
    /// Unlike the first two overloads, this one requires a non-null tooltipHandler, because it sets
    /// ShowingTooltip without a check.
    /// </summary>
    public void ShowSkillTooltip(BaseSkill skill, BattleCharacter character, TextManager textManager, bool showRequirements, TooltipHandler tooltipHandler, bool showIcon, bool battleContext)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(SkillTooltip.gameObject))
        {
            CurrentTooltips.Add(SkillTooltip.gameObject);
        }

        SkillTooltip.SetSkill(skill, character, textManager, showRequirements, showIcon, battleContext);

        ShowToolTipBool = true;

        ShowSpecialStatusEffectTooltip(skill.GetContainingStatusEffects(character, null), textManager, tooltipHandler);
    }

    /// <summary>
    /// Resolves the text for textManager.CurrentLanguage with the given replacers and shows it with
    /// no title, left-aligned at midline. Both gameText and tooltipHandler must be non-null.
    /// </summary>
    public void ShowSimpleTooltip(GameText gameText, TextManager textManager, TooltipHandler tooltipHandler, List<VariableReplacer> variableReplacers)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(SimpleTooltip.gameObject))
        {
            CurrentTooltips.Add(SimpleTooltip.gameObject);
        }



        SimpleTooltip.SetSimpleTooltip(gameText.GetText(textManager.CurrentLanguage, variableReplacers), null, TextAlignmentOptions.MidlineLeft);
        ShowToolTipBool = true;
    }

    public void ShowSimpleTooltip(string text, TextManager textManager)
    {
        // Delegates with a null handler, which the three-argument overload accepts.
        ShowSimpleTooltip(text, textManager, null);
    }



    public void ShowSimpleTooltip(LocalizedString localizedString,GameText.GameTextStruct gameText, TextManager textManager, TooltipHandler tooltipHandler, List<VariableReplacer> variableReplacers)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(SimpleTooltip.gameObject))
        {
            CurrentTooltips.Add(SimpleTooltip.gameObject);
        }

        // The text comes from UtilityClass.GetLocalizedStringTextWithVariables, which receives
        // both the LocalizedString and the GameTextStruct; textManager is not used here.
        SimpleTooltip.SetSimpleTooltip(UtilityClass.GetLocalizedStringTextWithVariables(localizedString,gameText,variableReplacers), null, TextAlignmentOptions.MidlineLeft);
        ShowToolTipBool = true;
    }

    public void ShowSimpleTooltip(string text, TextManager textManager, TooltipHandler tooltipHandler)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(SimpleTooltip.gameObject))
        {
            CurrentTooltips.Add(SimpleTooltip.gameObject);
        }

        SimpleTooltip.SetSimpleTooltip(text, null, TextAlignmentOptions.MidlineLeft);
        ShowToolTipBool = true;
    }

    /// <summary>
    /// The only simple-tooltip overload that takes a title and an alignment; its tooltipHandler
    /// must be non-null.
    /// </summary>
    public void ShowSimpleTooltip(string text, string title, TextAlignmentOptions textAlignmentOption, TextManager textManager, TooltipHandler tooltipHandler)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(SimpleTooltip.gameObject))
        {
            CurrentTooltips.Add(SimpleTooltip.gameObject);
        }

        SimpleTooltip.SetSimpleTooltip(text, title, textAlignmentOption);
        ShowToolTipBool = true;
    }

    public void ShowActionTooltip(CampingAction campingAction, TextManager textManager, TooltipHandler tooltipHandler = null, QuestMapManager questMapManagerContext = null)
    {
        if (tooltipHandler != null) tooltipHandler.ShowingTooltip = true;

        ActionTooltip.SetAction(campingAction, textManager, questMapManagerContext);

        if (!CurrentTooltips.Contains(ActionTooltip.gameObject))
        {
            CurrentTooltips.Add(ActionTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// Takes no handler, so no TooltipHandler is marked as showing; the same holds for the brave
    /// action, battle stat and class tooltips.
    /// </summary>
    public void ShowMainActionTooltip(MainActionButtonUI mainActionButtonUI, TextManager textManager)
    {
        MainActionTooltip.SetMainAction(mainActionButtonUI, textManager);

        if (!CurrentTooltips.Contains(MainActionTooltip.gameObject))
        {
            CurrentTooltips.Add(MainActionTooltip.gameObject);

        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// The hovered item's panel is added first, so it sits nearest the anchor and any comparison
    /// panels follow it. A comparison is only built when the item is not the equipped one and a
    /// character context is given. tooltipHandler must be non-null.
    /// </summary>
    public void ShowItemTooltip(BaseItem item, Character characterContext, TextManager textManager, TooltipHandler tooltipHandler,bool equipped)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(ItemTooltip.gameObject))
        {
            CurrentTooltips.Add(ItemTooltip.gameObject);
        }

        ItemTooltip.SetItem(item,characterContext,textManager);

        ShowToolTipBool = true;


        switch (item.GetItemType())
        {
            case BaseItem.ItemTypes.CONSUMABLE: //special status effects for consumables
                Consumable consumable = item as Consumable;
               
                // Relies on items of CONSUMABLE type being Consumable instances; any special
                // effects they carry get their own panel.
                ShowSpecialStatusEffectTooltip(consumable.GetContainingStatusEffects(), textManager, tooltipHandler);
                break;

            case BaseItem.ItemTypes.ARMOR: //compare to equipped item 
                // Armor or weapon comparison needs an equipped piece in the matching slot;
                // otherwise only the item panel is shown.
                if (equipped == false && characterContext != null && characterContext.EquippedArmor != null)
                {
                    ItemCompareTooltip.SetItem(characterContext.EquippedArmor,characterContext,textManager);
                    ItemCompareTooltip.Name.text = ItemCompareTooltip.Name.text + UtilityClass.GetLocalizedStringTextWithVariables(EquippedGameTextKey, EquippedGameText);

                    if (!CurrentTooltips.Contains(ItemCompareTooltip.gameObject))
                    {
                        CurrentTooltips.Add(ItemCompareTooltip.gameObject);
                    }
                }
                break;

            case BaseItem.ItemTypes.WEAPON: //compare to equipped item 
                if (equipped == false && characterContext != null && characterContext.EquippedWeapon != null)
                {
                    ItemCompareTooltip.SetItem(characterContext.EquippedWeapon, characterContext, textManager);
                    ItemCompareTooltip.Name.text = ItemCompareTooltip.Name.text + UtilityClass.GetLocalizedStringTextWithVariables(EquippedGameTextKey, EquippedGameText); ;

                    if (!CurrentTooltips.Contains(ItemCompareTooltip.gameObject))
                    {
                        CurrentTooltips.Add(ItemCompareTooltip.gameObject);
                    }
                }
                break;

            case BaseItem.ItemTypes.ACCESSOIR:
                // Width for the accessory comparison panels: 200 normally, 150 when both slots are
                // filled, so that three panels (item plus two equipped) take less room. With only
                // Accessoir2 filled, it appears in the second comparison panel alone, at width
                // 200.
                float width = 200;

                if (equipped == false)
                {
                    if (characterContext != null && characterContext.Accessoir1 != null && characterContext.Accessoir2 != null)
                    {
                        width = 150;
                    }

                    if (characterContext != null && characterContext.Accessoir1 != null)
                    {
                        ItemCompareTooltip.SetItem(characterContext.Accessoir1, characterContext, textManager, width);
                        ItemCompareTooltip.Name.text = ItemCompareTooltip.Name.text + UtilityClass.GetLocalizedStringTextWithVariables(EquippedGameTextKey, EquippedGameText); ;

                        if (!CurrentTooltips.Contains(ItemCompareTooltip.gameObject))
                        {
                            CurrentTooltips.Add(ItemCompareTooltip.gameObject);
                        }
                    }


                    if (characterContext != null && characterContext.Accessoir2 != null)
                    {
                        Item2CompareTooltip.SetItem(characterContext.Accessoir2, characterContext, textManager, width);
                        Item2CompareTooltip.Name.text = Item2CompareTooltip.Name.text + UtilityClass.GetLocalizedStringTextWithVariables(EquippedGameTextKey, EquippedGameText); ;

                        if (!CurrentTooltips.Contains(Item2CompareTooltip.gameObject))
                        {
                            CurrentTooltips.Add(Item2CompareTooltip.gameObject);
                        }
                    }
                }


                break;

            default:
                break;
        }
    }

    public void ShowBoundSkills(List<BaseSkill> baseSkills, BaseCharacter baseCharacter, TextManager textManager)
    {
        for (int i = 0; i < SkillLineUIs.Count; i++)
        {
            if (i < baseSkills.Count)
            {
                SkillLineUIs[i].SetSkill(baseSkills[i], baseCharacter, textManager);
                SkillLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
        }

        BoundSkillsAudioClipScript.PlaySound();

        BoundSkillsWindow.SetActive(true);
    }

    public void CloseBoundSkills()
    {
        BoundSkillsWindow.SetActive(false);
    }




    public void ShowBraveActionTooltip(ActionMoraleUIButton actionMoraleUIButton, TextManager textManager)
    {
        BraveActionTooltip.SetBraveAction(actionMoraleUIButton, textManager);

        if (!CurrentTooltips.Contains(BraveActionTooltip.gameObject))
        {
            CurrentTooltips.Add(BraveActionTooltip.gameObject);

        }

        ShowToolTipBool = true;
    }

    public void ShowBattleStatCompositionTooltip(Character character, UtilityClass.BattleStats battleStat, TextManager textManager)
    {
        BattleStatCompositionTooltip.GetComposition(character, battleStat, textManager);

        if (!CurrentTooltips.Contains(BattleStatCompositionTooltip.gameObject))
        {
            CurrentTooltips.Add(BattleStatCompositionTooltip.gameObject);
        }

        ShowToolTipBool = true;
    }

    /// <summary>
    /// tooltipHandler must be non-null. The regular status effect panel receives the list as given;
    /// only the special-effect lookup gets the unpacked list.
    /// </summary>
    public void ShowStatusEffectTooltip(List<StatusEffect> statusEffects, TextManager textManager, TooltipHandler tooltipHandler)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(StatusEffectTooltip.gameObject))
        {
            CurrentTooltips.Add(StatusEffectTooltip.gameObject);
        }

        StatusEffectTooltip.SetEffectDescriptions(statusEffects, textManager);

        ShowToolTipBool = true;

        List<StatusEffect> SpecialStatusEffectOnlyStatusEffects = new List<StatusEffect>();

        //aura effects need to be unpacked for the special status effects tooltip system as they are not part of the normal special status effects.
        foreach (StatusEffect statusEffect in statusEffects)
        {
            // Unpacking goes one level deep: an AURA contributes its inner StatusEffects, and an
            // inner aura is added as is.
            if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.AURA)
            {
                AuraEffect auraEffect = statusEffect as AuraEffect;
                SpecialStatusEffectOnlyStatusEffects.AddRange(auraEffect.StatusEffects);
            }
            else
            {
                SpecialStatusEffectOnlyStatusEffects.Add(statusEffect);
            }
        }

        //display custom effect tooltips for any that exist
        ShowSpecialStatusEffectTooltip(SpecialStatusEffectOnlyStatusEffects, textManager, tooltipHandler);
    }


    /// <summary>
    /// Special effects come straight from the quest map effect's own StatusEffects list; no aura
    /// unpacking happens here.
    /// </summary>
    public void ShowStatusEffectTooltip(BaseCharacter baseCharacter, QuestMapStatusEffect questMapStatusEffect, TextManager textManager, TooltipHandler tooltipHandler)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(StatusEffectTooltip.gameObject))
        {
            CurrentTooltips.Add(StatusEffectTooltip.gameObject);
        }

        StatusEffectTooltip.SetEffectDescriptions(baseCharacter, questMapStatusEffect, textManager);

        ShowToolTipBool = true;

        ShowSpecialStatusEffectTooltip(questMapStatusEffect.StatusEffects, textManager,tooltipHandler);
    }

    public void ShowClassTooltip(CharacterClass characterClass, Character charactercontext,TextManager textManager)
    {
        if (!CurrentTooltips.Contains(ClassTooltip.gameObject))
        {
            CurrentTooltips.Add(ClassTooltip.gameObject);
        }

        ClassTooltip.SetCharacterClass(characterClass, charactercontext,textManager);

        ShowToolTipBool = true;
    }

    public void ShowTraitTooltip(Trait trait, TextManager textManager, TooltipHandler tooltipHandler, Character characterContext)
    {
        tooltipHandler.ShowingTooltip = true;

        if (!CurrentTooltips.Contains(TraitTooltip.gameObject))
        {
            CurrentTooltips.Add(TraitTooltip.gameObject);
        }

        TraitTooltip.SetTrait(trait, textManager, characterContext);

        ShowToolTipBool = true;
    }



    //find the position that works for fitting the tooltips on the screen, then order the tooltips accordingly
    public void ShowTooltips()
    {
        // Runs every frame from Update, so placement follows the mouse while tooltips are up.
        if (ShowToolTipBool == true && CurrentTooltips.Count > 0)
        {
            int toolTipIndex = 0;

            List<RectTransform> rectTransforms = new List<RectTransform>();
            float width = 0;
            float height = 0;

            // The panels are laid out in a row, so their widths add up while height is the tallest
            // one, all in screen pixels. Example: widths 300 and 200 with ScaleFactor 1.25 and
            // canvas scale 1 give width 625.
            foreach (GameObject tooltip in CurrentTooltips)
            {
                tooltip.gameObject.SetActive(true);
                RectTransform rectTransform = tooltip.GetComponent<RectTransform>();
                rectTransforms.Add(rectTransform);


                width += rectTransform.rect.width * ScaleFactor * Canvas.scaleFactor;

                if (rectTransform.rect.height* ScaleFactor* Canvas.scaleFactor > height) height = rectTransform.rect.height * ScaleFactor * Canvas.scaleFactor;
            }  

            
            // Starting pivot is top-centre, but both axes are always overwritten below.
            float pivotX = 0.5f;
            float pivotY = 1;

            // By default the group anchors at the mouse in screen pixels, origin at bottom-left.
            Vector3 position = Input.mousePosition;


            //configure if the player is using controller input
            if (ControllerInputManager.GetConnectState()== true)
            {
                //if there is a controller position for the tooltip setup a specific position. otherwise the position will be zero, always.
                if (ControllerPosition!=null)
                {

                    //after the first tick the canvas type will not change, so store this data and reuse it.
                    if (CanvasChecked == false)
                    {
                        //set the position of the target to the screen relative to the camera.
                        Canvas[] canvasesInParent = ControllerPosition.GetComponentsInParent<Canvas>();

                        // GetComponentsInParent lists from the nearest canvas outward, so the last
                        // entry is the outermost one, whose render mode decides how the anchor
                        // maps to the screen.
                        if (canvasesInParent.Length > 0)
                        {
                            if (canvasesInParent[canvasesInParent.Length-1].renderMode == RenderMode.ScreenSpaceOverlay)
                            {
                                // On an overlay canvas, world positions already are screen pixels.
                                ControllerEndPosition = ControllerPosition.position;
                            }
                            else
                            {
                                ControllerEndPosition = Camera.main.WorldToScreenPoint(ControllerPosition.position);
                            }

                            position = ControllerEndPosition;
                        }
                        else
                        {
                            // With no canvas above the anchor, the projected point is cached but
                            // position keeps the mouse value for this frame; the cached point is
                            // used from the next frame on.
                            ControllerEndPosition = Camera.main.WorldToScreenPoint(ControllerPosition.position);
                        }



                        // Stays cached until HideToolTip, so a moving anchor is not followed
                        // within one showing.
                        CanvasChecked = true;
                    }
                    else
                    {
                        position = ControllerEndPosition;
                    }
                }
                else
                {
                    // A controller with no anchor places the group at the bottom-left corner.
                    position = new Vector3(0,0,0);
                }



            }

            //hack to make the tooltips sit nicer on screen


            float xOffset = 0;
            float yOffset = 0;

            // Horizontal placement: if there is room left of the anchor (x greater than the group
            // width), the group's right edge goes at the anchor. Otherwise it goes to the right if
            // it fits. Failing that, it is shifted back inside the screen. Example: screen 1920, x
            // 400, width 1700 gives pivot 0 and xOffset -180, so the group spans 220 to 1920. With
            // x 1000 and width 1200, the group gets pivot 1 and xOffset 200, spanning 0 to 1200.
            if (position.x > width)
            {
                pivotX = 1;
            }
            else
            {
                if (position.x + width < Screen.width)
                {
                    pivotX = 0f;
                }
                else if (position.x < Screen.width / 2f )
                {
                    pivotX = 0f;
                    xOffset = Screen.width-(position.x+width);
                }
                else
                {
                    pivotX = 1f;
                    xOffset = width - position.x;
                }          
            }

            // Vertical placement prefers above the anchor (pivot 0 puts the bottom edge at it),
            // then hanging below. Otherwise it is shifted to fit. Example: screen 1080, y 900,
            // height 400 does not fit above, and 900 - 400 > 0, so the group hangs below.
            if (position.y + height < Screen.height)
            {
                pivotY = 0;
            }

            else
            {
                if (position.y - height > 0)
                {
                    pivotY = 1;
                }
                else if (position.y < Screen.height / 2f)
                {
                    pivotY = 0;

                    yOffset = Screen.height - (position.y + height);
                    
                }
                else
                {
                    pivotY = 1;
                    yOffset =  height - position.y;
                }       
            }

                

            //then apply the tooltip windows.
            foreach (GameObject tooltip in CurrentTooltips)
            {
                tooltip.gameObject.SetActive(true);
                // localScale applies ScaleFactor to the panel itself; the width sums above already
                // assumed this scale.
                tooltip.transform.localScale = new Vector3(ScaleFactor, ScaleFactor, ScaleFactor);
                RectTransform rectTransform = rectTransforms[toolTipIndex];
                                
                Vector3 posOffset;
                posOffset = new Vector3(0,0,0);
                // Each panel is pushed along by the scaled widths of the panels before it.
                // Example: with widths 300 and 200 at scale 1.25, the second panel is offset by
                // 375.
                for (int i = 0; i < toolTipIndex; i++)
                {

                    posOffset += new Vector3(rectTransforms[i].rect.width * ScaleFactor * Canvas.scaleFactor, 0, 0);
                }

                if (pivotX == 1)
                {
                    // With a right pivot, the row grows leftward from the anchor, so the first
                    // panel stays nearest to it.
                    posOffset = posOffset * -1;
                }

                rectTransform.pivot = new Vector2(pivotX, pivotY);
                // All panels share the same pivot and offsets, so they line up on the same edge
                // and differ only by posOffset.
                tooltip.transform.position = new Vector3(position.x + xOffset, position.y + yOffset, 0) + posOffset;
                toolTipIndex++;
            }
        }
    }
    private void Update()
    {
        ShowTooltips();
    }

}
