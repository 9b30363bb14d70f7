/*
 * Defines one configurable outcome of an event decision. When run, it sets the popup's music and
 * picture, picks which living characters are targets, grants experience, and then steps page by
 * page through result text and queued effects. HandleResult puts the target list on the
 * EventPopup, applies effects that need no page of their own, and queues the rest. Each later
 * HandleNextPage call shows one text page or runs one queued effect; once both are used up, it
 * moves to a follow-up event or closes the popup. The nested effect class does the per-type work,
 * reads its targets from the popup and hands this result back to the popup's panels, while editor
 * validation checks the asset and flags linked events as follow events.
 */
using System.Collections.Generic;
using UnityEngine;
using MyBox;
using UnityEngine.Localization;
using System;
using System.Linq;

/// <summary>
/// Asset type created from the Unity asset menu; one asset can hold several pages of text plus a
/// list of effects. EventPopup must be assigned before HandleResult or HandleNextPage run, because
/// every step reads through it.
/// </summary>
[CreateAssetMenu(fileName = "New SimpleDecisionResult", menuName = "WorldEvent/SimpleDecisionResult")]
public class EventDecisionResult : ScriptableObject, IEventPopupHandler
{
    /// <summary>
    /// Nothing in this class sets it, so the caller must assign it before HandleResult runs. The
    /// nested effects also reach the quest map manager, text manager and panels through this
    /// reference.
    /// </summary>
    [HideInInspector]
    public EventPopup EventPopup;
    /// <summary>
    /// One optional sound per page index; a page with no matching cue plays none.
    /// </summary>
    public List<AudioClip> AudioCues = new List<AudioClip>();
    /// <summary>
    /// Localized keys paired by index with ResultText. HandleNextPage reads ResultTextKeys[i] for
    /// every ResultText[i], so this list must be at least as long, and OnValidate logs an error
    /// when the two counts differ.
    /// </summary>
    public List<LocalizedString> ResultTextKeys = new List<LocalizedString>();
    /// <summary>
    /// Text of each result page, shown in order by HandleNextPage with variables filled from
    /// GetCustomVariableReplacers.
    /// </summary>
    public List<GameText.GameTextStruct> ResultText = new List<GameText.GameTextStruct>();
    /// <summary>
    /// Index of the next text page. HandleResult resets it to 0, and it only advances while text
    /// pages remain, so once it equals ResultText.Count it stays there.
    /// </summary>
    protected int NextIndex;
    /// <summary>
    /// Event shown after the text and queued effects run out; OnValidate marks it as a follow
    /// event. The battle effects pass it to the battle instead.
    /// </summary>
    public WorldEvent NextEvent;
    /// <summary>
    /// Replaces the popup's picture only when set; null leaves the current picture in place.
    /// </summary>
    public Sprite EventPicture;
    /// <summary>
    /// Raw experience added to the popup's pool in HandleResult; GetExperienceValue gives a
    /// difficulty-scaled version of it.
    /// </summary>
    public int ExperienceValue;
    /// <summary>
    /// When Active, it narrows the living characters that become the popup's targets. When
    /// inactive, every living character is a target and the two actor flags below are ignored.
    /// </summary>
    public ObjectRequirements.ObjectRequirementStruct TargetRequirements;
    /// <summary>
    /// Effects of this result, in list order; immediate ones are applied during HandleResult and
    /// the rest are queued for later pages.
    /// </summary>
    public List<EventDecisionResultEffect> EventDecisionResults = new List<EventDecisionResultEffect>();

    /// <summary>
    /// Queue built by HandleResult from EventDecisionResults. It holds only effects that are not
    /// immediate and have at least one valid character, and HandleNextPage takes them from the
    /// front, one per call.
    /// </summary>
    private List<EventDecisionResult.EventDecisionResultEffect> EventDecisionResultsToResolve = new List<EventDecisionResultEffect>();
    /// <summary>
    /// Checked before TargetOnlyFromNonActor, so when both are set only the actors are candidates.
    /// </summary>
    public bool TargetsOnlyFromActors;
    /// <summary>
    /// Used only when TargetsOnlyFromActors is false; it makes the living characters other than the
    /// actors the candidates.
    /// </summary>
    public bool TargetOnlyFromNonActor;
    /// <summary>
    /// Passed to CloseEventPopup here and by the battle effects.
    /// </summary>
    public bool PreserveEventTile;
    /// <summary>
    /// Handed to the popup on every HandleResult call, including when it is null.
    /// </summary>
    public AudioClip BGMToChangeTo;

    /// <summary>
    /// Entry point for this result. Targets are set on the popup before the effect loop, because
    /// HandledImmediately and HasValidCharactersToTarget both read EventPopup.GetTargets().
    /// NextIndex and the queue are reset so that running the same asset again starts from its first
    /// page.
    /// </summary>
    public virtual void HandleResult()
    {
        EventPopup.SetBGMToChangeTo(BGMToChangeTo);

        if (EventPicture != null)
        {
            EventPopup.SetImageToSwitchTo(EventPicture);
        }
        // Example: requirements are active, TargetOnlyFromNonActor is set, the living characters
        // are A, B and C, and the actors are {A}. The candidates are then B and C, and only those
        // passing DoesCharacterFulfillRequirements become targets.
        List<Character> Targets = new List<Character>();
        if (TargetRequirements.Active)
        {
            List<Character> candidates = new List<Character>();
            if (TargetsOnlyFromActors)
            {
                candidates.AddRange(EventPopup.GetActors());
            }
            else if (TargetOnlyFromNonActor)
            {
                foreach (Character character in EventPopup.QuestMapManager.GetLivingCharacters())
                {
                    if (!EventPopup.GetActors().Contains(character))
                    {
                        candidates.Add(character);
                    }
                }
            }
            else
            {
                candidates.AddRange(EventPopup.QuestMapManager.GetLivingCharacters());
            }
            foreach (var candidate in candidates)
            {
                if (TargetRequirements.DoesCharacterFulfillRequirements(candidate))
                {
                    Targets.Add(candidate);
                }
            }
        }
        else
        {
            // Without active requirements every living character is a target, whatever the actor
            // flags say.
            Targets.AddRange(EventPopup.QuestMapManager.GetLivingCharacters());
        }
        EventPopup.SetTargets(Targets);
        // Adds the unscaled ExperienceValue, not the result of GetExperienceValue.
        EventPopup.AddExperiencePointsToDistribute(ExperienceValue);

        NextIndex = 0;
        // Cleared so that effects left over from an earlier run of this asset are not replayed.
        EventDecisionResultsToResolve.Clear();
        // Each effect is first offered to HandledImmediately, and true means it has already taken
        // effect. Otherwise it is queued only if HasValidCharactersToTarget finds someone, and
        // that call also fills the effect's ValidCharacters for later use. Battle types always
        // pass that check, while any other effect with no valid character is dropped without
        // notice.
        foreach (var resulteffect in EventDecisionResults)
        {
            if (!resulteffect.HandledImmediately(this))
            {
                if (resulteffect.HasValidCharactersToTarget(this))
                {
                    EventDecisionResultsToResolve.Add(resulteffect);
                }
            }
        }
        // Shows the first text page right away, or the first queued effect if there is no text.
        HandleNextPage();
    }

