/*
 * Fills a skill tooltip panel and sizes it to fit its contents. Each of the three SetSkill
 * overloads works from a different context: a character, a party or a battle character. Each one
 * writes the description and the tag list, then calls SetSkillBase. SetSkillBase fills the name,
 * icon, requirements and active-skill stats, adds extra lines to the front of the description, and
 * stacks and resizes the child panels. The overload then paints the range preview on a grid 15
 * tiles wide and writes the cost fields. Update and ShowBoundSkills use the skill stored by
 * SetSkillBase to open the choices of a multiple-choice skill after the right button is held.
 */
using Febucci.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static BaseSkill;

public class SkillTooltip : MonoBehaviour
{

    /// <summary>
    /// Refreshed by the last step of SetSkillBase, after the panel has been laid out.
    /// </summary>
    public ControllerPrompt BoundSkillDetailPrompt;

    /// <summary>
    /// Pairs a character tag with its localized description; SetSkillBase looks entries up by Tag
    /// when it lists a skill's tag restrictions.
    /// </summary>
    [Serializable]
    public struct TagDescriptionStruct
    {
        public BaseCharacter.Tags Tag;

        /// <summary>
        /// Like the other LocalizedString and GameTextStruct pairs in this class, the key and the
        /// struct are passed together to UtilityClass.GetLocalizedStringTextWithVariables.
        /// </summary>
        public LocalizedString DescriptionKey;
        public GameText.GameTextStruct Description;
    }

    /// <summary>
    /// Searched with FirstOrDefault, so only the first entry for a tag is used; a tag with no entry
    /// yields a default struct, whose fields are passed on as they are.
    /// </summary>
    public List<TagDescriptionStruct> TagDescriptions;

    public GameObject TagRestrictionsLabel;
    [SerializeField]
    public TMPro.TextMeshProUGUI TagRestrictionText;

    public ToolTip ToolTip;
    /// <summary>
    /// Set by SetSkillBase on every SetSkill call; Update, ShowBoundSkills and BoundSkillsShowable
    /// read it without a null check, so they depend on a skill having been set first.
    /// </summary>
    private BaseSkill BaseSkill;
    /// <summary>
    /// Null on the party path; ShowBoundSkills passes it on as the character for the choice list.
    /// </summary>
    private BaseCharacter BaseCharacter;
    private AdventurerParty AdventurerParty;
    [SerializeField]
    public TMPro.TextMeshProUGUI Name;
    [SerializeField]
    public RectTransform DescriptionLabelGroup;

    [SerializeField]
    public TMPro.TextMeshProUGUI DescriptionLabelText;
    [SerializeField]
    public TMPro.TextMeshProUGUI Description;
    [SerializeField]
    public TMPro.TextMeshProUGUI SkillGroupText;
    [SerializeField]
    public Image SkillIcon;

    /// <summary>
    /// Stat rows for ordinary active skills; SetSkillBase shows them for those and hides them for
    /// passive and multiple-choice skills.
    /// </summary>
    [SerializeField]
    public List<GameObject> ActiveSkillGroups;

    [SerializeField]
    public TMPro.TextMeshProUGUI AccuracyText;
    [SerializeField]
    public TMPro.TextMeshProUGUI CritText;
    [SerializeField]
    public TMPro.TextMeshProUGUI CooldownText;
    /// <summary>
    /// One icon per action point: for a cost of N, the first N icons are shown and the rest hidden.
    /// </summary>
    [SerializeField]
    public List<GameObject> APCostIcons;
    [SerializeField]
    public TMPro.TextMeshProUGUI MPCostText;

    [SerializeField]
    public LocalizedString MPCostGameTextKey;
    [SerializeField]
    public GameText.GameTextStruct MPCostGameText;
    [SerializeField]
    public TMPro.TextMeshProUGUI TargetTypeText;
    [SerializeField]
    public TMPro.TextMeshProUGUI HeightToleranceText;
    [SerializeField]
    public TMPro.TextMeshProUGUI SelectionTypeText;
    [SerializeField]
    public TMPro.TextMeshProUGUI SkillRangeText;

    [SerializeField]
    public TMPro.TextMeshProUGUI DodgableText;
    [SerializeField]
    public TMPro.TextMeshProUGUI BlockableText;
    [SerializeField]
    public TMPro.TextMeshProUGUI MultipleDetailsText;
    [SerializeField]
    public TMPro.TextMeshProUGUI CanBeRoatedText;

    [SerializeField]
    public TMPro.TextMeshProUGUI SPCostText;
    [SerializeField]
    public TMPro.TextMeshProUGUI SPPerTurnCostText;

    [SerializeField]
    public LocalizedString MultiSelectionTextKey;
    [SerializeField]
    public LocalizedString SPCostGameTextKey;
    [SerializeField]
    public LocalizedString SPPerTurnCostGameTextKey;
    [SerializeField]
    public LocalizedString PerEncounterTextKey;
    [SerializeField]
    public LocalizedString PerRestTextKey;
    [SerializeField]
    public LocalizedString PerRoundTextKey;
    [SerializeField]
    public LocalizedString PerQuestTextKey;

    [SerializeField]
    public LocalizedString PartyRequirementGameTextKey;
    [SerializeField]
    public LocalizedString EveryCharacterGameTextKey;
    [SerializeField]
    public LocalizedString CanTargetHiddenTextKey;

