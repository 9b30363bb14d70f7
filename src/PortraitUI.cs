/*
 * Builds a character portrait by stacking many Image layers and filling them with sprites and
 * tints. setBaseCharacter picks setCharacter when the runtime type is exactly Character, and
 * setEnemy for everything else. setCharacter first clears every image in AllImages. It then either
 * composes the portrait from class, gender, skin, face extras and hair, or shows a single user or
 * custom portrait sprite. Both setCharacter and setEnemy finish with HideNullImages, which
 * deactivates each layer left without a sprite. The layer methods read gender and death state from
 * the character field, which setCharacter assigns before calling them, and changeFace must run
 * before changeHair because it can set HideHair.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Character;

public class PortraitUI : MonoBehaviour
{
    public Image PortraitFace;
    public Image PortraitFaceShade;
    public Image PortraitFaceOutline;
    /// <summary>
    /// Filled by position from the face's sprite list, so it needs at least as many entries as the
    /// largest face sprite list.
    /// </summary>
    public List<Image> PortraitFaceImages;
    /// <summary>
    /// Slots for face extras drawn behind the front layers; they are filled in order, and extras
    /// beyond the slot count are dropped.
    /// </summary>
    public List<Image> PortraitFaceExtraImages;
    public List<Image> PortraitFaceExtraImagesFront;

    /// <summary>
    /// Filled by position from the hair's front sprite list, so it must be at least as long as that
    /// list; PortraitHairBack follows the same rule.
    /// </summary>
    public List<Image> PortraitHairFront;
    public Image PortraitHairMiddle;
    public Image PortraitBeard;
    public Image CustomPortraitImage;
    public List<Image> PortraitHairBack;

    public Image PortraitOutfitSkinColorBase;
    public Image PortraitOutfitSkinColorShade;
    public Image PortraitHairShadowSkinColorShade;

    public Image PortraitOutfit;
    public Image PortraitOutfitFront;
    public Image PortraitBackground;

    public TextMeshProUGUI NameText;

    /// <summary>
    /// Persistent list tinted with the hair color; changeHair appends the middle hair and beard
    /// layers only once each.
    /// </summary>
    public List<Image> PortraitHairColorImages;
    public List<Image> PortraitEyeColorImages;
    /// <summary>
    /// Assigned only on setCharacter's layered path; setEnemy leaves the previous value in place.
    /// </summary>
    public Character character;

    [Header("Face")]
    public Sprite FaceMaleColorBase;
    public Sprite FaceMaleColorShade;
    public Sprite FaceMaleOutline;

    public Sprite FaceMaleBaldColorBase;
    public Sprite FaceMaleBaldColorShade;
    public Sprite FaceMaleBaldOutline;

    public Sprite FaceFemaleColorBase;
    public Sprite FaceFemaleColorShade;
    public Sprite FaceFemaleOutline;

    /// <summary>
    /// Every layer that gets cleared and then shown or hidden; a lazily created CustomPortraitImage
    /// is appended here so later calls also clear it.
    /// </summary>
    public List<Image> AllImages;
    public Material GreyMaterial;
    /// <summary>
    /// Reset to false at the start of setCharacter and only ever set to true by changeFace; while
    /// true, changeHair does nothing, so hair layers keep the null sprites from the clear and get
    /// hidden.
    /// </summary>
    private bool HideHair;

    /// <summary>
    /// Chooses the base, shade and outline face sprites as a set; the bald variant applies only to
    /// males, and any other gender value leaves the three sprites unchanged.
    /// </summary>
    public void changeGender(Genders gender, bool bald)
    {
        if (gender == Character.Genders.MALE)
        {
            if (bald == false)
            {
                PortraitFace.sprite = FaceMaleColorBase;
                PortraitFaceShade.sprite = this.FaceMaleColorShade;
                PortraitFaceOutline.sprite = this.FaceMaleOutline;
            }
            else
            {
                PortraitFace.sprite = FaceMaleBaldColorBase;
                PortraitFaceShade.sprite = this.FaceMaleBaldColorShade;
                PortraitFaceOutline.sprite = this.FaceMaleBaldOutline;
            }
        }
        else if (gender == Character.Genders.FEMALE)
        {
            PortraitFace.sprite = FaceFemaleColorBase;
            PortraitFaceShade.sprite = this.FaceFemaleColorShade;
            PortraitFaceOutline.sprite = this.FaceFemaleOutline;
        }
    }

    /// <summary>
    /// A dead character gets a white tint instead of skin colors, leaving its look to the
    /// GreyMaterial set in setCharacter.
    /// </summary>
    public void ChangeSkinColor(Character.SkinColorStruct skinColor)
    {
        if (character.IsCharacterDead() == false)
        {
            // The chained assignment gives the outfit's skin base and the face the same base
            // color, so exposed skin matches the face.
            PortraitOutfitSkinColorBase.color = PortraitFace.color = skinColor.ColorBase;
            PortraitOutfitSkinColorShade.color = PortraitFaceShade.color = PortraitHairShadowSkinColorShade.color = skinColor.ColorShade;
        } else
        {
            PortraitOutfitSkinColorBase.color = PortraitFace.color = UnityEngine.Color.white;
            PortraitOutfitSkinColorShade.color = PortraitFaceShade.color = PortraitHairShadowSkinColorShade.color = UnityEngine.Color.white;
        }
    }

    /// <summary>
    /// Hair slots beyond the hair's sprite counts keep whatever sprite they already had; after
    /// setCharacter's clear, that is null, so those slots end up hidden.
    /// </summary>
    public void changeHair(Hair hair, Color hairColor, Beard beard)
    {
        if(HideHair == false)
        {
            if (character.Gender == Character.Genders.MALE)
            {
                //Front
                for (int i = 0; i < hair.FrontPortraitMale.Count; i++)
                {
                    PortraitHairFront[i].sprite = hair.FrontPortraitMale[i];
                }

                //Back
                for (int i = 0; i < hair.BackPortraitMale.Count; i++)
                {
                    PortraitHairBack[i].sprite = hair.BackPortraitMale[i];
                }

                //middle
                PortraitHairMiddle.sprite = hair.MiddlePortraitMale;
            }
            else if (character.Gender == Character.Genders.FEMALE)
            {
                //Front
                for (int i = 0; i < hair.FrontPortraitFemale.Count; i++)
                {
                    PortraitHairFront[i].sprite = hair.FrontPortraitFemale[i];
                }

                //middle
                PortraitHairMiddle.sprite = hair.MiddlePortraitFemale;

                //Back
                for (int i = 0; i < hair.BackPortraitFemale.Count; i++)
                {
                    PortraitHairBack[i].sprite = hair.BackPortraitFemale[i];
                }
            }

            //Beard
            PortraitBeard.sprite = beard.PortraitSprite;

            // The Contains checks stop the persistent list from growing each time a portrait is
            // rebuilt.
            if (PortraitHairColorImages.Contains(PortraitHairMiddle) == false)
            {
                PortraitHairColorImages.Add(PortraitHairMiddle);
            }

            if (PortraitHairColorImages.Contains(PortraitBeard) == false)
            {
                PortraitHairColorImages.Add(PortraitBeard);
            }

            foreach (var image in PortraitHairColorImages)
            {
                if (character.IsCharacterDead() == false)
                {
                    image.color = hairColor;
                }
                else
                {
                    image.color = UnityEngine.Color.white;
                }
            }
        }
    }

    /// <summary>
    /// Sets the four outfit layers for the gender; the two skin-colored outfit sprites are later
    /// tinted by ChangeSkinColor, and a helmet extra in changeFace can replace PortraitOutfitFront.
    /// </summary>
    public void changeArmor(CharacterClass characterClass)
    {
        if (character.Gender == Character.Genders.MALE)
        {
            PortraitOutfit.sprite = characterClass.PortraitMale;
            PortraitOutfitFront.sprite = characterClass.PortraitMaleFront;
            PortraitOutfitSkinColorBase.sprite = characterClass.PortraitMaleSkinColorBase;
            PortraitOutfitSkinColorShade.sprite = characterClass.PortraitMaleSkinColorShade;
        }
        else if (character.Gender == Character.Genders.FEMALE)
        {
            PortraitOutfit.sprite = characterClass.PortraitFemale;
            PortraitOutfitFront.sprite = characterClass.PortraitFemaleFront;
            PortraitOutfitSkinColorBase.sprite = characterClass.PortraitFemaleSkinColorBase;
            PortraitOutfitSkinColorShade.sprite = characterClass.PortraitFemaleSkinColorShade;
        }
    }

    public void setCharacter(Character hero)
    {
        // Needed because changeFace only ever sets this flag, so without the reset one hair-hiding
        // extra would hide hair on every later portrait.
        HideHair = false;
        // Clears each layer so no sprite from the previous portrait survives; dead heroes get
        // GreyMaterial, and living ones get the Image's default material.
        foreach(Image image in AllImages)
        {
            if (hero.IsCharacterDead() == true)
            {
                image.material = GreyMaterial;
            }
            else
            {
                image.material = null;
            }
            image.sprite = null;
        }

        // The layered portrait is used only when the hero has neither a custom portrait nor a user
        // portrait.
        if(hero.GetCustomPortrat() == null && hero.UserPortrait == null)
        {
            // Must be assigned before the change calls below, because they read Gender and
            // IsCharacterDead from this field.
            character = hero;
            changeArmor(hero.CharacterClass);
            // The hair's UseAlternateHead flag chooses the bald male head, so the head shape
            // follows the hairstyle.
            changeGender(hero.Gender, hero.Hair.UseAlternateHead);
            ChangeSkinColor(hero.SkinColor);
            // changeFace runs before changeHair so that a face extra's HideHair flag is already
            // set when hair is drawn.
            changeFace(hero.GetFace(), hero.EyeColor, hero.GetFaceExtras());
            changeHair(hero.Hair, hero.HairColor, hero.Beard);
            // A null background is made fully transparent by HideNullImages rather than being
            // deactivated.
            PortraitBackground.sprite = null;
        }
        else
        {
            foreach (Image image in AllImages)
            {
                image.sprite = null;
            }
            // Resets any skin tint left on the face so the portrait sprite shows in its own
            // colors.
            PortraitFace.color = Color.white;
            // A user portrait takes priority over the custom portrait.
            if (hero.UserPortrait != null)
            {
                // With auto-centering on, the user sprite goes into a separate CustomPortraitImage
                // instead of PortraitFace.
                if (UtilityClass.GetDatabaseInstance().AutoCenterPortrait)
                {
                    // Created once and reused by later calls; it starts with the face's size,
                    // position and material.
                    if (CustomPortraitImage == null)
                    {
                        var portrait = new GameObject("CustomPortraitImage");
                        portrait.transform.SetParent(this.transform);
                        CustomPortraitImage = portrait.AddComponent<Image>();
                        CustomPortraitImage.rectTransform.sizeDelta = new Vector2(PortraitFace.rectTransform.rect.width, PortraitFace.rectTransform.rect.height);
                        CustomPortraitImage.transform.position = PortraitFace.transform.position;
                        CustomPortraitImage.material = PortraitFace.material;
                        // SetParent keeps the world position by default and can change localScale,
                        // so the scale is reset to match the parent.
                        CustomPortraitImage.transform.localScale = Vector3.one;
                        AllImages.Add(CustomPortraitImage);

                        // If the parent has a Mask, the image becomes a square of the mask's
                        // larger side, for example 140 by 140 for a 100 by 140 mask, and takes the
                        // mask's pivot and position so it covers the whole masked area.
                        if (transform.parent != null)
                        {
                            var mask = transform.parent.GetComponent<Mask>();
                            if (mask != null)
                            {
                                var maskTransform = mask.gameObject.GetComponent<RectTransform>();
                                if (maskTransform != null)
                                {
                                    var size = maskTransform.rect.width;
                                    if (size < maskTransform.rect.height)
                                    {
                                        size = maskTransform.rect.height;
                                    }
                                    CustomPortraitImage.rectTransform.sizeDelta = new Vector2(size, size);
                                    CustomPortraitImage.rectTransform.pivot = maskTransform.pivot;
                                    CustomPortraitImage.transform.position = maskTransform.transform.position;
                                }
                            }
                        }
                    }

                    CustomPortraitImage.sprite = hero.UserPortrait;
                }
                else
                {
                    PortraitFace.sprite = hero.UserPortrait;
                }
            }
            else
            {
                PortraitFace.sprite = hero.GetCustomPortrat().GetSprite();
            }


        }

        // The name label is optional; GetName is given no TextManager here.
        if(NameText != null)
        {
            NameText.text = hero.GetName(null);
        }

        HideNullImages();
    }

    /// <summary>
    /// Shows a single face sprite, using the global unknown portrait when the enemy has none; every
    /// other layer stays null and is hidden. Materials are always reset to the default, so the grey
    /// look is never applied here.
    /// </summary>
    public void setEnemy(BaseNonPlayableCharacter enemy, TextManager textManager)
    {
        foreach (Image image in AllImages)
        {
            image.material = null;
            image.sprite = null;
        }
        // Removes any skin tint a previous character left on the face.
        PortraitFace.color = Color.white;

        if (enemy.GetPortrait() != null)
        {
            PortraitFace.sprite = enemy.GetPortrait();
        }
        else
        {
            PortraitFace.sprite = GlobalVariableTable.GetInstance().UnkmownPortrait;
        }
        HideNullImages();
        if (NameText != null)
        {
            NameText.text = enemy.GetName(textManager);
        }
    }

    /// <summary>
    /// The check compares exact types, so only objects whose runtime type is Character take the
    /// character path; every other object is passed on as a BaseNonPlayableCharacter.
    /// </summary>
    public void setBaseCharacter(BaseCharacter baseCharacter, TextManager textManager)
    {
        if (baseCharacter.GetType() == typeof(Character))
        {
            setCharacter(baseCharacter as Character);
        }
        else
        {
            setEnemy(baseCharacter as BaseNonPlayableCharacter, textManager);
        }
    }

    /// <summary>
    /// Uses the same steps for both genders, differing only in which sprites are taken.
    /// </summary>
    public void changeFace(Face face, Color eyeColor, List<FaceExtra> faceExtras)
    {
        if (character.Gender == Character.Genders.MALE)
        {
            for (int i = 0; i < face.MaleFaceImages.Count; i++)
            {
                PortraitFaceImages[i].sprite = face.MaleFaceImages[i];
            }

            // Extra slots are emptied first so extras from an earlier portrait do not linger in
            // slots this call leaves unused.
            foreach(var image in PortraitFaceExtraImages)
            {
                image.sprite = null;
            }

            foreach (var image in PortraitFaceExtraImagesFront)
            {
                image.sprite = null;
            }

            // Front and back extras each use their own counter; with two front slots, a third
            // front extra is skipped.
            int FrontOfFaceIndex = 0;
            int BackOfFaceIndex = 0;
            foreach (var extra in faceExtras)
            {
                // The flag stays set once any extra requests it; nothing in this method clears it.
                if(extra.HideHair == true)
                {
                    HideHair = true;
                }

                if (extra.FrontOfFace == true)
                {
                    if(FrontOfFaceIndex < PortraitFaceExtraImagesFront.Count)
                    {
                        PortraitFaceExtraImagesFront[FrontOfFaceIndex].sprite = extra.MalePortraitSprite;
                        FrontOfFaceIndex += 1;
                    }
                }
                else
                {
                    // A helmet replaces the outfit's front layer set by changeArmor and uses no
                    // extra slot.
                    if(extra.Helmet == true)
                    {
                        PortraitOutfitFront.sprite = extra.MalePortraitSprite;
                    }
                    else
                    {
                        if (BackOfFaceIndex < PortraitFaceExtraImages.Count)
                        {
                            PortraitFaceExtraImages[BackOfFaceIndex].sprite = extra.MalePortraitSprite;
                            BackOfFaceIndex += 1;
                        }
                    }
                }
            }
        }
        else if (character.Gender == Character.Genders.FEMALE)
        {
            for (int i = 0; i < face.FemaleFaceImage.Count; i++)
            {
                PortraitFaceImages[i].sprite = face.FemaleFaceImage[i];
            }

            foreach (var image in PortraitFaceExtraImages)
            {
                image.sprite = null;
            }
            foreach (var image in PortraitFaceExtraImagesFront)
            {
                image.sprite = null;
            }

            int FrontOfFaceIndex = 0;
            int BackOfFaceIndex = 0;
            foreach (var extra in faceExtras)
            {
                if (extra.HideHair == true)
                {
                    HideHair = true;
                }

                if (extra.FrontOfFace == true)
                {
                    if (FrontOfFaceIndex < PortraitFaceExtraImagesFront.Count)
                    {
                        PortraitFaceExtraImagesFront[FrontOfFaceIndex].sprite = extra.FemalePortraitSprite;
                        FrontOfFaceIndex += 1;
                    }
                }
                else
                {
                    if (extra.Helmet == true)
                    {
                        PortraitOutfitFront.sprite = extra.FemalePortraitSprite;
                    }
                    else
                    {
                        if (BackOfFaceIndex < PortraitFaceExtraImages.Count)
                        {
                            PortraitFaceExtraImages[BackOfFaceIndex].sprite = extra.FemalePortraitSprite;
                            BackOfFaceIndex += 1;
                        }
                    }
                }
            }
        }



        // Dead characters get a white eye tint, which matches the white skin and hair tints.
        foreach (var image in PortraitEyeColorImages)
        {
            if (character.IsCharacterDead() == false)
            {
                image.color = eyeColor;
            }
            else
            {
                image.color = UnityEngine.Color.white;
            }
        }
    }

    /// <summary>
    /// Deactivates each layer without a sprite, while the background stays active and only switches
    /// between fully transparent and opaque.
    /// </summary>
    public void HideNullImages()
    {
        foreach (Image image in AllImages)
        {
            if(image.sprite == null)
            {
                if(image == PortraitBackground)
                {
                    PortraitBackground.color = new Color(1, 1, 1, 0);
                }
                else
                {
                    image.gameObject.SetActive(false);
                }
            } else
            {
                if (image == PortraitBackground)
                {
                    PortraitBackground.color = new Color(1, 1, 1, 1);
                }
                image.gameObject.SetActive(true);
            }
        }
        hideHelmet();
    }

    public void hideHelmet()
    {
    }

    /// <summary>
    /// Unity calls this in the editor when the component's values change; it checks a set of
    /// required references and sprites.
    /// </summary>
    private void OnValidate()
    {
        if (FaceMaleBaldColorBase == null 
            || PortraitFaceImages == null || PortraitFaceImages.Count == 0
            || PortraitFaceExtraImages == null || PortraitFaceExtraImages.Count == 0
            || PortraitFaceShade == null
            || PortraitFaceOutline == null
            || PortraitOutfitSkinColorBase == null
            || PortraitOutfitSkinColorShade == null
            || PortraitFaceExtraImagesFront == null || PortraitFaceExtraImagesFront.Count == 0
            || PortraitHairMiddle == null
            || PortraitBeard == null
            || PortraitHairShadowSkinColorShade == null)
        {
            var transform = this.transform;

            // Climbs to the hierarchy root so the logged name identifies the top-level object that
            // contains this portrait.
            while(transform.parent != null)
            {
                transform = transform.parent;
            }

            Debug.LogError(transform.name + ": PortraitUI not fully configurated", this);
        }
    }
}
