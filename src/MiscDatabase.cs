/*
 * Miscellaneous database asset holding twelve typed asset lists, each with an ID lookup. Every
 * single-item getter scans its list linearly with FirstOrDefault and returns the first entry whose
 * ID matches, or null when none does. GetAchievements filters by a list of IDs instead.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "New MiscDatabase", menuName = "Databases/MiscDatabase")]
public class MiscDatabase : ScriptableObject
{
    public List<SpriteScriptableObject> AllSpriteScriptableObjects = new List<SpriteScriptableObject>();
    public List<Achievement> AllAchievements = new List<Achievement>();
    public List<Report> AllPossibleReports= new List<Report>();
    public List<HubsceneEvent> AllHubsceneEvents = new List<HubsceneEvent>();
    public List<Assignment> AllAssignments = new List<Assignment>();
    public List<EventDialogue> AllEventDialogues = new List<EventDialogue>();
    public List<QuestMapEffect> AllQuestMapEffects = new List<QuestMapEffect>();
    public List<CampDialogue> AllCampDialogue = new List<CampDialogue>();
    public List<GuildUpgrade> AllGuildUpgrades = new List<GuildUpgrade>();
    public List<GuildEffect> AllGuildEffects = new List<GuildEffect>();
    public List<WorldEvent> AllWorldEvents = new List<WorldEvent>();
    public List<AddSkillEffectsEffect> AllAddSkillEffectsEffects = new List<AddSkillEffectsEffect>();

    /// <summary>
    /// String == compares ordinally and is case-sensitive, so IDs must match exactly.
    /// </summary>
    public SpriteScriptableObject GetSpriteScriptableObject(String ID) {
        return AllSpriteScriptableObjects.FirstOrDefault(sprite => { return sprite.ID == ID; });
    }

    /// <summary>
    /// Results follow the order of AllAchievements, not of IDs. Unknown IDs are skipped, repeated
    /// IDs add nothing, and each IDs.Contains check scans the whole ID list.
    /// </summary>
    public List<Achievement> GetAchievements(List<String> IDs)
    {
        return AllAchievements.Where(achievement => { return IDs.Contains(achievement.ID); }).ToList();
    }

    /// <summary>
    /// A duplicated ID resolves to whichever report comes first in the list.
    /// </summary>
    public Report GetReport(string ID)
    {
        return AllPossibleReports.FirstOrDefault(report => { return report.ID == ID; });
    }

    public QuestMapEffect GetQuestMapEffect(string id)
    {
        return AllQuestMapEffects.FirstOrDefault(effect => { return effect.ID == id; });
    }

    public Assignment GetAssignment(string ID)
    {
        return AllAssignments.FirstOrDefault(assignment => { return assignment.ID == ID; });
    }

    public EventDialogue GetEventDialogue(string ID)
    {
        return AllEventDialogues.FirstOrDefault(dialogue => { return dialogue.ID == ID; });
    }

    public HubsceneEvent GetHubsceneEvent(string ID)
    {
        return AllHubsceneEvents.FirstOrDefault(hubEvent => { return hubEvent.ID == ID; });
    }

    public GuildUpgrade GetGuildUpgrade(string ID)
    {
        return AllGuildUpgrades.FirstOrDefault(upgrade => { return upgrade.ID == ID; });
    }

    public GuildEffect GetGuildEffect(string ID)
    {
        return AllGuildEffects.FirstOrDefault(effect => { return effect.ID == ID; });
    }

    public WorldEvent GetWorldEvent(string ID)
    {
        return AllWorldEvents.FirstOrDefault(ev => { return ev.ID == ID; });
    }

    public CampDialogue GetCampDialogue(string ID)
    {
        return AllCampDialogue.FirstOrDefault(dialogue => { return dialogue.ID == ID; });
    }

    /// <summary>
    /// Returns null when no effect has the ID, so callers have to check the result.
    /// </summary>
    public AddSkillEffectsEffect GetAddSkillEffectsEffect(string ID)
    {
        return AllAddSkillEffectsEffects.FirstOrDefault(effect => { return effect.ID == ID; });
    }
}
