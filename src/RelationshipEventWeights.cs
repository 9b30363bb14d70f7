/*
 * One asset that groups the weighted relationship change entries.
 */
using System.Collections.Generic;
using UnityEngine;

public class RelationshipEventWeights : ScriptableObject
{
    public List<RelationshipChangeWeight> RelationshipChangeWeights;
}
