/*
 * Asset pairing one ActiveSkill kind with a float multiplier value.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New SkillKindEvaluation", menuName = "Enemies/SkillKindEvaluation")]
public class SkillKindEvaluation : ScriptableObject
{
    public ActiveSkill.SkillKinds SkillKind;
    public float Multiplier;
}
