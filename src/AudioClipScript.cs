/*
 * Plays sounds through a shared GlobalSoundManager, located via UtilityClass.FindSoundManager:
 * optionally on enable, a click, its single clip, or one clip from a list by index.
 */
using UnityEngine;
using System.Collections.Generic;

public class AudioClipScript : MonoBehaviour
{
    public AudioClip AudioClip;
    public List<AudioClip> SeveralAudioClips;
    public GlobalSoundManager GlobalSoundManager;
    public bool PlayOnStart;
    /// <summary>
    /// The last source returned by PlayEffectSound; StopSound stops only this one.
    /// </summary>
    AudioSource AudioSource;

    void OnEnable()
    {
        if (gameObject.activeSelf)
        {
            UtilityClass.FindSoundManager(ref GlobalSoundManager);
            if (PlayOnStart)
            {
                PlaySound();
            }
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void PlayClickSound()
    {
		if (this.GlobalSoundManager == null)
		{
            UtilityClass.FindSoundManager(ref GlobalSoundManager);
        }

        if (gameObject.activeInHierarchy)
        {
            GlobalSoundManager.PlayButtonClickedSound();
        }
    }

    public void PlaySound()
    {
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        AudioSource = GlobalSoundManager.PlayEffectSound(AudioClip);
    }

    public void PlaySoundWhenActive()
	{
        if (gameObject.activeInHierarchy)
        {
            PlaySound();
        }
    }

    public void StopSound()
    {
        if (AudioSource != null)
        {
            AudioSource.Stop();
        }
    }

    /// <summary>
    /// i indexes SeveralAudioClips; an index outside the list throws.
    /// </summary>
    public void PlaySoundOf(int i)
    {
        UtilityClass.FindSoundManager(ref GlobalSoundManager);
        AudioSource = GlobalSoundManager.PlayEffectSound(SeveralAudioClips[i]);
    }
}
