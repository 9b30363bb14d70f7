/*
 * Beard appearance asset holding a weight, a battle prefab and a portrait sprite.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Beard", menuName = "Appearance/Beard")]
public class Beard : BaseScriptableObject
{
    [SerializeField] public float Weight;

    [SerializeField] public GameObject BattlePrefab;

    [SerializeField] public Sprite PortraitSprite;

    /// <summary>
    /// Returns a runtime clone so changes don't touch the asset.
    /// </summary>
    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
