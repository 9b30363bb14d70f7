/*
 * Shows a short animated badge when a relationship changes. SetCharacter must be called first to
 * supply the owning character, the floating bars and the sound manager. Each
 * ShowRelationshipChangeEffect plays a positive or negative sound, colors the frame and arrow, and
 * shows the portrait of the other person in the relationship. The badge bounces in over 0.3 s,
 * stays for 1 s, shrinks over 0.1 s and then deactivates itself.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class RelationshipChangeEffectUI : MonoBehaviour
{
    Character Character;
    public PortraitUI PortraitUI;
    public Image ArrowImage;
    public Image FrameImage;
    public Sprite PositiveArrow;
    public Color PositiveColor;
    public Sprite NegativeArrow;
    public Color NegativeColor;
    FloatingBarsUI FloatingBarsUI;
    public float ScaleTarget = 1;
    GlobalSoundManager GlobalSoundManager;
    public AudioClip PositiveSoundEffect;
    public AudioClip NegativeSoundEffect ;

    public void SetCharacter(Character character, FloatingBarsUI floatingBarsUI, GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
        FloatingBarsUI = floatingBarsUI;
        Character = character;
    }

    public void ShowRelationshipChangeEffect(RelationShipChange relationshipChange)
    {

        // A change of zero takes the negative branch.
        if(relationshipChange.GetChangeValue() > 0)
        {
            GlobalSoundManager.PlayEffectSound(PositiveSoundEffect, false);
            FrameImage.color = PositiveColor;
            ArrowImage.sprite = PositiveArrow;
        }
        else
        {
            GlobalSoundManager.PlayEffectSound(NegativeSoundEffect, false);
            FrameImage.color = NegativeColor;
            ArrowImage.sprite = NegativeArrow;
        }



        // Shows the other side of the relationship. If Character is neither side,
        // RelatedCharacter1 is shown.
        if (Character != relationshipChange.RelationShip.RelatedCharacter1)
        {
            PortraitUI.setCharacter(relationshipChange.RelationShip.RelatedCharacter1);
        }
        else
        {
            PortraitUI.setCharacter(relationshipChange.RelationShip.RelatedCharacter2); 
        }
        // Passes 1.5 to the floating bars' counter. The animation below lasts 1.4 s in total (0.3
        // + 1 s delay + 0.1).
        FloatingBarsUI.AddShowBarCounter(1.5f);
        this.gameObject.SetActive(true);
        // The object is activated before tweening and starts at zero scale, so the bounce grows it
        // from nothing.
        this.transform.localScale = Vector3.zero;
        LeanTween.scale(this.gameObject, Vector3.one * ScaleTarget, 0.3f).setEaseOutBounce().setOnComplete(() =>
        {
            LeanTween.scale(this.gameObject, Vector3.zero, 0.1f).setDelay(1f).setOnComplete(() =>
            {
                this.gameObject.SetActive(false);
            });
        });

    }
}
