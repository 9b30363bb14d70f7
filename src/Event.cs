/*
 * A single broadcast channel: one event type plus the listeners registered for it. When the event
 * is triggered, each listener is called in registration order with the same payload. EventManager
 * keeps one of these per type and creates them through its addListener.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;

public class Event
{
    /// <summary>
    /// Every member has an explicit number and the numbers are not in declaration order, so
    /// position in the list means nothing. A new member needs a number not already used; the
    /// highest shown is 97.
    /// </summary>
    public enum EventTypes
    {
        ATTACK = 0,
        DEFEND = 1,
        HIT = 2,
        HIT_DONE = 3,
        DODGE = 4,
        BLOCK = 5,
        SNEAK_ATTACK = 85,
        ON_CHARACTER_DAMAGED = 6,
        ON_CHARACTER_HEALED = 7,
        DEATH = 8,
        PLAY_PARTICLE_EFFECT = 9,
        BATTLE_START_ZOOMOUT = 10,
        RESET_CAMERA = 11,
        SHAKE_CAMERA = 12,
        ZOOM_IN_SLOW_TIME = 13,
        REARRANGE_POSITIONS = 14,
        CRITICAL_HIT = 15,
        AI_CALCULATE_PATHS = 82,
        POSITION_CHANGED = 83,
        UPDATE_UI = 16,
        EQUIP_ITEM = 17,
        UNEQUIP_ITEM = 18,
        REPORT = 19,
        BATTLE_OVER = 20,
        QUESTITEM_COLLECTED = 21,
        UPDATE_QUESTGOALS = 22,
        SHOW_QUESTOVERVIEW = 23,
        AFTER_MONSTER_DEFEAT = 97,
        FAILURE_BLAME_EVENT = 24,
        SCARRED_EVENT = 25,
        LEFT_EVENT = 26,
        PARTY_EVENT = 27,
        MOURNING_EVENT = 28,
        UPDATE_ASSIGNMENTS = 29,
        UPDATE_ACHIEVEMENTS = 30,
        ACHIEVEMENT_ACCOMPLISHED = 31,
        CHARACTER_STATE_CHANGED = 32,
        CHARACTER_RECEIVED_EXP = 33,
        RELATIONSHIP_CHANGE_ADDED = 34,
        CHARACTER_FINISHED_CLASSCHANGE = 35,
        NEW_STORYQUEST_AVAILABLE = 73,
        NEW_SIDESTORY_AVAILABLE = 74,
        UPDATE_KEYBINDINGS = 76,
        TITLE_LOST = 78,
        TITLE_UPGRADABLE = 79,
        DISABLEACTIVATE_HOTKEYS = 89,
        QUICKSAVED = 91,
        PROPOSAL_COMPLETETED = 36,
        END_DEMO = 51,
        NONE = 70,
        SOMETHING_WENTWRONG = 80,
        PARTY_TRAINING_FINISEHD = 81,
        LOADOUT_INCOMPLETE = 84,
        EQUIPMENTLOADOUT_SAVED = 87,
        HEALTH_MODIFIER_CHANGED = 88,
        PERMADEATH_TOGGLE = 90,
        FORMATION_SAVED = 92,
        UPDATE_MAXLEVEL_UI = 93,
        UPDATE_ENEMYSTRENGTH_UI = 94,
        UPDATE_LANGUAGE = 95,
        UPDATE_CONTROLLERINPUT = 96,

        TUTORIAL_KNOCKBACK = 77,
        TUTORIAL_DEATH_RESIST = 71,
        TUTORIAL_RESSOURCE_SHOW = 68,
        TUTORIAL_RESSOURCE_HIDE = 69,


        BASIC_TUTORIAL = 37,
        SKILLCHECK_TUTORIAL = 38,
        BATTLE_TUTORIAL = 39,
        BATTLE_ADVANCED_TUTORIAL = 61,
        CAMPING_TUTORIAL = 40,
        QUEST_TUTORIAL = 41,
        ASSIGNMENT_TUTORIAL = 42,
        PROPOSAL_TUTORIAL = 43,
        PARTY_TUTORIAL = 44,
        TRAININGSGROUND_TUTORIAL = 45,
        LEVELUP_TUTORIAL = 46,
        ELITE_TUTORIAL = 47,
        ENDING_DAY_TUTORIAL = 48,
        RELATION_TUTORIAL = 49,
        HEALING_TUTORIAL = 53,
        STORYQUEST_TUTORIAL = 54,
        CAMP_TUTORIAL_DONE = 55,
        QUEST_TUTORIAL_DONE = 56,
        ASSIGNMENT_TUTORIAL_DONE = 57,
        FIOLA_GREETING_DONE = 58,
        FIOLA_PREPARING_DIALOGUE_DONE = 59,
        LEVEL_UP_TUTORIAL_DONE = 60,
        BASIC_TUTORIAL_DONE = 67,
        PROPOSAL_TUTORIAL_DONE = 72,
        BRAVERY_TUTORIAL_DONE = 75,
        TUTORIAL_TITLE = 86,

        TRAINER_UNLOCKED = 50,
        HELP_UNLOCKED = 52,
        CHARACTER_UNLOCKED = 62,
        CHURCH_UNLOCKED = 63,
        BLACKSMITH_UNLOCKED = 64,
        TRAININGSGROUND_UNLOCKED = 65,
        ALCHEMIST_UNLOCKED = 66,

    }

    /// <summary>
    /// Stays null until the first registerListener call creates the list.
    /// </summary>
    public List<IListener> Listeners = null;
    public EventTypes EventType;
    public void registerListener(IListener listener)
    {
        if (Listeners == null)
        {
            Listeners = new List<IListener>();
        }
        // Duplicates are ignored. A listener registered twice for this event is still called once
        // per trigger, and one RemoveListener call detaches it.
        if (!Listeners.Contains(listener))
        {
            Listeners.Add(listener);
        }
    }
    /// <summary>
    /// Every listener receives the same list object, so a change one listener makes to the list is
    /// seen by the listeners after it.
    /// </summary>
    public void triggerEvent(List<InfoObject> infoObjects)
    {
        foreach (IListener listener in Listeners)
        {
            listener.handleEvent(infoObjects, EventType);
        }
    }

    public void RemoveListener(IListener listener) 
    {
        Listeners.Remove(listener);
    }
}
