/*
 * Models an adventuring party: its members and leader, emblem look, running statistics, teamwork
 * skill slots, history, reputation and synergy. AddMember places each newcomer on a free formation
 * cell and pulls it out of any previous party; RemoveMember ends membership and costs experience
 * synergy. Saving writes plain values plus IDs for characters and assets. Loading takes two
 * passes: LoadData for values and assets, then LoadReferences to resolve member and leader IDs
 * through the database. Synergy combines a stored experience part, a leader bonus and the
 * relationship points between every pair of members, capped at 100.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class AdventurerParty : IInfoObject, ISavable
{
    /// <summary>
    /// Serializable snapshot of a party: colors become r,g,b,a float arrays, and characters, assets
    /// and the strongest foe become ID strings, so the record holds no object references.
    /// </summary>
    [Serializable]
    public class SaveDataAdventurerParty : SaveDataType
    {
        public string ID;
        public string Name;
        public string Leader;
        public string Emblem;
        public float[] EmblemColor;
        public string EmblemBackground;
        public float[] EmblemBackgroundColor;
        public string UserEmblemFilePath;
        public string UserBackgroundFilePath;
        public List<string> Members = new List<string>();
        public int Age;
        public int QuestsCleared;
        public int QuestsFailed;
        public int GoldsEarned;
        public int EnemiesKilled;
        public string StrongestFoeSlain;
        public int LostMembers;
        public int PartyLimit;
        /// <summary>
        /// Five fixed slots mirroring TeamworkSkills; empty slots stay null.
        /// </summary>
        public BaseSkill.SaveDataBaseSkill[] TeamworkSkills = new BaseSkill.SaveDataBaseSkill[5];
        public List<HistoricEvent.SaveDataHistoricEvent> History = new List<HistoricEvent.SaveDataHistoricEvent>();
        public float PartyExperienceSynergy;
        public int TotalEarnedReputationPoints;
        public int ReputationPoints;

        /// <summary>
        /// Builds an empty party and fills in its values; Members and Leader stay empty until
        /// LoadReferences is called with the same record.
        /// </summary>
        public override ISavable GetLoadedData(Database globalDatabase)
        {
            AdventurerParty adventurerParty = new AdventurerParty();
            adventurerParty.LoadData(this, globalDatabase);
            return adventurerParty;
        }
    }
    public string ID;
    public string Name;
    public Character Leader;
    public List<Character> Members = new List<Character>();
    [SerializeField]
    protected Color EmblemBackgroundColor;
    [SerializeField]
    protected Color EmblemColor;
    [SerializeField]
    protected SpriteScriptableObject Emblem;
    [SerializeField]
    protected SpriteScriptableObject EmblemBackground;
    public string UserEmblemFilePath;
    public string UserBackgroundFilePath;
    /// <summary>
    /// User-supplied sprites; when set, they take precedence over the Emblem and EmblemBackground
    /// assets in GetEmblem and GetEmblemBackground.
    /// </summary>
    public Sprite UserEmblem;
    public Sprite UserBackground;
    public int Age;
    public int QuestsCleared;
    public int QuestsFailed;
    public int GoldsEarned;
    public int EnemiesKilled;
    public BaseNonPlayableCharacter StrongestFoeSlain;
    public int LostMembers;
    /// <summary>
    /// Experience part of party synergy; ChangePartyExperienceSynergy keeps it within 0 to 40, and
    /// RemoveMember lowers it by 20 but not below 0.
    /// </summary>
    public float PartyExperienceSynergy;
    /// <summary>
    /// Five fixed slots; SaveData and LoadData copy only indices 0 to 4.
    /// </summary>
    public BaseSkill[] TeamworkSkills = new BaseSkill[5];
    public List<HistoricEvent> History = new List<HistoricEvent>();
    public int PartyLimit = 5;

    /*
    * Rep Stuffs
    --------------------------------------------------------------------------
    */
    private int TotalEarnedReputationPoints = 0;
    /// <summary>
    /// Spendable balance. AddReputationPoints raises it together with TotalEarnedReputationPoints,
    /// while ReduceReputationPoints lowers only this value, so the total is a lifetime sum that
    /// spending never reduces. No lower bound is enforced here.
    /// </summary>
    private int ReputationPoints = 0;

    /// <summary>
    /// Scans the teamwork slots, skipping empty ones, and returns true at the first passive skill
    /// of SIMPLE type whose simple type matches the argument.
    /// </summary>
    public bool HasSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes simplePassiveType)
    {
        for(int i = 0; i < TeamworkSkills.Length; i++)
        {
            if(TeamworkSkills[i] != null && TeamworkSkills[i].IsPassive())
            {
                PassiveSkill passive = TeamworkSkills[i] as PassiveSkill;
                if(passive.GetPassiveType() == PassiveSkill.PassiveTypes.SIMPLE && (passive as SimplePassiveSkill).SimplePassiveType == simplePassiveType)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void AddReputationPoints(int points)
    {
        TotalEarnedReputationPoints += points;
        ReputationPoints += points;
    }

    public void ReduceReputationPoints(int points)
    {
        ReputationPoints -= points;
    }

    public int GetAvaileReputationPoints()
    {
        return ReputationPoints;
    }

    public int GetTotalReputationPoints()
    {
        return TotalEarnedReputationPoints;
    }

    // Empty constructor for SaveData
    public AdventurerParty()
    {

    }

    public void SetEmblemColor(Color color)
    {
        EmblemColor = color;
    }

    public SpriteScriptableObject GetEmblemScriptableObject()
    {
        return Emblem;
    }

    public Color GetEmblemColor()
    {
        return EmblemColor;
    }

    public void SetBackgroundColor(Color color)
    {
        EmblemBackgroundColor = color;
    }

    public SpriteScriptableObject GetBackgroundScriptableObject()
    {
        return EmblemBackground;
    }

    public Color GetBackgroundColor()
    {
        return EmblemBackgroundColor;
    }

    public void SetEmblem(SpriteScriptableObject spriteScriptableObject)
    {
        Emblem = spriteScriptableObject;
    }

    /// <summary>
    /// A loaded user sprite wins; otherwise the sprite comes from the Emblem asset, which must then
    /// be set.
    /// </summary>
    public Sprite GetEmblem()
    {
        if(UserEmblem == null)
        {
            return Emblem.GetSprite();
        }
        return UserEmblem;
    }

    public void SetEmblemBackground(SpriteScriptableObject spriteScriptableObject)
    {
        EmblemBackground = spriteScriptableObject;
    }

    public Sprite GetEmblemBackground()
    {
        if(UserBackground == null)
        {
            return EmblemBackground.GetSprite();
        }
        return UserBackground;
    }

    /// <summary>
    /// Creates a new party with a fresh GUID as its ID and a FOUNDING entry as its first history
    /// event.
    /// </summary>
    public AdventurerParty(string name)
    {
        ID = Guid.NewGuid().ToString();
        Name = name;
        HistoricEvent historicEvent = new HistoricEvent();
        historicEvent.HistoricEventType = HistoricEvent.HistoricEventTypes.FOUNDING;
        History.Add(historicEvent);
    }

    /// <summary>
    /// Gives the newcomer a formation cell in this party, then moves it here. If the character
    /// already holds a position for this party and no current member holds the same cell, that
    /// position is kept. Otherwise, or when the character has no entry for this party, the first
    /// free cell is chosen.
    /// </summary>
    public virtual void AddMember(Character newMember)
    {
        bool assign = true;
        Character.PositionData positionData = newMember.PositionDatas.Where(pData => pData.AdventurerParty == this).FirstOrDefault();
        if (positionData != null)
        {
            if (new List<Character>(Members).Where(memb => memb.PositionDatas.Where(pData => pData.AdventurerParty == this && pData.Position == positionData.Position).FirstOrDefault() != null).FirstOrDefault() == null)
            {
                // no teammate has this position, keep it
                assign = false;
            }
        }
        else
        {
            // A new entry starts at the default Vector2Int (0,0) and is overwritten by the scan
            // below; it stays (0,0) only if all ten cells are taken.
            positionData = new Character.PositionData()
            {
                AdventurerParty = this
            };
            newMember.PositionDatas.Add(positionData);
        }
        if (assign)
        {
            // Scans a 5 by 2 grid with x from -2 to 2 in the outer loop and y from 0 to 1 in the
            // inner loop, giving the order (-2,0), (-2,1), (-1,0) and so on. With members on
            // (-2,0) and (-2,1), the newcomer gets (-1,0).
            for (int x = -2; x < 3; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    Vector2Int newPos = new Vector2Int(x, y);
                    if (new List<Character>(Members).Where(memb => memb.PositionDatas.Where(pData => pData.AdventurerParty == this && pData.Position == newPos).FirstOrDefault() != null).FirstOrDefault() == null)
                    {
                        positionData.Position = newPos;
                        assign = false;
                        // This break leaves only the y loop; the assign check below ends the x
                        // loop.
                        break;
                    }
                }
                if (!assign)
                {
                    break;
                }
            }
        }
        // Leaving the old party passes leaderMood as true, so a character who led that party gets
        // the leadership-lost mood change.
        if (newMember.Party != null)
        {
            newMember.Party.RemoveMember(newMember, true);
        }
        Members.Add(newMember);
        newMember.Party = this;
    }

    /// <summary>
    /// Average member level, rounded with Mathf.RoundToInt, which rounds halves to even. Levels 3,
    /// 4 and 4 sum to 11, and 11/3 is about 3.67, giving 4. Levels 2 and 3 give 2.5, which rounds
    /// to 2. A level sum of 0 or less, including an empty party, gives 0 without dividing.
    /// </summary>
    public int GetRank()
    {
        int level = 0;
        foreach (Character character in Members)
        {
            level += character.GetLevel();
        }
        if (level > 0)
        {
            level = Mathf.RoundToInt((float)level / Members.Count);
        }
        else
        {
            level = 0;
        }
        return level;
    }

    public virtual void RemoveMember(Character member, bool leaderMood = false)
    {
        if (Leader == member)
        {
            if (leaderMood)
            {
                member.AddMoodChange(GlobalVariableTable.GetInstance().LeadershipLostMoodChange);
            }
            Leader = null;
        }
        // The 20-point synergy loss applies only while more than one member is present before
        // removal, so removing the last member costs nothing.
        if (Members.Count > 1)
        {

            PartyExperienceSynergy -= 20f;
            if (PartyExperienceSynergy < 0f)
            {
                PartyExperienceSynergy = 0f;
            }
        }
        Members.Remove(member);
        member.Party = null;
    }

    public virtual void SetLeader(Character newLeader)
    {
        Leader = newLeader;
    }

    /// <summary>
    /// Emblem and EmblemBackground must be set, because their IDs are read unconditionally. Leader
    /// and StrongestFoeSlain are written only when present; otherwise their strings stay null.
    /// </summary>
    public SaveDataType SaveData()
    {
        AdventurerParty.SaveDataAdventurerParty saveData = new AdventurerParty.SaveDataAdventurerParty();

        saveData.Age = Age;
        saveData.EmblemBackgroundColor = new float[] { EmblemBackgroundColor.r, EmblemBackgroundColor.g, EmblemBackgroundColor.b, EmblemBackgroundColor.a };
        saveData.EmblemColor = new float[] { EmblemColor.r, EmblemColor.g, EmblemColor.b, EmblemColor.a };
        saveData.Emblem = Emblem.ID;
        saveData.UserEmblemFilePath = UserEmblemFilePath;
        saveData.UserBackgroundFilePath = UserBackgroundFilePath;
        saveData.EmblemBackground = EmblemBackground.ID;
        saveData.EnemiesKilled = EnemiesKilled;
        saveData.GoldsEarned = GoldsEarned;

        foreach (HistoricEvent historicEvent in History)
        {
            saveData.History.Add(historicEvent.SaveData() as HistoricEvent.SaveDataHistoricEvent);
        }
        saveData.ID = ID;
        if (Leader != null)
        {
            saveData.Leader = Leader.GetID();
        }
        saveData.LostMembers = LostMembers;
        foreach (Character character in Members)
        {
            saveData.Members.Add(character.GetID());
        }
        saveData.Name = Name;
        saveData.PartyLimit = PartyLimit;
        saveData.QuestsCleared = QuestsCleared;
        saveData.QuestsFailed = QuestsFailed;
        if (StrongestFoeSlain != null)
        {
            saveData.StrongestFoeSlain = StrongestFoeSlain.GetID();
        }
        saveData.PartyExperienceSynergy = PartyExperienceSynergy;
        saveData.TotalEarnedReputationPoints = TotalEarnedReputationPoints;
        saveData.ReputationPoints = ReputationPoints;
        // Always a fresh five-slot array; skills beyond index 4 are not saved and empty slots stay
        // null.
        saveData.TeamworkSkills = new BaseSkill.SaveDataBaseSkill[5];
        if (TeamworkSkills != null)
        {
            for (int i = 0; i < TeamworkSkills.Length; i++)
            {
                if (i < saveData.TeamworkSkills.Length && TeamworkSkills[i] != null)
                {
                    saveData.TeamworkSkills[i] = TeamworkSkills[i].SaveData() as BaseSkill.SaveDataBaseSkill;
                }
            }
        }
        return saveData;
    }

    /// <summary>
    /// Restores plain values and asset lookups from a SaveDataAdventurerParty and leaves members
    /// and leader to LoadReferences. EmblemBackgroundColor must hold four values, while a missing
    /// EmblemColor falls back to white.
    /// </summary>
    public void LoadData(SaveDataType saveDataType, Database globalDatabase)
    {
        AdventurerParty.SaveDataAdventurerParty saveData = saveDataType as AdventurerParty.SaveDataAdventurerParty;

        Age = saveData.Age;
        EmblemBackgroundColor = new Color(saveData.EmblemBackgroundColor[0], saveData.EmblemBackgroundColor[1], saveData.EmblemBackgroundColor[2], saveData.EmblemBackgroundColor[3]);
        if (saveData.EmblemColor != null)
        {
            EmblemColor = new Color(saveData.EmblemColor[0], saveData.EmblemColor[1], saveData.EmblemColor[2], saveData.EmblemColor[3]);
        }
        else
        {
            EmblemColor = Color.white;
        }
        Emblem = globalDatabase.GetSpriteScriptableObject(saveData.Emblem);
        EmblemBackground = globalDatabase.GetSpriteScriptableObject(saveData.EmblemBackground);
        UserEmblemFilePath = saveData.UserEmblemFilePath;
        // Custom emblem lookup: it first tries the saved file's name under
        // Application.dataPath/CustomPartyEmblems and swallows any exception; if that yields no
        // sprite, it tries the full saved path.
        if (!string.IsNullOrEmpty(UserEmblemFilePath))
        {
            try
            {
                var filename = Path.GetFileName(UserEmblemFilePath);
                filename = Application.dataPath + "/CustomPartyEmblems/" + filename;
                UserEmblem = UtilityClass.LoadSpriteFromFile(filename);
            }
            catch (System.Exception)
            {
                // does not want to work, load with complete path
            }
            if(UserEmblem == null)
            {
                UserEmblem = UtilityClass.LoadSpriteFromFile(UserEmblemFilePath);
            }
        }
        UserBackgroundFilePath = saveData.UserBackgroundFilePath;
        // Same two-step lookup as the emblem, using the CustomPartyBackgrounds folder.
        if (!string.IsNullOrEmpty(UserBackgroundFilePath))
        {
            try
            {
                var filename = Path.GetFileName(UserBackgroundFilePath);
                filename = Application.dataPath + "/CustomPartyBackgrounds/" + filename;
                UserBackground = UtilityClass.LoadSpriteFromFile(filename);
            }
            catch (System.Exception)
            {
                // does not want to work, load with complete path
            }
            if (UserBackground == null)
            {
                UserBackground = UtilityClass.LoadSpriteFromFile(UserBackgroundFilePath);
            }
        }
        EnemiesKilled = saveData.EnemiesKilled;
        GoldsEarned = saveData.GoldsEarned;

        // Entries are appended to History, which expects the empty list of the parameterless
        // constructor; the name constructor would already hold a FOUNDING entry.
        foreach (HistoricEvent.SaveDataHistoricEvent historicEvent in saveData.History)
        {
            History.Add(historicEvent.GetLoadedData(globalDatabase) as HistoricEvent);
        }
        ID = saveData.ID;
        LostMembers = saveData.LostMembers;
        Name = saveData.Name;
        PartyLimit = saveData.PartyLimit;
        QuestsCleared = saveData.QuestsCleared;
        QuestsFailed = saveData.QuestsFailed;
        if (!string.IsNullOrEmpty(saveData.StrongestFoeSlain))
        {
            StrongestFoeSlain = globalDatabase.GetNonPlayableCharacter(saveData.StrongestFoeSlain);
        }
        // Resets to five empty slots, then copies saved skills by index; saved entries beyond
        // index 4 are ignored.
        TeamworkSkills = new BaseSkill[5];
        if (saveData.TeamworkSkills != null)
        {
            for (int i = 0; i < saveData.TeamworkSkills.Length; i++)
            {
                if (i < TeamworkSkills.Length && saveData.TeamworkSkills[i] != null)
                {
                    TeamworkSkills[i] = saveData.TeamworkSkills[i].GetLoadedData(globalDatabase) as BaseSkill;
                }
            }
        }
        PartyExperienceSynergy = saveData.PartyExperienceSynergy;
        TotalEarnedReputationPoints = saveData.TotalEarnedReputationPoints;
        ReputationPoints = saveData.ReputationPoints;
    }

    /// <summary>
    /// Second load pass that resolves member and leader IDs through globalDatabase.GetCharacter;
    /// IDs that resolve to null are skipped. Only the party's own fields are filled; each
    /// character's Party field is not set here.
    /// </summary>
    public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
    {
        AdventurerParty.SaveDataAdventurerParty saveData = saveDataType as AdventurerParty.SaveDataAdventurerParty;

        foreach (string memberId in saveData.Members)
        {
            Character member = globalDatabase.GetCharacter(memberId);
            if (member != null)
            {
                Members.Add(member);
            }
        }
        if (!string.IsNullOrEmpty(saveData.Leader))
        {
            Character leader = globalDatabase.GetCharacter(saveData.Leader);
            if (leader != null)
            {
                Leader = leader;
            }
        }
    }

    /// <summary>
    /// Returns a new list of the members whose IsCharacterAvailable is true, in member order; an
    /// empty party yields an empty list.
    /// </summary>
    public List<Character> GetAvailableMembers()
    {
        List<Character> availableCharacters = new List<Character>(); ;
        foreach (Character character in Members)
        {
            if (character.IsCharacterAvailable())
            {
                availableCharacters.Add(character);
            }
        }
        return availableCharacters;
    }

    /// <summary>
    /// Returns zero for a party of one or none. Otherwise it adds experience synergy, the global
    /// leader bonus when a leader is set, and relationship synergy, capped at 100. For example,
    /// with a bonus of 10, 30 + 10 + 26.7 gives 66.7, while 40 + 10 + 60 gives 100.
    /// </summary>
    public float GetPartySynergy(Database database)
    {
        float partySynergy = 0f;
        if (Members.Count > 1)
        {
            partySynergy = PartyExperienceSynergy;
            if (Leader != null)
            {
                partySynergy += GlobalVariableTable.GetInstance().PartyLeaderAdditionalSynergy;
            }

            partySynergy += GetPartyRelationshipSynergy(database);
        }
        if (partySynergy > 100f)
        {
            partySynergy = 100f;
        }
        return partySynergy;
    }

    /// <summary>
    /// Adds a signed amount and clamps the result to the range 0 to 40; for example, 35 + 10
    /// becomes 40 and 5 - 8 becomes 0.
    /// </summary>
    public void ChangePartyExperienceSynergy(float amount)
    {
        PartyExperienceSynergy += amount;
        if (PartyExperienceSynergy > 40f)
        {
            PartyExperienceSynergy = 40f;
        }
        else if (PartyExperienceSynergy < 0f)
        {
            PartyExperienceSynergy = 0f;
        }
    }

    /// <summary>
    /// Sums relationship points over each unordered pair once (j starts at i + 1), creating
    /// relationships as needed, then scales the sum by 40 * sum / memberCount / 75. Three members
    /// with pair points of 50, 25 and 75 give 150 / 3 = 50, then 50 / 75 ≈ 0.667, times 40 ≈ 26.7.
    /// </summary>
    public float GetPartyRelationshipSynergy(Database database)
    {
        int relationshipPointSum = 0;
        for (int i = 0; i < Members.Count; i++)
        {
            for (int j = i + 1; j < Members.Count; j++)
            {
                relationshipPointSum += UtilityClass.GetOrCreateRelationship(Members[i], Members[j], database).getRelationPoints();
            }
        }
        return 40f * (relationshipPointSum / (float)Members.Count / 75f);
    }
}
