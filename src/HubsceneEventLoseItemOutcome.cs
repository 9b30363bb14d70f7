/*
 * Item outcome listing items and amounts. GainItems decides whether the list is added to or
 * removed from the guild's stock; both event types handle it that way.
 */
using MyBox;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New HubsceneEventLoseItemOutcome", menuName = "HubsceneEvents/HubsceneEventLoseItemOutcome")]
public class HubsceneEventLoseItemOutcome : HubsceneEventOutcome
{
    [SerializeField]
    public List<LoseItemStruct> LostItems;
    public bool GainItems;

    [System.Serializable]
    public struct LoseItemStruct
    {
        public BaseItem BaseItem;
        public int Amount;
    }

    public override OutcomeTypes GetOutcomeType()
    {
        return (GainItems) ? OutcomeTypes.ITEM_GAINED : OutcomeTypes.ITEM_LOST;
    }
}
