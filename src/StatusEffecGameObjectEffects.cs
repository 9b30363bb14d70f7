/*
 * Shows status effect visuals on a character. It toggles groups of focus objects per damage type,
 * shows hex and guardian objects that play particles and sounds, and cycles the aura's particle
 * colour. Init supplies the sound manager that PlayHexEffect and PlayGuardianEffect need.
 * AddAuraColor and SetActiveAura feed the colour list and timer that Update reads each frame while
 * the aura is active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StatusEffecGameObjectEffects : MonoBehaviour
{
    private GlobalSoundManager GlobalSoundManager;

    public GameObject PoisonedStatus;
    public GameObject TauntedStatus;
    public GameObject BleedingStatus;
    public GameObject StunnedStatus;
    public GameObject BurnedStatus;
    public GameObject ShadowCloakStatus;
    public GameObject MoraleStatus;
    public GameObject AngelicStatus;
    public GameObject DragonicFuryStatus;
    public GameObject AuraEffectStatus;
    public GameObject WitheringStatus;

    public GameObject HexObject;
    public ParticleSystem HexDamageEffect;
    public List<AudioClip> HexSoundEffects;

    public GameObject GuardianObject;
    public ParticleSystem GuardianDamageEffect;
    public List<AudioClip> GuardianSoundEffects;

    public List<GameObject> FireFocusEffects = new List<GameObject>();
    public List<GameObject> IceFocusEffects = new List<GameObject>();
    public List<GameObject> EarthFocusEffects = new List<GameObject>();
    public List<GameObject> LightningFocusEffects = new List<GameObject>();
    /// <summary>
    /// Distinct colours cycled by the aura; cleared when the aura is turned off.
    /// </summary>
    List<Color> AuraColorsToSet = new List<Color>();

    public List<ParticleSystem> AuraColors;
    private int AuraColorIndex;
    private float AuraTimer;
    private Color NextColorDifference;

    /// <summary>
    /// A colour already in the list is ignored.
    /// </summary>
    public void AddAuraColor(Color color)
    {
        if (!AuraColorsToSet.Contains(color))
        {
            AuraColorsToSet.Add(color);
        }
    }

    public void SetActiveFocus(UtilityClass.DamageTypes damageType, bool active)
    {
        // Damage types without focus effects leave this list empty, so the call does nothing.
        List<GameObject> GameObjects = new List<GameObject>();
        switch (damageType)
        {
            case UtilityClass.DamageTypes.FIRE:
                GameObjects = FireFocusEffects;
                break;
            case UtilityClass.DamageTypes.EARTH:
                GameObjects = EarthFocusEffects;
                break;
            case UtilityClass.DamageTypes.ICE:
                GameObjects = IceFocusEffects;
                break;
            case UtilityClass.DamageTypes.LIGHTNING:
                GameObjects = LightningFocusEffects;
                break;
            default:
                break;
        }
        
        foreach (GameObject GameObject in GameObjects)
        {
            GameObject.SetActive(active);
        }
    }

    public void Init(GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
    }

    private void Update()
    {
        // Every 2 s the colour at the current index is applied, the index moves on with
        // wrap-around, and the step to the new colour is stored. Between snaps, the colour fades
        // linearly from the old colour to the new one. With red and blue, halfway (timer 1) gives
        // (0.5, 0, 0.5).
        if (AuraEffectStatus.activeSelf && AuraColorsToSet.Count > 0)
        {
            if (AuraTimer >= 2)
            {
                SetAuraColor(AuraColorsToSet[AuraColorIndex]);
                AuraTimer = 0;
                int Index = AuraColorIndex;
                AuraColorIndex++;
                if (AuraColorIndex >= AuraColorsToSet.Count)
                {
                    AuraColorIndex = 0;
                }
                NextColorDifference = AuraColorsToSet[AuraColorIndex] - AuraColorsToSet[Index];
            }
            else
            {
                SetAuraColor(AuraColorsToSet[AuraColorIndex] - NextColorDifference * (2 - AuraTimer) / 2);    
                AuraTimer += Time.deltaTime;
            }
        }
    }

    public void PlayHexEffect()
    {
        if (HexObject.activeInHierarchy)
        {
            HexDamageEffect.Play(true);
            foreach (AudioClip Clip in HexSoundEffects)
            {
                GlobalSoundManager.PlayEffectSound(Clip);
            }
        }
    }

    public void PlayGuardianEffect()
    {
        if (GuardianObject.activeInHierarchy)
        {
            GuardianDamageEffect.Play(true);
            foreach (AudioClip Clip in GuardianSoundEffects)
            {
                GlobalSoundManager.PlayEffectSound(Clip);
            }
        }
    }

    public void SetHexEffect(bool active)
    {        
        if (active)
        {
            // Hex and guardian objects are both placed at the bleeding status position before
            // being shown.
            HexObject.transform.position = BleedingStatus.transform.position;
        }    
        HexObject.SetActive(active);
    }

    public void SetGuardianEffect(bool active)
    {
        if (active)
        {
            GuardianObject.transform.position = BleedingStatus.transform.position;
        }
        GuardianObject.SetActive(active);
    }

    public void SetAuraColor(Color color)
    {
        foreach(ParticleSystem ParticleSystem in AuraColors)
        {
            var Main = ParticleSystem.main;
            // Only RGB is replaced; each system keeps its own start alpha.
            Main.startColor = new Color(color.r, color.g, color.b, Main.startColor.color.a);
        }
    }

    public void SetActiveAura(bool active)
    {
        // Acts only on a real change; turning the aura off empties the colours and sets the timer
        // to 2, so the next activation applies a colour on its first Update.
        if (AuraEffectStatus.activeSelf != active)
        {        
            AuraEffectStatus.SetActive(active);
            if (!active)
            {
                AuraColorsToSet.Clear();
                AuraColorIndex = 0;
                AuraTimer = 2;
            }
        }
    }
}
