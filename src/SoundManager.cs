/*
 * Plays the block sound in response to BLOCK events. Init must be called first: it registers with
 * the event manager and stores the global sound manager used for playback.
 */
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour, IListener
{
    public AudioClip BlockSound;
    GlobalSoundManager GlobalSoundManager;

    public void playBlockSoundEffect(UtilityClass.ParticleEffects particleEffects)
    {
        GlobalSoundManager.PlayEffectSound(BlockSound);
    }

    public void Init(EventManager eventManager, GlobalSoundManager globalSoundManager)
    {
        eventManager.addListener(this, Event.EventTypes.BLOCK);
        GlobalSoundManager = globalSoundManager;
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Other event types are ignored.
        if (eventType == Event.EventTypes.BLOCK)
        {
            foreach (InfoObject infoObject in infoObjects)
            {
                // Plays one clip per info object, so an event with three objects plays the sound
                // three times; the effect value is passed along but does not change the clip.
                playBlockSoundEffect((UtilityClass.ParticleEffects)infoObject.infoObjectInt);
            }
        }
    }
}
