/*
 * Applies a configured set of status effects to the targets chosen by relationship, and the action
 * counts as possible whenever that target list is non-empty.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "OutActionStatusEffects", menuName = "OutActions/OutActionStatusEffects")]
public class OutActionStatusEffects : OutAction
{
    public List<StatusEffect> StatusEffects;

    public override bool ActionPossible(BattleCharacter battleCharacter)
    {
        if (GetTargetsByRelationship(battleCharacter).Count == 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public override void ExecuteAction(BattleCharacter battleCharacter)
    {
        List<BattleCharacter> battleChars = GetTargetsByRelationship(battleCharacter);
        List<StatusEffect> newStatusEffects = new List<StatusEffect>();


        // One copy is made per configured effect, with the acting character as its source, and the
        // same list of copies is handed to every target. With two effects and three targets, only
        // two copies exist.
        foreach (StatusEffect statusEffect in StatusEffects)
        {
            StatusEffect copy = Instantiate(statusEffect);
            copy.SetSource(battleCharacter);
            newStatusEffects.Add(copy);
        }

        foreach (BattleCharacter currentTarget in battleChars)
        {
            currentTarget.AddEffects(newStatusEffects);
            currentTarget.ShowAllStatusEffectInfos();
        }
    }

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
