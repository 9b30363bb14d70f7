/*
 * On Start, builds a test battle. It clones each test character with full hit points and mana, and
 * fills a new quest inventory from the configured item stacks. It then initializes the sound and
 * effect managers, creates an enemy encounter, and hands everything to the battle manager before
 * playing the intro.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static UtilityClass;

public class TestSetUp_BattleScene : MonoBehaviour
{
    public TextManager TextManager;
    public GlobalSoundManager GlobalSoundManager;
    public EventManager EventManager;
    public Database Database;
    public Inventory TestInventory;
    public List<Character> TestCharacters;
    public List<ItemStack.ItemStackStruct> TestItems = new List<ItemStack.ItemStackStruct>();
    public BattleManagerV2 BattleManager;
    public EnemyEncounter EnemyEncounter;
    public QuestLocation QuestLocation;

    public EffectManager EffectManager;
    public SoundManager SoundManager;

    // Start is called before the first frame update
    void Start()
    {
        List<Character> playerList = new List<Character>();
        foreach (Character charact in TestCharacters)
        {
            // Works on a copy, so the changes below leave the configured asset untouched.
            Character character = Instantiate(charact);
            // Reads the maximum from the source asset and sets it as the clone's current hit
            // points.
            character.setCurrentHitpoints(charact.getHitpoints());
            character.ChangeMana(character.GetMaxMana());

            playerList.Add(character);
        }

        // A new inventory instance keeps the added items off the TestInventory asset.
        Inventory questInventory = (TestInventory.GetNewInstance() as Inventory);

        foreach (ItemStack itemStack in ConvertItemstackStruct(TestItems))
        {
            questInventory.addItem(itemStack.BaseItem, itemStack.Amount);
        }


        // Init sound manager
        SoundManager.Init(EventManager, GlobalSoundManager);
        // Both managers are given the event manager before the battle manager is initialized and
        // set up.
        EffectManager.Init(EventManager);


        // These numbers are passed through as they are; the encounter is a new instance, not the
        // inspector asset.
        EnemyEncounter encounter = EnemyEncounter.GetNewInstance(70, false);
        encounter.SetEnemyLevels(3, 0);

        BattleManager.Init(TextManager, GlobalSoundManager, EventManager, Database, null);
        // Nulls and empty lists fill the parameters this test does not use.
        BattleManager.SetUpMap(null, new List<BaseNonPlayableCharacter>(), playerList, encounter, 
                                QuestLocation, QuestMapManager.ExhaustionPhases.NONE, BattleMap.GenericMapSizes.SMALL, 
                                BattleManagerV2.BattleStarts.NORMAL, questInventory, new List<ItemStack>(), null, null);
        BattleManager.PlayIntro();
    }
}