    /// <summary>
    /// Returns ExperienceValue scaled by quest difficulty; zero returns at once without touching
    /// the popup. Example: ExperienceValue 20, Difficulty 2 and an extra modifier of 0.1 give a
    /// factor of 1 + 0.2 = 1.2, and 20 × 1.2 = 24, rounded with RoundToInt.
    /// </summary>
    public int GetExperienceValue()
    {
        if (ExperienceValue == 0)
            return 0;

        float Modifier = 1 + EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty * GlobalVariableTable.GetInstance().ExperienceEventDifficultyExtraModifier;

        return Mathf.RoundToInt(ExperienceValue * Modifier);
    }

    /// <summary>
    /// Virtual hook for subclasses; by default it returns the popup's replacers, which fill the
    /// variables in each text page.
    /// </summary>
    public virtual List<VariableReplacer> GetCustomVariableReplacers()
    {
        return EventPopup.GetCustomVariableReplacers();
    }

    /// <summary>
    /// Advances exactly one step per call, in this priority: the next text page, then the first
    /// queued effect, then the follow event, otherwise closing the popup. The text and effect
    /// branches return at once, leaving later steps to later calls. The popup receives this result
    /// along with the description, and the effects pass it to their panels.
    /// </summary>
    public virtual void HandleNextPage()
    {
        // Played before the text check, so a cue can also sound on a call that runs an effect or
        // ends the sequence.
        if (NextIndex < AudioCues.Count)
        {
            EventPopup.SetEffectSound(AudioCues[NextIndex]);
        }
        if (NextIndex < ResultText.Count)
        {
            // Reads ResultTextKeys at the same index as ResultText, so the key list must cover
            // every text entry.
            EventPopup.SetEventDescription(UtilityClass.GetLocalizedStringTextWithVariables(ResultTextKeys[NextIndex], ResultText[NextIndex], GetCustomVariableReplacers()), this);
            NextIndex++;
            return;
        }
        else if (EventDecisionResultsToResolve.Count > 0)
        {
            // Runs the effect before removing it. The effect relies on the ValidCharacters
            // gathered when it was queued.
            EventDecisionResultsToResolve[0].HandleResult(this);
            EventDecisionResultsToResolve.RemoveAt(0);
            return;
        }
        else if (NextEvent != null)
        {
            // Chains into NextEvent with the current handler, text manager, actors and tile, so
            // the same actors carry over.
            EventPopup.SetFollowEvent(NextEvent, EventPopup.CurrentEventHandler, EventPopup.TextManager, EventPopup.GetActors(), EventPopup.GetCurrentEventTile());

        }
        else { EventPopup.CloseEventPopup(PreserveEventTile); }
    }

    /// <summary>
    /// Unity editor validation callback. Each effect checks its own fields, NextEvent is forced to
    /// be a follow event (the inner check only skips a redundant write), and an error is logged
    /// when the text and key counts differ.
    /// </summary>
    void OnValidate()
    {
        foreach (EventDecisionResultEffect effect in EventDecisionResults)
        {
            effect.OnValidate(this);
        }
        if (NextEvent != null)
        {
            if (!NextEvent.FollowEvent)
            {
                NextEvent.FollowEvent = true;
            }
        }
        if(ResultText.Count != ResultTextKeys.Count)
        {
            Debug.LogError(name + ": Missing Keys", this);
        }
    }

    /// <summary>
    /// One configurable effect of a result, serializable so it is edited inline in the asset. The
    /// MyBox ConditionalField attributes show each field in the inspector only for the listed
    /// effect types. Every enum value below is handled by exactly one of HandledImmediately or
    /// HandleResult.
    /// </summary>
    [System.Serializable]
    public class EventDecisionResultEffect
    {
        /// <summary>
        /// Per-effect filter applied to the candidates picked by the flags below. Those candidates
        /// start from the popup's targets, which the owning result set.
        /// </summary>
        public ObjectRequirements.ObjectRequirementStruct TargetRequirements;
        public bool TargetsOnlyFromActors;
        public bool TargetOnlyFromNonActor;

        /// <summary>
        /// The type picks the branch that applies. Eleven types are applied immediately in
        /// HandledImmediately, and the other fifteen run as pages in HandleResult.
        /// </summary>
        public enum EventDecisionResultEffectTypes
        {
            MORALE_RESULT,
            HEALTH_RESULT,
            BATTLE_RESULT,
            ITEMS_LOST_RESULT,
            QUESTGOAL_ACHIEVED,
            QUEST_STATE_RESULT,
            RANDOMIZED_REWARDS_RESULT,
            STATIC_REWARDS_RESULT,
            VIGOR_RESULT,
            TRAIT_RESULT,
            QUESTMAPEFFECT_RESULT,
            CHARACTER_JOINS_RESULT,
            QUESTMAP_STATUSEFFECT_RESULT,
            ITEMS_LOST_VALUE_RESULT,
            STORYPOINT_RESULT,
            MOODCHANGE_RESULT,
            QUEST_FAILED_RESULT,
            QUEST_CHARACTER_RESULT,
            ALLY_JOINS_RESULT,
            SURVIVAL_BATTLERESULT,
            STAT_GAIN_RESULT,
            SKILLPOINT_RESULT,
            STATIC_BATTLE_RESULT,
            QUESTMAPEFFECT_RESULT_REMOVE,
            CHANGE_CHARACTER_PORTRAIT,
            TRIGGER_STEAM_ACHIEVEMENT,
        }

        public EventDecisionResultEffectTypes EventDecisionResultEffectType;
        /// <summary>
        /// Base amount for HEALTH_RESULT and MORALE_RESULT before the random Variance percentage is
        /// applied.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.HEALTH_RESULT, EventDecisionResultEffectTypes.MORALE_RESULT)]
        public int Damage;
        /// <summary>
        /// Percent spread around Damage; for example, 20 gives a roll between 80 and 119 percent.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.HEALTH_RESULT, EventDecisionResultEffectTypes.MORALE_RESULT)]
        public int Variance;
        /// <summary>
        /// When true, the amount heals or raises morale instead of reducing it.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.HEALTH_RESULT, EventDecisionResultEffectTypes.MORALE_RESULT)]
        public bool Restore;
        [ConditionalField(nameof(EventDecisionResultEffectType), false , EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public EnemyEncounter StaticEncounter;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT)]
        public EncounterTable EncounterTable;