    [SerializeField]
    public GameText.GameTextStruct MultiSelectionText;
    [SerializeField]
    public GameText.GameTextStruct SPCostGameText;
    [SerializeField]
    public GameText.GameTextStruct SPPerTurnCostGameText;
    [SerializeField]
    public GameText.GameTextStruct PerEncounterText;
    [SerializeField]
    public GameText.GameTextStruct PerRestText;
    [SerializeField]
    public GameText.GameTextStruct PerRoundText;
    [SerializeField]
    public GameText.GameTextStruct PerQuestText;

    [SerializeField]
    public GameText.GameTextStruct PartyRequirementGameText;
    [SerializeField]
    public GameText.GameTextStruct EveryCharacterGameText;
    [SerializeField]
    public GameText.GameTextStruct CanTargetHiddenText;
    [SerializeField]
    public TMPro.TextMeshProUGUI LimitedText;
    [SerializeField]
    public RectTransform SkillRequirementsLabel;

    [SerializeField]
    public GameObject RequirementsGroup;
    [SerializeField]
    public TMPro.TextMeshProUGUI RequirementsLabelText;
    [SerializeField]
    public TMPro.TextMeshProUGUI RequirementsText;
    [SerializeField]
    public TMPro.TextMeshProUGUI ClearSightText;
    [HideInInspector]
    private TextManager TextManager;
    /// <summary>
    /// Tiles of the range preview, read by GetImage as a row-major grid 15 tiles wide.
    /// </summary>
    [SerializeField]
    public List<Image> PreviewTiles;
    /// <summary>
    /// RangeColor marks reachable tiles, TargetColor affected tiles and BaseColor the rest;
    /// UserColor marks the user tile, which is painted last.
    /// </summary>
    [SerializeField]
    public Color RangeColor, TargetColor, BaseColor, UserColor;

    [SerializeField]
    public RectTransform RectTransform;
    /// <summary>
    /// Stacked top to bottom in list order by SetSkillBase; entries 0 and 2 are also widened from
    /// the requirements and skill tag texts, so the list needs at least three entries.
    /// </summary>
    [SerializeField]
    public List<RectTransform> Children;

    [SerializeField]
    public GameObject SkillTagGroup;
    [SerializeField]
    public TMPro.TextMeshProUGUI SkillTagsText;

    /// <summary>
    /// Shown only while a multiple-choice skill is displayed; SetSkillBase hides them at the start
    /// of every call.
    /// </summary>
    [SerializeField]
    public List<GameObject> RelatedSkillsGroups;
    /// <summary>
    /// One line per choice of a multiple-choice skill, filled in order; lines past the number of
    /// choices are hidden.
    /// </summary>
    [SerializeField]
    public List<SkillLineUI> SkillUIs;

    /// <summary>
    /// Seconds the right button has been held over a multiple-choice skill; drives the loading bar
    /// fill in Update.
    /// </summary>
    private float Timer;

