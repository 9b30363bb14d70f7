/*
 * Seeds the hub's database with test state. Start is empty, so the setup happens only when
 * SetTestSetup is called. That method clones the characters as recruits, copies the inventory,
 * sets gold and the market value, runs the hub's initial quest, assignment, dialogue and event
 * setup, generates tavern recruits, adds the test items, starts the marketplace and adds a fresh
 * instance of every adventurer title.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UtilityClass;

public class TestSetUp_Cityhub : MonoBehaviour
{
    public HubManager HubManager;
    public List<Character> Characters = new List<Character>();
    public Inventory TestInventory;

    [SerializeField] public List<TestItemStruct> TestItemStructs = new List<TestItemStruct>();

    public AdventurerGuild AdventurerGuild;
    public Marketplace Marketplace;
    public Tavern Tavern;

    public AchievementManager AchievementManager;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void SetTestSetup()
    {
        List<Character> playerList = new List<Character>();
        foreach (Character charact in Characters)
        {
            // Cloned so the hit point and init changes do not touch the inspector asset.
            Character character = Instantiate(charact);
            character.setCurrentHitpoints(character.getHitpoints());

            
            // Gives each clone the full achievement list from the database.
            character.InitCharacter(HubManager.Database.MiscDatabase.AllAchievements);

            playerList.Add(character);
        }
        // Replaces any existing recruits with the clones.
        HubManager.Database.CurrentlyAvailableRecruits = playerList;
        // Instantiate copies the asset, so the quest inventory can change without editing
        // TestInventory.
        HubManager.Database.QuestInventory = Instantiate(TestInventory);
        HubManager.Database.Gold = 1000000;
        HubManager.Database.MarketCurrentRandomizedValue = 500;

        // These four setup calls run after the database fields above are set.
        HubManager.SetInitialQuests();
        HubManager.SetInitialAssignments();
        HubManager.SetInitialDialogues();
        HubManager.SetInitialHubsceneEvents();

        // Creates tavern recruits after the initial hub setup.
        HubManager.Tavern.GenerateNewRecruits(HubManager.Database, HubManager.TextManager);

        foreach(TestItemStruct testItemStruct in TestItemStructs)
        {
            // Items go through HubManager.AddItem rather than straight into the database.
            HubManager.AddItem(testItemStruct.BaseItem, testItemStruct.Amount);
        }

        Marketplace.OnNewGame();

        // Adventurer Titles
        foreach (AdventurerTitle adventurerTitle in HubManager.Database.GetAllAdventurerTitles())
        {
            // New title instances are added, so the database's title assets are not put into the
            // current list.
            HubManager.Database.CurrentAdventurerTitles.Add(adventurerTitle.GetNewInstance() as AdventurerTitle);
        }
    }


    #region Struct
    /// <summary>
    /// Pairs an item asset with an amount so test items can be set in the inspector.
    /// </summary>
    [System.Serializable]
    public struct TestItemStruct
    {
        public BaseItem BaseItem;
        public int Amount;
    }
    #endregion
}
