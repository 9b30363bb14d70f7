/*
 * Skill database asset with the list of all skills and fixed references to unprepared slash, shoot
 * and strike skills and a bodyguard skill.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New SkillsDatabase", menuName = "Databases/SkillsDB")]
public class SkillsDatabase : ScriptableObject
{
    public List<BaseSkill> AllSkills;
    public ActiveSkill UnpreparedWeaponSlashSkill;
    public ActiveSkill UnpreparedWeaponShootSkill;
    public ActiveSkill UnpreparedWeaponStrikeSKill;
    public BaseSkill BodyguardSkill;

    private void OnValidate()
    {
        // Editor validation removes empty slots, so AllSkills holds no null entries after each
        // validation.
        AllSkills.RemoveAll(delegate (BaseSkill skill)
        {
            return skill == null;
        });
    }
}
