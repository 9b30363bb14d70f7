/*
 * An action that applies its effects only if a d20 roll plus an attribute modifier meets
 * Difficulty.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New CampingAction", menuName = "Camping/CampingActionSkillCheck")]
public class CampingActionSkillCheck : CampingAction
{
    public int Difficulty;
    public UtilityClass.Attributes AttributeToCheck;
    public override bool ResolveAction(QuestMapManager questMapManager)
    {
        bool success = false;
        int checkModifier = UtilityClass.GetSkillCheckModifier(AttributeToCheck, AssignedCharacter, questMapManager.GetGeneralSkillcheckBonus());
        // Random.Range(1, 21) with integers yields 1 to 20. With modifier 3 and Difficulty 15, a
        // roll of 12 or more succeeds.
        if (Random.Range(1, 21) + checkModifier >= Difficulty)
        {
            success = true;
        }

        if (success)
        {
            foreach (CampingActionEffect campingActionEffect in CampingActionEffects)
            {
                // the targetType enum either describes who the target can be, or who the target is
                switch (TargetType)
                {
                    case TargetTypes.TARGETED_OTHER:
                        campingActionEffect.ApplyEffect(AssignedCharacter, Target, this, questMapManager);
                        break;
                    case TargetTypes.TARGETED_SELF:
                        campingActionEffect.ApplyEffect(AssignedCharacter, AssignedCharacter, this, questMapManager);
                        break;
                    case TargetTypes.UNTARGETED:
                        campingActionEffect.ApplyEffect(AssignedCharacter, questMapManager, this);
                        break;
                }
            }
        }
        // A failed check applies nothing and returns false.
        return success;
    }
}
