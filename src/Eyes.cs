/*
 * Eye appearance asset with a battle prefab and male and female portrait sprite lists.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Eyes", menuName = "Appearance/Eyes")]
public class Eyes : BaseScriptableObject
{
    public GameObject EyePrefab;

    public List<Sprite> PortraitMale;
    public List<Sprite> PortraitFemale;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
