/*
 * Shows a short elemental hit effect. Init hides all five impact children and turns on the one
 * that matches the effect type. It then activates this object, extends the battle manager's
 * animation timer by 1.5 seconds and plays a sound. Update hides the object once its own timer
 * passes the same 1.5 seconds.
 */
using UnityEngine;

public class HitParticleScriptEffect : ParticleEffectScript
{
    public GameObject PhysicalImpact;
    public GameObject FireImpact;
    public GameObject IceImpact;
    public GameObject EarthImpact;
    public GameObject LightningImpact;

    private float Timer;

    public void Init(UtilityClass.ParticleEffects particleEffects, BattleManagerV2 battleManagerV2)
    {
        BattleManagerV2 = battleManagerV2;
        // Reset here so that an instance shown again through another Init call gets its full 1.5
        // seconds.
        Timer = 0;
        PhysicalImpact.gameObject.SetActive(false);
        FireImpact.gameObject.SetActive(false); ;
        IceImpact.SetActive(false);
        EarthImpact.SetActive(false);
        LightningImpact.SetActive(false);
        // AIR_HIT shares the lightning visual. A value with no case leaves every child hidden, but
        // the object is still shown and still times out.
        switch (particleEffects)
        {
            case UtilityClass.ParticleEffects.AIR_HIT:
            case UtilityClass.ParticleEffects.LIGHTNING_HIT:
                LightningImpact.SetActive(true);
                break;
            case UtilityClass.ParticleEffects.EARTH_HIT:
                EarthImpact.SetActive(true);
                break;
            case UtilityClass.ParticleEffects.FIRE_HIT:
                FireImpact.SetActive(true);
                break;
            case UtilityClass.ParticleEffects.ICE_HIT:
                IceImpact.SetActive(true);
                break;
            case UtilityClass.ParticleEffects.PHYSICAL_HIT:
                PhysicalImpact.SetActive(true);
                break;
        }
        gameObject.SetActive(true);
        BattleManagerV2.ExtendAnimationTimer(1.5f);
        PlaySound();
    }

    private void Update()
    {
        Timer += Time.deltaTime;
        if (Timer > 1.5f)
        {
            ItsDone();
        }
    }

    public override void ItsDone()
    {
        gameObject.SetActive(false);
    }
}