        /// <summary>
        /// Start type passed to the battle for BATTLE_RESULT and STATIC_BATTLE_RESULT; survival
        /// battles always start as SURVIVAL.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public BattleManagerV2.BattleStarts BattleResultType;
        /// <summary>
        /// Ally templates; GetAllies creates a fresh instance of each instead of passing the
        /// templates themselves.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public CollectionWrapper<BaseNonPlayableCharacter> AdditionalAllies = new CollectionWrapper<BaseNonPlayableCharacter>();
        /// <summary>
        /// Item stacks added to battle rewards as the new instances returned by GetNewInstance.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public CollectionWrapper<ItemStack> AdditionalRewards = new CollectionWrapper<ItemStack>();
        /// <summary>
        /// Builds the ally list for a battle. Each template in AdditionalAllies becomes a new
        /// instance, initialized at the level suited to the quest difficulty plus the map's enemy
        /// level modifier, and the map's global allies are appended after them. Example: an
        /// appropriate level of 5 and a modifier of 2 give level 7.
        /// </summary>
        private List<BaseNonPlayableCharacter> GetAllies(QuestMapManager questMapManager)
        {
            List<BaseNonPlayableCharacter> Allies = new List<BaseNonPlayableCharacter>();
            foreach (var ally in AdditionalAllies.Value)
            {
                BaseNonPlayableCharacter BaseNonPlayableCharacter = Instantiate(ally);
                BaseNonPlayableCharacter.InitWithLevel(BaseNonPlayableCharacter.GetApproriateLevel(questMapManager.GlobalDatabase.CurrentQuest.Difficulty) + questMapManager.GetEnemyLevelModifier(), questMapManager.GlobalDatabase);
                Allies.Add(BaseNonPlayableCharacter);
            }
            Allies.AddRange(questMapManager.GetGlobalAllies());
            return Allies;
        }
        /// <summary>
        /// Loot tables rolled into the battle rewards; the battle branches check this field for
        /// null before using it.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.SURVIVAL_BATTLERESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public CollectionWrapper<LootTableValueDriven> LootTableValueDrivens;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.SURVIVAL_BATTLERESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public WorldEvent FleeEvent;
        /// <summary>
        /// Added to 1 to scale the enemy encounter points, so 0.5 turns 100 points into 150.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.SURVIVAL_BATTLERESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public float PointsExtraMultiplier;
        /// <summary>
        /// Passed to encounter creation for the two regular battle types; the survival branch reads
        /// it to choose elite encounters.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.BATTLE_RESULT, EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)]
        public bool Elite;

