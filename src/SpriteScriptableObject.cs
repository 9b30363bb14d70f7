/*
 * Asset wrapping one sprite; GetSprite fills an empty Sprite lazily from the database entry with
 * the same ID and keeps it, and OnValidate logs an error for assets without one.
 */
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Sprite", menuName = "Others/Sprite")]
public class SpriteScriptableObject : BaseScriptableObject
{

    [SerializeField]
    protected Sprite Sprite;
    public override BaseScriptableObject GetNewInstance()
    {
        return Object.Instantiate(this);
    }

    public Sprite GetSprite()
    {
        if (Sprite == null)
        {
            Sprite = UtilityClass.GetDatabaseInstance().GetSpriteScriptableObject(ID).Sprite;
        }

        return Sprite;
    }

    private void OnValidate()
    {
        if(Sprite == null)
        {
            Debug.LogError(name + " is missing sprite", this);
        }
    }
}