    /// <summary>
    /// The range suffix check below tests character for null; the other calls pass it on as given.
    /// </summary>
    public void SetSkill(BaseSkill skill, BaseCharacter character, TextManager textManager, bool showRequirements, bool showIcon, bool battleContext)
    {
        BaseCharacter = character;
        // Must be set before SetSkillBase and the tag loop, both of which read the TextManager
        // field rather than the parameter.
        TextManager = textManager;
        // Written before SetSkillBase, which adds the hidden-target and multi-selection lines to
        // the front of this text and then sizes the box to it.
        Description.text = skill.getDescription(character, false, textManager);

        // Tags are joined with the localized separator, which is added only once the text is
        // non-empty; tags A and B read "A", separator, "B" with no leading separator.
        if (skill.GetSkillTags(character).Count > 0)
        {
            SkillTagGroup.gameObject.SetActive(true);
            SkillTagsText.text = "";
            foreach (var skillType in skill.GetSkillTags(character))
            {
                if (SkillTagsText.text != "")
                {
                    SkillTagsText.text += UtilityClass.GetEnumerationSeperator();
                }
                SkillTagsText.text += TextManager.GetSkillKeywordText(skillType);
            }
        }
        else
        {
            SkillTagGroup.SetActive(false);
        }

        // Passing a null party makes SetSkillBase write requirements for this character.
        SetSkillBase(skill, character, null, showRequirements, showIcon, battleContext);

        if (!skill.IsPassive())
        {
            ActiveSkill activeSkill = skill as ActiveSkill;
            // For multiple-choice skills the preview, range and cost fields are skipped, and
            // SetSkillBase has already hidden their stat rows.
            if (activeSkill.GetType() != typeof(ActiveSkillMultipleChoice))
            {
                SetTargetPreview(activeSkill, character);

                // Range 4 reads "4". With a ranged target type and a MELEE_ARCHER simple passive,
                // that passive's name is added in literal parentheses, for example "4(Name)".
                SkillRangeText.text = activeSkill.GetRange(character).ToString();
                if (character != null && activeSkill.GetTargetRangeType(character) == ActiveSkill.TargetRangeTypes.RANGED)
                {
                    SimplePassiveSkill simplePassiveSkill = character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER);
                    if (simplePassiveSkill != null)
                    {
                        SkillRangeText.text += "(" + simplePassiveSkill.GetName() + ")";
                    }
                }

                // A cost of 0 or less shows "-" in place of the number.
                if (activeSkill.GetManaCost(character) > 0)
                {
                    SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", activeSkill.GetManaCost(character).ToString()) });
                }
                else
                {
                    SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", "-")});
                }

                // With a cost of 2 and five icons, icons 0 and 1 are shown and 2 to 4 hidden; a
                // cost above the icon count shows them all.
                int actionPointCost = activeSkill.GetActionCost(character);
                for (int i = 0; i < APCostIcons.Count; i++)
                {
                    if (i < actionPointCost)
                    {
                        APCostIcons[i].SetActive(true);
                    }
                    else
                    {
                        APCostIcons[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Where a character is needed, this overload uses GlobalVariableTable's BasicCharacter, and
    /// the SP cost comes from the skill's base mana cost.
    /// </summary>
    public void SetSkill(BaseSkill skill, AdventurerParty adventurerParty, TextManager textManager, bool showRequirements, bool showIcon, bool battleContext)
    {
        AdventurerParty = adventurerParty;
        BaseCharacter = null;
        TextManager = textManager;
        Description.text = skill.getDescription(GlobalVariableTable.GetInstance().BasicCharacter, false, textManager);

        // Tags are read without a character on this path.
        if (skill.GetSkillTags().Count > 0)
        {
            SkillTagGroup.gameObject.SetActive(true);
            SkillTagsText.text = "";
            foreach (var skillType in skill.GetSkillTags())
            {
                if (SkillTagsText.text != "")
                {
                    SkillTagsText.text += UtilityClass.GetEnumerationSeperator();
                }
                SkillTagsText.text += TextManager.GetSkillKeywordText(skillType);
            }
        }
        else
        {
            SkillTagGroup.SetActive(false);
        }

        // BaseCharacter is cleared on this path, so ShowBoundSkills passes no character, matching
        // the sub-skill lines set up by SetSkillBase.
        SetSkillBase(skill, null, adventurerParty, showRequirements, showIcon, battleContext);

        if (!skill.IsPassive())
        {
            ActiveSkill activeSkill = skill as ActiveSkill;
            // On this path only the preview is skipped for multiple-choice skills; the SP cost and
            // action point icons below are written for every active skill.
            if (activeSkill.GetType() != typeof(ActiveSkillMultipleChoice))
            {
                SetTargetPreview(activeSkill, GlobalVariableTable.GetInstance().BasicCharacter);
            }

            // The base cost takes no character, so party-wide tooltips show the same number for
            // everyone.
            int baseManaCost = activeSkill.GetBaseManaCost();
            if (baseManaCost > 0)
            {
                SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", baseManaCost.ToString()) });
            }
            else
            {
                SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", "-") });
            }

            int actionPointCost = activeSkill.GetActionCost(GlobalVariableTable.GetInstance().BasicCharacter);
            for (int i = 0; i < APCostIcons.Count; i++)
            {
                if (i < actionPointCost)
                {
                    APCostIcons[i].SetActive(true);
                }
                else
                {
                    APCostIcons[i].SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides the loading bar when the tooltip is disabled, so a hold in progress does not leave it
    /// on screen.
    /// </summary>
    private void OnDisable()
    {
        if (ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
        {
            ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides the loading bar, then hands the choices of the stored skill to ToolTip; the cast
    /// assumes BaseSkill is an ActiveSkillMultipleChoice, as Update checks before calling.
    /// </summary>
    public void ShowBoundSkills()
    {
        ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);

        ActiveSkillMultipleChoice activeSkillBound = BaseSkill as ActiveSkillMultipleChoice;

        // The choices are copied into a new List<BaseSkill> because a List<ActiveSkill> cannot be
        // passed where a List<BaseSkill> is expected in C#.
        List<BaseSkill> baseSkillSelection = new List<BaseSkill>();
        foreach (ActiveSkill activeSkill in activeSkillBound.SkillChoices)
        {
            baseSkillSelection.Add(activeSkill);
        }
        ToolTip.ShowBoundSkills(baseSkillSelection, BaseCharacter, TextManager);
    }
    /// <summary>
    /// True only while this object itself is active and the stored skill's type is exactly
    /// ActiveSkillMultipleChoice; subclasses do not count.
    /// </summary>
    public bool BoundSkillsShowable()
    {
        return this.gameObject.activeSelf && BaseSkill.GetType() == typeof(ActiveSkillMultipleChoice);
    }

    /// <summary>
    /// Holding the right button over a multiple-choice skill fills a loading bar that follows the
    /// mouse; a full bar opens the bound skills, and releasing the button hides the bar.
    /// </summary>
    private void Update()
    {
        if (Input.GetMouseButton(1))
        {
            if (BaseSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                // Moved to the mouse on every held frame, including the frame it first appears.
                ToolTip.SmallLoadingBar.transform.parent.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);

                // On the first held frame the bar is switched on at zero, so each hold starts from
                // empty.
                if (!ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
                {
                    Timer = 0;
                    ToolTip.SmallLoadingBar.fillAmount = 0;
                    ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    Timer += Time.deltaTime;
                    // Fill is held time over 0.75 s; after 0.375 s it is 0.5. At 1,
                    // ShowBoundSkills hides the bar, so if the button is still held, the next
                    // frame starts a new hold from zero.
                    ToolTip.SmallLoadingBar.fillAmount = (Timer / .75f);
                    if (ToolTip.SmallLoadingBar.fillAmount >= 1)
                    {
                        ShowBoundSkills();
                    }
                }
            }
        }
        else
        {
            // Releasing the button hides the bar; the timer is reset only when the next hold
            // begins.
            if (ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
            {
                ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Paints the preview grid with the user at tile (7,7). It first sets every tile to BaseColor,
    /// then applies one of three cases, then marks the user tile.
    /// </summary>
    public void SetTargetPreview(ActiveSkill activeSkill, BaseCharacter baseCharacter)
    {
        foreach (Image image in PreviewTiles)
        {
            image.color = BaseColor;
        }

        // Tile (7,7) is flat index 7 + 7 * 15 = 112.
        Vector2Int sourceLocation = new Vector2Int(7, 7);
        // Case 1: the skill is not map-wide and its range is under 10, so the range area and
        // targets are drawn around the user.
        if (!activeSkill.IsMapWide(baseCharacter) && (activeSkill.GetRange(baseCharacter) < 10))
        {
            List<Vector2Int> targetLocations = new List<Vector2Int>();

            // The primary target sits straight above the user at full range, since Vector2Int.up
            // is (0,1): range 3 gives (7,10). Related targets are offsets from this tile.
            var targetLocation = sourceLocation + Vector2Int.up * (activeSkill.GetRange(baseCharacter));
            targetLocations.Add(targetLocation);

            foreach (Vector2Int relLocation in activeSkill.GetRelatedTargets(baseCharacter))
            {
                targetLocations.Add(targetLocation + relLocation);
            }

            List<Vector2Int> rangeLocations = new List<Vector2Int>();
            // Without OnlyStraight the range is a diamond of tiles within Manhattan distance of
            // the range; range 2 covers 13 tiles.
            if (!activeSkill.OnlyStraight)
            {
                for (int x = -activeSkill.GetRange(baseCharacter); x <= activeSkill.GetRange(baseCharacter); x++)
                {
                    for (int y = -activeSkill.GetRange(baseCharacter); y <= activeSkill.GetRange(baseCharacter); y++)
                    {
                        if (Mathf.Abs(x) + Mathf.Abs(y) <= activeSkill.GetRange(baseCharacter))
                        {
                            rangeLocations.Add(sourceLocation + new Vector2Int(x, y));
                        }
                    }
                }
            }
            else
            {
                // With OnlyStraight only the two axes through the user are listed; range 2 gives
                // 10 entries, with the centre tile listed twice.
                for (int x = -activeSkill.GetRange(baseCharacter); x <= activeSkill.GetRange(baseCharacter); x++)
                {
                    rangeLocations.Add(sourceLocation + new Vector2Int(x, 0));
                }
                for (int y = -activeSkill.GetRange(baseCharacter); y <= activeSkill.GetRange(baseCharacter); y++)
                {
                    rangeLocations.Add(sourceLocation + new Vector2Int(0, y));
                }
            }

            // Range tiles are painted before targets, so targets win where they overlap; the user
            // tile is painted after both.
            foreach (Vector2Int rangeLocation in rangeLocations)
            {
                Image image = GetImage(rangeLocation);
                if (image != null)
                {
                    image.color = RangeColor;
                }
            }

            foreach (Vector2Int target in targetLocations)
            {
                Image image = GetImage(target);
                if (image != null)
                {
                    image.color = TargetColor;
                }
            }
        }
        else if (activeSkill.IsMapWide(baseCharacter))
        {
            // Case 2: a map-wide skill marks every tile as a target.
            foreach (Image image in PreviewTiles)
            {
                image.color = TargetColor;
            }
        }
        else
        {
            // Case 3: range 10 or more, not map-wide. The whole grid counts as in range, and the
            // target is fixed two rows above the user at (7,9), plus the related offsets.
            foreach (Image image in PreviewTiles)
            {
                image.color = RangeColor;
            }

            List<Vector2Int> targetLocations = new List<Vector2Int> { new Vector2Int(0, 0) };
            targetLocations.AddRange(activeSkill.GetRelatedTargets(baseCharacter));
            foreach (Vector2Int relLocation in targetLocations)
            {
                Image targetImage = GetImage(new Vector2Int(7, 9) + relLocation);
                if (targetImage != null)
                {
                    targetImage.color = TargetColor;
                }
            }
        }

        // Painted last so the user tile stays visible; a range-0 target on the user shows
        // UserColor.
        Image userImage = GetImage(sourceLocation);
        if (userImage != null)
        {
            userImage.color = UserColor;
        }
    }

    /// <summary>
    /// Same three cases as the BaseCharacter version, with range, map-wide and related targets
    /// queried for the battle character.
    /// </summary>
    public void SetTargetPreview(ActiveSkill activeSkill, BattleCharacter battleCharacter)
    {
        foreach (Image image in PreviewTiles)
        {
            image.color = BaseColor;
        }

        Vector2Int sourceLocation = new Vector2Int(7, 7);
        if (!activeSkill.IsMapWide(battleCharacter) && (activeSkill.GetRange(battleCharacter) < 10))
        {
            List<Vector2Int> targetLocations = new List<Vector2Int>();

            var targetLocation = sourceLocation + Vector2Int.up * (activeSkill.GetRange(battleCharacter));
            targetLocations.Add(targetLocation);

            foreach (Vector2Int relLocation in activeSkill.GetRelatedTargets(battleCharacter))
            {
                targetLocations.Add(targetLocation + relLocation);
            }

            List<Vector2Int> rangeLocations = new List<Vector2Int>();
            if (!activeSkill.OnlyStraight)
            {
                for (int x = -activeSkill.GetRange(battleCharacter); x <= activeSkill.GetRange(battleCharacter); x++)
                {
                    for (int y = -activeSkill.GetRange(battleCharacter); y <= activeSkill.GetRange(battleCharacter); y++)
                    {
                        if (Mathf.Abs(x) + Mathf.Abs(y) <= activeSkill.GetRange(battleCharacter))
                        {
                            rangeLocations.Add(sourceLocation + new Vector2Int(x, y));
                        }
                    }
                }
            }
            else
            {
                for (int x = -activeSkill.GetRange(battleCharacter); x <= activeSkill.GetRange(battleCharacter); x++)
                {
                    rangeLocations.Add(sourceLocation + new Vector2Int(x, 0));
                }
                for (int y = -activeSkill.GetRange(battleCharacter); y <= activeSkill.GetRange(battleCharacter); y++)
                {
                    rangeLocations.Add(sourceLocation + new Vector2Int(0, y));
                }
            }

            foreach (Vector2Int rangeLocation in rangeLocations)
            {
                Image image = GetImage(rangeLocation);
                if (image != null)
                {
                    image.color = RangeColor;
                }
            }

            foreach (Vector2Int target in targetLocations)
            {
                Image image = GetImage(target);
                if (image != null)
                {
                    image.color = TargetColor;
                }
            }
        }
        else if (activeSkill.IsMapWide(battleCharacter))
        {
            foreach (Image image in PreviewTiles)
            {
                image.color = TargetColor;
            }
        }
        else
        {
            foreach (Image image in PreviewTiles)
            {
                image.color = RangeColor;
            }

            List<Vector2Int> targetLocations = new List<Vector2Int> { new Vector2Int(0, 0) };
            targetLocations.AddRange(activeSkill.GetRelatedTargets(battleCharacter));
            foreach (Vector2Int relLocation in targetLocations)
            {
                Image targetImage = GetImage(new Vector2Int(7, 9) + relLocation);
                if (targetImage != null)
                {
                    targetImage.color = TargetColor;
                }
            }
        }

        Image userImage = GetImage(sourceLocation);
        if (userImage != null)
        {
            userImage.color = UserColor;
        }
    }

    /// <summary>
    /// Flattens a grid location with a row width of 15: (7,9) gives 7 + 135 = 142. An index below
    /// zero or past the end of PreviewTiles gives null, and callers skip that tile.
    /// </summary>
    private Image GetImage(Vector2Int location)
    {
        int arrayLocation = location.x + location.y * 15;

        if ((arrayLocation >= 0) && (arrayLocation < PreviewTiles.Count))
        {
            return PreviewTiles[arrayLocation];
        }

        return null;
    }
    /// <summary>
    /// Shared by every SetSkill overload. It resets per-skill widgets and writes requirements for
    /// the character, the party, or neither. It fills the active-skill stats or hides them, and
    /// finally stacks and sizes the child panels. The callers set TextManager and Description.text
    /// before calling it.
    /// </summary>
    public void SetSkillBase(BaseSkill skill, BaseCharacter baseCharacter, AdventurerParty adventurerParty, bool showRequirements, bool showIcon, bool battleContext)
    {
        // Cleared up front so a previous multiple-choice skill does not leave its note visible.
        if (MultipleDetailsText.gameObject.activeSelf) { MultipleDetailsText.gameObject.SetActive(false); }
        BaseSkill = skill;
        foreach (var related in RelatedSkillsGroups)
        {
            related.SetActive(false);
        }

        this.SkillIcon.sprite = skill.GetIcon();
        SkillRequirementsLabel.gameObject.SetActive(false);
        RequirementsGroup.SetActive(false);
        this.Name.text = skill.GetName();
        this.SkillGroupText.text = TextManager.GetSkillGroupText(skill.ActiveSkillType);
        // Only these three types recolor the group text; any other type keeps the color set for
        // the previous skill.
        switch (skill.ActiveSkillType)
        {
            case ActiveSkillTypes.ARCANE:
                SkillGroupText.color = Color.blue;
                break;
            case ActiveSkillTypes.DIVINE:
                SkillGroupText.color = Color.yellow;
                break;
            case ActiveSkillTypes.PHYSICAL:
                SkillGroupText.color = Color.white;
                break;
        }

        // Shown only when the skill has active requirements and the caller asked for them;
        // otherwise the hide calls above stand, and RequirementsText keeps its earlier text.
        if (skill.GetObjectRequirements().Active && showRequirements)
        {
            SkillRequirementsLabel.gameObject.SetActive(true);
            RequirementsGroup.SetActive(true);
            if (baseCharacter != null)
            {
                // Exact type check: a character whose type is anything other than Character gets
                // the generic requirement text with null.
                if (baseCharacter.GetType() == typeof(Character))
                {
                    RequirementsText.text = UtilityClass.GetRequirementsText(skill.GetObjectRequirements(), baseCharacter as Character, TextManager);
                }
                else
                {
                    RequirementsText.text = UtilityClass.GetRequirementsText(skill.GetObjectRequirements(), null, TextManager);
                }
            }
            else if (adventurerParty != null)
            {
                // The teamwork line comes first and the every-character line second, joined by a
                // newline only when both are non-empty; if both are empty, the text stays empty.
                string everyCharacterRequirement = UtilityClass.GetPartyCharacterRequirementsText(skill.GetObjectRequirements(), adventurerParty, TextManager);
                string partyTeamWorkRequirement = UtilityClass.GetPartyRequirementsText(skill.GetTeamworkRequirements(), adventurerParty, TextManager);
                RequirementsText.text = "";
                if (!String.IsNullOrEmpty(partyTeamWorkRequirement))
                {
                    RequirementsText.text = UtilityClass.GetLocalizedStringTextWithVariables(PartyRequirementGameTextKey, PartyRequirementGameText, new List<VariableReplacer>() { new VariableReplacer("#REQUIREMENT", partyTeamWorkRequirement) });
                }
                if (!String.IsNullOrEmpty(everyCharacterRequirement))
                {
                    if (!String.IsNullOrEmpty(RequirementsText.text))
                    {
                        RequirementsText.text += "\n";
                    }
                    RequirementsText.text += UtilityClass.GetLocalizedStringTextWithVariables(EveryCharacterGameTextKey, EveryCharacterGameText, new List<VariableReplacer>() { new VariableReplacer("#REQUIREMENT", everyCharacterRequirement) });
                }
            }
            else
            {
                RequirementsText.text = UtilityClass.GetRequirementsText(skill.GetObjectRequirements(), null, TextManager);
            }
        }

        if (!skill.IsPassive())
        {
            ActiveSkill activeSkill = skill as ActiveSkill;
            if (activeSkill.GetType() == typeof(ActiveSkillMultipleChoice))
            {
                // The multiple-choice note is shown only outside a battle.
                MultipleDetailsText.gameObject.SetActive(!battleContext);
                foreach (var activeLine in ActiveSkillGroups)
                {
                    activeLine.SetActive(false);
                }

                ActiveSkillMultipleChoice activeSkillMultiple = activeSkill as ActiveSkillMultipleChoice;
                foreach (var related in RelatedSkillsGroups)
                {
                    related.SetActive(true);
                }

                for(int i = 0; i < SkillUIs.Count; i++)
                {
                    if(i < activeSkillMultiple.SkillChoices.Count)
                    {
                        SkillUIs[i].SetSkill(activeSkillMultiple.SkillChoices[i], baseCharacter, TextManager);
                        SkillUIs[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        SkillUIs[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                foreach (var activeLine in ActiveSkillGroups)
                {
                    activeLine.SetActive(true);
                }

                // The battle overload overwrites this flag afterwards with the battle character's
                // value.
                CanBeRoatedText.gameObject.SetActive(activeSkill.IsRotatable(baseCharacter));
                // AccuracyText and CritText are written again further down under their final
                // rules, which replace these values.
                AccuracyText.text = activeSkill.GetAccuracy(baseCharacter).ToString();
                CritText.text = activeSkill.CritChance.ToString();
                CooldownText.text = activeSkill.GetCooldown(baseCharacter).ToString();
                // Height tolerance reads "selection/effect"; the selection part is "-" when the
                // selection type is SELF, the effect part "-" unless the skill is map-wide or has
                // related targets.
                if (activeSkill.SelectionType != ActiveSkill.TargetTypes.SELF)
                {
                    HeightToleranceText.text = activeSkill.MaxHeightDifference.ToString();
                }
                else
                {
                    HeightToleranceText.text = "-";
                }
                // Label and text are shown only when restrictions exist; the text is still
                // cleared, so a reused tooltip starts empty.
                TagRestrictionsLabel.SetActive((activeSkill.TagRestrictions.Count > 0));
                TagRestrictionText.gameObject.SetActive((activeSkill.TagRestrictions.Count > 0));
                TagRestrictionText.text = "";
                foreach (BaseCharacter.Tags tag in activeSkill.TagRestrictions)
                {
                    if (TagRestrictionText.text != "")
                    {
                        TagRestrictionText.text += UtilityClass.GetEnumerationSeperator();
                    }

                    TagDescriptionStruct tagDescription = TagDescriptions.FirstOrDefault(descr => descr.Tag == tag);

                    TagRestrictionText.text += UtilityClass.GetLocalizedStringTextWithVariables(tagDescription.DescriptionKey, tagDescription.Description);
                }

                // The effect height part appears only for map-wide skills or skills with related
                // targets.
                if (activeSkill.IsMapWide(baseCharacter) || activeSkill.GetRelatedTargets(baseCharacter).Count > 0)
                {
                    HeightToleranceText.text += "/" + activeSkill.EffectHeightTolerance.ToString();
                }
                else
                {
                    HeightToleranceText.text += "/-";
                }

                if (activeSkill.GetType() == typeof(ActiveSkillStance))
                {
                    ActiveSkillStance activeSkillStance = activeSkill as ActiveSkillStance;
                    SPPerTurnCostText.gameObject.SetActive(true);
                    // Stances also show a per-turn SP cost, taken from the maintenance cost for
                    // this character.
                    SPPerTurnCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPPerTurnCostGameTextKey, SPPerTurnCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", activeSkillStance.GetMaintanceCost(baseCharacter).ToString()) });
                }
                else
                {
                    SPPerTurnCostText.gameObject.SetActive(false);
                }

                TargetTypeText.text = TextManager.GetTargetTypeDescription(activeSkill.GetTargetType(baseCharacter));
                SelectionTypeText.text = TextManager.GetTargetTypeDescription(activeSkill.SelectionType);
                // Skills that target allies or self show "-" for accuracy, block and dodge.
                if (activeSkill.GetTargetType(baseCharacter) == ActiveSkill.TargetTypes.ALLY || activeSkill.GetTargetType(baseCharacter) == ActiveSkill.TargetTypes.SELF || activeSkill.GetTargetType(baseCharacter) == ActiveSkill.TargetTypes.SELF_AND_ALLY)
                {
                    AccuracyText.text = "-";
                    BlockableText.text = "-";
                    DodgableText.text = "-";
                }
                else
                {
                    // Against other targets, accuracy reads "-" only when the skill is both
                    // unblockable and undodgable; if either can happen, the number is shown.
                    if (activeSkill.Unblockable && activeSkill.Undodgable)
                    {
                        AccuracyText.text = "-";
                    }
                    else
                    {
                        AccuracyText.text = activeSkill.GetAccuracy(baseCharacter).ToString();
                    }
                    BlockableText.text = TextManager.GetTextForBoolean(!activeSkill.Unblockable);
                    DodgableText.text = TextManager.GetTextForBoolean(!activeSkill.Undodgable);
                }

                ClearSightText.text = TextManager.GetTextForBoolean(activeSkill.NeedClearSight);

                // Both lines go in front of the description: hidden-target first, then
                // multi-selection ahead of it, so the final order is multi-selection line,
                // hidden-target line, description.
                if (activeSkill.CanTargetHidden)
                {
                    this.Description.text = UtilityClass.GetLocalizedStringTextWithVariables(CanTargetHiddenTextKey, CanTargetHiddenText) + "\n" + this.Description.text;
                }

                if (activeSkill.MultiSelection)
                {
                    this.Description.text = UtilityClass.GetLocalizedStringTextWithVariables(MultiSelectionTextKey, MultiSelectionText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", activeSkill.GetSelectionAmount(baseCharacter).ToString()) }) + "\n" + this.Description.text;
                }

                // A skill reporting limited uses is cast to ActiveSkillLimited, and its charges
                // fill #AMOUNT. The switch has no default, so any other limit type leaves
                // LimitedText as it was.
                if (activeSkill.LimitedUses())
                {
                    ActiveSkillLimited limitedSkill = activeSkill as ActiveSkillLimited;
                    VariableReplacer amountReplacer = new VariableReplacer("#AMOUNT", limitedSkill.GetCharges(baseCharacter).ToString());
                    switch (limitedSkill.LimitedType)
                    {
                        case ActiveSkillLimited.LimitedTypes.PER_ENCOUNTER:
                            LimitedText.text = UtilityClass.GetLocalizedStringTextWithVariables(PerEncounterTextKey, PerEncounterText, new List<VariableReplacer>() { amountReplacer });
                            break;
                        case ActiveSkillLimited.LimitedTypes.PER_REST:
                            LimitedText.text = UtilityClass.GetLocalizedStringTextWithVariables(PerRestTextKey, PerRestText, new List<VariableReplacer>() { amountReplacer });
                            break;
                        case ActiveSkillLimited.LimitedTypes.PER_ROUND:
                            LimitedText.text = UtilityClass.GetLocalizedStringTextWithVariables(PerRoundTextKey, PerRoundText, new List<VariableReplacer>() { amountReplacer });
                            break;
                        case ActiveSkillLimited.LimitedTypes.PER_QUEST:
                            LimitedText.text = UtilityClass.GetLocalizedStringTextWithVariables(PerQuestTextKey, PerQuestText, new List<VariableReplacer>() { amountReplacer });
                            break;
                    }

                }
                else
                {
                    // Skills without limited uses show the localized text for false.
                    LimitedText.text = TextManager.GetTextForBoolean(false);
                }

                if (activeSkill.CritChance > 0)
                {
                    CritText.text = activeSkill.CritChance.ToString();
                }
                else
                {
                    CritText.text = "-";
                }

                // Exact type check; an ultimate skill shows its BP cost in the MP line.
                if (skill.GetType() == typeof(UltimateSkill))
                {
                    UltimateSkill ultimateSkill = skill as UltimateSkill;
                    MPCostText.gameObject.SetActive(true);
                    MPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(MPCostGameTextKey, MPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", ultimateSkill.GetBPCost(baseCharacter).ToString()) });

                }
                else
                {
                    MPCostText.gameObject.SetActive(false);
                }
            }


        }
        else
        {
            // Passive skills hide all active-skill stat rows.
            foreach (var activeLine in ActiveSkillGroups)
            {
                activeLine.SetActive(false);
            }
        }

        //SKill requirements done by this point

        RequirementsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(RequirementsText, 260, RequirementsText.text);
        // Text boxes are resized to their preferred size at width 260 before the children are
        // measured, so the stacking below uses the new heights.
        Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(Description, 260, Description.text);

        if (TagRestrictionText.gameObject.activeSelf)
        {
            // Resized only while visible; a hidden tag restriction text keeps its old size.
            TagRestrictionText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(TagRestrictionText, 260, TagRestrictionText.text);
        }

        // Layout state: offset is the next child's top y, ySizeDelta is the running height
        // starting at 1, and minWidth starts at a floor of 200 and is capped at maxWidth.
        float offset = -1;
        float ySizeDelta = 1;
        float maxWidth = 264f;
        float minWidth = 200;

        // Children[0] is made 15 wider than the requirements text, Children[2] takes the tag
        // text's width, and the two label groups take the widths of their label texts.
        Children[0].sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(RequirementsText, 260, RequirementsText.text).x + 15f, Children[0].sizeDelta.y);
        Children[2].sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(SkillTagsText, 260, SkillTagsText.text).x, Children[2].sizeDelta.y);
        SkillRequirementsLabel.sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(RequirementsLabelText, 260, RequirementsLabelText.text).x, SkillRequirementsLabel.sizeDelta.y);
        DescriptionLabelGroup.sizeDelta = new Vector2(UtilityClass.GetPrefferedValuesGivenWidth(DescriptionLabelText, 260, DescriptionLabelText.text).x, DescriptionLabelGroup.sizeDelta.y);

        // Active children are stacked downwards. Heights 30, 50 and 20 put them at y = -1, -31 and
        // -81, and ySizeDelta ends at 101. Hidden children take no space.
        foreach (RectTransform child in Children)
        {
            if (child.gameObject.activeSelf)
            {
                // Tracks the widest active child, never going below the starting 200.
                if (child.sizeDelta.x > minWidth)
                {
                    minWidth = child.sizeDelta.x;
                }
                child.anchoredPosition = new Vector2(0, offset);
                ySizeDelta += child.sizeDelta.y;
                offset -= child.sizeDelta.y;
            }
        }

        // Widest children of 150 and 240 give 240; a child of 300 is capped to 264.
        if (minWidth > maxWidth)
        {
            minWidth = maxWidth;
        }
        foreach (RectTransform child in Children)
        {
            if (child.gameObject.activeSelf)
            {
                // Every active child gets the same width, so the panels line up.
                child.sizeDelta = new Vector2(minWidth, child.sizeDelta.y);
            }
        }

        // The root is 4 wider than the children and 1 taller than the stack: 240 wide and 101 tall
        // gives 244 by 102.
        RectTransform.sizeDelta = new Vector2(minWidth + 4, ySizeDelta + 1);

        // The prompt is refreshed after layout, once the new skill and panel size are in place.
        BoundSkillDetailPrompt.UpdateUI();
    }

    /// <summary>
    /// Tags, description, range, preview and costs use the battle character, while SetSkillBase and
    /// the stored BaseCharacter use its base character.
    /// </summary>
    public void SetSkill(BaseSkill skill, BattleCharacter battleCharacter, TextManager textManager, bool showRequirements, bool showIcon, bool battleContext)
    {
        TextManager = textManager;
        // Stored for ShowBoundSkills, which passes it on as the character for the choice list.
        BaseCharacter = battleCharacter.GetBaseCharacter();
        Description.text = skill.getDescription(battleCharacter, false, textManager);

        if (skill.GetSkillTags(battleCharacter).Count > 0)
        {
            SkillTagGroup.gameObject.SetActive(true);
            SkillTagsText.text = "";
            foreach (var skillType in skill.GetSkillTags(battleCharacter))
            {
                if (SkillTagsText.text != "")
                {
                    SkillTagsText.text += UtilityClass.GetEnumerationSeperator();
                }
                SkillTagsText.text += TextManager.GetSkillKeywordText(skillType);
            }
        }
        else
        {
            SkillTagGroup.SetActive(false);
        }

        SetSkillBase(skill, battleCharacter.GetBaseCharacter(), null, showRequirements, showIcon, battleContext);

        if (!skill.IsPassive())
        {
            ActiveSkill activeSkill = skill as ActiveSkill;
            if (activeSkill.GetType() != typeof(ActiveSkillMultipleChoice))
            {
                // Replaces the rotatable flag that SetSkillBase set from the base character with
                // the battle character's value.
                CanBeRoatedText.gameObject.SetActive(activeSkill.IsRotatable(battleCharacter));
                SetTargetPreview(activeSkill, battleCharacter);

                SkillRangeText.text = activeSkill.GetRange(battleCharacter).ToString();
                if (battleCharacter != null && activeSkill.GetTargetRangeType(battleCharacter.GetBaseCharacter()) == ActiveSkill.TargetRangeTypes.RANGED)
                {
                    SimplePassiveSkill simplePassiveSkill = battleCharacter.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.MELEE_ARCHER);
                    if (simplePassiveSkill != null)
                    {
                        // This path wraps the passive's name in localized parentheses, where the
                        // character overload uses literal ones.
                        SkillRangeText.text += UtilityClass.GetLocalizedLeftParenthese() + simplePassiveSkill.GetName() + UtilityClass.GetLocalizedRightParenthese();
                    }
                }

                if (activeSkill.GetManaCost(battleCharacter) > 0)
                {
                    SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", activeSkill.GetManaCost(battleCharacter).ToString()) });
                }
                else
                {
                    SPCostText.text = UtilityClass.GetLocalizedStringTextWithVariables(SPCostGameTextKey, SPCostGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", "-") });
                }

                // Same icon rule as the other overloads: a cost of 2 shows icons 0 and 1.
                int actionPointCost = activeSkill.GetActionCost(battleCharacter);
                for (int i = 0; i < APCostIcons.Count; i++)
                {
                    if (i < actionPointCost)
                    {
                        APCostIcons[i].SetActive(true);
                    }
                    else
                    {
                        APCostIcons[i].SetActive(false);
                    }
                }
            }
        }
    }
}
