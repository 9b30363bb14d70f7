/*
 * Outcome that adds a guild effect to the guild, or removes it when Lose is set;
 * HubsceneGuildEvent applies it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventOutcomeGuildEffect", menuName = "HubsceneEvents/HubsceneEventOutcomeGuildEffect")]
public class HubsceneEventOutcomeGuildEffect : HubsceneEventOutcome
{
    public GuildEffect GuildEffect;
    public bool Lose;

    public override OutcomeTypes GetOutcomeType()
    {
        return OutcomeTypes.GUILD_EFFECT;
    }
}
