/*
 * Subclass of EventDecision that adds no behaviour of its own.
 */
using UnityEngine;

public class EventDecisionChooseCharacter : EventDecision
{

    
}
