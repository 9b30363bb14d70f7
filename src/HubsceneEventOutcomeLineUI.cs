/*
 * Fills one line of an event outcome list, either for a character event with an optional portrait,
 * trait and related character, or for a guild effect. Each SetOutcome overload sets which of the
 * two layouts is visible, so a reused line shows only the kind last set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
public class HubsceneEventOutcomeLineUI : MonoBehaviour
{
    public TextMeshProUGUI OutcomeDescription;
    public TextMeshProUGUI GuildOutcomeDescription;
    public TraitUI TraitUI;
    public PortraitUI PortraitUI;
    public PortraitUI RelatedCharacterPortraitUI;
    public GameObject RelatedCharacterName;
    public GameObject CharacterEventObject;
    public GameObject GuildEventObject;
    public GuildEffectUI GuildEffectUI;

    /// <summary>
    /// Optional parts are hidden first and shown again only for the values given, so nothing from
    /// an earlier outcome stays visible. A trait is shown only together with a character.
    /// </summary>
    public void SetOutcome(Character character, string description, Trait trait, TextManager textManager, Character relatedCharacter = null)
    {
        CharacterEventObject.SetActive(true);
        GuildEventObject.SetActive(false);
        PortraitUI.gameObject.SetActive(false);
        TraitUI.gameObject.SetActive(false);
        RelatedCharacterPortraitUI.gameObject.SetActive(false);
        RelatedCharacterName.SetActive(false);
        OutcomeDescription.text = description;

        if (character != null)
        {
            PortraitUI.setCharacter(character);
            PortraitUI.gameObject.SetActive(true);
            if (trait != null)
            {
                TraitUI.SetTrait(trait, textManager, character, false);
                TraitUI.gameObject.SetActive(true);
            }
        }

        if (relatedCharacter != null)
        {
            RelatedCharacterName.SetActive(true);
            RelatedCharacterPortraitUI.setCharacter(relatedCharacter);
            RelatedCharacterPortraitUI.gameObject.SetActive(true);
        }
    }

    public void SetOutcome(GuildEffect guildEffect, string description, TextManager textManager)
    {
        CharacterEventObject.SetActive(false);
        GuildEventObject.SetActive(true);
        GuildOutcomeDescription.text = description;
        // The effect displayed is the instance from GetNewInstance with its remaining duration
        // reset to the full duration; the passed effect's RemainingDuration is not written.
        GuildEffect clone = guildEffect.GetNewInstance() as GuildEffect;
        clone.RemainingDuration = clone.Duration;
        GuildEffectUI.SetGuildEffect(clone, textManager);
    }
}
