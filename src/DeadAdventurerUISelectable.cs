/*
 * Displays a fallen character through an AdventurerUICircle, passing the hub's TextManager and
 * null as the last argument; the memorial is ignored and OnPress does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeadAdventurerUISelectable : MonoBehaviour
{
    public AdventurerUICircle AdventurerUICircle;
    public Button ButtonPart;
    public void SetCharacter(Character character, Memorial memorial, HubManager hubManager)
    {
        AdventurerUICircle.SetCharacter(character, hubManager.TextManager, hubManager, null);
    }
    public void OnPress()
    {
    }
}
