/*
 * Keeps a name marker floating over a battle character. On each physics step it moves to 1.5 units
 * above the character's floating bar and copies the character's sorting order. A full marker hides
 * when unit markers are turned off globally, when the battle stage is BATTLE_OVER or NONE, or when
 * the character is dead. A simple marker hides whenever the stage is not the ally turn.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class UnitMarker : MonoBehaviour
{
    public SortingGroup SortingGroup;
    public BattleCharacter BattleCharacter;

    public TextMeshProUGUI UnitNameText;

    public bool SimpleMarker;

    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        this.BattleCharacter = battleCharacter;
        // battleCharacter must not be null. The name is resolved through the battle manager's text
        // manager.
        UnitNameText.text = battleCharacter.GetBaseCharacter().GetName(battleCharacter.BattleManager.TextManager);
    }

    private void FixedUpdate()
    {
        if (this.BattleCharacter != null)
        {
            transform.position = BattleCharacter.FloatingBarPosition.position + Vector3.up * 1.5f;
            // The sorting order is copied only when it differs, so the marker draws on the same
            // layer as its character.
            if (BattleCharacter.SortingGroup.sortingOrder != SortingGroup.sortingOrder)
            {
                SortingGroup.sortingOrder = BattleCharacter.SortingGroup.sortingOrder;
            }

            if (!SimpleMarker)
            {
                if (!this.BattleCharacter.GlobalDatabase.UnitMarkerActive)
                {
                    // Checking activeSelf first avoids calling SetActive on every step once the
                    // marker is already hidden.
                    if (this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                    }
                    return;
                }

                if (BattleCharacter.BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.BATTLE_OVER
                    || BattleCharacter.BattleManager.GetBattleStage() == BattleManagerV2.BattleMenuStages.NONE)
                {
                    if (this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                    }
                    return;
                }
                else
                {
                    if (BattleCharacter.IsDead() && this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(false);
                        return;
                    }

                    if (!BattleCharacter.IsDead() && !this.gameObject.activeSelf)
                    {
                        this.gameObject.SetActive(true);

                    }
                }
            }
            else
            {
                // A simple marker skips the global setting and death checks and is governed only
                // by the ally turn.
                if (this.gameObject.activeSelf && this.BattleCharacter.BattleManager.GetBattleStage() != BattleManagerV2.BattleMenuStages.ALLY_TURN)
                {
                    this.gameObject.SetActive(false);
                }
            }

        }

        
    }
    
}
