/*
 * Abstract base for map locations: holds a localized name and description, makes subclasses report
 * their location type, and clones itself through Instantiate.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public abstract class MapLocation : BaseScriptableObject
{
    public GameText.GameTextStruct Name;
    public GameText.GameTextStruct Description;

    public enum MapLocationTypes
    {
        QUEST_GIVER,
        ASSIGNMENT
    }

    public abstract MapLocationTypes GetMapLocationType();

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
