/*
 * Animates a beam as a LineRenderer through a three-state machine advanced in Update.
 * BEAM_DESCENDING moves the end point (index 1) from y 50 down to -10 over BeamTravelTime, turns
 * on Impact at 70% of that time, and on arrival plays the sound, runs skill effects if there is a
 * Caster and turns on the extra particle systems. IMPACT then moves the start point (index 0) down
 * the same way, and DONE calls ItsDone every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class BeamParticleScript : ParticleEffectScript
{
    public LineRenderer LineRenderer;
    public ParticleSystem Impact;
    public List<ParticleSystem> ParticleSystems;
    public AudioClip BeamCast;

    public float Timer = 0;

    public float BeamTravelTime = 1f;
    public BeamStates BeamState;

    public override void CustomOnEnable()
    {
        base.CustomOnEnable();
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        GlobalSoundManager.PlayEffectSound(BeamCast);
    }

    private void Update()
    {
        float currentX;

        switch (BeamState)
        {
            case BeamStates.BEAM_DESCENDING:
            {
                Timer += Time.deltaTime;
                // Linear from 50 at Timer 0 to -10 at Timer = BeamTravelTime; e.g. with 1s travel,
                // Timer 0.5 gives 50 - 30 = 20.
                currentX = 50f - Timer / BeamTravelTime * 60f;

                if (Timer >= .7f * BeamTravelTime)
                {
                    Impact.gameObject.SetActive(true);
                }

                if (currentX <= -10f)
                {
                    PlaySound();

                    if (Caster)
                    {
                        ExecuteSkillEffects();
                    }

                    currentX = -10f;
                    BeamState = BeamStates.IMPACT;
                    foreach (var ps in ParticleSystems)
                    {
                        ps.gameObject.SetActive(true);
                    }

                    // Reset so IMPACT runs its own 50-to--10 sweep from the start.
                    Timer = 0f;
                }

                LineRenderer.SetPosition(1, new Vector3(0, currentX, 0));
                break;
            }
            case BeamStates.IMPACT:
            {
                Timer += Time.deltaTime;
                currentX = 50f - Timer / BeamTravelTime * 60f;

                if (currentX <= -10f)
                {
                    currentX = -10f;
                    BeamState = BeamStates.DONE;
                    Timer = 0f;
                }

                LineRenderer.SetPosition(0, new Vector3(0, currentX, 0));
                break;
            }
            case BeamStates.DONE:
                ItsDone();
                break;
            default:
                return;
        }
    }

    public enum BeamStates
    {
        BEAM_DESCENDING,
        IMPACT,
        DONE
    }
}
