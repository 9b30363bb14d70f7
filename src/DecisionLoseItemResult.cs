/*
 * Declares a result type with no behavior of its own.
 */
using UnityEngine;

public class DecisionLoseItemResult : EventDecisionResult
{
}