        /// <summary>
        /// Achievement identifier passed to the Steam achievement manager.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.TRIGGER_STEAM_ACHIEVEMENT)]
        public string RelatedString;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.ITEMS_LOST_RESULT)]
        public CollectionWrapper<ItemStack.ItemStackStruct> LostItems;
        /// <summary>
        /// Chooses whether LostItems go to the popup's guild removal list or its party removal
        /// list.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.ITEMS_LOST_RESULT)]
        public bool GuildItems;
        /// <summary>
        /// Minimum total item value that ITEMS_LOST_VALUE_RESULT takes from the party; the last
        /// item taken can push the total past it.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.ITEMS_LOST_VALUE_RESULT)]
        public int LostValue;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUESTGOAL_ACHIEVED)]
        public QuestGoal QuestGoal;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUEST_STATE_RESULT)]
        public CollectionWrapper<SpecialQuest.QuestValues> QuestValues;


        /// <summary>
        /// Rolled with the map's loot modifier and tier bounds, and the items are queued through
        /// AddItemsToAdd instead of being added directly.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.RANDOMIZED_REWARDS_RESULT)]
        public CollectionWrapper<LootTableValueDriven> LootTables;
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.STATIC_REWARDS_RESULT)]
        public CollectionWrapper<ItemStack.ItemStackStruct> Rewards;

        /// <summary>
        /// Amount passed to IncreaseVigor or ReduceVigor, depending on the IncreaseVigor flag
        /// below.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.VIGOR_RESULT)]
        public int VigorAmount;
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.VIGOR_RESULT)]
        public bool IncreaseVigor;

        /// <summary>
        /// When true, Trait is removed by its ID; otherwise it is added.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.TRAIT_RESULT)]
        public bool LoseTrait;
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.TRAIT_RESULT)]
        public Trait Trait;

        /// <summary>
        /// Duration, counted in encounters, of each QuestMapStatusEffect this effect creates.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUESTMAP_STATUSEFFECT_RESULT)]
        public int StatusEffectDuration;
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUESTMAP_STATUSEFFECT_RESULT)]
        public SpriteScriptableObject StatusEffectIcon;

        /// <summary>
        /// Effects to add as new instances, or, for the remove type, to match by ID against the
        /// quest's current effects.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUESTMAPEFFECT_RESULT, EventDecisionResultEffectTypes.QUESTMAPEFFECT_RESULT_REMOVE)]
        public CollectionWrapper<QuestMapEffect> QuestMapEffects = new CollectionWrapper<QuestMapEffect>();

        /// <summary>
        /// Each template yields one recruited character.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.CHARACTER_JOINS_RESULT)]
        public CollectionWrapper<CharacterTemplate> CharacterTemplates = new CollectionWrapper<CharacterTemplate>();

        /// <summary>
        /// For special quests the story point is held until the quest completes; for other quests
        /// it is reached at once.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.STORYPOINT_RESULT)]
        public StoryManager.StoryPoints Storypoint;
        /// <summary>
        /// Templates instantiated separately for each character, so no two characters share a
        /// StatusEffect object.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUESTMAP_STATUSEFFECT_RESULT)]
        public CollectionWrapper<StatusEffect> StatusEffects = new CollectionWrapper<StatusEffect>();

        /// <summary>
        /// Templates instantiated, levelled and added to the global database's additional allies.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.ALLY_JOINS_RESULT)]
        public CollectionWrapper<BaseNonPlayableCharacter> Allies = new CollectionWrapper<BaseNonPlayableCharacter>();
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.MOODCHANGE_RESULT)]
        public MoodChange MoodChange;
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.STAT_GAIN_RESULT)]
        public CollectionWrapper<AssignmentOutcomeSimple.StatGainStruct> StatGains = new CollectionWrapper<AssignmentOutcomeSimple.StatGainStruct>();
        /// <summary>
        /// Source of the single character that joins the quest in QUEST_CHARACTER_RESULT.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.QUEST_CHARACTER_RESULT)]
        public CharacterTemplate CharacterTemplate;

        /// <summary>
        /// Number of AddSkillPoint calls made per valid character; zero or less adds none.
        /// </summary>
        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.SKILLPOINT_RESULT)]
        public int Skillpoints;

        [ConditionalField(nameof(EventDecisionResultEffectType), false, EventDecisionResultEffectTypes.CHANGE_CHARACTER_PORTRAIT)]
        public SpriteScriptableObject SpriteScriptableObject;

        /// <summary>
        /// Filled by HasValidCharactersToTarget and read by the effect's HandleResult. It is only
        /// current after that method has run for this result.
        /// </summary>
        private List<Character> ValidCharacters = new List<Character>();

        /// <summary>
        /// Applies the types that need no page of their own and returns true for them; every other
        /// type returns false so the owning result can queue it. It runs during HandleResult after
        /// the popup's targets are set but before HasValidCharactersToTarget. Types that need
        /// targets here therefore compute them through GetValidCharacters rather than
        /// ValidCharacters.
        /// </summary>
        public bool HandledImmediately(EventDecisionResult eventDecisionResult)
        {
            switch (EventDecisionResultEffectType)
            {
                // Counts as handled even when no character qualifies; the loop then does nothing.
                case EventDecisionResultEffectTypes.CHANGE_CHARACTER_PORTRAIT:
                    {
                        List<Character> Targets = GetValidCharacters(eventDecisionResult);
                        foreach (Character character in Targets)
                        {
                            character.SetCustomPortrait(SpriteScriptableObject);
                        }
                        return true;
                    }
                // Acts on the whole party through the quest map manager, not on targets.
                case EventDecisionResultEffectTypes.VIGOR_RESULT:
                    {
                        if (!IncreaseVigor)
                        {
                            eventDecisionResult.EventPopup.QuestMapManager.ReduceVigor(VigorAmount);
                        }
                        else
                        {
                            eventDecisionResult.EventPopup.QuestMapManager.IncreaseVigor(VigorAmount);
                        }
                        return true;
                    }
                case EventDecisionResultEffectTypes.TRIGGER_STEAM_ACHIEVEMENT:
                    {
                        eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.SteamAchievementManager.CheckAchievementDirectly(RelatedString, true);
                        return true;
                    }
                // The goal is recorded on the popup, not completed here.
                case EventDecisionResultEffectTypes.QUESTGOAL_ACHIEVED:
                    {
                        eventDecisionResult.EventPopup.QuestGoalsToComplete.Add(QuestGoal);
                        return true;
                    }
                // Only special quests take quest values. For any other quest category nothing
                // happens, but the effect still counts as handled. The values are copied into a
                // new list before they are added.
                case EventDecisionResultEffectTypes.QUEST_STATE_RESULT:
                    {
                        if (eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                        {
                            SpecialQuest specialQuest = (SpecialQuest)eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest;
                            List<SpecialQuest.QuestValues> questlist = new List<SpecialQuest.QuestValues>();
                            foreach (var item in QuestValues.Value)
                            {
                                questlist.Add(item);
                            }
                            specialQuest.AddQuestValues(questlist, eventDecisionResult.EventPopup.QuestMapManager.Dungeon);
                        }
                        return true;
                    }
                // Each listed effect is added as the instance GetNewInstance returns, and
                // LoadQuestMapEffects runs once after all are added.
                case EventDecisionResultEffectTypes.QUESTMAPEFFECT_RESULT:
                    {
                        foreach (var effect in QuestMapEffects.Value)
                        {
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuestMapEffects.Add((effect.GetNewInstance() as QuestMapEffect));
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.LoadQuestMapEffects();
                        return true;
                    }
                // For each listed effect, removes the first current effect with the same ID, so at
                // most one entry goes per listed effect. When no ID matches, Remove receives null
                // and removes nothing unless the list holds a null entry.
                case EventDecisionResultEffectTypes.QUESTMAPEFFECT_RESULT_REMOVE:
                    {
                        foreach (var effect in QuestMapEffects.Value)
                        {
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuestMapEffects.Remove(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuestMapEffects.FirstOrDefault(effect1 => effect1.ID == effect.ID));
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.LoadQuestMapEffects();
                        return true;
                    }
                // Special quests hold the story point in AdditionalStoryPointsToAddOnComplete;
                // other quests trigger it immediately.
                case EventDecisionResultEffectTypes.STORYPOINT_RESULT:
                    {
                        if (eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL)
                        {
                            ((SpecialQuest)eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest).AdditionalStoryPointsToAddOnComplete.Add(Storypoint);
                        }
                        else
                        {
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.OnStoryPointReached(Storypoint);
                        }
                        return true;
                    }
                case EventDecisionResultEffectTypes.MOODCHANGE_RESULT:
                    {
                        // Mood changes use GetValidCharacters because this runs before
                        // ValidCharacters is filled.
                        foreach (var character in GetValidCharacters(eventDecisionResult))
                        {
                            character.AddMoodChange(MoodChange);
                        }
                        return true;
                    }
                // Only sets the popup's QuestFailed flag; nothing else in this file acts on it.
                case EventDecisionResultEffectTypes.QUEST_FAILED_RESULT:
                    {
                        eventDecisionResult.EventPopup.QuestFailed = true;
                        return true;
                    }
                // Each ally template is instantiated, initialized at the template's appropriate
                // level for the quest difficulty plus the enemy level modifier, and stored in the
                // global database's AdditionalAllies.
                case EventDecisionResultEffectTypes.ALLY_JOINS_RESULT:
                    {
                        foreach (var ally in Allies.Value)
                        {
                            BaseNonPlayableCharacter BaseNonPlayableCharacter = Instantiate(ally);
                            BaseNonPlayableCharacter.InitWithLevel(ally.GetApproriateLevel(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty) + eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier(), eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase);
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.AdditionalAllies.Add(BaseNonPlayableCharacter);
                        }
                        return true;
                    }
                // All other types are queued and run later as pages by HandleResult.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Decides whether a queued effect has anyone to act on and stores the chosen characters in
        /// ValidCharacters for HandleResult. Battle types return true at once without touching
        /// ValidCharacters, since their branches never read it. Candidates are the popup's targets,
        /// replaced by the actors or by the living non-actors when a flag is set, with
        /// TargetsOnlyFromActors taking precedence. TargetRequirements then filters them, and an
        /// empty result returns false, so the owner drops the effect.
        /// </summary>
        public bool HasValidCharactersToTarget(EventDecisionResult eventDecisionResult)
        {
            if (EventDecisionResultEffectType == EventDecisionResultEffectTypes.BATTLE_RESULT || EventDecisionResultEffectType == EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT)
            {
                return true;
            }
            // A new list on each call, so a list handed to a panel by an earlier run is not
            // altered.
            ValidCharacters = new List<Character>();
            List<Character> Targets = eventDecisionResult.EventPopup.GetTargets();
            if (TargetsOnlyFromActors)
            {
                Targets = eventDecisionResult.EventPopup.GetActors();
            }
            else if (TargetOnlyFromNonActor)
            {
                Targets.Clear();
                foreach (Character character in eventDecisionResult.EventPopup.QuestMapManager.GetLivingCharacters())
                {
                    if (!eventDecisionResult.EventPopup.GetActors().Contains(character))
                    {
                        Targets.Add(character);
                    }
                }
            }

            if (TargetRequirements.Active)
            {
                foreach (Character character in Targets)
                {
                    if (TargetRequirements.DoesCharacterFulfillRequirements(character))
                    {
                        ValidCharacters.Add(character);
                    }
                }
            }
            else
            {
                ValidCharacters.AddRange(Targets);
            }
            return ValidCharacters.Count > 0;
        }

        /// <summary>
        /// Same selection as HasValidCharactersToTarget, but it returns a new list and leaves
        /// ValidCharacters alone; the immediate effects use it because they run before that method.
        /// Example: popup targets A and B, no flags set, and requirements met only by B returns
        /// [B].
        /// </summary>
        public List<Character> GetValidCharacters(EventDecisionResult eventDecisionResult)
        {
            List<Character> ValidTargets = new List<Character>();
            List<Character> Targets = eventDecisionResult.EventPopup.GetTargets();
            if (TargetsOnlyFromActors)
            {
                Targets = eventDecisionResult.EventPopup.GetActors();
            }
            else if (TargetOnlyFromNonActor)
            {
                Targets.Clear();
                foreach (Character character in eventDecisionResult.EventPopup.QuestMapManager.GetLivingCharacters())
                {
                    if (!eventDecisionResult.EventPopup.GetActors().Contains(character))
                    {
                        Targets.Add(character);
                    }
                }
            }

            if (TargetRequirements.Active)
            {
                foreach (Character character in Targets)
                {
                    if (TargetRequirements.DoesCharacterFulfillRequirements(character))
                    {
                        ValidTargets.Add(character);
                    }
                }
            }
            else
            {
                ValidTargets.AddRange(Targets);
            }
            return ValidTargets;
        }

        /// <summary>
        /// Runs one queued effect as a page. Each branch changes game state and then shows a panel
        /// or starts a battle, passing the owning result along. It reads ValidCharacters, which
        /// HasValidCharactersToTarget filled when the owner queued this effect, so calling it
        /// without that step would work on old or empty targets.
        /// </summary>
        public void HandleResult(EventDecisionResult eventDecisionResult)
        {
            switch (EventDecisionResultEffectType)
            {
                case EventDecisionResultEffectTypes.TRAIT_RESULT:
                    {
                        // The label text depends on gain or loss, and the same Trait is passed to
                        // the panel either way.
                        string name;
                        if (LoseTrait)
                        {
                            name = UtilityClass.GetLocalizedStringTextWithVariables(eventDecisionResult.EventPopup.TraitLostGameTextKey, eventDecisionResult.EventPopup.TraitLostGameText);
                            foreach (var character in ValidCharacters)
                            {
                                character.RemoveTrait(Trait.ID);
                            }

                        }
                        else
                        {
                            name = UtilityClass.GetLocalizedStringTextWithVariables(eventDecisionResult.EventPopup.TraitGainedGameTextKey, eventDecisionResult.EventPopup.TraitGainedGameText);
                            foreach (var character in ValidCharacters)
                            {
                                character.AddTrait(Trait);
                            }
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();
                        eventDecisionResult.EventPopup.SetAdventurersPanel(name, Trait, null, ValidCharacters, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.QUEST_CHARACTER_RESULT:
                    {
                        // Creates a random character from the template with 1 as the last
                        // argument. It is marked as embarking and added with AddQuestCharacter
                        // rather than RecruitCharacter, and its name fills #CHARACTER1 in the
                        // joined text.
                        Character character = CharacterTemplate.GetRandomCharacter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase, eventDecisionResult.EventPopup.TextManager, 1);
                        character.OnEmbarkOnQuest(false);
                        string name = UtilityClass.GetLocalizedStringTextWithVariables(eventDecisionResult.EventPopup.QuestCharacterJoinedGameTextKey, eventDecisionResult.EventPopup.QuestCharacterJoinedGameText, new List<VariableReplacer>
                        {
                            new VariableReplacer("#CHARACTER1", character.GetName(eventDecisionResult.EventPopup.TextManager))
                        });
                        eventDecisionResult.EventPopup.QuestMapManager.AddQuestCharacter(character);
                        eventDecisionResult.EventPopup.SetAdventurersPanel(name, Trait, null, new List<Character>() { character }, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.STATIC_REWARDS_RESULT:
                    {
                        // Each reward struct becomes a new ItemStack and goes straight into the
                        // map's items through AddItems, unlike randomized rewards, which go
                        // through AddItemsToAdd.
                        List<ItemStack> Items = new List<ItemStack>();
                        foreach (var item in Rewards.Value)
                        {
                            ItemStack ItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                            ItemStack.InitItemStack(item.BaseItem, item.Amount);
                            Items.Add(ItemStack);
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.AddItems(Items);
                        eventDecisionResult.EventPopup.ShowRewards(Items, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.RANDOMIZED_REWARDS_RESULT:
                    {
                        List<ItemStack> Items = new List<ItemStack>();
                        foreach (var lt in LootTables.Value)
                        {
                            // Each table is rolled with the map's loot modifier and tier bounds
                            // and no guaranteed-rarity entries.
                            Items.AddRange(lt.GetRandomRewards(eventDecisionResult.EventPopup.QuestMapManager.GetLootModifier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMaxTier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMinTier(), new List<LootTableBase.GuaranteedRarityAmountStruct>()));
                        }

                        eventDecisionResult.EventPopup.QuestMapManager.AddItemsToAdd(Items);
                        eventDecisionResult.EventPopup.ShowRewards(Items, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.HEALTH_RESULT:
                    {
                        foreach (var character in ValidCharacters)
                        {
                            // Rolled per character. Random.Range with ints excludes the upper
                            // bound, so Damage 10 and Variance 20 give 10 × 80..119 / 100, which
                            // rounds to 8 through 12. The int product is divided by 100f so the
                            // fraction is kept until rounding.
                            int ActualHealth = Mathf.RoundToInt(Damage * UnityEngine.Random.Range(100 - Variance, 100 + Variance) / 100f);
                            if (!Restore)
                            {
                                // Damage is capped at one below current hitpoints, so the amount
                                // never reaches them; current 5 and a roll of 9 become 4.
                                if (ActualHealth >= character.getCurrentHitpoints())
                                {
                                    ActualHealth = character.getCurrentHitpoints() - 1;
                                }
                                character.DamageCharacter(ActualHealth);
                                eventDecisionResult.EventPopup.QuestMapManager.GlobalSoundManager.PlayMoraleLossSound();
                            }
                            else
                            {
                                // Healing is passed the character's hitpoints stat as its limit,
                                // and the gain sound plays once per character.
                                character.HealCharacter(ActualHealth, character.GetBattleStat(UtilityClass.BattleStats.HITPOINTS));
                                eventDecisionResult.EventPopup.QuestMapManager.GlobalSoundManager.PlayMoraleGainSound();
                            }
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();

                        string TextID;
                        if (Restore)
                        {
                            TextID = "RESTORE_EVENT_RESULT";
                        }
                        else
                        {
                            TextID = "DAMAGE_EVENT_RESULT";
                        }
                        string text = eventDecisionResult.EventPopup.TextManager.GetTextByID(TextID);
                        eventDecisionResult.EventPopup.SetAdventurersPanel(text, null, null, ValidCharacters, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.MORALE_RESULT:
                    {
                        foreach (var character in ValidCharacters)
                        {
                            // Same roll as the health branch, per character. A reduction is capped
                            // at one below current morale, and the gain or loss sound plays once
                            // after the loop rather than per character.
                            int ActualMorale = Mathf.RoundToInt(Damage * UnityEngine.Random.Range(100 - Variance, 100 + Variance) / 100f);

                            if (!Restore)
                            {
                                if (ActualMorale >= character.GetCurrentMorale())
                                {
                                    ActualMorale = character.GetCurrentMorale() - 1;
                                }
                                character.ReduceMorale(ActualMorale);
                            }
                            else
                            {
                                character.IncreaseMorale(ActualMorale);
                            }
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();
                        string TextID;
                        if (Restore)
                        {
                            TextID = "MORALERESTORE_EVENT_RESULT";
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalSoundManager.PlayMoraleGainSound();
                        }
                        else
                        {
                            TextID = "MORALEDAMAGE_EVENT_RESULT";
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalSoundManager.PlayMoraleLossSound();
                        }
                        string text = eventDecisionResult.EventPopup.TextManager.GetTextByID(TextID);
                        eventDecisionResult.EventPopup.SetAdventurersPanel(text, null, null, ValidCharacters, eventDecisionResult);
                        break;
                    }
                // Closes the popup, honouring PreserveEventTile, before building the battle.
                // Encounter points are scaled by 1 + PointsExtraMultiplier and rounded, so 80
                // points with 0.25 give 100. NextEvent and FleeEvent go to the battle rather than
                // through HandleNextPage.
                case EventDecisionResultEffectTypes.STATIC_BATTLE_RESULT:
                    {
                        eventDecisionResult.EventPopup.CloseEventPopup(eventDecisionResult.PreserveEventTile);
                        EnemyEncounter Encounter = StaticEncounter.GetNewInstance(Mathf.RoundToInt(eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints() * (1 + PointsExtraMultiplier)), Elite);
                        Encounter.SetEnemyLevels(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                        List<ItemStack> AdditionalRewards = new List<ItemStack>();
                        foreach (var item in this.AdditionalRewards.Value)
                        {
                            AdditionalRewards.Add(item.GetNewInstance());
                        }
                        if (LootTableValueDrivens != null)
                        {
                            foreach (var Loottable in LootTableValueDrivens.Value)
                            {
                                AdditionalRewards.AddRange(Loottable.GetRandomRewards(eventDecisionResult.EventPopup.QuestMapManager.GetLootModifier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMaxTier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMinTier(), new List<LootTableBase.GuaranteedRarityAmountStruct>()));
                            }
                        }
                        // Pending items in the global ItemsToAdd are moved into this battle's
                        // rewards and the list is cleared, so they are not granted again through
                        // that list.
                        if (eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Count > 0)
                        {
                            AdditionalRewards.AddRange(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd);
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Clear();
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.StartBattleEncounter(null, GetAllies(eventDecisionResult.EventPopup.QuestMapManager), Encounter, BattleResultType, AdditionalRewards, eventDecisionResult.NextEvent, FleeEvent);
                        break;
                    }
                // Same as STATIC_BATTLE_RESULT, except the encounter comes from EncounterTable by
                // the quest's enemy rank; OnValidate reports a missing table.
                case EventDecisionResultEffectTypes.BATTLE_RESULT:
                    {
                        eventDecisionResult.EventPopup.CloseEventPopup(eventDecisionResult.PreserveEventTile);
                        EnemyEncounter Encounter = EncounterTable.GetEnemyEncounterByRank(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, Mathf.RoundToInt(eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints() * (1 + PointsExtraMultiplier)), Elite);
                        Encounter.SetEnemyLevels(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                        List<ItemStack> AdditionalRewards = new List<ItemStack>();
                        foreach (var item in this.AdditionalRewards.Value)
                        {
                            AdditionalRewards.Add(item.GetNewInstance());
                        }
                        if (LootTableValueDrivens != null)
                        {
                            foreach (var lt in LootTableValueDrivens.Value)
                            {
                                AdditionalRewards.AddRange(lt.GetRandomRewards(eventDecisionResult.EventPopup.QuestMapManager.GetLootModifier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMaxTier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMinTier(), new List<LootTableBase.GuaranteedRarityAmountStruct>()));
                            }
                        }
                        if (eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Count > 0)
                        {
                            AdditionalRewards.AddRange(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd);
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.ItemsToAdd.Clear();
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.StartBattleEncounter(null, GetAllies(eventDecisionResult.EventPopup.QuestMapManager), Encounter, BattleResultType, AdditionalRewards, eventDecisionResult.NextEvent, FleeEvent);
                        break;
                    }
                // Requires the current quest to be a SurvivalQuest: the as-cast yields null for
                // any other quest type, and the wave code reads Quest.QuestLocation. The battle
                // always starts as SURVIVAL with the first encounter of the wave chain built
                // below.
                case EventDecisionResultEffectTypes.SURVIVAL_BATTLERESULT:
                    {
                        List<ItemStack> AdditionalRewards = new List<ItemStack>();
                        eventDecisionResult.EventPopup.CloseEventPopup(eventDecisionResult.PreserveEventTile);
                        SurvivalQuest Quest = eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest as SurvivalQuest;
                        eventDecisionResult.EventPopup.CloseEventPopup(eventDecisionResult.PreserveEventTile);

                        EnemyEncounter Current = null;
                        if (Elite)
                        {
                            Current = Quest.QuestLocation.GetRandomEliteEnemyEncounter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints(), eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                        }
                        else
                        {
                            Current = Quest.QuestLocation.GetRandomEnemyEncounter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints(), eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                        }

                        if (LootTableValueDrivens != null)
                        {
                            foreach (var lt in LootTableValueDrivens.Value)
                            {
                                // Survival loot gets a loot-modifier bonus of 0.25 per difficulty
                                // level, so a modifier of 1.0 at difficulty 2 becomes 1.5. Each
                                // table also gets one guaranteed item at the map's maximum tier.
                                AdditionalRewards.AddRange(lt.GetRandomRewards(eventDecisionResult.EventPopup.QuestMapManager.GetLootModifier() + .25f * eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetLootMaxTier(), eventDecisionResult.EventPopup.QuestMapManager.GetLootMinTier(), new List<LootTableBase.GuaranteedRarityAmountStruct>() {
                                    new LootTableBase.GuaranteedRarityAmountStruct{GuaranteedAmount = 1, Tier = eventDecisionResult.EventPopup.QuestMapManager.GetLootMaxTier()}
                                    }));
                            }
                        }

                        // Links WaveAmount - 1 follow encounters behind Current, each reached
                        // through FollowEncounter with a timer of 3. Example: WaveAmount 3 builds
                        // Current → A → B, while WaveAmount 1 or less leaves Current on its own.
                        EnemyEncounter Follow = Current;
                        for (int i = 0; i < Quest.WaveAmount - 1; i++)
                        {
                            EnemyEncounter FollowEncounter = null;
                            if (Elite)
                            {
                                FollowEncounter = Quest.QuestLocation.GetRandomEliteEnemyEncounter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints(), eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                            }
                            else
                            {
                                FollowEncounter = Quest.QuestLocation.GetRandomEnemyEncounter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.EnemyRank, eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.Difficulty, eventDecisionResult.EventPopup.QuestMapManager.GetEnemyEncounterPoints(), eventDecisionResult.EventPopup.QuestMapManager.GetEnemyLevelModifier());
                            }
                            Follow.FollowEncounter = FollowEncounter;
                            Follow.FollowEncounterTimer = 3;
                            Follow = FollowEncounter;
                        }

                        List<BaseNonPlayableCharacter> Allies = GetAllies(eventDecisionResult.EventPopup.QuestMapManager);

                        eventDecisionResult.EventPopup.QuestMapManager.StartBattleEncounter(null, Allies, Current, BattleManagerV2.BattleStarts.SURVIVAL, AdditionalRewards, eventDecisionResult.NextEvent, FleeEvent);
                        break;
                    }
                // Display stacks are built for the panel, and the raw structs go to the popup's
                // guild or party removal list; no inventory is changed here.
                case EventDecisionResultEffectTypes.ITEMS_LOST_RESULT:
                    {
                        List<ItemStack> ItemString = new List<ItemStack>();

                        foreach (var item in LostItems.Value)
                        {
                            ItemStack ItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                            ItemStack.InitItemStack(item.BaseItem, item.Amount);
                            ItemString.Add(ItemStack);
                        }
                        if (GuildItems)
                        {
                            eventDecisionResult.EventPopup.ItemsToRemoveFromGuild.AddRange(LostItems.Value);
                        }
                        else
                        {
                            eventDecisionResult.EventPopup.ItemsToRemoveFromParty.AddRange(LostItems.Value);
                        }
                        eventDecisionResult.EventPopup.ShowLostItem(ItemString, eventDecisionResult);
                        break;
                    }
                case EventDecisionResultEffectTypes.ITEMS_LOST_VALUE_RESULT:
                    {
                        List<ItemStack> ItemString = new List<ItemStack>();

                        int count = 0;
                        List<ItemStack> Items = new List<ItemStack>();

                        // For a normal collect quest, the quest item's ID is excluded, so the loss
                        // never picks the item the quest asks for.
                        List<string> PossibleUnwantedIDs = new List<string>();
                        if (eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest.GetQuestCategory() == BaseQuest.QuestCategories.NORMAL)
                        {
                            NormalQuest normalQuest = eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.CurrentQuest as NormalQuest;
                            if (normalQuest.GetQuestType() == NormalQuest.QuestTypes.COLLECT)
                            {
                                CollectQuest collectQuest = normalQuest as CollectQuest;
                                PossibleUnwantedIDs.Add(collectQuest.QuestItem.ID);
                            }
                        }
                        // Candidates are the stacks returned by GetNewInstance, and amounts are
                        // only decremented on those; the party loses items through
                        // ItemsToRemoveFromParty.
                        foreach (var item in eventDecisionResult.EventPopup.QuestMapManager.GetPartyInventory().Items)
                        {
                            if (!PossibleUnwantedIDs.Contains(item.BaseItem.ID))
                            {
                                Items.Add(item.GetNewInstance());
                            }
                        }

                        // Takes one random unit at a time until the value taken reaches LostValue
                        // or nothing is left, so the total can overshoot: LostValue 10 with items
                        // worth 4 takes three units, 12 in all. Units of a stackable item merge
                        // into one display stack, while non-stackable units each get their own
                        // stack of 1. A candidate stack is dropped when its amount reaches zero,
                        // and items of value 0 add nothing.
                        while (count < LostValue && Items.Count > 0)
                        {
                            ItemStack randomItem = Items[UnityEngine.Random.Range(0, Items.Count)];
                            ItemStack ItemStack = ItemString.FirstOrDefault(item => item.BaseItem.ID == randomItem.BaseItem.ID && item.BaseItem.IsStackable());
                            if (ItemStack != null)
                            {
                                ItemStack.addAmount(1);
                            }
                            else
                            {
                                ItemStack = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                                ItemStack.InitItemStack(randomItem.BaseItem, 1);
                                ItemString.Add(ItemStack);
                            }
                            randomItem.removeAmount(1);
                            count += randomItem.BaseItem.Value;
                            if (randomItem.Amount <= 0)
                            {
                                Items.Remove(randomItem);
                            }
                        }
                        // The taken stacks are converted to structs for the popup's party removal
                        // list.
                        List<ItemStack.ItemStackStruct> Add = new List<ItemStack.ItemStackStruct>();
                        foreach (var item in ItemString)
                        {
                            Add.Add(new ItemStack.ItemStackStruct { Amount = item.Amount, BaseItem = item.BaseItem });
                        }
                        eventDecisionResult.EventPopup.ItemsToRemoveFromParty.AddRange(Add);
                        eventDecisionResult.EventPopup.ShowLostItem(ItemString, eventDecisionResult);
                        break;
                    }
                // Each template yields one random character recruited through the global database,
                // unlike QUEST_CHARACTER_RESULT.
                case EventDecisionResultEffectTypes.CHARACTER_JOINS_RESULT:
                    {
                        List<Character> CharacterString = new List<Character>();

                        foreach (var characterTemplate in CharacterTemplates.Value)
                        {
                            Character character = characterTemplate.GetRandomCharacter(eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase, eventDecisionResult.EventPopup.TextManager, 1);
                            eventDecisionResult.EventPopup.QuestMapManager.GlobalDatabase.RecruitCharacter(character);
                            CharacterString.Add(character);
                        }
                        eventDecisionResult.EventPopup.SetAdventurersPanel(eventDecisionResult.EventPopup.TextManager.GetTextByID("CHARACTERS_JOINS"), null, null, CharacterString, eventDecisionResult);
                        break;
                    }
                // Every character gets its own QuestMapStatusEffect holding its own instantiated
                // StatusEffect copies. The panel shows the last effect created; if ValidCharacters
                // is empty, none is created and no panel is shown.
                case EventDecisionResultEffectTypes.QUESTMAP_STATUSEFFECT_RESULT:
                    {
                        QuestMapStatusEffect statusEffect = null;
                        foreach (var character in ValidCharacters)
                        {
                            List<StatusEffect> StatusEffectsCopies = new List<StatusEffect>();
                            foreach (var statusEffectTemplate in StatusEffects.Value)
                            {
                                StatusEffect StatusEffectCopy = Instantiate(statusEffectTemplate);
                                StatusEffectsCopies.Add(StatusEffectCopy);
                            }
                            statusEffect = new QuestMapStatusEffect(QuestMapStatusEffect.DurationTypes.ENCOUNTER, StatusEffectDuration, StatusEffectIcon, StatusEffectsCopies);
                            character.AddQuestMapStatusEffect(statusEffect);
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();
                        if (statusEffect != null)
                        {
                            string text = eventDecisionResult.EventPopup.TextManager.GetTextByID("EVENT_STATUSEFFECT_RESULT");
                            eventDecisionResult.EventPopup.SetAdventurersPanel(text, null, statusEffect, ValidCharacters, eventDecisionResult);
                        }
                        break;
                    }
                case EventDecisionResultEffectTypes.STAT_GAIN_RESULT:
                    {
                        // Builds one coloured "+value stat" entry per gain, joined by the
                        // enumeration separator, and applies each gain to every valid character.
                        // Example: gains of 2 and 1 make two entries, and both are added to each
                        // character; the joined text fills #STAT_GAINS.
                        string text = "";
                        foreach (var StatGain in StatGains.Value)
                        {
                            AssignmentOutcomeSimple.StatGainStruct StatGain1 = StatGain;
                            if (text != "")
                            {
                                text += UtilityClass.GetEnumerationSeperator();
                            }
                            text += UtilityClass.AddColorTags(UtilityClass.GetLocalizedStringTextWithVariables(eventDecisionResult.EventPopup.TextManager.StatLine, new List<VariableReplacer>
                            {
                                new VariableReplacer("#SIGN", "+"),
                                new VariableReplacer("#VALUE", StatGain1.GainAmount.ToString()),
                                new VariableReplacer("#STAT", eventDecisionResult.EventPopup.TextManager.GetBattleStatDescription(StatGain1.BattleStat))
                            }), true, false);
                            foreach (var character in ValidCharacters)
                            {
                                character.IncreaseBattleStat(StatGain1.BattleStat, StatGain1.GainAmount);
                            }
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();
                        string NextText = eventDecisionResult.EventPopup.TextManager.GetTextByID("STATGAIN_TEXT", new List<VariableReplacer> {
                            new VariableReplacer("#STAT_GAINS",text)});
                        eventDecisionResult.EventPopup.SetAdventurersPanel(NextText, null, null, ValidCharacters, eventDecisionResult);
                        break;
                    }
                // Skill points are added one call at a time, Skillpoints calls per character, and
                // the amount fills #AMOUNT.
                case EventDecisionResultEffectTypes.SKILLPOINT_RESULT:
                    {
                        foreach (var character in ValidCharacters)
                        {
                            for (int i = 0; i < Skillpoints; i++)
                            {
                                character.AddSkillPoint();
                            }
                        }
                        eventDecisionResult.EventPopup.QuestMapManager.UpdateUI();
                        string NextText = eventDecisionResult.EventPopup.TextManager.GetTextByID("SKILLPOINTGAIN_TEXT", new List<VariableReplacer> {
                            new VariableReplacer("#AMOUNT",Skillpoints)});
                        eventDecisionResult.EventPopup.SetAdventurersPanel(NextText, null, null, ValidCharacters, eventDecisionResult);
                        break;
                    }
                // Reached only by types that HandledImmediately applies; those are never queued,
                // so nothing is done.
                default:
                    break;
            }
        }

        /// <summary>
        /// Editor checks by effect type: a BATTLE_RESULT needs an EncounterTable and has its
        /// FleeEvent flagged as a follow event, a TRAIT_RESULT needs a Trait, and a
        /// CHARACTER_JOINS_RESULT needs at least one template. Problems are only logged with the
        /// owning asset as context, and other types are not checked.
        /// </summary>
        public void OnValidate(EventDecisionResult eventDecisionResult)
        {
            switch (EventDecisionResultEffectType)
            {
                case EventDecisionResultEffectTypes.BATTLE_RESULT:
                    {
                        if (EncounterTable == null)
                        {
                            Debug.LogError(eventDecisionResult.name + " :No EncounterTable for BattleEvent", eventDecisionResult);
                        }
                        if (FleeEvent != null)
                        {
                            if (!FleeEvent.FollowEvent)
                            {
                                FleeEvent.FollowEvent = true;
                            }
                        }
                        break;
                    }
                case EventDecisionResultEffectTypes.TRAIT_RESULT:
                    {
                        if (Trait == null)
                        {
                            Debug.LogError(eventDecisionResult.name + " :Trait result has no Trait", eventDecisionResult);
                        }
                        break;
                    }
                case EventDecisionResultEffectTypes.CHARACTER_JOINS_RESULT:
                    {
                        if (CharacterTemplates.Value.Length == 0)
                        {
                            Debug.LogError(eventDecisionResult.name + " has no CharacterTemplates", eventDecisionResult);
                        }
                        break;
                    }
            }
        }
    }
}
