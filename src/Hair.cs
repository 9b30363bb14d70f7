/*
 * Hair appearance asset with a battle prefab, front, middle and back portrait sprites per gender,
 * an alternate-head flag and a gender state.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New Hair", menuName = "Appearance/Hair")]
public class Hair : BaseScriptableObject
{
    public enum HairGenderStates
    {
        GENDER_NEUTRAL, FEMALE, MALE, CUSTOM
    }

    public GameObject HairPrefab;

    [SerializeField] public List<Sprite> FrontPortraitMale, FrontPortraitFemale;

    [SerializeField] public Sprite MiddlePortraitMale, MiddlePortraitFemale;

    [SerializeField] public List<Sprite> BackPortraitMale, BackPortraitFemale;

    [SerializeField] public bool UseAlternateHead;

    [SerializeField] public HairGenderStates HairGenderState;

    public string Name;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    /// <summary>
    /// Editor-time checks: logs errors for a missing prefab and for more than one male back
    /// portrait.
    /// </summary>
    private void OnValidate()
    {
        if (HairPrefab == null)
        {
            Debug.LogError(name + ": Prefab missing");
        }

        if (BackPortraitMale != null && BackPortraitMale.Count > 1)
        {
            Debug.LogError(name + ": To many back Images");
        }
    }
}
