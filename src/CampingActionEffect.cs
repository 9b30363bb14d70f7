/*
 * A base for camp effects: one overload acts without a chosen target, the other acts on a given
 * character, and both return the characters affected.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CampingActionEffect : ScriptableObject
{
    public abstract List<Character> ApplyEffect(Character assignee, QuestMapManager questMapManager, CampingAction campingAction);
    public abstract List<Character> ApplyEffect(Character assignee, Character character, CampingAction campingAction, QuestMapManager questMapManager);
}
