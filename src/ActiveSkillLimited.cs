/*
 * An active skill with a limited pool of charges. GetCharges gives the maximum as the base Charges
 * plus the Magnitude of every ADDITIONAL_CHARGES passive that names this skill by ID. Each use
 * spends one charge, and the skill cannot be used once none are left. Nothing in this class
 * refills the pool by itself, so callers must call InitCharges or SetCurrentCharges at the point
 * that LimitedType describes. Saving stores only the remaining charges; loading takes Charges and
 * LimitedType back from the database entry with the same ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New Skill", menuName = "SkillSystem/ActiveSkillLimited")]
public class ActiveSkillLimited : ActiveSkill
{

    [SerializeField]
    protected int Charges = 0;

    [SerializeField]
    protected int CurrentCharges = 0;

    //How does this skill recharge? Either per encounter, rest, round or quest
    public enum LimitedTypes
    {
        PER_ENCOUNTER,PER_REST,PER_ROUND,PER_QUEST
    }

    public LimitedTypes LimitedType = LimitedTypes.PER_ENCOUNTER;

    /// <summary>
    /// Refills the pool to the full count from GetCharges, so passives gained since the last refill
    /// are counted.
    /// </summary>
    public void InitCharges(BaseCharacter baseCharacter)
    {
        CurrentCharges = GetCharges(baseCharacter);
    }

    public int GetCharges(BaseCharacter baseCharacter)
    {
        int baseCharges = Charges;

        if (baseCharacter != null)
        {
            List<SimplePassiveSkill> chargeModifiers = baseCharacter.GetSimplePassiveSkills(SimplePassiveSkill.SimplePassiveTypes.ADDITIONAL_CHARGES);

            foreach(SimplePassiveSkill chargeModifier in chargeModifiers)
            {
                // FirstOrDefault yields the matching related skill or null, and Unity's
                // object-to-bool conversion turns that into the test. Each modifier adds its
                // Magnitude at most once: Charges 2 plus two matching modifiers of 1 gives 4.
                if(chargeModifier.RelatedSkills.Value.FirstOrDefault(skill=> skill.ID == ID))
                {
                    baseCharges += chargeModifier.Magnitude;
                }

            }
        }

        return baseCharges;
    }

    public int GetCurrentCharges()
    {
        return CurrentCharges;
    }

    public void SetCurrentCharges(int charges)
    {
        CurrentCharges = charges;
    }

    public override bool LimitedUses() { return true; }

    public override void OnUse(BattleCharacter battleCharacter)
    {
        base.OnUse(battleCharacter);
        // The count only goes down here; CanBeUsed is what stops a use at zero.
        CurrentCharges--;
    }

    public override bool CanBeUsed(BattleCharacter battleCharacter)
    {
        return base.CanBeUsed(battleCharacter) && CurrentCharges > 0;
    }

    [System.Serializable]
    public class SaveDataActiveSkillLimited : SaveDataActiveSkill
    {
        public int CurrentCharges = 0;

        public SaveDataActiveSkillLimited()
        {

        }

		public override ISavable GetLoadedData(Database globalDatabase)
		{
            ActiveSkillLimited loadedData = ScriptableObject.CreateInstance("ActiveSkillLimited") as ActiveSkillLimited;

            loadedData.LoadData(this,globalDatabase);

            return loadedData;
        }
	}

    public override SaveDataType SaveData()
    {
        SaveDataActiveSkillLimited save = new SaveDataActiveSkillLimited();
        save.CurrentCharges = CurrentCharges;

        return SaveActiveSkillData(save);
    }

    public override void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        SaveDataActiveSkillLimited save = saveDataType as SaveDataActiveSkillLimited;

        CurrentCharges = save.CurrentCharges;

        LoadSaveActiveSkillData(save, globalDatabase);

        BaseSkill baseSkill = globalDatabase.GetSkill(ID);

        if (baseSkill != null)
        {
            ActiveSkillLimited activeSkillLimited = baseSkill as ActiveSkillLimited;

            // The database entry with this ID must itself be an ActiveSkillLimited, or the cast
            // above yields null.
            Charges = activeSkillLimited.Charges;

            LimitedType = activeSkillLimited.LimitedType;
        }
    }
}
