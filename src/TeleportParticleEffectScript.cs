/*
 * A particle effect that applies one teleport step to a target character, chosen by
 * TeleportEffectType. The character can dissolve or reassemble through coroutines on the caster's
 * battle manager, or have its visual group hidden or shown. It can also be hidden while this
 * effect is reparented next to it. SetTarget must be called before PlayTeleportationEffect.
 */
using UnityEngine;
using MyBox;

public class TeleportParticleEffectScript : ParticleEffectScript
{
    BattleCharacter Target;
    BattleMapTile TargetTile;
    public enum TeleportEffectTypes
    {
        DISSOLVE,
        HIDE,
        RESOLVE,
        REAPPEAR,
        MOVETOWARDS_TARGET
    }
    public TeleportEffectTypes TeleportEffectType;

    /// <summary>
    /// MyBox's ConditionalField shows this colour in the Inspector only when the type is DISSOLVE.
    /// </summary>
    [ConditionalField(nameof(TeleportEffectType), false, TeleportEffectTypes.DISSOLVE)]
    public Color DissolveColor;

    public void SetTargetTile(BattleMapTile battleMapTile)
    {
        TargetTile = battleMapTile;
    }

    public void SetTarget(BattleCharacter battleCharacter)
    {
        Target = battleCharacter;
    }

    public void PlayTeleportationEffect()
    {
        switch (TeleportEffectType)
        {
            case TeleportEffectTypes.DISSOLVE:
                // Both coroutines run on the caster's battle manager, so Caster must be set.
                Caster.BattleManager.StartCoroutine(Target.Dissolve(DissolveColor, false));
                break;
            case TeleportEffectTypes.RESOLVE:
                Caster.BattleManager.StartCoroutine(Target.Assemble(false));
                break;
            case TeleportEffectTypes.HIDE:
                Target.SetActiveGroup(false);
                break;
            case TeleportEffectTypes.REAPPEAR:
                Target.SetActiveGroup(true);
                break;
            case TeleportEffectTypes.MOVETOWARDS_TARGET:
                // Only this case tolerates a null Target. The other cases use it without a check.
                if (Target != null)
                {
                    Target.SetActiveGroup(false);
                    // Moves this effect under the target's parent so it sits beside the hidden
                    // character in the hierarchy.
                    transform.parent = Target.transform.parent;
                }
                break;
        }
    }
}
