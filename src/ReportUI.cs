/*
 * Shows the detail window for one report picked on a report board: its image, title and
 * description, plus item tiles and outcome rows for event and assignment reports. InitWindow is
 * the entry point. It finds the TextManager, marks the report read, stores the line and calls
 * SetReportLineUI, which resets the panels, dispatches on the report type and hands event reports
 * to SetEventReport. Item tiles in ItemUIs and rows in HubsceneEventOutcomeLineUIs are pools
 * shared by every report shown: each fill reuses entries by index, instantiates a prefab when the
 * pool is short, and hides the leftover entries. While enabled the window holds a game menu lock;
 * Escape outside dialogue or the controller east button closes it, and the west button deletes the
 * report.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

/// <summary>
/// Implements the controller window handler interface so that ControllerInputWindow can forward
/// button presses here once Init has registered this object; most of the handlers are left empty.
/// </summary>
public class ReportUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler
{
    //Fields
    public ControllerInputWindow ControllerInputWindow;
    /// <summary>
    /// Board that owns the report lines, and the route to HubManager for the menu lock, the
    /// dialogue check and the click sound.
    /// </summary>
    public ReportBoardUI ReportBoardUI;

    /// <summary>
    /// The line currently shown. SetReportLineUI sets it, Close unselects and clears it, and
    /// DeleteReport reads it to know which report to remove.
    /// </summary>
    public ReportLineUI SelectedReportLineUI;
    public Image ReportImage;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Title;
    /// <summary>
    /// Parent of the item tiles. It is hidden at the start of every fill and shown only when an
    /// assignment gained items or an event has an item outcome.
    /// </summary>
    public Transform ItemGroup;
    /// <summary>
    /// Pool of item tiles reused by index across reports. It grows by instantiating ItemUIPrefab
    /// under ItemGroup and never shrinks; surplus tiles are only deactivated.
    /// </summary>
    public List<ItemUI> ItemUIs;
    public GameObject ItemUIPrefab;
    public TextMeshProUGUI ItemGroupDescription;

    /// <summary>
    /// Parent of the outcome rows. It is hidden at the start of every fill and turned back on by
    /// whichever branch adds rows.
    /// </summary>
    public GameObject OutcomeGroup;
    /// <summary>
    /// Pool of outcome rows shared by assignment, event and relationship reports. New rows are
    /// instantiated from EventOutcomePrefab under OutcomeGroup and kept for later reports.
    /// </summary>
    public List<HubsceneEventOutcomeLineUI> HubsceneEventOutcomeLineUIs;
    public GameObject EventOutcomePrefab;

    /// <summary>
    /// Localization keys. Each is passed to GetLocalizedStringTextWithVariables together with the
    /// GameTextStruct of the same stem below, for example ReceivedInjuryOutcomeDescriptionKey with
    /// ReceivedInjuryOutcomeDescription.
    /// </summary>
    public LocalizedString CharacterStateOutcomeDescriptionKey, ExperienceOutcomeDescriptionKey, HealInjuryOutcomeDescriptionKey, ReceivedInjuryOutcomeDescriptionKey, GainMoodOutcomeDescriptionKey, LoseMoodOutcomeDescriptionKey,
        GainTraitOutcomeDescriptionKey, LoseTraitOutcomeDescriptionKey, ImprovedRelationshipOutcomeKey, DeterioratedRelationshipOutcomeKey, GainStatsOutcomeKey, GainsOutcomeKey, LosesOutcomeKey;

    public GameText.GameTextStruct CharacterStateOutcomeDescription, ExperienceOutcomeDescription, HealInjuryOutcomeDescription,
        ReceivedInjuryOutcomeDescription, GainMoodOutcomeDescription, LoseMoodOutcomeDescription, GainTraitOutcomeDescription, LoseTraitOutcomeDescription, ImprovedRelationshipOutcome, DeterioratedRelationshipOutcome, GainStatsOutcome, GainsOutcome, LosesOutcome;

    /// <summary>
    /// Headings for the item group, read in TextManager.CurrentLanguage. The gained text is used
    /// for assignment gains and ITEM_GAINED, and the lost text for ITEM_LOST.
    /// </summary>
    public GameText GainedItemsText, LostItemsText;
    //References
    private TextManager TextManager;

    //Private
    private ReportLineUI ReportLineUI;

    /// <summary>
    /// Registers this window as the controller handler; the controller button methods below depend
    /// on this call having been made.
    /// </summary>
    public void Init() {
        ControllerInputWindow.SetHandler(this);
    }

    /// <summary>
    /// Rebuilds every text of the open report by running SetReportLineUI again with the stored
    /// line. ReportLineUI is set only by InitWindow, after the TextManager lookup, so a non-null
    /// value means the manager was already looked up. An inactive window, or one that was never
    /// opened, is skipped.
    /// </summary>
    public void UpdateText() {
        if (gameObject.activeInHierarchy && ReportLineUI != null) {
            SetReportLineUI(ReportLineUI);
        }
    }

    /// <summary>
    /// Adds this window as a game menu lock while it is enabled. OnDisable removes the same object,
    /// so each activation and deactivation stay paired.
    /// </summary>
    private void OnEnable() {
        ReportBoardUI.HubManager.GameMenu.AddGameMenuLocks(gameObject);
    }

    private void OnDisable() {
        ReportBoardUI.HubManager.GameMenu.RemoveGameMnuLock(gameObject);
    }

    /// <summary>
    /// On Escape release it plays the click sound and closes. Nothing happens while the dialogue
    /// system object is active, so the key has no effect here while a dialogue is showing.
    /// </summary>
    private void Update() {
        if (Input.GetKeyUp(KeyCode.Escape) && !ReportBoardUI.HubManager.DialogueSystem.gameObject.activeSelf) {
            ReportBoardUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            Close();
        }
    }

    /// <summary>
    /// Fills the window from a report line. Both groups are hidden first so that panels from the
    /// previous report do not linger. The generic image, description and title are then set, and
    /// the report type picks a branch that may replace those texts and show items and outcome rows.
    /// This needs TextManager, which InitWindow looks up before calling here.
    /// </summary>
    private void SetReportLineUI(ReportLineUI reportLineUI) {
        OutcomeGroup.SetActive(false);
        SelectedReportLineUI = reportLineUI;
        ReportImage.sprite = reportLineUI.Report.ReportImage;
        // Generic description and title; the assignment branch below overwrites both with
        // assignment-specific text.
        Description.text = reportLineUI.Report.GetReportDescription(TextManager);
        Title.text = reportLineUI.Report.GetTitleDescription(this.TextManager);

        ItemGroup.gameObject.SetActive(false);

        Report.ReportTypes reportType = SelectedReportLineUI.Report.GetReportType();

        switch (reportType) {
            // Event reports go to SetEventReport, which also replaces the image and decides itself
            // whether OutcomeGroup is shown.
            case Report.ReportTypes.EVENT_REPORT:
                HubsceneEventReport hubsceneEventReport = SelectedReportLineUI.Report as HubsceneEventReport;
                SetEventReport(hubsceneEventReport);
                break;
            case Report.ReportTypes.ASSIGNMENT_REPORT:

                // For assignment reports the description becomes the outcome text on success, or
                // the failure text otherwise. Both are expanded with the assignment state's own
                // variable replacers.
                AssignmentReport assignmentReport = SelectedReportLineUI.Report as AssignmentReport;
                Assignment.AssignmentState assignmentState = assignmentReport.AssignmentState;

                if (assignmentReport.AssignmentState.Succeded) {
                    Description.text = UtilityClass.GetLocalizedStringTextWithVariables(assignmentReport.AssignmentState.Assignment.AssignmentOutcome.OutcomeDescriptionLocalizedKey, assignmentReport.AssignmentState.Assignment.AssignmentOutcome.OutcomeDescription, assignmentState.GetVariableReplacers(this.TextManager));
                } else {
                    Description.text = UtilityClass.GetLocalizedStringTextWithVariables(assignmentReport.AssignmentState.Assignment.FailureLocalizedString, assignmentReport.AssignmentState.Assignment.FailureDescription, assignmentState.GetVariableReplacers(this.TextManager));
                }

                // The title is rebuilt with #TITLE replaced by the assignment's localized name.
                Title.text = reportLineUI.Report.GetTitleDescription(this.TextManager, new List<VariableReplacer> { new VariableReplacer("#TITLE", UtilityClass.GetLocalizedStringTextWithVariables(assignmentState.Assignment.NameLocalizedString, assignmentState.Assignment.NameText)) });

                // Gained items fill the tile pool from index 0. With no gained items the group
                // stays hidden from the reset above, and the tiles are left as they were.
                if (assignmentState.GainedItems.Count > 0) {
                    ItemGroup.gameObject.SetActive(true);
                    ItemGroupDescription.text = GainedItemsText.GetText(this.TextManager.CurrentLanguage);
                    int index = 0;
                    foreach (ItemStack itemStack in assignmentState.GainedItems) {
                        if (index < ItemUIs.Count) {
                            ItemUIs[index].SetItem(itemStack, null, null, TextManager);
                            ItemUIs[index].gameObject.SetActive(true);
                        } else {
                            // The pool ran short, so a new tile is instantiated under ItemGroup,
                            // filled, and kept in ItemUIs for later reports.
                            ItemUI newItemUI = Instantiate(ItemUIPrefab, ItemGroup).GetComponent<ItemUI>();
                            newItemUI.SetItem(itemStack, null, null, TextManager);
                            ItemUIs.Add(newItemUI);
                        }

                        index++;
                    }
                    // Hides tiles left over from a report with more items. For example, 5 pooled
                    // tiles and 2 gains leave tiles 2 to 4 inactive.
                    for (int i = index; i < ItemUIs.Count; i++) {
                        ItemUIs[i].gameObject.SetActive(false);
                    }
                }



                // Shared row counter for this assignment. Injured characters take the first rows,
                // success outcome rows follow, and every row from the final value on is hidden at
                // the end of the branch.
                int outcomeIndex = 0;

                // One dark red injury row per injured character, added whether the assignment
                // succeeded or failed.
                if (assignmentState.InjuredCharacters.Count > 0) {
                    OutcomeGroup.SetActive(true);
                    foreach (Character injuredCharacter in assignmentState.InjuredCharacters) {
                        // Pooled lines are reused first, and new ones are instantiated once the
                        // pool runs out. The index advances, so later rows keep their slot
                        // positions relative to the injured characters.
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(injuredCharacter, UtilityClass.GetLocalizedStringTextWithVariables(ReceivedInjuryOutcomeDescriptionKey, ReceivedInjuryOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKRED_HEX_COLOR) }), null, TextManager);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(injuredCharacter, UtilityClass.GetLocalizedStringTextWithVariables(ReceivedInjuryOutcomeDescriptionKey, ReceivedInjuryOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKRED_HEX_COLOR) }), null, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }
                }


                // Rows beyond the injuries appear only for a successful assignment; a failed one
                // shows injuries alone.
                if (assignmentState.Succeded) {

                    AssignmentOutcome.OutcomeTypes outcomeType = assignmentState.Assignment.AssignmentOutcome.GetOutcomeType();

                    switch (outcomeType) {
                        case AssignmentOutcome.OutcomeTypes.SIMPLE:
                            AssignmentOutcomeSimple assignmentOutcome = assignmentState.Assignment.AssignmentOutcome as AssignmentOutcomeSimple;
                            OutcomeGroup.SetActive(true);

                            // Simple outcomes branch again on their own subtype, and both subtypes
                            // continue from the current outcomeIndex.
                            switch (assignmentOutcome.SimpleOutcomeType) {
                                case AssignmentOutcomeSimple.SimpleOutcomeTypes.STAT_GAIN:

                                    // Builds one summary of all stat gains. Each piece is
                                    // "+amount" plus the stat's description, wrapped by
                                    // AddColorTags and joined by the enumeration separator. For
                                    // example, gains of 2 and 1 give two colored pieces with one
                                    // separator between them. The same text then goes on a row for
                                    // every assigned character.
                                    string statsGained = "";
                                    foreach (AssignmentOutcomeSimple.StatGainStruct statGainStruct in assignmentOutcome.StatGains.Value) {
                                        if (statsGained != "") {
                                            statsGained += UtilityClass.GetEnumerationSeperator();
                                        }
                                        statsGained += UtilityClass.AddColorTags("+" + statGainStruct.GainAmount.ToString() + " " + TextManager.GetBattleStatDescription(statGainStruct.BattleStat));
                                    }

                                    foreach (Character character in assignmentState.AssignedCharacters) {

                                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, UtilityClass.GetLocalizedStringTextWithVariables(GainStatsOutcomeKey, GainStatsOutcome, new List<VariableReplacer>() { new VariableReplacer("#STAT_GAINS", statsGained) }), null, TextManager);
                                        } else {
                                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                                            newOutcomeUI.SetOutcome(character, UtilityClass.GetLocalizedStringTextWithVariables(GainStatsOutcomeKey, GainStatsOutcome, new List<VariableReplacer>() { new VariableReplacer("#STAT_GAINS", statsGained) }), null, TextManager);
                                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                                        }

                                        outcomeIndex++;
                                    }

                                    break;
                                // A guild effect produces a single row however many characters
                                // were assigned. It uses the gains text, or the loses text when
                                // RemoveEffect is set.
                                case AssignmentOutcomeSimple.SimpleOutcomeTypes.GUILD_EFFECT:
                                    

                                    string effectGainDesciption = UtilityClass.GetLocalizedStringTextWithVariables(GainsOutcomeKey, GainsOutcome);
                                    if (assignmentOutcome.RemoveEffect) {
                                        effectGainDesciption = UtilityClass.GetLocalizedStringTextWithVariables(LosesOutcomeKey, LosesOutcome);
                                    }

                                    if(outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                                        HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(assignmentOutcome.GuildEffect, effectGainDesciption, TextManager);
                                        HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                                    } else {
                                        HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                                        newOutcomeUI.SetOutcome(assignmentOutcome.GuildEffect, effectGainDesciption, TextManager);
                                        HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                                    }

                                    outcomeIndex++;

                                    break;
                            }

                            break;
                        // Trait outcomes pick the gain pair, or the lose pair when Lose is set,
                        // once for all characters. They then add a row per assigned character that
                        // also carries the trait.
                        case AssignmentOutcome.OutcomeTypes.TRAIT:
                            AssignmentOutcomeTrait assignmentOutcomeTrait = assignmentState.Assignment.AssignmentOutcome as AssignmentOutcomeTrait;
                            OutcomeGroup.SetActive(true);


                            GameText.GameTextStruct firstPart = GainTraitOutcomeDescription;
                            LocalizedString localizedString = GainTraitOutcomeDescriptionKey;
                            if (assignmentOutcomeTrait.Lose) {
                                firstPart = LoseTraitOutcomeDescription;
                                localizedString = LoseTraitOutcomeDescriptionKey;
                            }

                            foreach (Character assignedCharacter in assignmentState.AssignedCharacters) {
                                if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                                    HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                                    HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(assignedCharacter, UtilityClass.GetLocalizedStringTextWithVariables(localizedString, firstPart), assignmentOutcomeTrait.Trait, TextManager);
                                } else {
                                    HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                                    newOutcomeUI.SetOutcome(assignedCharacter, UtilityClass.GetLocalizedStringTextWithVariables(localizedString, firstPart), assignmentOutcomeTrait.Trait, TextManager);
                                    HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                                }

                                outcomeIndex++;
                            }



                            break;
                    }
                }

                // Hides rows beyond those used by this assignment. For example, 1 injury plus 2
                // stat rows use rows 0 to 2, and any further pooled rows go inactive.
                for (int i = outcomeIndex; i < HubsceneEventOutcomeLineUIs.Count; i++) {
                    HubsceneEventOutcomeLineUIs[i].gameObject.SetActive(false);
                }

                break;
            case Report.ReportTypes.RELATIONSHIP_CHANGE:

                // Relationship change reports show a single row naming both related characters.
                // Only the first pooled row is filled and all others are hidden. This branch never
                // instantiates, so it relies on the pool already holding at least one row.
                RelationshipChangeReport relationshipChangeReport = SelectedReportLineUI.Report as RelationshipChangeReport;

                OutcomeGroup.SetActive(true);


                for (int i = 0; i < HubsceneEventOutcomeLineUIs.Count; i++) {
                    if (i == 0) {
                        HubsceneEventOutcomeLineUIs[i].SetOutcome(
                            relationshipChangeReport.RelationShip.RelatedCharacter1,
                            relationshipChangeReport.GetOutcomeDescription(this.TextManager),
                            null,
                            TextManager,
                            relationshipChangeReport.RelationShip.RelatedCharacter2);
                        HubsceneEventOutcomeLineUIs[i].gameObject.SetActive(true);
                    } else {
                        HubsceneEventOutcomeLineUIs[i].gameObject.SetActive(false);
                    }
                }


                break;
        }
    }



    /// <summary>
    /// Opens the window for a report line. The TextManager lookup comes first because every fill
    /// reads it. The previous selection is unselected before the new line replaces it, and the
    /// report is flagged read before it is displayed. Activation comes last; if the window was
    /// inactive, this runs OnEnable and takes the menu lock.
    /// </summary>
    public void InitWindow(ReportLineUI reportLineUI) {
        UtilityClass.FindTextManager(ref this.TextManager);



        if (SelectedReportLineUI != null) {
            SelectedReportLineUI.UnSelect();
        }

        reportLineUI.Report.Read = true;
        ReportLineUI = reportLineUI;

        SetReportLineUI(reportLineUI);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Fills the image and outcome rows for an event report. It is called from SetReportLineUI
    /// after both groups were hidden. The event's image replaces the report image the caller set.
    /// </summary>
    public void SetEventReport(HubsceneEventReport hubsceneEventReport) {
        ReportImage.sprite = hubsceneEventReport.GetHubsceneEvent().Image;

        // Characters that each per-character outcome applies to, chosen by event type: a party's
        // members, one character, or the targets of a multi-character or relationship event. Any
        // other event type leaves the list empty, and per-character outcomes then add no rows.
        List<Character> targetCharacters = new List<Character>();

        HubsceneEvent hubsceneEvent = hubsceneEventReport.GetHubsceneEvent();

        HubsceneEvent.EventTypes eventType = hubsceneEvent.GetEventType();

        switch (eventType) {
            case HubsceneEvent.EventTypes.ADVENTURERPARTY_EVENT:
                AdventurerPartyEvent adventurerPartyEvent = hubsceneEvent as AdventurerPartyEvent;
                targetCharacters.AddRange(adventurerPartyEvent.AdventurerParty.Members);
                break;
            case HubsceneEvent.EventTypes.CHARACTER_EVENT:
                CharacterEvent characterEvent = hubsceneEvent as CharacterEvent;
                targetCharacters.Add(characterEvent.GetCharacter());
                break;
            case HubsceneEvent.EventTypes.MULTIPLE_CHARACTER_EVENT:
                MultipleCharacterEvent multipleCharacterEvent = hubsceneEvent as MultipleCharacterEvent;
                targetCharacters.AddRange(multipleCharacterEvent.GetTargets());
                break;
            case HubsceneEvent.EventTypes.RELATIONSHIP_EVENT:
                RelationshipEvent relationshipEvent = hubsceneEvent as RelationshipEvent;
                targetCharacters.AddRange(relationshipEvent.GetTargets());
                break;
        }



        // outcomeIndex counts rows used across all outcomes and relationship changes. outcomes
        // records whether any non-item outcome was met, which decides the group's visibility
        // further down.
        int outcomeIndex = 0;
        bool outcomes = false;


        // Each outcome adds one row per target character, except guild effects, which add a single
        // row, and item outcomes, which fill tiles instead. For example, two targets with an
        // injury and a mood outcome use rows 0 to 3.
        foreach (HubsceneEventOutcome outcome in hubsceneEventReport.GetHubsceneEvent().Outcomes) {
            string outcomeDescription = "";

            HubsceneEventOutcome.OutcomeTypes outcomeType = outcome.GetOutcomeType();

            switch (outcomeType) {
                // A positive ForcedLength gives the template with #CHARACTER_STATE and #DAYS
                // filled in; zero or less shows only the state text.
                case HubsceneEventOutcome.OutcomeTypes.CHARACTER_STATE:
                    if (outcomeDescription != "") {
                        outcomeDescription += "\n";
                    }
                    HubsceneEventForcedCharacterStateOutcome forcedCharacterStateOutcome = outcome as HubsceneEventForcedCharacterStateOutcome;
                    if (forcedCharacterStateOutcome.ForcedLength > 0) {

                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(CharacterStateOutcomeDescriptionKey, CharacterStateOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#CHARACTER_STATE", TextManager.GetCharacterStateText(forcedCharacterStateOutcome.CharacterState)),

  new VariableReplacer("#DAYS",forcedCharacterStateOutcome.ForcedLength.ToString()) });
                    } else {
                        outcomeDescription += TextManager.GetCharacterStateText(forcedCharacterStateOutcome.CharacterState);
                    }

                    outcomes = true;

                    foreach (Character character in targetCharacters) {
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }

                    break;
                // The experience amount comes from GetExperiencePoints given the whole target
                // list, and the same text goes on every target's row.
                case HubsceneEventOutcome.OutcomeTypes.EXPERIENCE:
                    if (outcomeDescription != "") {
                        outcomeDescription += "\n";
                    }

                    HubsceneEventOutcomeExperience hubsceneEventOutcomeExperience = outcome as HubsceneEventOutcomeExperience;

                    outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(ExperienceOutcomeDescriptionKey, ExperienceOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#EXPERIENCE_POINTS", hubsceneEventOutcomeExperience.GetExperiencePoints(targetCharacters).ToString()) });

                    outcomes = true;

                    foreach (Character character in targetCharacters) {
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }

                    break;
                // Heal picks the green heal text; otherwise the red injury text is used.
                case HubsceneEventOutcome.OutcomeTypes.INJURY:
                    if (outcomeDescription != "") {
                        outcomeDescription += "\n";
                    }

                    HubsceneEventInjuryOutcome hubsceneEventInjuryOutcome = outcome as HubsceneEventInjuryOutcome;

                    if (hubsceneEventInjuryOutcome.Heal) {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(HealInjuryOutcomeDescriptionKey, HealInjuryOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKGREEN_HEX_COLOR) });
                    } else {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(ReceivedInjuryOutcomeDescriptionKey, ReceivedInjuryOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKRED_HEX_COLOR) });
                    }

                    outcomes = true;

                    foreach (Character character in targetCharacters) {
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }

                    break;


                // Builds a fresh ItemStack from each entry's base item and amount and shows it as
                // a tile under the gained heading. Tiles are filled from index 0 and the rest are
                // hidden.
                case HubsceneEventOutcome.OutcomeTypes.ITEM_GAINED:
                    HubsceneEventLoseItemOutcome hubsceneEventItemGainedOutcome = outcome as HubsceneEventLoseItemOutcome;
                    ItemGroup.gameObject.SetActive(true);
                    ItemGroupDescription.text = GainedItemsText.GetText(this.TextManager.CurrentLanguage);
                    int gainedItemIndex = 0;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItemStruct in hubsceneEventItemGainedOutcome.LostItems) {

                        ItemStack newStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                        newStack.InitItemStack(loseItemStruct.BaseItem, loseItemStruct.Amount);

                        if (gainedItemIndex < ItemUIs.Count) {
                            ItemUIs[gainedItemIndex].SetItem(newStack, null, null, TextManager);
                            ItemUIs[gainedItemIndex].gameObject.SetActive(true);
                        } else {
                            ItemUI newItemUI = Instantiate(ItemUIPrefab, ItemGroup).GetComponent<ItemUI>();
                            newItemUI.SetItem(newStack, null, null, TextManager);
                            ItemUIs.Add(newItemUI);
                        }

                        gainedItemIndex++;
                    }
                    for (int i = gainedItemIndex; i < ItemUIs.Count; i++) {
                        ItemUIs[i].gameObject.SetActive(false);
                    }


                    break;
                // Same tile filling as the gained case, but under the lost items heading.
                case HubsceneEventOutcome.OutcomeTypes.ITEM_LOST:
                    HubsceneEventLoseItemOutcome hubsceneEventItemLostOutcome = outcome as HubsceneEventLoseItemOutcome;
                    ItemGroup.gameObject.SetActive(true);
                    ItemGroupDescription.text = LostItemsText.GetText(this.TextManager.CurrentLanguage);
                    int lostItemIndex = 0;
                    foreach (HubsceneEventLoseItemOutcome.LoseItemStruct loseItemStruct in hubsceneEventItemLostOutcome.LostItems) {

                        ItemStack newStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                        newStack.InitItemStack(loseItemStruct.BaseItem, loseItemStruct.Amount);

                        if (lostItemIndex < ItemUIs.Count) {
                            ItemUIs[lostItemIndex].SetItem(newStack, null, null, TextManager);
                            ItemUIs[lostItemIndex].gameObject.SetActive(true);
                        } else {
                            ItemUI newItemUI = Instantiate(ItemUIPrefab, ItemGroup).GetComponent<ItemUI>();
                            newItemUI.SetItem(newStack, null, null, TextManager);
                            ItemUIs.Add(newItemUI);
                        }

                        lostItemIndex++;
                    }
                    for (int i = lostItemIndex; i < ItemUIs.Count; i++) {
                        ItemUIs[i].gameObject.SetActive(false);
                    }

                    break;
                // A mood value above zero counts as a gain and is shown in green; zero or a
                // negative value uses the red lose text.
                case HubsceneEventOutcome.OutcomeTypes.MOOD:
                    if (outcomeDescription != "") {
                        outcomeDescription += "\n";
                    }

                    HubsceneEventMoodOutcome hubsceneEventMoodOutcome = outcome as HubsceneEventMoodOutcome;

                    if (hubsceneEventMoodOutcome.MoodChange.GetMoodValue() > 0) {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(GainMoodOutcomeDescriptionKey, GainMoodOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKGREEN_HEX_COLOR) });
                    } else {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(LoseMoodOutcomeDescriptionKey, LoseMoodOutcomeDescription, new List<VariableReplacer> { new VariableReplacer("#HEX_COLOR", UtilityClass.DARKRED_HEX_COLOR) });
                    }

                    outcomes = true;

                    foreach (Character character in targetCharacters) {
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(character, outcomeDescription, null, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }
                    break;

                // One row for the guild effect itself rather than one per target; Lose switches to
                // the loses text.
                case HubsceneEventOutcome.OutcomeTypes.GUILD_EFFECT:

                    HubsceneEventOutcomeGuildEffect hubsceneEventOutcomeGuildEffect = outcome as HubsceneEventOutcomeGuildEffect;
                    outcomes = true;



                    string effectGainDesciption = UtilityClass.GetLocalizedStringTextWithVariables(GainsOutcomeKey, GainsOutcome);
                    if (hubsceneEventOutcomeGuildEffect.Lose) {
                        effectGainDesciption = UtilityClass.GetLocalizedStringTextWithVariables(LosesOutcomeKey, LosesOutcome);
                    }

                    if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                        HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(hubsceneEventOutcomeGuildEffect.GuildEffect, effectGainDesciption, TextManager);
                        HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                    } else {
                        HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                        newOutcomeUI.SetOutcome(hubsceneEventOutcomeGuildEffect.GuildEffect, effectGainDesciption, TextManager);
                        HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                    }

                    outcomeIndex++;
                    break;
                // The trait is passed to every target's row along with the gain or lose text.
                case HubsceneEventOutcome.OutcomeTypes.TRAIT:
                    if (outcomeDescription != "") {
                        outcomeDescription += "\n";
                    }

                    HubsceneEventTraitOutcome hubsceneEventTraitOutcome = outcome as HubsceneEventTraitOutcome;

                    Trait trait = hubsceneEventTraitOutcome.Trait;

                    if (hubsceneEventTraitOutcome.Lose) {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(LoseTraitOutcomeDescriptionKey, LoseTraitOutcomeDescription);
                    } else {
                        outcomeDescription += UtilityClass.GetLocalizedStringTextWithVariables(GainTraitOutcomeDescriptionKey, GainTraitOutcomeDescription);
                    }


                    outcomes = true;

                    foreach (Character character in targetCharacters) {
                        if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                            HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(character, outcomeDescription, trait, TextManager);
                            HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
                        } else {
                            HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                            newOutcomeUI.SetOutcome(character, outcomeDescription, trait, TextManager);
                            HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
                        }

                        outcomeIndex++;
                    }

                    break;
            }
        }

        // Item outcomes do not set outcomes. An event with only item outcomes and no relationship
        // changes therefore keeps the outcome group hidden.
        if (outcomes || hubsceneEvent.RelationShipChanges.Count > 0) {
            OutcomeGroup.SetActive(true);
        } else {
            OutcomeGroup.SetActive(false);
        }

        // Each relationship change adds a row naming both characters. A change value above zero
        // reads as improved; zero or below reads as deteriorated.
        foreach (RelationShipChange relationShipChange in hubsceneEvent.RelationShipChanges) {
            string outcomeDescription = "";

            if (relationShipChange.GetChangeValue() > 0) {
                outcomeDescription = UtilityClass.GetLocalizedStringTextWithVariables(ImprovedRelationshipOutcomeKey, ImprovedRelationshipOutcome);
            } else {
                outcomeDescription = UtilityClass.GetLocalizedStringTextWithVariables(DeterioratedRelationshipOutcomeKey, DeterioratedRelationshipOutcome);
            }

            if (outcomeIndex < HubsceneEventOutcomeLineUIs.Count) {
                HubsceneEventOutcomeLineUIs[outcomeIndex].SetOutcome(relationShipChange.RelationShip.RelatedCharacter1, outcomeDescription, null, TextManager, relationShipChange.RelationShip.RelatedCharacter2);
                HubsceneEventOutcomeLineUIs[outcomeIndex].gameObject.SetActive(true);
            } else {
                HubsceneEventOutcomeLineUI newOutcomeUI = Instantiate(EventOutcomePrefab, OutcomeGroup.transform).GetComponent<HubsceneEventOutcomeLineUI>();
                newOutcomeUI.SetOutcome(relationShipChange.RelationShip.RelatedCharacter1, outcomeDescription, null, TextManager, relationShipChange.RelationShip.RelatedCharacter2);
                HubsceneEventOutcomeLineUIs.Add(newOutcomeUI);
            }

            outcomeIndex++;
        }


        // Hides pooled rows past the last used index, so rows from a previously shown report
        // disappear.
        for (int i = outcomeIndex; i < HubsceneEventOutcomeLineUIs.Count; i++) {
            HubsceneEventOutcomeLineUIs[i].gameObject.SetActive(false);
        }
    }


    /// <summary>
    /// Unselects and clears the shown line, then deactivates the window, which runs OnDisable and
    /// releases the menu lock. It expects a line to be selected.
    /// </summary>
    public void Close() {
        SelectedReportLineUI.UnSelect();
        SelectedReportLineUI = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes the selected line through the board before Close clears SelectedReportLineUI.
    /// Swapping the two calls would hand the board a null line.
    /// </summary>
    public void DeleteReport() {
        ReportBoardUI.RemoveReport(SelectedReportLineUI);
        Close();
    }

    //UI
    public void OnContinueInput() {
    }

    /// <summary>
    /// Inputs with empty bodies have no effect in this window.
    /// </summary>
    public void OnStartInput() {
    }

    public void OnSouthButton() {
    }

    /// <summary>
    /// The controller east button closes the window, like Escape.
    /// </summary>
    public void OnEastButton() {
        Close();
    }

    public void OnNorthButton() {
    }

    /// <summary>
    /// The controller west button deletes the shown report and closes the window.
    /// </summary>
    public void OnWestButton() {
        DeleteReport();
    }

    public void OnMoveRight() {
    }

    public void OnMoveLeft() {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow) {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow) {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow) {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow) {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow) {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow) {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow) {
    }

    public void OnMoveUp() {
    }

    public void OnMoveDown() {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow) {
    }
}
