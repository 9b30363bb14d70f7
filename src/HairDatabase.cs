/*
 * Asset of all hairs and beards plus a bald hair. GetNonCustomHairs returns the hairs of one
 * gender state together with every gender-neutral hair.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[CreateAssetMenu(fileName = "New HairDatabase", menuName = "Databases/HairDB")]
public class HairDatabase : ScriptableObject
{
    public List<Hair> AllHairs;
    public List<Beard> AllBeards;
    public Hair BaldHair;

    public List<Hair> GetNonCustomHairs(Hair.HairGenderStates hairgenderState)
    {
       return AllHairs.Where(hair => { return hair.HairGenderState == hairgenderState || hair.HairGenderState == Hair.HairGenderStates.GENDER_NEUTRAL; }).ToList();
    }
}
