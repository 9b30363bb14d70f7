/*
 * Chooses which attack visual to show each time the particle effect is enabled, going by the
 * weapon type of the caster's character class.
 */
using UnityEngine;

public class WeaponSpecificEffect : ParticleEffectScript
{
    public GameObject SlashEffect;
    public GameObject BowEffect;
    public override void CustomOnEnable()
    {
        // Both start hidden so that the branch below leaves at most one of them active.
        SlashEffect.SetActive(false); BowEffect.SetActive(false);
        // Exact type match, so subclasses of Character and casters without a Character fall to the
        // slash effect.
        if(Caster != null && Caster.GetBaseCharacter().GetType() == typeof(Character))
        {
            switch((Caster.GetBaseCharacter() as Character).CharacterClass.WeaponType)
            {
                default:
                    SlashEffect.SetActive(true); break;
                // Staff and fist wielders get neither visual and call ItsDone instead.
                case BaseWeapon.WeaponTypes.STAFF:
                case BaseWeapon.WeaponTypes.FISTS:
                    ItsDone(); break;
                case BaseWeapon.WeaponTypes.BOW:
                    BowEffect.SetActive(true); break;
            }
        }
        else
        {
            SlashEffect.SetActive(true);
        }
    }
}
