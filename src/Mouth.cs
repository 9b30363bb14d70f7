/*
 * Mouth appearance asset with a battle prefab and one portrait sprite per gender.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "New Mouth", menuName = "Appearance/Mouth")]
public class Mouth : BaseScriptableObject
{
    [SerializeField] public GameObject MouthPrefab;

    public Sprite PortraitMale;
    public Sprite PortraitFemale;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
