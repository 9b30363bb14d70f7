/*
 * Status effect that carries a list of extra effects with required skill keywords and builds the
 * tooltip text listing both. Its ApplyEffect and OnRemove do nothing; other code reaches the
 * stored effects through GetAdditionalEffects. Saving writes only the base status data plus ID.
 * Loading rebuilds BaseEffects, RequiredSkillTags and OnSelf by looking that ID up in the
 * database, so the database must still hold a matching asset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "AddSkillEffectsEffect", menuName = "Effects/AddSkillEffectsEffect")]
public class AddSkillEffectsEffect : StatusEffect
{
    /// <summary>
    /// Keywords shown in the description's #SKILLTAGS. On load they are replaced by a copy of the
    /// matching database asset's list.
    /// </summary>
    public List<BaseSkill.SkillKeywords> RequiredSkillTags = new List<BaseSkill.SkillKeywords>();

    [ScriptableObjectId]
    public string ID;

    public LocalizedString PopupTextKey;

    public GameText.GameTextStruct PopupText;

    /// <summary>
    /// Effects returned by GetAdditionalEffects. They are not written to save data; on load they
    /// are copied from the database asset with the same ID.
    /// </summary>
    [SerializeField]
    private List<BaseEffect> BaseEffects;

    public bool OnSelf;

    public override void ApplyEffect(BattleCharacter battleCharacter)
	{
	}

	public override void ApplyEffect(Character character)
	{
	}

	public override StatusEffect.EffectReductionTypes GetEffectReductionType()
	{
		return StatusEffect.EffectReductionTypes.END_OF_TURN;
	}

	public override string GetSimpleTooltipDescription(TextManager textManager)
	{
		return textManager.GetSimpleStatusEffectTooltipDescription(this);
	}

    public override string getStatusDescription(BaseCharacter baseCharacter, BattleCharacter battleCharacter, TextManager textManager)
    {
        string skillTagsText = "";
        // Keywords are joined with the localized enumeration separator, and the whole group is
        // wrapped in localized parentheses. With no keywords #SKILLTAGS is empty and no
        // parentheses appear.
        if (RequiredSkillTags.Count > 0)
        {
            using (List<BaseSkill.SkillKeywords>.Enumerator tagEnumerator = RequiredSkillTags.GetEnumerator())
            {
                while (tagEnumerator.MoveNext())
                {
                    BaseSkill.SkillKeywords skillKeywords = tagEnumerator.Current;
                    if (skillTagsText != "")
                    {
                        skillTagsText += UtilityClass.GetEnumerationSeperator();
                    }
                    skillTagsText += textManager.GetSkillKeywordText(skillKeywords);
                }
            }
        }
        if (skillTagsText != "")
        {
            skillTagsText = UtilityClass.GetLocalizedLeftParenthese() + skillTagsText + UtilityClass.GetLocalizedRightParenthese();
        }
        string effectsText = "";
        using (List<BaseEffect>.Enumerator effectEnumerator = GetAdditionalEffects().GetEnumerator())
        {
            while (effectEnumerator.MoveNext())
            {
                BaseEffect baseEffect = effectEnumerator.Current;
                if (effectsText != "")
                {
                    effectsText += "\n";
                }
                // Each effect description uses the battle character if present, then the base
                // character, then the global BasicCharacter. The tooltip can therefore be built
                // with no character at all.
                if (battleCharacter != null)
                {
                    effectsText += baseEffect.GetEffectDescription(battleCharacter, false, textManager, null);
                }
                else if (baseCharacter != null)
                {
                    effectsText += baseEffect.GetEffectDescription(baseCharacter, false, textManager, null);
                }
                else
                {
                    effectsText += baseEffect.GetEffectDescription(GlobalVariableTable.GetInstance().BasicCharacter, false, textManager, null);
                }
            }
        }
        string durationText = GetDurationText(textManager);
        // The space is added only when duration text exists, so an empty duration leaves no stray
        // space in the sentence.
        if (durationText != "")
        {
            durationText = " " + durationText;
        }
        // Effect descriptions are not substituted into the localized sentence; they follow it on a
        // new line in orange.
        return UtilityClass.GetLocalizedStringTextWithVariables(textManager.AddSkillEffectsTextKey, new List<VariableReplacer>
        {
            new VariableReplacer("#SKILLTAGS", skillTagsText),
            new VariableReplacer("#DURATION", durationText)
        }) + "\n<color=orange>" + effectsText + "</color>";
    }


	public override StatusEffect.StatusEffectTypes GetStatusEffectType()
	{
		return StatusEffect.StatusEffectTypes.ADD_EFFECTS_TO_SKILL;
	}

	public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
	{
		AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect saveDataAddSkillEffectsEffect = saveDataType as AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect;
		this.LoadSaveDataAddSkillEffect(saveDataAddSkillEffectsEffect, globalDatabase);
	}

	public void LoadSaveDataAddSkillEffect(AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect saveDataAddSkillEffectsEffect, Database database)
	{
		base.LoadSaveStatusEffectData(saveDataAddSkillEffectsEffect, database);
		this.ID = saveDataAddSkillEffectsEffect.ID;
		// If no asset matches the saved ID, the lists and OnSelf keep whatever the freshly created
		// instance holds.
		AddSkillEffectsEffect addSkillEffectsEffect = database.GetAddSkillEffectsEffect(saveDataAddSkillEffectsEffect.ID);
		if (addSkillEffectsEffect != null)
		{
			// New lists are built so the loaded instance does not share list objects with the
			// database asset.
			this.BaseEffects = new List<BaseEffect>();
			this.BaseEffects.AddRange(addSkillEffectsEffect.BaseEffects);
			this.RequiredSkillTags = new List<BaseSkill.SkillKeywords>();
			this.RequiredSkillTags.AddRange(addSkillEffectsEffect.RequiredSkillTags);
			this.OnSelf = addSkillEffectsEffect.OnSelf;
		}
	}

	private void OnValidate()
	{
		// Editor check: popup text without a localization key is logged as an error on this asset.
		if (!string.IsNullOrEmpty(this.PopupText.Text) && this.PopupTextKey.IsEmpty)
		{
			Debug.LogError(base.name + ":Missing Key", this);
		}
	}

	public override void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
	{
		AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect saveDataAddSkillEffectsEffect = saveDataType as AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect;
		base.LoadSaveStatusEffectReferences(saveDataAddSkillEffectsEffect, globalDatabase);
	}

	public override void OnRemove(BattleCharacter battleCharacter)
	{
	}

	public override SaveDataType SaveData()
	{
		AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect saveDataAddSkillEffectsEffect = new AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect();
		return this.SaveAddSkillEffectsEffectData(saveDataAddSkillEffectsEffect);
	}

	public SaveDataType SaveAddSkillEffectsEffectData(AddSkillEffectsEffect.SaveDataAddSkillEffectsEffect saveDataAddSkillEffectsEffect)
	{
		saveDataAddSkillEffectsEffect.ID = this.ID;
		return base.SaveStatusEffectData(saveDataAddSkillEffectsEffect);
	}

	/// <summary>
	/// Virtual, so a subclass can supply effects other than the serialized BaseEffects list.
	/// </summary>
	public virtual List<BaseEffect> GetAdditionalEffects()
	{
		return this.BaseEffects;
	}

	public override bool IsNegative()
	{
		return false;
	}

	[Serializable]
	public class SaveDataAddSkillEffectsEffect : StatusEffect.SaveDataStatusEffect
	{
		public string ID;

		public override ISavable GetLoadedData(Database globalDatabase)
		{
			// Creates the instance by class name and fills it through LoadData, which performs the
			// database lookup by ID.
			AddSkillEffectsEffect addSkillEffectsEffect = ScriptableObject.CreateInstance("AddSkillEffectsEffect") as AddSkillEffectsEffect;
			addSkillEffectsEffect.LoadData(this, globalDatabase);
			return addSkillEffectsEffect;
		}
	}
}
