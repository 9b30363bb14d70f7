/*
 * Drives a timed visual effect on its GameObject, using an inner timer that restarts each time the
 * object is enabled. OnEnable resets the counters, reports AnimationTime to a battle manager, and
 * starts the particles, opening sound, zoom and tweens. FixedUpdate then advances the timer and
 * fires audio, camera, hit, trail, caster animation and delayed skill commands as their times
 * arrive. ItsDone restores the tween target, hides the trails, clears InUse and deactivates the
 * object, so the same instance can be enabled again.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ParticleEffectScript : MonoBehaviour
{
    protected GlobalSoundManager GlobalSoundManager;
    public bool InUse;
    public bool IgnoreDirection;
    public bool ChangeToForeGround;
    public AudioClip AudioClip;
    public BattleCharacter Caster;
    public BattleManagerV2 BattleManagerV2;
    public bool PlaySoundOnStart;
    public bool ZoomOut;
    public float ZoomOutFactor;
    public ParticleSystem ParticleSystem;
    public float AnimationTime;

    public bool DelayedEffect;
    [ConditionalField(nameof(DelayedEffect), false)] public float ExecutionTime;

    public bool CasterPlayAnimation;
    [ConditionalField(nameof(CasterPlayAnimation), false)] public float CasterAnimationTime;
    [ConditionalField(nameof(CasterPlayAnimation), false)] public ActiveSkill.AnimationTypes CasterAnimationType;
    bool CasterAnimationPlayed;

    public int Rotation;

    public float DestroyTimer;
    protected float InnerTimer;
    public SortingGroup SortingGroup;


    public enum Tweens
    {
        MOVE_HORIZONTALLY,
        MOVE_VERTICALLY,
        SCALE_WHOLE
    }
    [System.Serializable]
    public struct TweenMoves
    {
        public Tweens Tween;
        public float FloatValue;
        public float Duration;
        public float Delay;
    }
    public Transform TweenTarget;
    public Vector3 TweenTargetOriginalScale;
    public Vector3 TweenTargetOriginalPosition;

    public float AttractionDelay;

    /// <summary>
    /// Start position of each attracted particle, indexed by its slot in GetParticles. Entries are
    /// added the first time a slot is seen, the list is cleared on enable, and one list serves
    /// every system in AttractedParticles.
    /// </summary>
    private List<Vector3> AttractOriginalPosition = new List<Vector3>();


    [System.Serializable]
    public class HitCommands
    {
        public UtilityClass.ParticleEffects ParticleEffect;
        public bool ShakeCamera;
        public float StartingTime;
    }
    /// <summary>
    /// Like AudioCommands and CustomCameraCommands, entries fire in list order, at most one per
    /// fixed step, so the list must be sorted by time. An entry at 0.5 placed after one at 1.0
    /// waits until 1.0.
    /// </summary>
    public List<HitCommands> HitTimers = new List<HitCommands>();

    public List<TweenMoves> TweenCommand = new List<TweenMoves>();
    public List<GameObject> TrailObjects = new List<GameObject>();
    private int TrailObjectsCounter = 0;
    public float TrailIntervallTimer;
    public float TrailYOffset;
    public float TrailStartDelay;

    public List<ParticleSystem> AttractedParticles = new List<ParticleSystem>();

    [System.Serializable]
    public struct AudioCommand
    {
        public bool StopPreviousSound;
        public AudioClip AudioClip;
        public float startingTime;
    }
    public List<AudioCommand> AudioCommands = new List<AudioCommand>();

    [System.Serializable]
    public struct CameraCommands
    {
        public float Time;
        public Vector3 RelativeCameraPosition;
    }
    public List<CameraCommands> CustomCameraCommands = new List<CameraCommands>();
    int CameraCommandCounter;


    private int HitCommanCounter;
    private HitCommands NextHitTimer;

    private int AudioCommandCounter;
    private bool Executed;
    private AudioSource AudioCommandPreviousAudio;

    /// <summary>
    /// Fills the cached sound manager field before playing, and does nothing when no clip is set.
    /// </summary>
    public void PlaySound()
    {
        if (AudioClip != null)
        {
            UtilityClass.FindSoundManager(ref GlobalSoundManager);
            GlobalSoundManager.PlayEffectSound(AudioClip);
        }
    }

    public void SetGlobalSoundManager(GlobalSoundManager globalSoundManager)
    {
        GlobalSoundManager = globalSoundManager;
    }

    /// <summary>
    /// Setting Executed stops the delayed check in FixedUpdate from running the effect again. The
    /// caster executes it, or the battle manager when there is no caster.
    /// </summary>
    public void ExecuteSkillEffects()
    {
        Executed = true;
        if (Caster != null)
        {
            Caster.StartExecuteSkillEffects();
        }
        else if (BattleManagerV2 != null)
            BattleManagerV2.StartExecuteSkillEffect();
    }

    public virtual void CustomUpdate()
    {

    }

    /// <summary>
    /// Inside FixedUpdate, Time.deltaTime is the fixed step, so InnerTimer counts fixed-step time
    /// since the last enable. CustomUpdate runs after the timer moves and before any command is
    /// checked.
    /// </summary>
    private void FixedUpdate()
    {
        InnerTimer += Time.deltaTime;
        CustomUpdate();

        //Audio command
        if (AudioCommandCounter < AudioCommands.Count)
        {
            if (InnerTimer >= AudioCommands[AudioCommandCounter].startingTime)
            {
                // The previous command sound is stopped only when this command asks for it, and
                // the newly started source then becomes the previous one.
                if (AudioCommandPreviousAudio != null && AudioCommands[AudioCommandCounter].StopPreviousSound)
                {
                    AudioCommandPreviousAudio.Stop();
                }
                AudioCommandPreviousAudio = UtilityClass.FindSoundManager(ref GlobalSoundManager).PlayEffectSound(AudioCommands[AudioCommandCounter].AudioClip);
                AudioCommandCounter++;
            }
        }

        //Camera command
        if (CameraCommandCounter < CustomCameraCommands.Count)
        {
            if (InnerTimer >= CustomCameraCommands[CameraCommandCounter].Time)
            {
                BattleManagerV2 battleManager = null;
                if (Caster != null)
                {
                    battleManager = Caster.BattleManager;
                }
                else
                {
                    battleManager = BattleManagerV2;
                }
                // The camera target is this effect's position plus the command's offset. The
                // counter advances even when no manager is found, so that command is dropped.
                if (battleManager != null)
                    battleManager.SetCameraTargetLocation(transform.position + CustomCameraCommands[CameraCommandCounter].RelativeCameraPosition);
                CameraCommandCounter++;
            }
        }

        //Play animation by caster
        if (Caster != null && CasterPlayAnimation && InnerTimer >= CasterAnimationTime && !CasterAnimationPlayed)
        {
            Caster.PlayAnimation(CasterAnimationType);
            CasterAnimationPlayed = true;
        }

        if (DelayedEffect && InnerTimer >= ExecutionTime && !Executed)
        {
            ExecuteSkillEffects();
        }

        //Attraction
        if (InnerTimer > AttractionDelay && Caster != null)
        {
            // Each live particle moves along the line from its first seen position to the caster's
            // bleeding status object, by the share of its start lifetime already used. With a 2
            // second lifetime and 0.5 remaining, it sits 75 percent of the way there.
            foreach (ParticleSystem attractParticle in AttractedParticles)
            {
                //Deactivate any attraction related animation components before use
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[attractParticle.main.maxParticles];
                if (attractParticle.isPlaying)
                {
                    int numParticlesActive = attractParticle.GetParticles(particles);
                    for (int x = 0; x < numParticlesActive; x++)
                    {
                        if (x >= AttractOriginalPosition.Count)
                        {
                            AttractOriginalPosition.Add(particles[x].position);
                        }
                        particles[x].position = AttractOriginalPosition[x] + (Caster.StatusEffecGameObjectEffects.BleedingStatus.transform.position - AttractOriginalPosition[x]) * ((attractParticle.main.startLifetime.constant - particles[x].remainingLifetime) / attractParticle.main.startLifetime.constant);

                    }

                    attractParticle.SetParticles(particles, numParticlesActive);
                }
            }
        }


        //Trail effect
        if (TrailObjects.Count > 0 && TweenTarget != null)
        {
            // Trail object i appears at TrailStartDelay plus i times TrailIntervallTimer, at the
            // tween target raised by TrailYOffset. With a 0.1 delay and a 0.05 interval, the
            // trails appear at 0.1, 0.15 and 0.2.
            if (InnerTimer >= TrailStartDelay + (TrailObjectsCounter * TrailIntervallTimer))
            {
                //Set Trail Object pos to tween targer + offset
                if (TrailObjectsCounter < TrailObjects.Count)
                {
                    TrailObjects[TrailObjectsCounter].transform.position = TweenTarget.position + (Vector3.up * TrailYOffset);
                    TrailObjects[TrailObjectsCounter].SetActive(true);
                    TrailObjectsCounter++;

                }
            }
        }

        // A DestroyTimer of zero or below means the effect never ends itself. The hit check below
        // still runs in this step after ItsDone.
        if (InnerTimer >= DestroyTimer && DestroyTimer > 0)
        {
            ItsDone();
        }

        //Check whether a next hit event should take place
        if (NextHitTimer != null && NextHitTimer.StartingTime <= InnerTimer)
        {
            // OnEnable loads entry 0 and sets the counter to 1, and each firing loads the next
            // entry. With times 0.2 and 0.5, hits fire at 0.2 and 0.5, and then NextHitTimer
            // becomes null.
            if (Caster != null)
            {
                Caster.PlayHitEffectsOnCurrentTargets(NextHitTimer.ParticleEffect, NextHitTimer.ShakeCamera);
            }
            else
            {
                BattleManagerV2.PlayHitEffectsOnCurrentTargets(NextHitTimer.ParticleEffect, NextHitTimer.ShakeCamera);
            }
            if (HitCommanCounter < HitTimers.Count)
            {
                NextHitTimer = HitTimers[HitCommanCounter];
                HitCommanCounter++;
            }
            else
            {
                NextHitTimer = null;
            }
        }
    }

    public virtual void CustomOnEnable()
    {

    }
    /// <summary>
    /// With neither a caster nor a manager, a positive AnimationTime makes the object switch itself
    /// off at once, before any counter or timer below is reset.
    /// </summary>
    private void OnEnable()
    {
        //If any animation is currently taking place and it is not counter attack, wait for that animation to end
        if (Caster != null)
        {
            Caster.BattleManager.ExtendAnimationTimer(AnimationTime);
        }
        else if (BattleManagerV2 != null)
        {
            BattleManagerV2.ExtendAnimationTimer(AnimationTime);
        }
        else
        {
            if (AnimationTime > 0)
            {
                gameObject.SetActive(false);
                return;
            }
        }

        TrailObjectsCounter = 0;

        if (HitTimers.Count > 0)
        {
            NextHitTimer = HitTimers[0];
            HitCommanCounter = 1;
        }
        else
        {
            NextHitTimer = null;
        }

        if (ParticleSystem != null)
        {
            ParticleSystem.Clear();
            ParticleSystem.Play();
        }

        AudioCommandCounter = 0;
        // When there are audio commands, the first one plays now regardless of its startingTime
        // and the counter starts at 1; otherwise the single AudioClip plays. Without
        // PlaySoundOnStart, the first command waits for its own time.
        if (PlaySoundOnStart)
        {
            if (AudioCommands.Count > 0)
            {
                AudioCommandCounter = 1;
                AudioCommandPreviousAudio = UtilityClass.FindSoundManager(ref GlobalSoundManager).PlayEffectSound(AudioCommands[0].AudioClip);
            }
            else
            {
                PlaySound();
            }
        }

        if (ZoomOut)
        {
            if (Caster != null)
            {
                Caster.BattleManager.ZoomOut(ZoomOutFactor);
            }
            else if (BattleManagerV2 != null)
            { BattleManagerV2.ZoomOut(ZoomOutFactor); }
        }

        // The target's local position and scale are recorded here for ItsDone to restore. Each
        // move aims at this start plus its value, so moves of 1 and 2 both measure from the same
        // x, and SCALE_WHOLE sets an absolute uniform scale.
        if (TweenCommand.Count > 0)
        {
            if (TweenTarget == null)
            {
                TweenTarget = transform;
            }
            TweenTargetOriginalPosition = TweenTarget.localPosition;
            TweenTargetOriginalScale = TweenTarget.localScale;

            foreach (TweenMoves tweenMove in TweenCommand)
            {
                switch (tweenMove.Tween)
                {
                    case Tweens.MOVE_HORIZONTALLY:
                        LeanTween.moveLocalX(TweenTarget.gameObject, TweenTarget.localPosition.x + tweenMove.FloatValue, tweenMove.Duration).setDelay(tweenMove.Delay);
                        break;
                    case Tweens.MOVE_VERTICALLY:
                        LeanTween.moveLocalY(TweenTarget.gameObject, TweenTarget.localPosition.y + tweenMove.FloatValue, tweenMove.Duration).setDelay(tweenMove.Delay);
                        break;
                    case Tweens.SCALE_WHOLE:
                        LeanTween.scale(TweenTarget.gameObject, new Vector3(tweenMove.FloatValue, tweenMove.FloatValue, tweenMove.FloatValue), tweenMove.Duration).setDelay(tweenMove.Delay);
                        break;
                }
            }
        }

        if (Caster != null && ChangeToForeGround)
        {
            Caster.SetCharacterAndTargetToForeground();
        }

        // These resets come after the tween and sound setup, so CustomOnEnable, which runs last,
        // sees a zeroed timer and counters.
        CasterAnimationPlayed = false;
        Executed = false;
        InnerTimer = 0;

        AttractOriginalPosition.Clear();

        CameraCommandCounter = 0;

        CustomOnEnable();
    }

    /// <summary>
    /// A delayed effect needs AnimationTime above ExecutionTime, so an ExecutionTime of 0.8 with an
    /// AnimationTime of 0.8 logs an error.
    /// </summary>
    private void OnValidate()
    {
        if (DelayedEffect && AnimationTime <= ExecutionTime)
        {
            Debug.LogError(gameObject.name + "Animation time needs padding", this);
        }
    }

    private List<ParticleSystemRenderer> GetParticleSystemRenderers()
    {
        List<ParticleSystemRenderer> particleSystemRenderers = new List<ParticleSystemRenderer>();

        return particleSystemRenderers;
    }

    /// <summary>
    /// Depth-first walk that adds this transform's particle renderer, if it has one, and then those
    /// of all its children.
    /// </summary>
    private void GetParticleSystemRenderersRecursive(Transform transform, ref List<ParticleSystemRenderer> particleSystemRenderers)
    {
        ParticleSystemRenderer particleSystemRenderer = transform.gameObject.GetComponent<ParticleSystemRenderer>();
        if (particleSystemRenderer != null)
        {
            particleSystemRenderers.Add(particleSystemRenderer);
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            GetParticleSystemRenderersRecursive(transform.GetChild(i), ref particleSystemRenderers);
        }
    }

    /// <summary>
    /// Puts the tween target back to its recorded position and scale and resets the trail counter,
    /// so the next enable starts clean.
    /// </summary>
    public virtual void ItsDone()
    {
        if (TweenTarget != null)
        {
            TweenTarget.localPosition = TweenTargetOriginalPosition;
            TweenTarget.localScale = TweenTargetOriginalScale;
        }
        foreach (GameObject trailObject in TrailObjects)
        {
            trailObject.SetActive(false);
        }
        TrailObjectsCounter = 0;
        InUse = false;
        gameObject.SetActive(false);
    }
}
