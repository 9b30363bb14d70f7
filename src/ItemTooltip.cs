/*
 * Fills an item tooltip panel from a BaseItem and lays it out. SetItem first hides every optional
 * group. It then shows equipment bonuses and bound skill lines, description, rarity colour, value,
 * consumable targeting details with a 15 by 15 preview grid, and requirements. Finally it stacks
 * the active Children vertically and sizes the panel to fit them. Update only acts on the instance
 * registered as the shared ToolTip's ItemTooltip: holding the right mouse button fills a small
 * loading bar over 0.75 seconds, then ShowBoundSkills opens the bound skills window using the
 * item, character and text manager stored by SetItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static BattleManagerV2;

public class ItemTooltip: MonoBehaviour
{
    public RectTransform RectTransform;
    public List<RectTransform> Children;

    public GameObject ConsumableInformationGroup;

    public TMPro.TextMeshProUGUI RangeTypeText;
    public TMPro.TextMeshProUGUI RangeText;
    public TMPro.TextMeshProUGUI CanBeRotatedText;
    public TMPro.TextMeshProUGUI NeedClearSightText;
    public TMPro.TextMeshProUGUI TargetRangeText;
    public TMPro.TextMeshProUGUI TargetTypeText;
    public TMPro.TextMeshProUGUI SelectionTypeText;
    public List<Image> PreviewTiles;
    public Color RangeColor;
    public Color TargetColor;
    public Color BaseColor;
    public Color UserColor;

    public GameObject RequirementsLabel;
    public GameObject RequirementsGroup;
    public TMPro.TextMeshProUGUI RequirementsText;
    public TMPro.TextMeshProUGUI Name;
    public TMPro.TextMeshProUGUI ItemTypeText;
    public GameObject EquipmentInfoGroup;
    public TMPro.TextMeshProUGUI EquipmentBonusText;
    /// <summary>
    /// Copy of the current equipment's bound skills, cleared on each SetItem; SkillLineUIs and
    /// CanShowBoundSkills are derived from it.
    /// </summary>
    private List<BaseSkill> EquipmentSkills = new List<BaseSkill>();
    public GameObject EffectsGroup;
    public TMPro.TextMeshProUGUI EffectsText;
    public TMPro.TextMeshProUGUI Description;
    public TMPro.TextMeshProUGUI Rarity;
    public TMPro.TextMeshProUGUI ValueText;
    public ToolTip ToolTip;
    public GameObject SkillsLabel;
    public GameObject SkillsGroup;
    public List<SkillLineUI> SkillLineUIs;
    public Image RarityBackground;
    public Color CommonColor;
    public Color UncommonColor;
    public Color RareColor;
    public Color EpicColor;
    public Color LegendaryColor;
    public Color DivineColor;
    /// <summary>
    /// True only when the last item set had bound skills and this is the ToolTip's own ItemTooltip;
    /// Update checks it before starting the loading bar.
    /// </summary>
    private bool CanShowBoundSkills = false;

    private TextManager TextManager;
    private BaseItem BaseItem;
    private BaseCharacter BaseCharacter;
    /// <summary>
    /// Seconds the right mouse button has been held, reset to zero when the loading bar first
    /// appears.
    /// </summary>
    private float Timer;

    /// <summary>
    /// Uses a minimum width of 200; consumables override it with 250.
    /// </summary>
    public void SetItem(BaseItem item, Character characterContext, TextManager textManager)
    {
        this.SetItem(item, characterContext, textManager, 200);
    }

    public bool BoundSkillsShowable()
    {
        return CanShowBoundSkills;
    }

    /// <summary>
    /// Hides the loading bar and hands a new list of the equipment's bound skills, with the stored
    /// character and text manager, to the ToolTip. It casts the stored item to BaseEquipment, so it
    /// relies on the equipment check made in Update.
    /// </summary>
    public void ShowBoundSkills()
    {
        ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);
        BaseEquipment equipment = this.BaseItem as BaseEquipment;
        List<BaseSkill> boundSkills = new List<BaseSkill>();
        foreach (BaseSkill boundSkill in equipment.EquipmentSkills)
        {
            boundSkills.Add(boundSkill);
        }
        ToolTip.ShowBoundSkills(boundSkills, BaseCharacter, TextManager);
    }

    void Update()
    {
        if (this.ToolTip.ItemTooltip == this)
        {
            // Requires bound skills to be available, the window not yet open, and the right button
            // held. Otherwise any visible loading bar is hidden.
            if (CanShowBoundSkills && !ToolTip.BoundSkillsWindow.activeSelf
               && Input.GetMouseButton(1))
            {
                if (this.BaseItem != null &&
                    this.BaseItem.IsEquipment())
                {
                    // The bar follows the mouse on every frame it is shown.
                    ToolTip.SmallLoadingBar.transform.parent.position = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);
                    if (!ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
                    {
                        // The first held frame only shows the bar at zero; time accumulates from
                        // the next frame on.
                        Timer = 0;
                        ToolTip.SmallLoadingBar.fillAmount = 0;
                        ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(true);
                    }
                    else
                    {
                        Timer += Time.deltaTime;
                        // Fill is elapsed time over 0.75 seconds; for example, 0.375 s held gives
                        // 0.5, and at 1 the skills open. Because ShowBoundSkills hides the bar, a
                        // later held frame with the window still closed starts again from zero.
                        ToolTip.SmallLoadingBar.fillAmount = Timer / 0.75f;
                        if (ToolTip.SmallLoadingBar.fillAmount >= 1)
                        {
                            this.ShowBoundSkills();
                        }
                    }
                }
            }
            else
            {
                if (this.ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
                {
                    this.ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Hides a loading bar left visible when this tooltip is disabled, but only if this instance is
    /// the ToolTip's ItemTooltip.
    /// </summary>
    private void OnDisable()
    {
        if (this.ToolTip.ItemTooltip == this)
        {
            if (ToolTip.SmallLoadingBar.transform.parent.gameObject.activeSelf)
            {
                this.ToolTip.SmallLoadingBar.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Every optional group is hidden first so nothing from a previous item stays visible; later
    /// steps switch on only what applies.
    /// </summary>
    public void SetItem(BaseItem item, Character characterContext, TextManager textManager, float smallestWidth)
    {
        this.CanShowBoundSkills = false;
        this.BaseItem = item;
        this.BaseCharacter = characterContext;
        this.TextManager = textManager;
        this.EquipmentSkills.Clear();
        this.Name.text = item.GetName(textManager, null);
        this.ItemTypeText.text = textManager.GetItemTypeDescription(item);
        this.RequirementsGroup.SetActive(false);
        this.RequirementsLabel.SetActive(false);
        this.SkillsLabel.SetActive(false);
        this.SkillsGroup.SetActive(false);
        this.EffectsText.gameObject.SetActive(false);
        this.EffectsGroup.SetActive(false);

        float widthOfTooltip = smallestWidth;


        // IsSubclassOf is false for the type itself, so an item whose runtime type is exactly
        // BaseEquipment goes to the else branch.
        if (item.GetType().IsSubclassOf(typeof(BaseEquipment)))
        {
            BaseEquipment equipment = item as BaseEquipment;
            this.EquipmentSkills.AddRange(equipment.EquipmentSkills);

            this.EquipmentInfoGroup.SetActive(true);
            this.EquipmentBonusText.gameObject.SetActive(true);
            this.EquipmentBonusText.text = textManager.GetItemEffectsDescription(item);
            // The bonus text is measured at a fixed width of 250, regardless of widthOfTooltip.
            this.EquipmentBonusText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.EquipmentBonusText, 250, this.EquipmentBonusText.text);
            CanShowBoundSkills = this.EquipmentSkills.Count > 0 && this.ToolTip.ItemTooltip == this;
            if (equipment.EquipmentSkills.Count > 0)
            {
                for (int i = 0; i < this.SkillLineUIs.Count; i++)
                {
                    if (i < this.EquipmentSkills.Count)
                    {
                        this.SkillLineUIs[i].SetSkill(this.EquipmentSkills[i], null, textManager);
                        this.SkillLineUIs[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        this.SkillLineUIs[i].gameObject.SetActive(false);
                    }
                }
                this.SkillsLabel.SetActive(true);
                this.SkillsGroup.SetActive(true);
            }
        }
        else
        {
            this.EquipmentBonusText.gameObject.SetActive(false);
            this.EquipmentInfoGroup.SetActive(false);
        }

        this.Description.text = item.getDescription(textManager, null);
        this.Rarity.text = textManager.GetTierDescription(item.Tier, false);
        // A tier not listed here keeps the background colour of the previous item.
        switch (item.Tier)
        {
            case UtilityClass.Tiers.COMMON:
                this.RarityBackground.color = CommonColor;
                break;
            case UtilityClass.Tiers.UNCOMMON:
                this.RarityBackground.color = UncommonColor;
                break;
            case UtilityClass.Tiers.RARE:
                this.RarityBackground.color = RareColor;
                break;
            case UtilityClass.Tiers.EPIC:
                this.RarityBackground.color = EpicColor;
                break;
            case UtilityClass.Tiers.LEGENDARY:
                this.RarityBackground.color = LegendaryColor;
                break;
            case UtilityClass.Tiers.DIVINE:
                this.RarityBackground.color = DivineColor;
                break;
        }
        this.ValueText.text = item.Value.ToString();

        this.ConsumableInformationGroup.SetActive(false);
        ObjectRequirements requirement = item.Requirement;
        // Only the CONSUMABLE type shows this section; CONSUMABLE_QUESTMAP_EFFECT items do not.
        // The width grows to 250 before the effects and the description are measured.
        if (item.GetItemType() == BaseItem.ItemTypes.CONSUMABLE)
        {
            widthOfTooltip = 250;
            Consumable consumable = item as Consumable;
            BattleManagerV2.TargetInformations targetInformations = consumable.GetTargetInformations();
            this.RangeText.text = targetInformations.Range.ToString();
            this.SelectionTypeText.text = textManager.GetTargetTypeDescription(targetInformations.SelectionType);
            this.RangeTypeText.text = textManager.GetTargetRangeDescription(consumable.GetRangeType());
            this.CanBeRotatedText.text = textManager.GetTextForBoolean(targetInformations.CanBeRotated);
            this.TargetTypeText.text = textManager.GetTargetTypeDescription(targetInformations.TargetType);
            this.NeedClearSightText.text = textManager.GetTextForBoolean(targetInformations.CanBeObstructed);

            // Effects are joined with newlines and no trailing newline; a consumable with no
            // effects gives an empty string.
            string effectsText = "";
            foreach (BaseEffect effect in consumable.Effects)
            {
                if (effectsText != "")
                {
                    effectsText += "\n";
                }
                effectsText += effect.GetEffectDescription(characterContext, true, textManager, null);
            }
            this.EffectsText.text = effectsText;
            this.EffectsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.EffectsText, widthOfTooltip, this.EffectsText.text);
            this.EffectsText.gameObject.SetActive(true);
            this.EffectsGroup.SetActive(true);
            this.SetTargetPreview(consumable.GetTargetInformations());
            this.ConsumableInformationGroup.SetActive(true);
        }

        // Measured after the consumable branch so it uses the final width.
        this.Description.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.Description, widthOfTooltip, this.Description.text);


        if (requirement != null)
        {
            this.RequirementsLabel.SetActive(true);
            this.RequirementsGroup.SetActive(true);
            this.RequirementsText.text = this.GetRequirementsText(requirement, characterContext, textManager);
            this.RequirementsText.rectTransform.sizeDelta = UtilityClass.GetPrefferedValuesGivenWidth(this.Description, widthOfTooltip, this.RequirementsText.text);
        }

        // Active children are stacked top down in list order, starting 2 units below the top. Each
        // is placed at the running height and then widened to the tooltip width. For example,
        // heights 20 and 30 give positions -2 and -22 and a panel of widthOfTooltip + 4 by 54.
        // Heights are read before widening and are not remeasured.
        float currentHighI = 2f;
        foreach (RectTransform child in this.Children)
        {
            if (child.gameObject.activeSelf)
            {
                child.anchoredPosition = new Vector2(0, -currentHighI);
                currentHighI += child.sizeDelta.y;
                child.sizeDelta = new Vector2(widthOfTooltip, child.sizeDelta.y);
            }
        }
        this.RectTransform.sizeDelta = new Vector2(widthOfTooltip + 4, currentHighI + 2);
    }

    /// <summary>
    /// Joins each requirement description with UtilityClass's enumeration separator; an empty
    /// requirement list yields an empty string.
    /// </summary>
    public string GetRequirementsText(ObjectRequirements objectRequirements, Character characterContext, TextManager textManager)
    {
        string requirementText = "";
        foreach (SingleRequirement singleRequirement in objectRequirements.Requirements)
        {
            if (requirementText != "")
            {
                requirementText += UtilityClass.GetEnumerationSeperator();
            }
            requirementText += textManager.GetRequirementDescription(singleRequirement, characterContext);
        }
        return requirementText;
    }

    /// <summary>
    /// Paints PreviewTiles as a 15 by 15 grid with the user at the centre cell (7,7). Colours are
    /// applied in the order base, range, target, user, and each pass overwrites the one before, so
    /// the user's own cell ends in UserColor even when it is also in range or targeted. GetImage
    /// skips locations outside the list.
    /// </summary>
    public void SetTargetPreview(TargetInformations targetInformation)
    {
        foreach (Image image in this.PreviewTiles)
        {
            image.color = this.BaseColor;
        }
        Vector2Int userLocation = new Vector2Int(7, 7);
        List<Vector2Int> rangeLocations = new List<Vector2Int>();
        // Range cells form a diamond of Manhattan distance at most Range; for example, Range 2
        // gives 13 cells, including the user's.
        for (int x = -targetInformation.Range; x <= targetInformation.Range; x++)
        {
            for (int y = -targetInformation.Range; y <= targetInformation.Range; y++)
            {
                if (Mathf.Abs(x) + Mathf.Abs(y) <= targetInformation.Range)
                {
                    rangeLocations.Add(userLocation + new Vector2Int(x, y));
                }
            }
        }

        List<Vector2Int> targetLocations = new List<Vector2Int>();
        // The main target sits Range cells along +y from the user, and RelatedTargets are offsets
        // from it. With Range 0 the target is the user's cell and ends in UserColor.
        Vector2Int targetLocationInView = userLocation + Vector2Int.up * targetInformation.Range;
        targetLocations.Add(targetLocationInView);
        foreach (Vector2Int relativeLocation in targetInformation.RelatedTargets)
        {
            targetLocations.Add(targetLocationInView + relativeLocation);
        }

        foreach (Vector2Int rangeLocation in rangeLocations)
        {
            Image image = this.GetImage(rangeLocation);
            if (image != null)
            {
                image.color = this.RangeColor;
            }
        }

        foreach (Vector2Int rangeLocation in targetLocations)
        {
            Image image = this.GetImage(rangeLocation);
            if (image != null)
            {
                image.color = this.TargetColor;
            }
        }

        Image userImage = this.GetImage(userLocation);
        if (userImage != null)
        {
            userImage.color = this.UserColor;
        }
    }

    /// <summary>
    /// Row-major index x + y*15; e.g. (7,7) gives 112. Only the index range is checked, and
    /// out-of-grid x wraps to a neighbouring row.
    /// </summary>
    private Image GetImage(Vector2Int location)
    {
        int index = location.x + location.y * 15;
        if (index >= 0 && index < this.PreviewTiles.Count)
        {
            return this.PreviewTiles[index];
        }
        return null;
    }
}
