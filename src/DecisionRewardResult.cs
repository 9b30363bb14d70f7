/*
 * Subclass of EventDecisionResult that adds no members of its own.
 */
using UnityEngine;


public class DecisionRewardResult : EventDecisionResult
{
}
