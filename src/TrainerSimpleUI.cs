/*
 * Fills a small trainer display with the trainer NPC's standard sprite and its name, looked up
 * through the database and TextManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrainerSimpleUI : MonoBehaviour
{
    public Image TrainerImage;
    public TextMeshProUGUI TrainerName;

    public void SetTrainer(Trainer trainer, TextManager textManager, Database database)
    {
        TrainerImage.sprite = trainer.TrainerNPC.StandardSprite;
        TrainerName.text = trainer.TrainerNPC.GetName(database, textManager);
    }
}
