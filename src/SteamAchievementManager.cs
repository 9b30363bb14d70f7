/*
 * Unlocks Steam achievements from game events and from saved game state, using serialized lookup
 * lists that map story points, personalities, character classes and stat thresholds to Steam API
 * names. Every check first requires that Steam is initialized and that achievements have not been
 * switched off through SetAchievementsActive. SetAchievement only marks an achievement locally and
 * StoreStats sends it to Steam, so callers choose per call whether to store at once or batch
 * several unlocks into one store. The coroutines spread full rescans of the save data over several
 * fixed-update frames. CompletedAchievements holds keys this instance has already unlocked, so
 * later checks can skip them.
 */
using MyBox;
using Steamworks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SteamAchievementManager : MonoBehaviour, IListener
{
    /// <summary>
    /// Inspector entry pairing a class with its Steam API name; CheckCharacterClassAchievement
    /// matches it by class ID.
    /// </summary>
    [Serializable]
    public struct CharacterClassAchievement
    {
        public CharacterClass characterClass;
        public string APIName;
    }

    [Serializable]
    public struct StorypointAchievement
    {
        public StoryManager.StoryPoints StoryPoint;
        public string APIName;
    }

    [Serializable]
    public struct UniqueCharacterAchievement
    {
        public Personality Personality;
        public string APIName;
    }

    /// <summary>
    /// Selects which database value CheckStatsAchievement compares against RequiredInt.
    /// LOVERS_ACHIEVEMENT only needs any relationship and does not read RequiredInt.
    /// </summary>
    public enum StatTypes
    {
        GOLD,
        TRAITS,
        LOVERS_ACHIEVEMENT,
        TRUE_PARTY_ACHIEVEMENT,
        QUEST_ACHIEVEMENT
    }

    [Serializable]
    public struct StatAchievement
    {
        public StatTypes StatType;
        public int RequiredInt;
        public string APIName;
    }

    /// <summary>
    /// Set by SetAchievementsActive. When true, every check method returns without touching Steam,
    /// though HasAchievement still reads Steam state.
    /// </summary>
    bool SteamAchievementsDisabled;

    public List<StorypointAchievement> StorypointAchievements = new List<StorypointAchievement>();
    /// <summary>
    /// Holds API names from CheckAchievementDirectly, and class or personality IDs from the class
    /// and unique-character checks. A key is added only after SetAchievement reports success, and
    /// the set starts empty for each instance.
    /// </summary>
    HashSet<string> CompletedAchievements = new HashSet<string>();

    public List<StatAchievement> StatAchievements = new List<StatAchievement>();

    public List<UniqueCharacterAchievement> UniqueCharacterAchievements = new List<UniqueCharacterAchievement>();

    public List<CharacterClassAchievement> CharacterClassAchievements = new List<CharacterClassAchievement>();

    public string MoonSwordID;
    public string MoonSwordID_APINAME;
    public float NewVersionCheck;

    /// <summary>
    /// Subscribes to ACHIEVEMENT_ACCOMPLISHED so handleEvent receives those events; it must run
    /// before such events are raised.
    /// </summary>
    public void Init(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.ACHIEVEMENT_ACCOMPLISHED);
    }

    public void SetAchievementsActive(bool active)
    {
        SteamAchievementsDisabled = !active;
    }

    public void CheckStorypointAchievement(StoryManager.StoryPoints storyPoint, bool storeImmediately)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            // FirstOrDefault on a list of structs yields a default entry with a null APIName when
            // no story point matches, and the next check filters that out.
            StorypointAchievement storypointAchievement = StorypointAchievements.FirstOrDefault((ach) => ach.StoryPoint == storyPoint);

            if (!string.IsNullOrEmpty(storypointAchievement.APIName))
            {
                SteamUserStats.SetAchievement(storypointAchievement.APIName);
                if (storeImmediately)
                {
                    SteamUserStats.StoreStats();
                }
            }
        }
    }

    /// <summary>
    /// Unlocks the moon sword achievement as soon as an item whose ID equals MoonSwordID is
    /// crafted, and stores at once.
    /// </summary>
    public void OnCraftItem(BaseItem baseItem)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            if (baseItem != null)
            {
                if (baseItem.ID == MoonSwordID)
                {
                    if (!CompletedAchievements.Contains(MoonSwordID_APINAME))
                    {
                        SteamUserStats.SetAchievement(MoonSwordID_APINAME);
                        SteamUserStats.StoreStats();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans an existing save for progress that should already have earned achievements. The moon
    /// sword counts if it is in the guild inventory or equipped by any recruited character, and
    /// each recruited character's current class is checked. All unlocks here are batched into one
    /// StoreStats at the end.
    /// </summary>
    public void CheckAchievementNewVersionCorrection(Database database)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            //Check for the Moonsword
            if (!CompletedAchievements.Contains(MoonSwordID_APINAME))
            {
                bool moonSwordDone = false;

                ItemStack guildMoonsword = database.GuildInventory.FirstOrDefault((item) => item.BaseItem.ID == MoonSwordID);

                if (guildMoonsword != null)
                {
                    SteamUserStats.SetAchievement(MoonSwordID_APINAME);
                    moonSwordDone = true;
                }
                else
                {
                    List<Character> charactersRecruited = database.GetRecruitedCharacters();
                    foreach (Character character in charactersRecruited)
                    {
                        List<BaseEquipment> equipments = character.GetAllEquipments();
                        foreach (BaseEquipment equipment in equipments)
                        {
                            if (equipment.ID == MoonSwordID)
                            {
                                SteamUserStats.SetAchievement(MoonSwordID_APINAME);
                                moonSwordDone = true;
                                // This break only leaves the current character's equipment; the
                                // flag check below ends the outer loop too.
                                break;
                            }
                        }

                        if (moonSwordDone)
                        {
                            break;
                        }
                    }
                }
            }

            //Check for class changes
            List<Character> recruitedCharacters = database.GetRecruitedCharacters();
            foreach (Character character in recruitedCharacters)
            {
                CheckCharacterClassAchievement(character.CharacterClass, false);
            }

            SteamUserStats.StoreStats();
        }
    }

    /// <summary>
    /// Coroutine that tests each stat achievement not yet in CompletedAchievements against the
    /// database. It yields a fixed update after each such achievement, and also after every 5
    /// entries inside the character and party loops. StoreStats runs once at the end, and only if
    /// something was set.
    /// </summary>
    public IEnumerator CheckStatsAchievement(Database database)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            bool storeStats = false;
            foreach (StatAchievement statAchievement in StatAchievements)
            {
                //Skip all completed achievements
                if (!CompletedAchievements.Contains(statAchievement.APIName))
                {
                    switch (statAchievement.StatType)
                    {
                        case StatTypes.GOLD:

                            // Example: with RequiredInt 10000 and 12500 gold, the achievement is
                            // set; with 9999 gold it is not.
                            if (database.Gold >= statAchievement.RequiredInt)
                            {
                                SteamUserStats.SetAchievement(statAchievement.APIName);
                                storeStats = true;
                            }

                            break;

                        case StatTypes.TRAITS:

                            {
                                int counter = 0;
                                List<Character> characters = database.GetRecruitedCharacters();
                                foreach (Character character in characters)
                                {
                                    // One recruited character with at least RequiredInt traits is
                                    // enough, and the first match ends the scan.
                                    if (character.GetTraits().Count >= statAchievement.RequiredInt)
                                    {
                                        SteamUserStats.SetAchievement(statAchievement.APIName);
                                        storeStats = true;
                                        break;
                                    }

                                    counter++;
                                    if (counter == 5)
                                    {
                                        counter = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }

                            break;

                        case StatTypes.LOVERS_ACHIEVEMENT:
                            {
                                int counter = 0;
                                List<Character> characters = database.GetRecruitedCharacters();
                                foreach (Character character in characters)
                                {
                                    if (character.IsInARelationship())
                                    {
                                        SteamUserStats.SetAchievement(statAchievement.APIName);
                                        storeStats = true;
                                        break;
                                    }

                                    counter++;
                                    if (counter == 5)
                                    {
                                        counter = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }

                            break;

                        case StatTypes.TRUE_PARTY_ACHIEVEMENT:
                            {
                                int counter = 0;
                                List<AdventurerParty> adventurerParties = database.AdventurerParties;
                                foreach (AdventurerParty adventurerParty in adventurerParties)
                                {
                                    // The same party needs both a synergy of at least RequiredInt
                                    // and exactly six members.
                                    if (adventurerParty.GetPartySynergy(database) >= statAchievement.RequiredInt)
                                    {
                                        if (adventurerParty.Members.Count == 6)
                                        {
                                            SteamUserStats.SetAchievement(statAchievement.APIName);
                                            storeStats = true;
                                            break;
                                        }
                                    }

                                    counter++;
                                    if (counter == 5)
                                    {
                                        counter = 0;
                                        yield return new WaitForFixedUpdate();
                                    }
                                }
                            }

                            break;

                        case StatTypes.QUEST_ACHIEVEMENT:
                            {
                                if (database.CompletedQuestsSuccess >= statAchievement.RequiredInt)
                                {
                                    SteamUserStats.SetAchievement(statAchievement.APIName);
                                    storeStats = true;
                                }
                            }
                            break;
                    }

                    // One yield per unchecked achievement keeps a long list from running in a
                    // single frame.
                    yield return new WaitForFixedUpdate();
                }
            }

            if (storeStats)
            {
                SteamUserStats.StoreStats();
            }

            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Full rescan coroutine. Story points are checked in batches of 10 per frame. Then each
    /// recruited character takes one frame, covering their personality, their side achievements
    /// flagged as Steam ones, and their class. All of these are stored together before the stat
    /// checks start.
    /// </summary>
    public IEnumerator CheckAllAchievements(Database database)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            //Check storypoints
            List<Database.ReachedStorypoint> reachedStorypoints = database.StoryPointsReached;
            int counter = 0;
            foreach (Database.ReachedStorypoint reachedStorypoint in reachedStorypoints)
            {
                CheckStorypointAchievement(reachedStorypoint.StoryPoint, false);

                counter++;
                if (counter == 10)
                {
                    counter = 0;
                    yield return new WaitForFixedUpdate();
                }
            }

            //Check characters
            counter = 0;
            List<Character> recruitedCharacters = database.GetRecruitedCharacters();
            foreach (Character character in recruitedCharacters)
            {
                CheckUniqueCharacterAchievement(character, false);

                //Check Character side achievements
                List<Achievement> achievements= character.GetCompletedAchievements();
                foreach (Achievement achievement in achievements)
                {
                    if (achievement.SteamAchievement)
                    {
                        CheckAchievementDirectly(achievement.AchievementAPI, false);
                    }
                }

                CheckCharacterClassAchievement(character.CharacterClass, false);

                // Example: 25 story points and 3 characters give 2 yields in the first loop and 3
                // in the second.
                yield return new WaitForFixedUpdate();
            }

            // The stat checks then start as a separate coroutine on the database object, so this
            // coroutine ends without waiting for them; they store their own results.
            SteamUserStats.StoreStats();

            //Check the stat based ones
            database.StartCoroutine(CheckStatsAchievement(database));
        }
    }

    /// <summary>
    /// Looks up the entry whose personality ID matches the character's. The personality ID, not the
    /// API name, is what goes into CompletedAchievements.
    /// </summary>
    public void CheckUniqueCharacterAchievement(Character character, bool storeImmediately)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            //Skip all completed achievements
            if (!CompletedAchievements.Contains(character.Personality.ID))
            {
                UniqueCharacterAchievement achievement = UniqueCharacterAchievements.FirstOrDefault((ach) => ach.Personality.ID == character.Personality.ID);
                if (!string.IsNullOrEmpty(achievement.APIName))
                {
                    // Only a successful SetAchievement marks the key as done, so a failed call is
                    // tried again on the next check.
                    if (SteamUserStats.SetAchievement(achievement.APIName))
                    {
                        CompletedAchievements.Add(character.Personality.ID);
                        if (storeImmediately)
                        {
                            SteamUserStats.StoreStats();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same flow as CheckUniqueCharacterAchievement but keyed by class ID. It stores immediately
    /// unless told not to, which the rescans use to batch their unlocks.
    /// </summary>
    public void CheckCharacterClassAchievement(CharacterClass characterClass, bool storeImmediately = true)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            if (!CompletedAchievements.Contains(characterClass.ID))
            {
                CharacterClassAchievement achievement = CharacterClassAchievements.FirstOrDefault((ach) => ach.characterClass.ID == characterClass.ID);
                if (!string.IsNullOrEmpty(achievement.APIName))
                {
                    if (SteamUserStats.SetAchievement(achievement.APIName))
                    {
                        CompletedAchievements.Add(characterClass.ID);
                        if (storeImmediately)
                        {
                            SteamUserStats.StoreStats();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets an achievement by its API name without any lookup list; handleEvent and the character
    /// side-achievement scan use this.
    /// </summary>
    public void CheckAchievementDirectly(string achievement, bool storeImmediately)
    {
        if (SteamManager.Initialized && !SteamAchievementsDisabled)
        {
            if (!CompletedAchievements.Contains(achievement))
            {
                if (SteamUserStats.SetAchievement(achievement))
                {
                    CompletedAchievements.Add(achievement);
                    if (storeImmediately)
                    {
                        SteamUserStats.StoreStats();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads Steam's unlock state. It returns false when Steam is not initialized or the query
    /// fails, and it consults neither SteamAchievementsDisabled nor CompletedAchievements.
    /// </summary>
    public bool HasAchievement(string achievement)
    {
        bool hasAchievement;

        if (SteamManager.Initialized && SteamUserStats.GetAchievement(achievement, out hasAchievement))
        {
            return hasAchievement;
        }

        return false;
    }

    /// <summary>
    /// Each ACHIEVEMENT info object whose achievement is flagged as a Steam one is unlocked and
    /// stored at once; other info types and other event types are ignored.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.ACHIEVEMENT_ACCOMPLISHED)
        {
            foreach (InfoObject infoObject in infoObjects)
            {
                if (infoObject.InfoType == InfoObject.InfoTypes.ACHIEVEMENT)
                {
                    Achievement achievement = infoObject.infoObject as Achievement;
                    if (achievement.SteamAchievement)
                    {
                        CheckAchievementDirectly(achievement.AchievementAPI, true);
                    }
                }
            }
        }
    }
}
