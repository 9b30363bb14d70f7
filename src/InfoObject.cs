/*
 * A tagged payload entry for events. InfoType says what kind of object infoObject holds, and
 * receivers check it before casting; the extra fields carry plain values.
 */
using UnityEngine;

public class InfoObject
{
    public enum InfoTypes
    {
        ATTACK_TYPE,
        BATTLECHARACTER_TARGET,
        BATTLECHARACTER_USER,
        POSITION,
        DAMAGE,
        TOTAL_DAMAGE,
        ITEM,
        REPORT,
        GUILD_PROPOSAL,
        TRAINER,
        CHARACTER1,
        CHARACTER2,
        ADVENTURER_PARTY,
        ACHIEVEMENT,
        RELATIONSHIP_CHANGE,
        STORYQUEST,
        ADVENTURER_TITLE,
        SIMPLE
    }

    public InfoTypes InfoType;
    public IInfoObject infoObject;
    public string infoObjectString;
    public int infoObjectInt;
    public float infoObjectFloat;
    public Vector3 infoObjectVector3;
    public bool infoObjectBool;

    public InfoObject(InfoTypes infoTypes, IInfoObject infoObject)
    {
        InfoType = infoTypes;
        this.infoObject = infoObject;
    }

    /// <summary>
    /// Leaves InfoType at its first value, ATTACK_TYPE, and leaves infoObject null.
    /// </summary>
    public InfoObject()
    {
    }
}
