/*
 * Shows a weapon's sprites and its enchantment particle effects. ChangeAppearance copies sprites
 * into the renderers, then points each effect's particle shape and sorting order at the first
 * renderer. AddEnchantment and RemoveEnchantment keep the Enchantments list and call
 * UpdateEnchantments. That method gives all renderers the Outline material when any enchantment is
 * present and Dissolve when none is, and switches the first particle system of each element on or
 * off. OnValidate logs an error naming the root object when an effect list is null.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class WeaponAppaeranceUI : MonoBehaviour
{
    public List<SpriteRenderer> WeaponSprites;

    public List<UtilityClass.EnchantmentTypes> Enchantments = new List<UtilityClass.EnchantmentTypes>();
    public List<ParticleSystem> LightningEnchantment = new List<ParticleSystem>();
    public List<ParticleSystem> FireEnchantment = new List<ParticleSystem>();
    public List<ParticleSystem> IceEnchantment = new List<ParticleSystem>();
    public List<ParticleSystem> BlessEnchantment = new List<ParticleSystem>();
    public List<ParticleSystem> EarthEnchantment = new List<ParticleSystem>();
    
    public Material Dissolve;
    public Material Outline;
    private AlphaStages AlphaStage = AlphaStages.HOLDING;
    private EnchantmentStates EnchantmentState = EnchantmentStates.NONE;
    public enum AlphaStages
    {
        HOLDING,
        DECREASING,
        INCREASING
    }

    public enum EnchantmentStates
    {
        NONE,
        SINGLE_ENCHANTMENT,
        MULTIPLE_ENCHANTMENT
    }

    public void Start()
    {
    }

    /// <summary>
    /// Sprite i goes to renderer i. Extra sprites are ignored and missing ones leave their
    /// renderers unchanged: with 3 sprites and 2 renderers, the third sprite is dropped. A null
    /// list changes no sprite but still refreshes the particles.
    /// </summary>
    public void ChangeAppearance(List<Sprite> sprites)
    {
        if (sprites != null)
        {
            for (int i = 0; i < sprites.Count; i++)
            {
                if (i < WeaponSprites.Count)
                {
                    WeaponSprites[i].sprite = sprites[i];
                }
            }
        }
        
        // The particle setup reads WeaponSprites[0], so it is skipped when there are no renderers.
        if (WeaponSprites.Count > 0)
        {
            SetParticleSystems(FireEnchantment, 1);
            SetParticleSystems(IceEnchantment, 1);
            SetParticleSystems(LightningEnchantment, 1);
            // The bless effect sorts one below the weapon and the others one above: with a weapon
            // sortingOrder of 5, bless uses 4 and the rest use 6.
            SetParticleSystems(BlessEnchantment, -1);
            SetParticleSystems(EarthEnchantment, 1);
        }
    }

    /// <summary>
    /// Each system in the list emits from the first renderer's sprite shape and takes a sorting
    /// order relative to it.
    /// </summary>
    private void SetParticleSystems(List<ParticleSystem> particleSystems, int offset)
    {
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem.ShapeModule shapeModule = particleSystem.shape;
            shapeModule.sprite = WeaponSprites[0].sprite;
            particleSystem.gameObject.GetComponent<ParticleSystemRenderer>().sortingOrder = WeaponSprites[0].sortingOrder + offset;
        }
    }
    /// <summary>
    /// A type already in the list is ignored, and no refresh happens.
    /// </summary>
    public void AddEnchantment(UtilityClass.EnchantmentTypes enchantmentType)
    {
        bool addEnchantment = false;
        if (!Enchantments.Contains(enchantmentType))
        {
            Enchantments.Add(enchantmentType);
            addEnchantment = true;
        }

        if (addEnchantment)
        {
            UpdateEnchantments();
        }
    }

    /// <summary>
    /// Refreshes even when the type was not in the list.
    /// </summary>
    public void RemoveEnchantment(UtilityClass.EnchantmentTypes enchantmentType)
    {
        Enchantments.Remove(enchantmentType);
        UpdateEnchantments();
    }

    /// <summary>
    /// Only element 0 of each effect list is switched. FROST drives the ice effect and AIR drives
    /// the lightning effect. An effect is activated or deactivated only when its state differs from
    /// the list.
    /// </summary>
    public void UpdateEnchantments()
    {
        if (Enchantments.Count > 0)
        {
            foreach (SpriteRenderer renderer in WeaponSprites)
            {
                renderer.material = Outline;
            }
        }
        else
        {
            foreach (SpriteRenderer renderer in WeaponSprites)
            {
                renderer.material = Dissolve;
            }
        }


        if (!FireEnchantment[0].gameObject.activeSelf && Enchantments.Contains(UtilityClass.EnchantmentTypes.FIRE))
        {
            FireEnchantment[0].gameObject.SetActive(true);
        }
        else if (FireEnchantment[0].gameObject.activeSelf && !Enchantments.Contains(UtilityClass.EnchantmentTypes.FIRE))
        {
            FireEnchantment[0].gameObject.SetActive(false);
        }
        


        if (!IceEnchantment[0].gameObject.activeSelf && Enchantments.Contains(UtilityClass.EnchantmentTypes.FROST))
        {
            IceEnchantment[0].gameObject.SetActive(true);
        }
        else if (IceEnchantment[0].gameObject.activeSelf && !Enchantments.Contains(UtilityClass.EnchantmentTypes.FROST))
        {
            IceEnchantment[0].gameObject.SetActive(false);
        }




        if (!EarthEnchantment[0].gameObject.activeSelf && Enchantments.Contains(UtilityClass.EnchantmentTypes.EARTH))
        {
            EarthEnchantment[0].gameObject.SetActive(true);
        }
        else if (EarthEnchantment[0].gameObject.activeSelf && !Enchantments.Contains(UtilityClass.EnchantmentTypes.EARTH))
        {
            EarthEnchantment[0].gameObject.SetActive(false);
        }
        
        
        if (!LightningEnchantment[0].gameObject.activeSelf && Enchantments.Contains(UtilityClass.EnchantmentTypes.AIR))
        {
            LightningEnchantment[0].gameObject.SetActive(true);
        }
        else if (LightningEnchantment[0].gameObject.activeSelf && !Enchantments.Contains(UtilityClass.EnchantmentTypes.AIR))
        {
            LightningEnchantment[0].gameObject.SetActive(false); 
        }



        if (!BlessEnchantment[0].gameObject.activeSelf && Enchantments.Contains(UtilityClass.EnchantmentTypes.BLESSED))
        {
            BlessEnchantment[0].gameObject.SetActive(true);
        }
        else if (BlessEnchantment[0].gameObject.activeSelf && !Enchantments.Contains(UtilityClass.EnchantmentTypes.BLESSED))
        {
            BlessEnchantment[0].gameObject.SetActive(false); 
        }

        


    }

    /// <summary>
    /// Walks up to the root transform so the error names the top-level object instead of the slot.
    /// </summary>
    private void OnValidate()
    {
        if (FireEnchantment == null || IceEnchantment == null || LightningEnchantment == null || BlessEnchantment == null || EarthEnchantment == null)
        {
            String name = this.name;
            Transform parent = this.transform;

            while(parent.parent != null)
            {
                parent = parent.parent;
                name = parent.name;
            }

            Debug.LogError(name + ": Weaponslot not fully configured");
        }
    }
}
