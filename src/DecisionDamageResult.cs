/*
 * Declares a result type that adds nothing to EventDecisionResult.
 */
using UnityEngine;

public class DecisionDamageResult : EventDecisionResult
{
}
