/*
 * Sets up the quest map for the tutorial and reacts to its progress. Start finds the scene's
 * QuestMapManager, subscribes to four tutorial events and sets which buttons and glows show from
 * the stored completed tutorials. handleEvent then reveals buttons as tutorials finish and runs or
 * stops the resource hint animation. Every frame while the ambush chance is positive, Update asks
 * the manager to reduce it.
 */
using System.Collections.Generic;
using static GameText;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class TutorialQuestMapLogic : MonoBehaviour, IListener
{
    public Tutorial BasicTutorial;
    public Tutorial CampingTutorial;

    public GameObject[] RessourceShowHints;

    public LocalizedString ReturnToGuildGameTextKey;
    public GameTextStruct ReturnToGuildGameText;
    
    /// <summary>
    /// Only the four event types subscribed in Start are handled; any other type falls through the
    /// switch without effect.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.CAMP_TUTORIAL_DONE:
                if (QuestMapManager != null)
                {
                    QuestMapManager.CampButton.gameObject.SetActive(true);
                    QuestMapManager.AdditionalNewButtonGlow.SetActive(true);
                }

                break;
            case Event.EventTypes.BASIC_TUTORIAL_DONE:
                if (QuestMapManager != null)
                {
                    QuestMapManager.CharacterButton.gameObject.SetActive(true);
                    QuestMapManager.AdditionalNewButtonGlow.SetActive(true);
                }
                break;
            case Event.EventTypes.TUTORIAL_RESSOURCE_SHOW:
                // Each hint is shown and tweened from its current local y to 7 over one second,
                // then ping-pongs back and forth with no end.
                foreach (var ressourceHint in RessourceShowHints)
                {
                    ressourceHint.SetActive(true);
                    LeanTween.moveLocalY(ressourceHint, 7f, 1f).setOnComplete(() =>
                    {
                        LeanTween.moveLocalY(ressourceHint, 5f, 1f);
                    }).setLoopPingPong();
                }

                break;
            case Event.EventTypes.TUTORIAL_RESSOURCE_HIDE:
                foreach (var ressourceHint in RessourceShowHints)
                {
                    // Cancelling first stops the endless ping-pong tween that would otherwise keep
                    // running on the hidden object.
                    LeanTween.cancel(ressourceHint);
                    ressourceHint.SetActive(false);
                }
                break;
        }
    }

    /// <summary>
    /// Found once in Start and stays null if the scene has no QuestMapManager.
    /// </summary>
    private QuestMapManager QuestMapManager;

    private void Update()
    {
        // Like handleEvent and Start, this does nothing when no QuestMapManager was found.
        if (QuestMapManager != null && QuestMapManager.GlobalDatabase.CurrentAmbushChance > 0)
        {
            // Called every frame while the chance is above zero, always with 100 as the amount.
            QuestMapManager.ReduceAmbushChance(100);
        }
    }

    private void Start()
    {
        QuestMapManager = FindObjectOfType<QuestMapManager>();

        if (QuestMapManager != null)
        {
            // Subscribing only once a manager is found means these events never reach handleEvent
            // without one.
            QuestMapManager.EventManager.addListener(this, Event.EventTypes.CAMP_TUTORIAL_DONE);
            QuestMapManager.EventManager.addListener(this, Event.EventTypes.BASIC_TUTORIAL_DONE);
            QuestMapManager.EventManager.addListener(this, Event.EventTypes.TUTORIAL_RESSOURCE_SHOW);
            QuestMapManager.EventManager.addListener(this, Event.EventTypes.TUTORIAL_RESSOURCE_HIDE);

            QuestMapManager.LeaveButton.SetActive(false);
            // Each button shows only once its tutorial ID is in CompletedTutorials, while its glow
            // uses the opposite test. For example, with only the basic tutorial completed, the
            // character button shows without its glow, and the camp button stays hidden with its
            // glow active.
            QuestMapManager.CampButton.gameObject.SetActive(QuestMapManager.GlobalDatabase.CompletedTutorials.Contains(CampingTutorial.ID));
            QuestMapManager.CampButtonNewButtonGlow.SetActive(!QuestMapManager.GlobalDatabase.CompletedTutorials.Contains(CampingTutorial.ID));

            QuestMapManager.CharacterButton.gameObject.SetActive(QuestMapManager.GlobalDatabase.CompletedTutorials.Contains(BasicTutorial.ID));
            QuestMapManager.CharacterButtonNewButtonGlow.SetActive(!QuestMapManager.GlobalDatabase.CompletedTutorials.Contains(BasicTutorial.ID));

            // GetComponent returns null when the button object has no TextMeshProUGUI of its own,
            // and the label then keeps its existing text.
            var continueExploringText = QuestMapManager.QuestCompletedUI.ContinueExploringButton.GetComponent<TextMeshProUGUI>();

            if (continueExploringText != null)
            {
                continueExploringText.text = UtilityClass.GetLocalizedStringTextWithVariables(ReturnToGuildGameTextKey, ReturnToGuildGameText);
            }
        }
    }
}
