/*
 * Drives a projectile visual. On enable it extends the battle's animation timer to cover the
 * flight and animation time and hands the caster or battle manager to an optional follow-up
 * effect. OnImpact hides the projectile, shows impact particles, the follow-up effect and a sound
 * when the target rules allow it, and stops the trail. Unless DontExecuteOnImpact is set, it then
 * starts the caster's skill effects. OnSimpleImpact plays the impact without target checks or
 * skill execution.
 */
using UnityEngine;

public class ProjectileEffect : ParticleEffectScript
{
    public enum ProjectilePaths
    {
        STRAIGHT,
        CURVE
    }

    public GameObject ProjectileObject;
    public ParticleSystem TrailParticleSystem;
    public ParticleSystem ImpactParticleSystem;
    public ParticleEffectScript ParticleEffectScript;
    public float ProjectileTravelTime;
    public BattleMapTile Target;
    public bool NeedTargetForImpact;
    public ProjectilePaths ProjectilePath;

    public AudioClip ImpactSound;
    public float Distance;
    public bool DontExecuteOnImpact;

    public override void CustomOnEnable()
    {
        base.CustomOnEnable();
        // The caster is preferred; the battle manager is used only when there is no caster.
        if(Caster != null)
        {
            // Distance times travel time plus animation time; with distance 4, travel 0.25 and
            // animation 1, the timer grows by 2 seconds.
            Caster.BattleManager.ExtendAnimationTimer(Distance * ProjectileTravelTime + AnimationTime);
            if(ParticleEffectScript != null) { ParticleEffectScript.Caster = Caster; }
        }
        else if(BattleManagerV2 != null)
        {
            if(ParticleEffectScript != null) { ParticleEffectScript.BattleManagerV2 = BattleManagerV2; }
            BattleManagerV2.ExtendAnimationTimer(Distance * ProjectileTravelTime + AnimationTime);
        }
        ProjectileObject.gameObject.SetActive(true);
    }

    public void OnImpact()
    {
        ProjectileObject.SetActive(false);


        // With no Target there are no impact visuals or sound, but the trail still stops and skill
        // effects still start.
        if (Target != null)
        {

            // The impact plays only if the caster's hit targets include Target; Target is then
            // cleared, so a second call shows nothing.
            if (NeedTargetForImpact)
            {
                if (Caster.GetAllHitTargets().Contains(Target))
                {
                    if (ImpactParticleSystem != null)
                    {
                        ImpactParticleSystem.gameObject.SetActive(true);
                    }
                    if (ParticleEffectScript != null)
                    {
                        ParticleEffectScript.transform.position = this.transform.position;
                        ParticleEffectScript.transform.rotation = Quaternion.identity;
                        ParticleEffectScript.gameObject.SetActive(true);
                        // Pushes DestroyTimer to the current InnerTimer plus the follow-up
                        // effect's own DestroyTimer.
                        DestroyTimer = InnerTimer + ParticleEffectScript.DestroyTimer;
                    }
                    Caster.BattleManager.GlobalSoundManager.PlayEffectSound(ImpactSound, false);
                }
                Target = null;
            }
            else
            {
                
                if (ImpactParticleSystem != null)
                {
                    ImpactParticleSystem.gameObject.SetActive(true);
                }
                if (ParticleEffectScript != null)
                {
                    ParticleEffectScript.transform.position = this.transform.position;
                    ParticleEffectScript.transform.rotation = Quaternion.identity;
                    ParticleEffectScript.gameObject.SetActive(true);
                    DestroyTimer = InnerTimer + ParticleEffectScript.DestroyTimer;
                }
                Caster.BattleManager.GlobalSoundManager.PlayEffectSound(ImpactSound, false);
            }
            
        }
        
        if (TrailParticleSystem != null)
        {
            // StopEmitting lets trail particles already emitted finish instead of vanishing.
            TrailParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        if (!DontExecuteOnImpact)
        {
            // Runs whether or not the target check above passed.
            Caster.StartExecuteSkillEffects();
        }
    }

    /// <summary>
    /// Expects ImpactParticleSystem and Caster to be assigned, and never starts skill effects.
    /// </summary>
    public void OnSimpleImpact()
    {
        ProjectileObject.SetActive(false);
        ImpactParticleSystem.gameObject.SetActive(true);
        Caster.BattleManager.GlobalSoundManager.PlayEffectSound(ImpactSound, false);
        if (TrailParticleSystem != null)
        {
            TrailParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
    }



    private void OnDisable()
    {
        // Hides impact particles on disable so they start hidden on the next enable.
        if (ImpactParticleSystem != null)
        {
            ImpactParticleSystem.gameObject.SetActive(false);
        }
    }
}
