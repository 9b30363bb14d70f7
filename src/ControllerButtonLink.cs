/*
 * Mirrors a target UI element onto a controller hint button. On each UpdateUI call it copies the
 * target's own active flag, its interactability and its text, each only when that target reference
 * is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerButtonLink : MonoBehaviour
{

    public GameObject TargetGameObject;
    public Button TargetButton;
    public Button OwnButton;
    public TextMeshProUGUI OwnText;
    public TextMeshProUGUI TargetText;
    public bool NotOnSteamDeck;
   
    public void UpdateUI()
    {
        // On a Steam Deck, a link marked NotOnSteamDeck is hidden and nothing else is copied.
        if(NotOnSteamDeck && UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
        {
            gameObject.SetActive(false);
            return;
        }

        if (TargetGameObject != null)
        {
            gameObject.SetActive(TargetGameObject.activeSelf);
        }

        if (TargetButton != null)
        {
            // OwnButton must be assigned whenever TargetButton is.
            OwnButton.interactable = TargetButton.interactable;
        }

        if (TargetText != null && OwnText != null)
        {
            OwnText.text = TargetText.text;
        }
    }
}
