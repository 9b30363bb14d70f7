/*
 * Face extra asset with male and female battle prefabs, portrait sprites, flags for front
 * placement, helmet and hiding hair, and a weight used to order extras.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New FaceExtra", menuName = "Appearance/FaceExtra")]
public class FaceExtra : BaseScriptableObject, System.IComparable
{
    [SerializeField] public GameObject BattlePrefabMale;
    [SerializeField] public GameObject BattlePrefabFemale;

    [SerializeField] public bool FrontOfFace;
    [SerializeField] public bool Helmet;
    [SerializeField] public bool HideHair;

    [SerializeField] public Sprite FemalePortraitSprite;
    [SerializeField] public Sprite MalePortraitSprite;

    [SerializeField] public float Weight;

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }

    /// <summary>
    /// Orders ascending by Weight, for example 0.5 against 2 gives -1, so sorting puts lighter
    /// extras first; equal weights give 0.
    /// </summary>
    public int CompareTo(object obj)
    {
        FaceExtra otherFaceExtra = obj as FaceExtra;
        if (Weight < otherFaceExtra.Weight)
        {
            return -1;
        }
        if (Weight > otherFaceExtra.Weight)
        {
            return 1;
        }
        return 0;
    }
}
