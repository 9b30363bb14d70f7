/*
 * Plays all game audio from a single persistent object: one-shot and looping effects drawn from a
 * pool of AudioSources, and background music on a loop source paired with an optional intro
 * source. Awake keeps the first instance across scene loads and loads saved volumes from
 * PlayerPrefs. Most effect methods pass a clip to PlayEffectSound, which asks
 * GetFreeEffectAudioSource for an idle pooled source. Music changes go through ChangeBGMTo, which
 * cancels every running coroutine on this behaviour and starts StartBGMTransitionPart1 to fade
 * out, then StartBGMTransitionPart2 to swap the clip and fade in. Both parts read the shared
 * BGMTransitionDuration field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GlobalSoundManager : MonoBehaviour
{
    private static GlobalSoundManager Instance;
    /// <summary>
    /// Pool searched in list order by GetFreeEffectAudioSource, and retuned in bulk by
    /// ChangeEffectVolume.
    /// </summary>
    public List<AudioSource> EffectAudioSources;
    public AudioSource BGMAudioSource;
    public AudioSource BGMIntroAudioSource;
    public GameObject EffectAudioSource;

    public AudioClip RegenerationHealSound;
    public AudioClip JumpSound;
    public AudioClip LandSound;
    public AudioClip CoinSound;
    public AudioClip BookSound;
    public AudioClip ShopSound;
    public AudioClip ButtonClickSound;
    public AudioClip ItemEquipSound;

    public AudioClip ErrorSound;
    public AudioClip EmbarkSound;
    public AudioClip HoverOverSound;
    public AudioClip HoverOverSoundAlternate;
    public AudioClip ControllerSelectSound;
    public AudioClip MainMenuTheme;
    public AudioClip CityTheme;

    public List<AudioClip> NormalBattleThemes;
    public AudioClip CampingTheme;
    public AudioClip WinFanfare;
    public AudioClip VictoryTheme;
    public AudioClip LostFanfare;
    public AudioClip LostTheme;

    public AudioClip MonsterFigureVanquishedSound;
    public AudioClip QuestMapEngageSound;

    public AudioClip BattleWinStinger;
    public AudioClip BattleWinTheme;
    public AudioClip BattleLostStinger;
    public AudioClip BattleLostTheme;
    public AudioClip MoraleLossSound;
    public AudioClip MoraleGainSound;
    public AudioClip DragSound;
    public AudioClip CommonDebuff;

    public AudioClip ResistSound;
    public AudioClip BleedingSound;
    public AudioClip DefaultDamageSound;
    public AudioClip ResistDeathSound;
    public AudioClip UltimateSound;
    public AudioClip DropSoundEffect;

    public float EffectVolume;
    public float BGMVolume;
    public float DialogueVolume;

    /// <summary>
    /// Shared by both transition coroutines and the parameterless PublicFadeOutBGM; each
    /// ChangeBGMTo overload overwrites it.
    /// </summary>
    public float BGMTransitionDuration = 1.5f;

    public bool HoversoundDisabled;
    public bool ControllerSwitchSoundDisabled;
    /// <summary>
    /// Holds the requested music clip until StartBGMTransitionPart2 assigns it, so a non-null value
    /// means a change is still fading out.
    /// </summary>
    public AudioClip AudioClipToChangeTo;

    void Awake()
    {
        // The first instance loads settings and survives scene loads; any later copy destroys
        // itself. Dialogue volume falls back to the saved effect volume when it has no saved value
        // of its own.
        if (Instance == null)
        {
            BGMVolume = PlayerPrefs.GetFloat("BGM_VOLUME", 0.25f);
            EffectVolume = PlayerPrefs.GetFloat("SFX_VOLUME", 0.5f);
            DialogueVolume = PlayerPrefs.GetFloat("DIALOGUE_VOLUME", EffectVolume);
            HoversoundDisabled = PlayerPrefs.GetInt("HOVER_SOUND_DISABLED", 0) == 1;
            ControllerSwitchSoundDisabled = PlayerPrefs.GetInt("CONTROLLERSWITCH_SOUND_DISABLED", 0) == 1;
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        { 
            Destroy(gameObject);
        }
      
    }

    public void PlayDropSoundEffect()
    {
            PlayEffectSound(DropSoundEffect, false);

    }

    public void PlayDragSound()
    {
        PlayEffectSound(DragSound, false);
    }
    /// <summary>
    /// Returns null when the clip is null or no pooled source is available, so callers must not
    /// assume a source comes back.
    /// </summary>
    public AudioSource PlayEffectSound(AudioClip audioClip, bool loop = false)
    {

            if(audioClip != null)
            {
                AudioSource audioSource = GetFreeEffectAudioSource(audioClip);
                
                if(audioSource != null)
                {
                    audioSource.clip = audioClip;
                    audioSource.volume = EffectVolume;
                    audioSource.Play();
                    audioSource.loop = loop;
                }

                return audioSource;
            }
        
        return null;
    }
    /// <summary>
    /// Same pool selection as PlayEffectSound, but the volume is set from BGMVolume afterwards.
    /// That overrides the EffectVolume that GetFreeEffectAudioSource just applied.
    /// </summary>
    public AudioSource PlayEffectSoundBGMVolume(AudioClip audioClip, bool loop)
    {

        if (audioClip != null)
        {
            AudioSource audioSource = GetFreeEffectAudioSource(audioClip);

            if (audioSource != null)
            {
                audioSource.clip = audioClip;
                audioSource.volume = BGMVolume;
                audioSource.Play();
                audioSource.loop = loop;
            }

            return audioSource;
        }

        return null;
    }

    /// <summary>
    /// Limits how many copies of one clip can start together. A playing source with the same clip
    /// and under 0.1 s in counts once, and idle sources stop being handed out after two such
    /// counts. Example: with [A playing X at 0.05 s, B playing X at 0.02 s, C idle], the counter
    /// reaches 2 before C, so C is skipped and null is returned. If C came first, it would be
    /// returned at once. The result depends on pool order.
    /// </summary>
    AudioSource GetFreeEffectAudioSource(AudioClip audioClip)
    {
        int firstFreeSourceIndex = 0;
        bool reusingLastAudioSource = false;
        for (int i = 0; i < EffectAudioSources.Count; i++)
        {

            AudioSource audioSource = EffectAudioSources[i];
            if (!audioSource.isPlaying && firstFreeSourceIndex < 2)
            {
                audioSource.volume = EffectVolume;
                return audioSource;
            } else if(audioSource.isPlaying && audioSource.clip == audioClip && audioSource.time < 0.1f)
            {
                reusingLastAudioSource = true;
                firstFreeSourceIndex += 1;
            }
        }
        AudioSource t_audioSource = null;
        
        // Once any recent duplicate was seen, the method returns null instead of searching again.
        if(!reusingLastAudioSource)
        {
            for (int i = firstFreeSourceIndex; i < EffectAudioSources.Count; i++)
            {
                if (!EffectAudioSources[i].isPlaying)
                {
                    EffectAudioSources[i].volume = EffectVolume;
                    return EffectAudioSources[i];
                }
            }
        }

        return t_audioSource;
    }

    public void PlayMoraleGainSound()
    {
        PlayEffectSound(MoraleGainSound, false);
    }

    public void PlayBleedSound()
    {
        PlayEffectSound(BleedingSound, false);
    }


    public void PlayMoraleLossSound()
    {
        PlayEffectSound(MoraleLossSound, false);
    }
    public void PlayDissolveSound()
    {
        PlayEffectSound(MonsterFigureVanquishedSound, false);
    }

    public void PlayCommonDebuff()
    {
        PlayEffectSound(CommonDebuff, false);
    }

    public void PlayEmbarkSound()
    {
        PlayEffectSound(EmbarkSound, false);
    }

    

    public void PlayErrorSound()
    {
        PlayEffectSound(ErrorSound, false);
    }

    public void PlayEquipSound()
    {
        PlayEffectSound(ItemEquipSound, false);
    }

    public void PlayPurchaseSound()
    {
        PlayEffectSound(CoinSound, false);
    }

    public void PlayShopSound()
    {
        PlayEffectSound(ShopSound, false);
    }

    public void PlayButtonClickedSound()
    {
        // Skips the click while this object is inactive in the hierarchy.
        if (gameObject.activeInHierarchy)
        {
            PlayEffectSound(ButtonClickSound, false);
        }
    }

    public void PlayReadBookSound()
    {
        PlayEffectSound(BookSound, false);
    }

    public void StartBGM()
    {
        ChangeBGMTo(BGMAudioSource.clip);
    }

    public void ChangeBGMTo(AudioClip audioClip)
    {
        // This overload always uses a 2-second fade. StopAllCoroutines also cancels any running
        // fade or earlier transition, including a Part2 started by an earlier Part1.
        BGMTransitionDuration = 2;
        AudioClipToChangeTo = audioClip;

        StopAllCoroutines();
        StartCoroutine(StartBGMTransitionPart1(audioClip, null));

    }

    public void StopLoopSoundEffects()
    {
        foreach (AudioSource audioSource in EffectAudioSources)
        {
            if (audioSource.isPlaying && audioSource.loop)
            {
                audioSource.Stop();
            }
        }
    }

    public void ChangeBGMTo(AudioClip audioClip, float speed)
    {
        // A non-positive speed falls back to the fixed 2-second overload.
        if (speed > 0)
        {
          
            BGMTransitionDuration = speed;
            
            AudioClipToChangeTo = audioClip;

            StopAllCoroutines();
            StartCoroutine(StartBGMTransitionPart1(audioClip, null));
        } else
        {
            ChangeBGMTo(audioClip);
        }
    }

    public void ChangeBGMTo(AudioClip loop, AudioClip intro, float speed)
    {
        if (speed > 0)
        {
            BGMTransitionDuration = speed;
            AudioClipToChangeTo = loop;
            StopAllCoroutines();
            StartCoroutine(StartBGMTransitionPart1(loop, intro));
        }
        else
        {
            // A non-positive speed is retried as 2 seconds, so PlayWinFanfare and PlayLostFanfare,
            // which pass 0, get a 2-second crossfade.
            ChangeBGMTo(loop, intro, 2);
        }
    }


    public void StopBGM(bool fast = false)
    {
        // The fast path fades over 1 second and the normal path over 2. Neither one stops
        // coroutines that are already running.
        if (fast)
        {
            FastFadeOutBGM();
        } else { 
            StartCoroutine(FadeOutBGM(2));
        }
    }

    public void StopBGM(float transitionDuration)
    {
        // A zero or negative duration falls back to the normal 2-second fade.
        if (transitionDuration > 0)
        {
            StartCoroutine(FadeOutBGM(transitionDuration));
        }
        else
        {
            StopBGM(false);
        }
    }

    public void PlayUltimateSoundEffect()
    {
        PlayEffectSound(UltimateSound, false);
    }

    public void PlayWinFanfare()
    {
        
        ChangeBGMTo(VictoryTheme, WinFanfare, 0);
    }

    public void PlayBattleWinFanfare()
    {
        ChangeBGMTo(BattleWinTheme);

        // The stinger plays on the effect pool at music volume while the old music fades out under
        // it.
        PlayEffectSoundBGMVolume(BattleWinStinger, false);

    }

    public void PlayBattleLostFanfare()
    {
        ChangeBGMTo(BattleLostTheme);

        PlayEffectSound(BattleLostStinger, false);
    }

    public void PlayLostFanfare()
    {
        ChangeBGMTo(LostTheme, LostFanfare, 0);
    }

    public void PlayHoverOverSound()
    {
        if(!HoversoundDisabled)
            PlayEffectSound(HoverOverSound, false);
    }

    public void PlayHoverOverSoundAlternate(bool controllerConnected)
    {
        // With a controller connected, only ControllerSwitchSoundDisabled matters; without one,
        // only HoversoundDisabled does.
        if ((!HoversoundDisabled && !controllerConnected) || (controllerConnected && !ControllerSwitchSoundDisabled))
            PlayEffectSound(HoverOverSoundAlternate, false);
    }

    public void ChangeToCampingTheme()
    {
        ChangeBGMTo(CampingTheme);
    }

    public void PublicFadeOutBGM(float transitionDuration)
    {
        StartCoroutine(FadeOutBGM(transitionDuration));
    }

    public void PublicFadeOutBGM()
    {
        StartCoroutine(FadeOutBGM(BGMTransitionDuration));
    }

    /// <summary>
    /// When music is not playing, the loop is skipped and the source is silenced and stopped at
    /// once. A duration of 0 also skips the loop, so there is no division by zero.
    /// </summary>
    IEnumerator FadeOutBGM(float transitionTime)
    {
        if (BGMAudioSource.isPlaying)
        {
            float currentTime = 0; //The amount of time that has passed
            float start = BGMAudioSource.volume;
            while (currentTime < transitionTime)
            {
                currentTime += Time.deltaTime;
                // Lerp clamps the fraction to 1. Example: from 0.25 over 2 s, after 1 s the volume
                // is 0.125, and from 2 s on it is 0.
                BGMAudioSource.volume = Mathf.Lerp(start, 0, currentTime / transitionTime);
                yield return null;
            }
        }
        BGMAudioSource.volume = 0;
        BGMAudioSource.Stop();
    }

    public void FastFadeOutBGM()
    {
        StartCoroutine(FadeOutBGM(1));
    }

    public bool IsFollowingBGMCurrentlyPlaying(AudioClip audioClip)
    {
        // This is false during a fade-in, because the volume must equal BGMVolume exactly and not
        // just the clip match.
        if(BGMAudioSource.clip != audioClip || !BGMAudioSource.isPlaying || BGMAudioSource.volume != BGMVolume)
        {
            return false;
        }
        return true;
    }

    public void ChangeBGMVolume(float volume)
    {
        BGMVolume = volume;
        // Only the loop source is updated here; the intro source follows it during transitions.
        BGMAudioSource.volume = volume;
    }

    public void ChangeEffectVolume(float volume)
    {
        EffectVolume = volume;
        // This also changes sources that are already playing.
        foreach (AudioSource audioSource in EffectAudioSources)
        {
            audioSource.volume = volume;
        }
    }

    public IEnumerator StartBGMTransitionPart1(AudioClip audioClip, AudioClip intro)
    {
        
        if (BGMAudioSource.isPlaying)
        {
            float currentTime = 0; //The amount of time that has passed
            float start = BGMAudioSource.volume;
            // Time advances by Time.deltaTime while each step waits for a fixed update, and the
            // intro source mirrors the loop volume so both fade together.
            while (currentTime < BGMTransitionDuration)
            {
                currentTime += Time.deltaTime;
                BGMAudioSource.volume = Mathf.Lerp(start, 0, currentTime / BGMTransitionDuration);
                BGMIntroAudioSource.volume = BGMAudioSource.volume;
                yield return new WaitForFixedUpdate();
            }
            // Part2 runs as its own coroutine, so a later StopAllCoroutines can still cancel it.
            StartCoroutine(StartBGMTransitionPart2(audioClip, intro));
        }
        else
        {
            BGMAudioSource.volume = 0;
            BGMIntroAudioSource.volume = BGMAudioSource.volume;
            StartCoroutine(StartBGMTransitionPart2(audioClip, intro));
        }

    }

    public IEnumerator StartBGMTransitionPart2(AudioClip audioClip, AudioClip intro)
    {
        float currentTime = 0; //The amount of time that has passed
        // The start volume is read before stopping, so it is the level Part1 left, usually 0, and
        // the fade-in begins from there.
        float start = BGMAudioSource.volume;
        BGMAudioSource.clip = audioClip;
        BGMAudioSource.Stop();
        BGMIntroAudioSource.Stop();

        if(intro != null)
        {

            BGMIntroAudioSource.clip = intro;
            BGMIntroAudioSource.loop = false;

            // Scheduling 0.5 s ahead on the DSP clock gives the sources time to prepare. The loop
            // starts exactly when the intro ends: with dspTime 100 and a 3.2 s intro, the intro
            // starts at 100.5 and the loop at 103.7.
            double startTime = AudioSettings.dspTime + 0.5f;

            BGMIntroAudioSource.PlayScheduled(startTime);

            // The intro starts silent and is raised by the fade-in loop below together with the
            // loop source.
            BGMIntroAudioSource.volume = 0;

            BGMAudioSource.PlayScheduled(startTime + intro.length);
        } else
        {
            BGMAudioSource.Play();
        }

        // Cleared once the new clip is set, which marks the fade-out phase as finished.
        AudioClipToChangeTo = null;
        while (currentTime < BGMTransitionDuration)
        {
            currentTime += Time.deltaTime;
            BGMAudioSource.volume = Mathf.Lerp(start, BGMVolume , currentTime / BGMTransitionDuration);
            BGMIntroAudioSource.volume = BGMAudioSource.volume;
            yield return new WaitForFixedUpdate();
        }
    }
}
