/*
 * Subclass of EventDecisionResult that adds no members of its own.
 */
using System;
using MyBox;
using UnityEngine;
using Object = System.Object;


public class DecisionRandomizedRewardResult : EventDecisionResult
{
}
