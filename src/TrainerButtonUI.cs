/*
 * A button for one Trainer: SetTrainer stores the trainer and handler and shows the NPC's standard
 * sprite, and presses are forwarded to the handler. Select disables the button to mark the current
 * trainer, and Unselect re-enables it.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrainerButtonUI : MonoBehaviour
{
    public Image TrainerImage;
    public Trainer Trainer;
    private ITrainerButtonUIHandler Handler;
    public Button Button;

    public void SetTrainer(Trainer trainer, ITrainerButtonUIHandler handler)
    {
        Handler = handler;
        this.Trainer = trainer;
        TrainerImage.sprite = trainer.TrainerNPC.StandardSprite;
    }

    public void OnPress()
    {
        // Handler is only set by SetTrainer, so that must be called before the button can be
        // pressed.
        Handler.HandleTrainerButtonPressed(this);
    }

    public void Unselect()
    {
        Button.interactable = true;
    }

    public void Select()
    {
        Button.interactable = false;
    }
}
