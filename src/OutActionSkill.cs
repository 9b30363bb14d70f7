/*
 * Wraps an ActiveSkill as an out action. Its availability check returns false for any character
 * and its execution does nothing, while GetNewInstance gives each copy its own instance of the
 * skill.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "OutActionSkill", menuName = "OutActions/OutActionSkill")]
public class OutActionSkill : OutAction
{
    public ActiveSkill ActiveSkill;
    public override bool ActionPossible(BattleCharacter battleCharacter)
    {
        return false;

    }

    public override void ExecuteAction(BattleCharacter battleCharacter)
    {
    }

    public override BaseScriptableObject GetNewInstance()
    {
        OutActionSkill copy = Instantiate(this);
        copy.ActiveSkill = ActiveSkill.GetNewInstance() as ActiveSkill;
        return copy;
    }
}
