/*
 * Gives a relationship change's selection weight for one relationship, forced to zero when romance
 * is needed and either side lacks interest.
 */
using UnityEngine;

public class RelationshipChangeWeight : ScriptableObject
{
    public RelationShipChange RelationShipChange;
    [SerializeField] private float Weight;
    public bool NeedRomance;

    public float GetWeight(RelationShip relationShip) 
    {
        float ReturnValue = Weight;
        if (NeedRomance) 
        {
            if (!relationShip.Character1RomanticallyInterested || !relationShip.Character2RomanticallyInterested) 
            {
                ReturnValue = 0;
            }
        }

        return ReturnValue;
    }
}
