/*
 * Turns story progress into side effects. OnStoryPointReached raises an event or sets a database
 * flag for some story points, then rechecks side objectives and refreshes the UI for every point.
 * CheckIfStoryPointsReached derives story points from database state such as the recruit count,
 * pending level-ups and the current day. OnAssignmentStarted maps one assignment to a story point,
 * and both of these report through Database.OnStoryPointReached. The event manager is looked up
 * lazily through UtilityClass.FindEventManager before each use.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
[System.Serializable]
public class StoryManager : MonoBehaviour
{
    /// <summary>
    /// Members carry explicit numbers that do not follow declaration order, so each name keeps its
    /// numeric value no matter where it is listed. ASSIGNMENT_UNLOCKED has no number and so is 0. A
    /// new member needs a number not already used, since C# allows duplicate values and two names
    /// would then compare equal.
    /// </summary>
    public enum StoryPoints
    {
        #region Tutorial
        ASSIGNMENT_UNLOCKED,
        #endregion
        #region Buildings
        TEN_ADVENTURERS_REACHED = 44,
        FIRST_ITEM_CRAFTED = 45,
        FIRST_POTION_CRAFTED = 46,
        TEACHED_FIRST_SKILL = 47,
        FIRST_PARTY_CREATED = 48,
        TAVERN_INTRODUCED = 43,
        CHURCH_UNLOCKED = 50,
        BLACKSMITH_UNLOCKED = 55,
        TRAININGSGROUND_UNLOCKED = 56,
        ENDED_DAY_TUTORIAL = 67,
        ASTRID_INTRODUCED = 89,
        MAJIKA_INTRODUCED = 90,
        ROGUE_INTRODUCED = 91,
        NORA_INTRODUCED = 92,
        #endregion
        #region Adventurers
        GUILD_INTRODUCTION_DONE = 20,
        COMPLETE_INTRODUCTION_DONE = 41,
        #endregion
        #region Companions
        GUILD_PROPOSALS_DIALOGUE = 28,
        PROMOTION_AVAILABLE = 12,
        FIVE_ADVENTURERS_REACHED = 21,
        #endregion
        #region Market Place
        MARKETPLACE_INTRODUCED = 22,
        #endregion
        #region Blacksmith
        BLACKSMITH_INTRODUCED = 23,
        #endregion
        #region Church
        CHURCH_INTRODUCED = 24,
        #endregion
        #region Trainingsground
        TRAININGSGROUND_INTRODUCED = 25,
        #endregion
        #region Dormitory
        DORMITORY_INTRODUCED = 26,
        #endregion
        #region Quest
        FIRST_QUEST_STARTED = 57,
        FIRST_QUEST_SUCCEEDED = 42,
        FIRST_QUEST_FAILED = 54,
        #endregion
        #region Assignments
        FINAL_QUEST_READY = 1,
        FIND_GIRL_ASSIGNMENT_STARTED = 8,
        FIND_GIRL_ASSIGNMENT_COMPLETED = 11,
        ALCHEMIST_UNLOCKED = 68,
        #endregion
        #region Others
        FINAL_QUEST_COMPLETED = 2,
        FINAL_QUEST_FAILED = 3,
        TUTORIAL_QUEST_SUCCEEDED = 4,
        TUTORIAL_QUEST_FAILED = 5,
        HELP_UNLOCKED = 6,
        ALCHEMIST_FOUND = 40,
        DEMO_DONE = 7, 
        FIRESTAFF_READY= 9,
        FIOLA_GREETING_DONE = 10,
        TEAMBUILDING_EXCERCISE_UNLOCKED = 19,
        PALADIN_NECROMANCERQUEST_UNLOCKED = 17,
        PALADIN_ASSIGNMENT_UNLOCKED = 18,
        PALADIN_NECROMANCER_QUEST_COMPLETED = 27,
        PARTY_CREATION_UNLOCKED = 49,
        LOSTSON_SAVED = 13,
        LOSTSON_QUEST_STARTED = 73,
        ALCHEMIST_INTRODUCED = 31,
        MOON_ORE_DISCOVERED = 174,

        HUNTER_HUNT01 = 175,
        HUNTER_HUNT02 = 176,
        HUNTER_HUNT03 = 177,
        HUNTER_HUNT04 = 182,

        PRIEST_CHARITY_MEETING_01 = 178,
        PRIEST_CHARITY_MEETING_02 = 179,
        PRIEST_CHARITY_MEETING_03 = 180,
        PRIEST_CHARITY_MEETING_04 = 181,

        #endregion
        #region QuestCraftingPreparation
        FIRST_QUEST_READY = 51,
        CRAFTING_READY = 52,
        PREPARATION_DONE = 53,
        #endregion
        #region Menus
        #endregion
        #region Others
        DARYL_ENGANGED = 15,
        DARYL_DIED = 16,
        LOSTSONQUEST_READY = 70,
        TROLLQUEST_READY = 84,
        SPIDERQUEEN_QUEST_READY = 85,
        UNDEADCHAMPION_QUEST_READY = 86,
        ANCIENT_TREEMAN_QUEST_READY = 87,
        ANCIENT_TREEMAN_QUEST_COMPLETED = 108,
        LICH_QUEST_READY = 88,
        LICH_QUEST_COMPLETED = 142,
        STORM_TALON_QUEST_READY = 103,
        ICE_SPIRIT_QUEST_READY = 104,
        ANCIENT_GOLEM_QUEST_READY = 105,
        FROSTWYVERN_QUEST_READY = 106,
        OLD_DRAGON_QUEST_READY = 107,
        MAJIKA_SON_QUEST_READY = 109,
        MAJIKA_SON_QUEST_COMPLETED = 110,
        SELENE_UNLOCKED = 118,
        SELENE_JOIN_DIALOGUE = 120,

        BARRET_QUEST_READY = 111,
        BARRET_QUEST_COMPLETED = 112,
        

        MONKQUEST_READY = 72,
        MONKQUEST_COMPLETED = 29,

        ARCANEKNIGHT_QUEST_READY = 71,
        ARCANEKNIGHTQUEST_COMPLETED = 30,

        FALKEN_QUEST_READY = 124,
        FALKEN_QUEST_COMPLETED = 125,

        DRAGON_KNIGHT_QUEST_READY = 126,
        DRAGON_KNIGHT_QUEST_COMPLETED = 127,

        SWORDMASTER_QUEST_READY = 128,
        SWORDMASTER_QUEST_COMPLETED = 129,

        ASTRID_QUEST_READY = 148,
        ASTRID_QUEST_SOMECAPTIVE_RESCUED = 143,
        ASTRID_QUEST_ALLCAPTIVES_RESCUED = 144,
        ASTRID_QUEST_COMPLETED = 145,

        REAPER_QUEST_READY = 149,
        REAPER_QUEST_DONE = 150,

        NORA_EDEN_QUESTLINE_INTRODUCED = 102,
        PENDANT_EVENT_COMPLETED = 139,
        NORA_DOWNTRODDEN_EVENT_COMPLETED = 135,
        EDEN_NORA_PAST_INTRODUCED = 136,
        EDEN_NORA_QUEST_READY = 146,
        EDEN_NORA_QUEST_COMPLETED = 147,

        ALISSAS_FATE_EDEN_TALKED = 74,
        ALISSAS_FATE_NEWLIFE_DECISION = 75,
        ALISSAS_FATE_LETHERCHOOSE = 76,
        ALISSAS_FATE_LEFTONOWN = 77,
        ALISSAS_FATE_ALISSA_TALKED = 78,
        ALISSAS_FATE_ALISSA_JOINED = 79,
        ALISSA_JOINED_BANDITKING_QUEST = 100,


        MISASA_QUEST_ASK_DIVINE_MESSENGER = 164,
        MISASA_QUEST_READY = 165,
        MISASA_QUEST_COMPLETED = 166,
        MISASA_QUEST_FAILURE_OUTCOME = 167,
        MISASA_QUEST_FAILED = 168,
        MISASA_QUEST_FRIENDS_OUTCOME = 169,

        VILLAGE_QUEST_READY = 39,
        VILLAGE_SAVED = 14,
        FIND_BROTHER_QUEST_READY = 80,
        FIND_BROTHER_QUEST_COMPLETED = 81,
        BANDIT_KING_QUEST_READY = 82,
        BANDIT_KING_QUEST_COMPLETED = 83,

        MISASA_GONE = 99,

        MISASA_MET = 101,
        DIVINE_MESSENGER_LETTER_ARRIVED = 113,
        DIVINE_MESSENGER_ARRIVED = 114,

        DIVINEHUNT_QUEST_READY = 115,
        DIVINEHUNT_GIRL_SAVED = 116,
        DIVINEHUNT_QUEST_COMPLETED = 117,

        WITCH_DISCIPLE_ASSIGNMENTS_READY = 137,
        WITCH_DISCIPLE_HUNT_QUESTFOREST = 121,
        WITCH_DISCIPLE_HUNT_QUESTCAVE = 122,
        WITCH_DISCIPLE_HUNT_QUESTOF = 123,
        WITCH_DISCIPLE_HUT_QUESTFOREST_COMPLETED = 130,
        WITCH_DISCIPLE_HUNT_QUESTCAVE_COMPLETED = 131,
        WITCH_DISCIPLE_HUNT_QUESTOF_COMPLETED = 132,
        WITCH_HUNT_QUEST_READY = 133,
        WITCH_HUNT_QUEST_COMPLETED = 134,

        FLOWER_ETERNITY_QUESTLINE_STARTED = 69,
        FLOWER_ETERNITY_FIRSTASSIGNMENT_COMPLETED = 32,
        FLOWER_ETERNITY_SECONDASSIGNMENT_COMPLETED  = 33,
        FLOWER_ETERNITY_SECONDASSIGNMENT_UNLOCKED = 36,
        FLOWER_ETERNITY_THIRDASSIGNMENT_UNLOCKED = 37,
        FLOWER_ETERNITY_THIRDASSIGNMENT_COMPLETED = 38,
        FLOWER_ETERNITY_EMILY_ALTEM_COMPLETED = 140,
        FLOWER_ETERNITY_QUESTREADY = 93,
        FLOWER_ETERNITY_COMPLETED = 94,

        WITCH_CLASS_UNLOCKED = 138,
        WITCH_INTERROGATION_1_FINISHED = 151,
        WITCH_INTERROGATION_2_FINISHED = 152,
        WITCH_INTERROGATION_3_FINISHED = 153,
        WITCH_INTERROGATION_4_FINISHED = 154,
        DIVINE_MESSENGER_WILD_NIGHT_FINISHED = 155,
        GODS_AUDIENCE_FINISHED = 156,
        SIEGE_ANNOUNCED = 157,
        SIEGE_QUEST_READY = 161,
        SIEGE_COMPLETED = 158,
        EMPEROR_QUEST_READY = 159,
        EMPEROR_QUEST_COMPLETED = 160,

        TALKINGSWORD_QUESTLINE_STARTED = 95,
        TALKINGSWORD_QUESTLINE_KEEPIMPROVING = 96,
        TALKINGSWORD_QUESTLINE_ASSIGNMENT_READY = 170,
        TALKINGSWORD_QUESTLINE_ASSIGNMENT_COMPLETED = 172,
        TALKINGSWORD_QUESTLINE_QUESTREADY = 97,
        TALKINGSWORD_QUESTLINE_QUESTCOMPLETED = 171,
        TALKINGSWORD_QUESTLINE_FINALUPGRADE = 173,
        TALKINGSWORD_QUESTLINE_COMPLETED = 98,

        ACT1_STARTED = 34,
        ACT2_STARTED = 35,

        REPUTATION_BARELY_KNOWN = 58,
        REPUTATION_RECOGNIZED = 59,
        REPUTATION_ACKNOWLEDGED = 60,
        REPUTATION_RESPECTED = 61,
        REPUTATION_WELL_KNOWN = 62,
        REPUTATION_WIDELY_KNOWN = 63,
        REPUTATION_GLORIOUS = 64,
        REPUTATION_LEGENDARY = 65,
        REPUTATION_EXALTED = 66,

        BASILISK_EGG_BOUGHT = 141,

        /// <summary>
        /// Two members share this line; TEDRIC_NAME_REVEALED is a separate member with its own
        /// value.
        /// </summary>
        PLACEHOLDER_POINT = 119,     TEDRIC_NAME_REVEALED = 162,
        LILY_NAME_REVEALED = 163,
        #endregion
    }

    public MapLocationQuestGiver MapLocationQuestGiverFirstTown;
    public MapLocationQuestGiver MapLocationQuestGiverSecondTown;
    /// <summary>
    /// Set in the inspector; OnAssignmentStarted compares against this assignment's ID.
    /// </summary>
    public Assignment FindGirlAssignement;


    public Database Database;
    /// <summary>
    /// Private and filled lazily by UtilityClass.FindEventManager, which receives it by reference.
    /// </summary>
    private EventManager EventManager;

    /// <summary>
    /// Story points without a case below still reach the side-objective check and the UI refresh at
    /// the end.
    /// </summary>
    public void OnStoryPointReached(StoryPoints storyPoint)
    {
        UtilityClass.FindEventManager(ref EventManager);
        switch (storyPoint)
        {
            case StoryPoints.ALCHEMIST_UNLOCKED:
                EventManager.triggerEvent(Event.EventTypes.ALCHEMIST_UNLOCKED, null);
                break;
            case StoryPoints.ASSIGNMENT_UNLOCKED:
                Database.AssignmentsUnlocked = true;
                EventManager.triggerEvent(Event.EventTypes.ASSIGNMENT_TUTORIAL, null);
                break;
            case StoryPoints.CHURCH_UNLOCKED:
                EventManager.triggerEvent(Event.EventTypes.CHURCH_UNLOCKED, null);
                break;
            case StoryPoints.GUILD_PROPOSALS_DIALOGUE:
                EventManager.triggerEvent(Event.EventTypes.PROPOSAL_TUTORIAL, null);
                break;
            case StoryPoints.FIRST_QUEST_READY:
                EventManager.triggerEvent(Event.EventTypes.QUEST_TUTORIAL, null);
                break;
            case StoryPoints.LOSTSONQUEST_READY:
                EventManager.triggerEvent(Event.EventTypes.STORYQUEST_TUTORIAL, null);
                break;
            case StoryPoints.GUILD_INTRODUCTION_DONE:
                EventManager.triggerEvent(Event.EventTypes.FIOLA_GREETING_DONE, null);
                break;
            case StoryPoints.CHURCH_INTRODUCED:
                EventManager.triggerEvent(Event.EventTypes.HEALING_TUTORIAL, null);
                break;
            case StoryPoints.FIRST_QUEST_SUCCEEDED:
                // This case only sets CraftingReady and raises no event.
                Database.CraftingReady = true;
                break;
            case StoryPoints.BLACKSMITH_UNLOCKED:
                EventManager.triggerEvent(Event.EventTypes.BLACKSMITH_UNLOCKED, null);
                break;
            case StoryPoints.TRAININGSGROUND_UNLOCKED:
                EventManager.triggerEvent(Event.EventTypes.TRAININGSGROUND_UNLOCKED, null);
                break;
            case StoryPoints.TRAININGSGROUND_INTRODUCED:
                Database.TrainingsgroundTutorialPlayed = true;
                EventManager.triggerEvent(Event.EventTypes.TRAININGSGROUND_TUTORIAL, null);
                break;
            // PlayerPrefs keeps this flag outside the save data. Save writes it to disk now
            // instead of waiting for the application to quit.
            case StoryPoints.EMPEROR_QUEST_COMPLETED:
                //Unlock new game plus
                PlayerPrefs.SetInt("NEWGGAMEPLUSUNLOCKED", 1);
                PlayerPrefs.Save();
                break;
        }

        // Runs after any flag above has been set, so objectives whose requirements depend on those
        // flags are picked up in the same call.
        CheckSideObjectives();
        EventManager.UpdateUI();
    }

   /// <summary>
   /// Adds every objective from SideObjectivesLeft whose database requirements now hold.
   /// </summary>
   public void CheckSideObjectives()
    {
        // Iterating a copy keeps the loop valid if AddSideObjective changes SideObjectivesLeft,
        // since changing a List while running foreach over it throws.
        List<GameObjective> sideObjectiveCopy = new List<GameObjective>();
        sideObjectiveCopy.AddRange(Database.SideObjectivesLeft);
        foreach (GameObjective sideObjective in sideObjectiveCopy)
        {
            if (sideObjective.DatabaseRequirements.DoesStateFulfillRequirements(Database))
            {
                Database.AddSideObjective(sideObjective);
            }
        }
    }

    /// <summary>
    /// Refreshes the UI without reaching a story point, using the same lazy event manager lookup.
    /// </summary>
    public void TriggerUpdateUI()
    {
        UtilityClass.FindEventManager(ref EventManager);
        EventManager.UpdateUI();
    }

    /// <summary>
    /// The first three checks test StoryPointReached first, so each of those points is reported
    /// once. The day check calls OnStoryPointReached every time this runs while CurrentDay is 2.
    /// </summary>
    public void CheckIfStoryPointsReached()
    {
        if (Database.GetRecruitedCharacters().Count >= 4)
        {
            if (!Database.StoryPointReached(StoryPoints.FIVE_ADVENTURERS_REACHED))
            {
                Database.OnStoryPointReached(StoryPoints.FIVE_ADVENTURERS_REACHED);
            }
        }

        // Any recruited character with LevelUpReady set triggers PROMOTION_AVAILABLE.
        if(Database.GetRecruitedCharacters().FirstOrDefault(chara => chara.LevelUpReady) != null)
        {
            if (!Database.StoryPointReached(StoryPoints.PROMOTION_AVAILABLE))
            {
                Database.OnStoryPointReached(StoryPoints.PROMOTION_AVAILABLE);
            }
        }

        // Example: going from 9 to 10 recruits reports TEN_ADVENTURERS_REACHED on the next call,
        // and later calls skip it once StoryPointReached returns true.
        if (Database.GetRecruitedCharacters().Count >= 10)
        {
            if (!Database.StoryPointReached(StoryPoints.TEN_ADVENTURERS_REACHED))
            {
                Database.OnStoryPointReached(StoryPoints.TEN_ADVENTURERS_REACHED);
            }
        }

        if(Database.CurrentDay == 2)
        {
            Database.OnStoryPointReached(StoryPoints.ENDED_DAY_TUTORIAL);
        }
    }

    /// <summary>
    /// Compares by ID, so any assignment instance that shares FindGirlAssignement's ID counts.
    /// </summary>
    public void OnAssignmentStarted(Assignment assignment)
    {
        if (assignment.ID == FindGirlAssignement.ID)
        {
            Database.OnStoryPointReached(StoryPoints.FIND_GIRL_ASSIGNMENT_STARTED);
        }
    }
}
