/*
 * Plays pooled particle effects on battle characters in response to the events it registers for in
 * Init. HIT and PLAY_PARTICLE_EFFECT events go through playEffectAt, with the effect kind taken
 * from the event's integer value, while SNEAK_ATTACK and BLOCK events place a sneak-hit or block
 * effect on the character. Each pool treats an inactive object as free, reuses the first one it
 * finds, and otherwise instantiates the prefab under this transform and adds it to the list. Pools
 * therefore grow to the largest number of effects playing at once and never shrink.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectManager : MonoBehaviour, IListener
{
    public BattleManagerV2 BattleManagerV2;
    public GameObject HitEffect;
    public GameObject BlockEffect;
    public GameObject SneakHitEffect;
    /// <summary>
    /// Pool of hit effects searched and extended by playEffectAt; an entry is free while its
    /// GameObject is inactive.
    /// </summary>
    public List<HitParticleScriptEffect> HitParticleScriptEffects;
    /// <summary>
    /// Pools for SNEAK_ATTACK and BLOCK, filled the same way inside handleEvent.
    /// </summary>
    public List<ParticleEffectScript> SneakHitParticleScriptEffects;
    public List<ParticleEffectScript> BlockParticleScriptEffects;
    public void Init(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.HIT);
        eventManager.addListener(this, Event.EventTypes.PLAY_PARTICLE_EFFECT);
        eventManager.addListener(this, Event.EventTypes.BLOCK);
        eventManager.addListener(this, Event.EventTypes.SNEAK_ATTACK);
        eventManager.addListener(this, Event.EventTypes.HIT_DONE);
    }

    /// <summary>
    /// Reuses the first inactive hit effect, moving it and calling Init with the new kind, or else
    /// instantiates HitEffect and adds it to the pool; the chosen effect object is returned to the
    /// caller.
    /// </summary>
    public GameObject playEffectAt(UtilityClass.ParticleEffects particleEffects, Vector3 position, float scale)
    {
        GameObject hitEffect = null;
        foreach (HitParticleScriptEffect hitParticleScriptEffect in HitParticleScriptEffects)
        {
            if (hitParticleScriptEffect.gameObject.activeSelf == false)
            {
                hitEffect = hitParticleScriptEffect.gameObject;
                hitEffect.transform.position = position;
                hitParticleScriptEffect.Init(particleEffects, BattleManagerV2);
                break;
            }
        }
        if (hitEffect == null)
        {
            // A new effect is created only when every pooled one is active, so concurrent hits
            // each get their own object.
            hitEffect = Instantiate(HitEffect, transform);
            HitParticleScriptEffect hitParticleScriptEffect = hitEffect.GetComponent<HitParticleScriptEffect>();
            hitParticleScriptEffect.Init(particleEffects, BattleManagerV2);
            HitParticleScriptEffects.Add(hitParticleScriptEffect);
        }
        // Effects on the negative-x side are turned 180 degrees about y so they face the other
        // way. Other effects get the prefab's rotation back, so a reused effect does not keep the
        // flip.
        if (position.x < 0)
        {
            hitEffect.transform.eulerAngles = new Vector3(0, 180, 0);
        }
        else
        {
            hitEffect.transform.localRotation = HitEffect.transform.localRotation;
        }
        if (hitEffect != null)
        {
            hitEffect.transform.position = position;
        }

        return hitEffect;
    }

    /// <summary>
    /// Only entries whose infoObject is exactly a BattleCharacter are used, because the check
    /// compares GetType with typeof, so subclasses and other types are skipped. HIT and
    /// PLAY_PARTICLE_EFFECT are handled the same way.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.HIT:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.infoObject.GetType() == typeof(BattleCharacter))
                    {
                        BattleCharacter battleCharacter = infoObject.infoObject as BattleCharacter;
                        // infoObjectInt carries the ParticleEffects value to play at the
                        // character's position.
                        playEffectAt((UtilityClass.ParticleEffects)infoObject.infoObjectInt, battleCharacter.gameObject.transform.position, battleCharacter.gameObject.transform.localScale.x);
                    }
                }
                break;
            case Event.EventTypes.PLAY_PARTICLE_EFFECT:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.infoObject.GetType() == typeof(BattleCharacter))
                    {
                        BattleCharacter battleCharacter = infoObject.infoObject as BattleCharacter;
                        playEffectAt((UtilityClass.ParticleEffects)infoObject.infoObjectInt, battleCharacter.gameObject.transform.position, battleCharacter.gameObject.transform.localScale.x);
                    }
                }
                break;
            case Event.EventTypes.SNEAK_ATTACK:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.infoObject.GetType() == typeof(BattleCharacter))
                    {
                        BattleCharacter battleCharacter = infoObject.infoObject as BattleCharacter;
                        ParticleEffectScript sneakHitParticleEffect = null;
                        // The first inactive sneak-hit effect is free for reuse.
                        foreach (ParticleEffectScript hitParticleScriptEffect in SneakHitParticleScriptEffects)
                        {
                            if (hitParticleScriptEffect.gameObject.activeSelf == false)
                            {
                                sneakHitParticleEffect = hitParticleScriptEffect;
                                break;
                            }
                        }
                        if (sneakHitParticleEffect == null)
                        {
                            GameObject sneakHitEffectObject = Instantiate(SneakHitEffect, transform);
                            sneakHitParticleEffect = sneakHitEffectObject.GetComponent<ParticleEffectScript>();
                            SneakHitParticleScriptEffects.Add(sneakHitParticleEffect);
                        }
                        // Caster, position and scale are set before SetActive(true), so the effect
                        // is already on the character when it becomes active; the scale is copied
                        // from the character's local scale.
                        sneakHitParticleEffect.Caster = battleCharacter;
                        sneakHitParticleEffect.transform.position = battleCharacter.transform.position;
                        sneakHitParticleEffect.transform.localScale = battleCharacter.transform.localScale;
                        sneakHitParticleEffect.gameObject.SetActive(true);
                    }
                }
                break;
            case Event.EventTypes.BLOCK:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.infoObject.GetType() == typeof(BattleCharacter))
                    {
                        BattleCharacter battleCharacter = infoObject.infoObject as BattleCharacter;
                        // Same pooling as the sneak-hit case, using the block pool and the
                        // BlockEffect prefab.
                        ParticleEffectScript blockParticleEffect = null;
                        foreach (ParticleEffectScript hitParticleScriptEffect in BlockParticleScriptEffects)
                        {
                            if (hitParticleScriptEffect.gameObject.activeSelf == false)
                            {
                                blockParticleEffect = hitParticleScriptEffect;
                                break;
                            }
                        }
                        if (blockParticleEffect == null)
                        {
                            GameObject blockEffectObject = Instantiate(BlockEffect, transform);
                            blockParticleEffect = blockEffectObject.GetComponent<ParticleEffectScript>();
                            BlockParticleScriptEffects.Add(blockParticleEffect);
                        }
                        // Copies the character's position and local scale and then activates the
                        // effect, as for a sneak hit.
                        blockParticleEffect.Caster = battleCharacter;
                        blockParticleEffect.transform.position = battleCharacter.transform.position;
                        blockParticleEffect.transform.localScale = battleCharacter.transform.localScale;
                        blockParticleEffect.gameObject.SetActive(true);
                    }
                }
                break;
        }
    }
}
