/*
 * A container skill that holds a list of child active skills (its choices) and acts for them as a
 * group. GetNewInstance and LoadData give each child its own copy whose parent is this container;
 * stance children use that parent link to find their siblings. Unless SkillCollection is set,
 * using the container puts every choice on its cooldown and charges mana for heroes.
 * DecreaseCooldown and InstantiateItemPool are passed on to every child. Saving stores each
 * child's own save data, and loading rebuilds the choices in the database entry's order, matching
 * saves by ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "ActiveSkillMultipleChoice", menuName = "SkillSystem/ActiveSkillMultipleChoice")]
public class ActiveSkillMultipleChoice : ActiveSkill
{
    public List<ActiveSkill> SkillChoices = new List<ActiveSkill>();

    public bool SkillCollection = false;

    public int MaxSkillStances = 0;

    public override System.Collections.Generic.List<BaseSkill.SkillKeywords> GetBaseTags(BaseCharacter baseCharacter)
    {
        // Returns no type keyword, so GetSkillTags(BaseCharacter) yields only the authored Tags
        // for the container.
        return new List<BaseSkill.SkillKeywords>();
    }

    /// <summary>
    /// The stance limit is at least 1 even when MaxSkillStances is 0 or negative. Each
    /// ENCHANT_BLADE_MASTERY passive adds its Magnitude once if it lists activeSkill's ID. Example:
    /// MaxSkillStances 0 becomes 1, and one matching passive of 1 makes it 2. baseCharacter is
    /// dereferenced without a check.
    /// </summary>
    public int GetMaxSkillStances(BaseCharacter baseCharacter, ActiveSkill activeSkill)
    {
        int baseResult = MaxSkillStances;

        if(baseResult <= 0)
        {
            baseResult = 1;
        }

        foreach(SimplePassiveSkill maxStanceBoosts in baseCharacter.GetSimplePassiveSkills(SimplePassiveSkill.SimplePassiveTypes.ENCHANT_BLADE_MASTERY))
        {
            foreach (BaseSkill skill in maxStanceBoosts.RelatedSkills.Value)
            {
                if (activeSkill.ID == skill.ID)
                {
                    baseResult += maxStanceBoosts.Magnitude;
                    break;
                }
            }
        }

        return baseResult;
    }

	public override BaseScriptableObject GetNewInstance()
	{
        ActiveSkillMultipleChoice newActiveSkillMultipleChoice = base.GetNewInstance() as ActiveSkillMultipleChoice;

        // The cloned list still holds the source's child objects. Clearing it and cloning each
        // child gives this instance its own cooldowns and stance state.
        newActiveSkillMultipleChoice.SkillChoices.Clear();

        foreach (ActiveSkill activeSkill in SkillChoices)
        {
            ActiveSkill newActiveSkill = activeSkill.GetNewInstance() as ActiveSkill;

            newActiveSkill.SetParentSkill(newActiveSkillMultipleChoice);

            newActiveSkillMultipleChoice.SkillChoices.Add(newActiveSkill);
        }

        return newActiveSkillMultipleChoice;
	}

    public override void OnUse(BattleCharacter battleCharacter)
    {
        if (!SkillCollection)
        {
            // Cooldowns go on the children, not on the container, and base.OnUse is not called.
            foreach (ActiveSkill activeSkill in SkillChoices)
            {
                activeSkill.RunningCoolDown = activeSkill.GetCooldown(battleCharacter);
            }

            if (battleCharacter.IsCharacterHero())
            {
                Character c = battleCharacter.GetBaseCharacter() as Character;

                int manaCost = GetManaCost(battleCharacter);

                // If the hero has too little mana but has HEALTH_AS_MANA, the remaining mana is
                // drained and the shortfall is dealt as damage. Example: cost 10 with 4 mana gives
                // mana 0 and 6 damage. Without that passive, nothing is charged in this branch.
                if (c.GetCurrentMana() >= manaCost)
                {
                    battleCharacter.ReduceMana(manaCost);
                }
                else
                {
                    if (c.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.HEALTH_AS_MANA))
                    {
                        int damage = manaCost - c.GetCurrentMana();
                        battleCharacter.ReduceMana(c.GetCurrentMana());
                        c.DamageCharacter(damage);
                    }
                }
            }

            OnUseCheckTags(battleCharacter);
        }
    }

	public override string getDescription(BaseCharacter baseCharacter, bool potion, TextManager textManager)
	{
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);
    }

    public override string getDescription(BattleCharacter battleCharacter, bool potion, TextManager textManager)
    {
        return UtilityClass.GetLocalizedStringTextWithVariables(DescriptionLocalizedKey, Description);
    }

    public override void DecreaseCooldown()
    {
        // This tick is what counts down the child cooldowns set in OnUse.
        base.DecreaseCooldown();

        foreach (ActiveSkill activeSkill in SkillChoices)
        {
           activeSkill.DecreaseCooldown();
        }
    }

    [System.Serializable]
    public class SaveDataActiveSkillMultipleChoice : SaveDataActiveSkill
    {

        public List<SaveDataActiveSkill> Skillchoices = new List<SaveDataActiveSkill>();

        public bool SkillCollection = false;

        public SaveDataActiveSkillMultipleChoice()
        {

        }

		public override ISavable GetLoadedData(Database globalDatabase)
		{
            ActiveSkillMultipleChoice loadedData = ScriptableObject.CreateInstance("ActiveSkillMultipleChoice") as ActiveSkillMultipleChoice;

            loadedData.LoadData(this, globalDatabase);

            return loadedData;
        }
	}

    public override SaveDataType SaveData()
    {
        SaveDataActiveSkillMultipleChoice save = new SaveDataActiveSkillMultipleChoice();

        SaveActiveSkillData(save);

        foreach (ActiveSkill skillChoice in SkillChoices)
        {
            save.Skillchoices.Add(skillChoice.SaveData() as SaveDataActiveSkill);
        }

        save.SkillCollection = SkillCollection;


        return save;
    }

    /// <summary>
    /// Configuration and the set of choices come from the database entry, not from the save. A
    /// saved child whose ID is no longer in the entry is dropped, and a choice with no save starts
    /// as a fresh copy. Choices are appended, so this expects an empty list, as the fresh instance
    /// made in GetLoadedData has.
    /// </summary>
    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataActiveSkillMultipleChoice save = saveDataType as SaveDataActiveSkillMultipleChoice;

        LoadSaveActiveSkillData(save, globalDatabase);

        BaseSkill baseSkill = globalDatabase.GetSkill(ID);

        if (baseSkill != null)
        {
            ActiveSkillMultipleChoice activeSkillMultipleChoice = baseSkill as ActiveSkillMultipleChoice;

            SkillCollection = activeSkillMultipleChoice.SkillCollection;

            MaxSkillStances = activeSkillMultipleChoice.MaxSkillStances;

            foreach (ActiveSkill activeSkill in activeSkillMultipleChoice.SkillChoices)
            {
                SaveDataActiveSkill activeSkillSave = save.Skillchoices.FirstOrDefault(skill => skill.ID == activeSkill.ID);

                if (activeSkillSave != null)
                {
                    // Restored choices get this skill as their parent, as in
                    // GetNewInstance.
                    ActiveSkill restoredSkill = activeSkillSave.GetLoadedData(globalDatabase) as ActiveSkill;
                    restoredSkill.SetParentSkill(this);
                    SkillChoices.Add(restoredSkill);
                }
                else
                {
                    ActiveSkill newActiveSkill = activeSkill.GetNewInstance() as ActiveSkill;
                    newActiveSkill.SetParentSkill(this);
                    SkillChoices.Add(newActiveSkill);
                }
            }
        }
    }

	public override void InstantiateItemPool(Transform transform)
	{
        // Each child builds its own pool under the same transform.
        base.InstantiateItemPool(transform);

        foreach (ActiveSkill activeSkill in SkillChoices)
        {
            activeSkill.InstantiateItemPool(transform);
        }
	}
}
