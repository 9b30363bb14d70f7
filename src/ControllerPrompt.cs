/*
 * A controller button hint that can mirror a linked button, object and text, and that uses
 * PlayStation icons when such a controller is connected. Awake swaps the icon once. UpdateUI
 * copies the linked state and must be called by its owner.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ControllerPrompt : MonoBehaviour
{
    public Image ButtonImage;
    public TextMeshProUGUI OwnText;
    public Button ButtonLink;
    public GameObject GameObjectLink;
    public TextMeshProUGUI TextLink;

    /// <summary>
    /// When this is set, the hint hides itself and stops updating on a Steam Deck.
    /// </summary>
    public bool NotOnSteamDeck = false;

    private void OnEnable()
    {
        if(this.NotOnSteamDeck && UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
        {
            this.gameObject.SetActive(false);
            return;
        }
    }

    /// <summary>
    /// Keeps the current sprite when no PlayStation equivalent is returned.
    /// </summary>
    public void CheckButtonIconForController()
    {
        if (UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState() && UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsPlaystationController())
        {
            Sprite playstation = UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetControllerPlaystationSprite(this.ButtonImage.sprite);
            if(playstation != null)
            {
                this.ButtonImage.sprite = playstation;
            }
        }
    }

    private void Awake()
    {
        this.CheckButtonIconForController();
    }

    /// <summary>
    /// Only alpha changes: 1 when interactable, 0.5 when not. RGB is preserved.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        if (interactable)
        {
            this.ButtonImage.color = new Color(this.ButtonImage.color.r, this.ButtonImage.color.g, this.ButtonImage.color.b, 1);
        }
        else
        {
            this.ButtonImage.color = new Color(this.ButtonImage.color.r, this.ButtonImage.color.g, this.ButtonImage.color.b, 0.5f);
        }
    }

    /// <summary>
    /// Copies the linked button's interactable state, the linked object's active state and the
    /// linked text. Each copy is skipped when its link is unset.
    /// </summary>
    public void UpdateUI()
    {
        if (this.NotOnSteamDeck && UtilityClass.GetGlobalSceneManager().ControllerInputManager.IsRunningOnSteamDeck())
            return;

        if (this.ButtonLink != null)
        {
            SetInteractable(this.ButtonLink.interactable);
        }
        if(this.GameObjectLink != null)
        {
            this.gameObject.SetActive(this.GameObjectLink.activeSelf);
        }
        if(this.TextLink != null)
        {
            if(this.OwnText != null)
            {
                this.OwnText.text = this.TextLink.text;
            }
        }
    }
}
