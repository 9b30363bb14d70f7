/*
 * Fills a fixed pool of status icon slots from a character's status effects, turning on one slot
 * per visible icon and hiding the rest. All non-debuff buffs share one slot, and all debuffs share
 * another. The first effect of each kind claims the slot, and later ones are added to that slot's
 * list so its tooltip can show them together. Neighbouring slots are linked left and right for
 * controller navigation. ActiveIcons counts the slots that a fill left visible.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusHorizontalGroupUI : MonoBehaviour
{
    public List<StatusIconUI> StatusIconUIs;
    private TextManager TextManager;

    public void SetStatusEffects(List<StatusEffect> statusEffects, BattleCharacter battleCharacter)
    {
        // The TextManager is looked up on each call and passed to every filled slot for its
        // tooltip text.
        UtilityClass.FindTextManager(ref TextManager);
        // StatusIndex is the next free slot. It only advances when a slot is claimed, so merged
        // buffs and debuffs take up no extra slot.
        int StatusIndex = 0;
        StatusIconUI buff = null;
        StatusIconUI debuff = null;
        foreach(StatusEffect statusEffect in statusEffects)
        {
            // Effects beyond the pool are dropped. With 5 slots, a sixth separate icon is never
            // shown.
            if (StatusIndex >= StatusIconUIs.Count)
                break;

            if(!statusEffect.Hidden)
            {
                // Links the slot at StatusIndex to the one before it. This only happens when both
                // slots have a ControllerSelectable.
                if(StatusIndex > 0 && StatusIconUIs[StatusIndex].ControllerSelectable != null && StatusIconUIs[StatusIndex - 1].ControllerSelectable != null)
                {
                    StatusIconUIs[StatusIndex].ControllerSelectable.LeftNeighbor = StatusIconUIs[StatusIndex - 1].ControllerSelectable;
                    StatusIconUIs[StatusIndex - 1].ControllerSelectable.RightNeighbor = StatusIconUIs[StatusIndex].ControllerSelectable;
                }

                if (statusEffect.GetStatusEffectType() == StatusEffect.StatusEffectTypes.BUFF)
                {
                    // The cast relies on every BUFF-type effect being a StatusEffectBuff.
                    if ((statusEffect as StatusEffectBuff).Debuff)
                    {
                        if (debuff != null)
                        {
                            debuff.AddStatusEffect(statusEffect);
                        }
                        else
                        {
                            // The first debuff claims a slot, and later debuffs merge into it
                            // through AddStatusEffect.
                            debuff = StatusIconUIs[StatusIndex];
                            debuff.setStatus(battleCharacter, statusEffect, TextManager);
                            debuff.gameObject.SetActive(true);
                            StatusIndex++;
                        }
                    }
                    else
                    {
                        if(buff != null)
                        {
                            buff.AddStatusEffect(statusEffect);
                        }
                        else
                        {
                            buff = StatusIconUIs[StatusIndex];
                            buff.setStatus(battleCharacter, statusEffect, TextManager);
                            buff.gameObject.SetActive(true);
                            StatusIndex++;
                        }
                    }
                }
                else
                {
                    // Every effect type other than BUFF gets its own slot.
                    StatusIconUIs[StatusIndex].setStatus(battleCharacter, statusEffect, TextManager);
                    StatusIconUIs[StatusIndex].gameObject.SetActive(true);
                    StatusIndex++;
                }
            }
        }

        // Slots from StatusIndex onward are hidden so icons from an earlier fill don't linger. For
        // example, with 2 slots used out of 5, slots 2 to 4 are turned off.
        if (StatusIndex < StatusIconUIs.Count)
        {
            for(int i = StatusIndex; i < StatusIconUIs.Count; i++)
            {
                StatusIconUIs[i].gameObject.SetActive(false);
            }
        }
    }

    public int ActiveIcons()
    {
        int activeCount = 0;

        // Counts each icon whose own active flag is set, whatever its parents' state.
        foreach (StatusIconUI statusIcon in StatusIconUIs)
        {
            if (statusIcon.gameObject.activeSelf)
                activeCount++;
        }

        return activeCount;
    }
}
