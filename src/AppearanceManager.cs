/*
 * Builds and recolors a character's battle look by instantiating face, face-extra, hair and beard
 * prefabs under the Face and Hair holder objects, then passes colors and weapon sprites on to the
 * components it finds on them. initAppearance sets everything up from the Character in a fixed
 * order, because the eye, face-state, hair-color and skin-color calls go through the FaceMonoB and
 * HairMonoB references that only ChangeFace and ChangeHair assign. ChangeFace also decides
 * HideHair, which ChangeHair reads when it toggles the Hair object. The recursive helpers walk
 * this object's transform tree to set sorting layers and mask interaction on every sprite
 * renderer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AppearanceManager : MonoBehaviour
{
    public GameObject Hair;
    public GameObject Face;
    /// <summary>
    /// Every entry gets the main-hand sprites of the equipped weapon.
    /// </summary>
    public List<WeaponAppaeranceUI> WeaponAppaeranceUIs = new List<WeaponAppaeranceUI>();
    /// <summary>
    /// Every entry gets the off-hand sprites of the equipped weapon.
    /// </summary>
    public List<WeaponAppaeranceUI> OffhandWeaponApperanceUIs = new List<WeaponAppaeranceUI>();

    public List<SpriteRenderer> SkinColorBaseRenderers = new List<SpriteRenderer>();
    public List<SpriteRenderer> SkinColorShadeRenderers = new List<SpriteRenderer>();

    public Character Character;

    /// <summary>
    /// Set by ChangeFace when any face extra hides hair, and read only by ChangeHair.
    /// </summary>
    bool HideHair;

    private FaceMonoB FaceMonoB;
    private HairMonoB HairMonoB;
    private BeardMonoB BeardMonoB;


    /// <summary>
    /// The order matters: face before eye color and face state, face before hair so HideHair is
    /// known, and hair before hair color and skin color, which call into HairMonoB.
    /// </summary>
    public void initAppearance()
    {
        ChangeFace(Character.GetFace(), Character.GetFaceExtras());
        changeEyeColor(Character.EyeColor);
        ChangeFaceState(UtilityClass.FaceStates.IDLE);
        ChangeHair(Character.Hair, Character.Beard);
        changeHairColor(Character.HairColor);
        ChangeWeapon(Character.EquippedWeapon);
        ChangeSkinColor(Character.SkinColor);
    }

    /// <summary>
    /// Rebuilds only the face and registers its new renderers with the battle character.
    /// RemoveNullSpriteRenderers is called on the next frame, once the replaced face objects are
    /// destroyed, so their entries are dropped.
    /// </summary>
    public void UpdateFace(BattleCharacter battleCharacter)
    {
        ChangeFace(Character.GetFace(), Character.GetFaceExtras());
        // Only renderers under the new face prefab are collected; face extras are siblings under
        // Face, so theirs are not added.
        foreach (SpriteRenderer spriteRenderer in FaceGetSpriteRenderers())
        {
            battleCharacter.AddSpriteRenderer(spriteRenderer);
        }
        StartCoroutine(RemoveNullSpriteRenderersNextFrame(battleCharacter));
    }

    private IEnumerator RemoveNullSpriteRenderersNextFrame(BattleCharacter battleCharacter)
    {
        // Waits one frame, so the Destroy calls made by ChangeFace have taken effect before null
        // entries are pruned.
        yield return null;
        battleCharacter.RemoveNullSpriteRenderers();
    }

    private List<SpriteRenderer> FaceGetSpriteRenderers()
    {
        List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
        // The root of the face prefab is not checked itself, only its descendants.
        FaceGetSpriteRenderersRecursive(FaceMonoB.transform, ref spriteRenderers);
        return spriteRenderers;
    }

    private void FaceGetSpriteRenderersRecursive(Transform transform, ref List<SpriteRenderer> spriteRenderers)
    {
        // Depth-first walk that adds each child's renderer before its own children, so the list
        // follows hierarchy order.
        for (int i = 0; i < transform.childCount; i++)
        {
            SpriteRenderer spriteRenderer = transform.GetChild(i).GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderers.Add(spriteRenderer);
            }
            FaceGetSpriteRenderersRecursive(transform.GetChild(i), ref spriteRenderers);
        }

    }

    public void ChangeWeapon(BaseWeapon baseWeapon)
    {
        // A null weapon leaves the current weapon sprites in place.
        if (baseWeapon != null)
        {
            // Main-hand and off-hand lists are updated separately, so a weapon with no off-hand
            // sprites leaves the off-hand visuals unchanged.
            if (baseWeapon.GetWeaponSprites() != null && WeaponAppaeranceUIs != null)
            {
                foreach (WeaponAppaeranceUI weaponAppaeranceUI in WeaponAppaeranceUIs)
                {
                    weaponAppaeranceUI.ChangeAppearance(baseWeapon.GetWeaponSprites());
                }
            }
            if (baseWeapon.GetOffWeaponSprites() != null && OffhandWeaponApperanceUIs != null)
            {
                foreach (WeaponAppaeranceUI weaponAppaeranceUI in OffhandWeaponApperanceUIs)
                {
                    weaponAppaeranceUI.ChangeAppearance(baseWeapon.GetOffWeaponSprites());
                }
            }
        }
    }

    public void ChangeSkinColor(Character.SkinColorStruct skinColor)
    {
        foreach (SpriteRenderer spriteRenderer in SkinColorBaseRenderers)
        {
            spriteRenderer.color = skinColor.ColorBase;
        }
        foreach (SpriteRenderer spriteRenderer in SkinColorShadeRenderers)
        {
            spriteRenderer.color = skinColor.ColorShade;
        }
        // Needs ChangeHair to have run, since HairMonoB is null until then; shade is passed first,
        // then base.
        HairMonoB.ChangeSkinColor(skinColor.ColorShade, skinColor.ColorBase);
    }

    public void ChangeHair(Hair hair, Beard beard)
    {
        // Destroy is deferred to the end of the frame, so childCount and the indices stay stable
        // while this loop runs.
        for (int i = 0; i < Hair.transform.childCount; i++)
        {
            Destroy(Hair.transform.GetChild(i).gameObject);
        }

        HairMonoB = Instantiate(hair.HairPrefab, Hair.transform).GetComponent<HairMonoB>();
        // Cleared first so a hair without a beard prefab does not keep the previous beard
        // reference; changeHairColor checks it for null.
        BeardMonoB = null;
        if (beard.BattlePrefab != null)
        {
            BeardMonoB = Instantiate(beard.BattlePrefab, Hair.transform).GetComponent<BeardMonoB>();
        }
        // Uses the HideHair value from the last ChangeFace call.
        Hair.SetActive(!HideHair);
    }

    public void HideHelmet(bool boolean)
    {

    }

    public void ChangeFace(Face face, List<FaceExtra> faceExtras)
    {
        // Reset here and set again below if any extra hides hair; the Hair object itself is only
        // updated on the next ChangeHair.
        HideHair = false;

        for (int i = 0; i < Face.transform.childCount; i++)
        {
            Destroy(Face.transform.GetChild(i).gameObject);
        }
        GameObject facePrefab = Instantiate(face.BattlePrefab, Face.transform);
        FaceMonoB = facePrefab.GetComponent<FaceMonoB>();

        foreach (FaceExtra faceExtra in faceExtras)
        {
            if (faceExtra.HideHair)
            {
                HideHair = true;
            }

            // Genders other than FEMALE and MALE get no extra instantiated, though the extra can
            // still hide the hair.
            switch (Character.Gender)
            {
                case Character.Genders.FEMALE:

                    Instantiate(faceExtra.BattlePrefabFemale, Face.transform);

                    break;
                case Character.Genders.MALE:
                    Instantiate(faceExtra.BattlePrefabMale, Face.transform);
                    break;
                default:
                    break;
            }
        }
    }

    public void changeGender(Character.Genders gender)
    {

    }

    public void ChangeLayer(int index)
    {
        ChangeLayerRecursive(transform, index);
    }

    /// <summary>
    /// Children are handled before the parent, and the root itself is included; this sets the
    /// sorting layer ID, not the GameObject layer.
    /// </summary>
    public void ChangeLayerRecursive(Transform parent, int index)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            ChangeLayerRecursive(parent.transform.GetChild(i), index);
        }

        SpriteRenderer spriteRenderer = parent.gameObject.GetComponent<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            spriteRenderer.sortingLayerID = index;
        }
    }

    public void ChangeMaskInteraction(SpriteMaskInteraction spriteMaskInteraction)
    {
        ChangeMaskInteractionRecursive(transform, spriteMaskInteraction);
    }

    /// <summary>
    /// Same walk as ChangeLayerRecursive, applied to how each sprite renderer reacts to sprite
    /// masks.
    /// </summary>
    public void ChangeMaskInteractionRecursive(Transform parent, SpriteMaskInteraction spriteMaskInteraction)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            ChangeMaskInteractionRecursive(parent.transform.GetChild(i), spriteMaskInteraction);
        }

        SpriteRenderer spriteRenderer = parent.gameObject.GetComponent<SpriteRenderer>();

        if (spriteRenderer != null)
        {
            spriteRenderer.maskInteraction = spriteMaskInteraction;
        }
    }

    public void changeHairColor(Color color)
    {
        HairMonoB.ChangeHairColor(color);
        // A hair without a beard leaves BeardMonoB null, so only the hair is recolored.
        if (BeardMonoB != null)
        {
            BeardMonoB.ChangeHairColor(color);
        }
    }

    public void changeEyeColor(Color eyeColor)
    {
        FaceMonoB.ChangeEyeColor(eyeColor);
    }
    public void ChangeFaceState(UtilityClass.FaceStates faceState)
    {
        FaceMonoB.changeFaceState(faceState);
    }

}
