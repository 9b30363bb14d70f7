/*
 * Displays one game objective as animated text on the hub, optionally with sub-objectives shown in
 * child ObjectiveUIs. Init sets the font size for side objectives and passes the text and sound
 * managers down to every child, so it must run before any cue tries to play a sound. SetObjective
 * fills in the text at once and assigns children to active sub-goals by index, while
 * ChangeObjective fades new text in and then plays a cue. CheckSubGoals moves children from
 * completed sub-goals to unassigned ones. Completion and failure strike through the text, play a
 * cue, then either advance the hub's main objective or fade the element out.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ObjectiveUI : MonoBehaviour
{
    public TextMeshProUGUI ObjectiveText;
    public List<ObjectiveUI> SubObjectiveUIs = new List<ObjectiveUI>();

    public Image HighlightImage;
    public HubManager HubManager;

    public RectTransform RectTransform;

    private TextManager TextManager;

    public bool SideObjective;

    public GameObjective Objective;

    private GlobalSoundManager GlobalSoundManager;

    public AudioClip NotificationSound;

    public Color OriginalColor;

    public void Init(TextManager textManager, GlobalSoundManager globalSoundManager, ControllerInputManager controllerInputManager)
    {
        if(SideObjective)
        {
            //Change the side objective text size to be smaller.
            if(controllerInputManager.GetConnectState())
            {
                ObjectiveText.fontSize = 9f;
            }
            else
            {
                ObjectiveText.fontSize = 7f;
            }
            
        }
        this.TextManager = textManager;
        this.GlobalSoundManager = globalSoundManager;
        foreach (ObjectiveUI objectiveUI in SubObjectiveUIs)
        {
            objectiveUI.Init(textManager, globalSoundManager, controllerInputManager);
        }
        
    }

    public void ChangeObjective(GameObjective gameObjective)
    {
        Objective = gameObjective;
        // XOR clears strikethrough only when the bit is already set, so this check stops the XOR
        // from switching strikethrough on.
        if ((ObjectiveText.fontStyle & FontStyles.Strikethrough) != 0)
        {
            ObjectiveText.fontStyle ^= FontStyles.Strikethrough;
        }
        ObjectiveText.color = OriginalColor;
        // The text starts invisible, and the tween below fades alpha from 0 to 1 over 0.5 seconds
        // before the cue plays.
        ObjectiveText.alpha = 0;
        string localizedText = UtilityClass.GetLocalizedStringTextWithVariables(gameObjective.ObjectiveTextKey, gameObjective.ObjectiveText);
        ObjectiveText.text = localizedText;
        // Sets the text rect's height to the preferred height of the wrapped text at the current
        // width, so the box grows or shrinks with the text.
        float prefferedHeight = UtilityClass.GetPrefferedValuesGivenWidth(ObjectiveText, ObjectiveText.rectTransform.sizeDelta.x * 1f, localizedText).y;
        ObjectiveText.rectTransform.sizeDelta = new Vector2(ObjectiveText.rectTransform.sizeDelta.x, prefferedHeight);
        LeanTween.value(gameObject, 0f, 1, 0.5f).setOnUpdate((float value) => { ObjectiveText.alpha = value; }).setEaseOutQuint().setOnComplete(()=>{
            PlayCue().setOnComplete(()=>
            {
                // After the cue, the pivot moves back to (1,1), undoing the centered pivot that
                // PlayCue sets for scaling.
                UtilityClass.SetPivot(RectTransform, Vector2.one);
            });
        });

        
        // Registering this UI on the objective is what CheckSubGoals later tests through
        // GetObjectiveUI when it looks for unassigned sub-goals.
        gameObjective.SetObjectiveUI(this);
    }

    public void SetObjective(GameObjective gameObjective)
    {
        Objective = gameObjective;
        if((ObjectiveText.fontStyle & FontStyles.Strikethrough) != 0)
        {
            ObjectiveText.fontStyle ^= FontStyles.Strikethrough;
        }
        ObjectiveText.color = OriginalColor;
        ObjectiveText.alpha = 1;
        ObjectiveText.text = UtilityClass.GetLocalizedStringTextWithVariables(gameObjective.ObjectiveTextKey, gameObjective.ObjectiveText);
        //Subscribe to the gameObjective to update the UI

        gameObjective.SetObjectiveUI(this);

        // Children map to active sub-goals by position. For example, with three children and two
        // active sub-goals, children 0 and 1 show goals 0 and 1, and child 2 is hidden.
        int i = 0;
        foreach (ObjectiveUI objectiveUI in SubObjectiveUIs)
        {
            if (Objective != null)
            {
                if (i < Objective.GetActiveGameObjectives().Count)
                {
                    objectiveUI.gameObject.SetActive(true);
                    objectiveUI.SetObjective(Objective.GetActiveGameObjectives()[i]);
                }
                else
                {
                    objectiveUI.gameObject.SetActive(false);
                }

            }
            else
            {
                objectiveUI.gameObject.SetActive(false);
            }
            i++;
        }
        
    }

    public void UpdateText()
    {
        if (Objective != null)
        {
            SetObjective(Objective);
        }
    }

    public void CheckSubGoals()
    {
        foreach (ObjectiveUI objectiveUI in SubObjectiveUIs)
        {
            if (Objective != null)
            {
                if (objectiveUI.Objective != null)
                {
                    //If the subgoal has been completed, check for the next one.
                    if (objectiveUI.Objective.IsCompleted())
                    {
                        // The objective is cleared before the search, so if no unassigned sub-goal
                        // exists, the null check below triggers the completion cue.
                        objectiveUI.Objective = null;

                        //Find the next subgoal
                        foreach (GameObjective subGoal in Objective.GetActiveGameObjectives())
                        {
                            if (subGoal.GetObjectiveUI() == null)
                            {
                                // Moving the child to the last sibling position puts the newly
                                // assigned sub-goal last in sibling order.
                                objectiveUI.transform.SetAsLastSibling();
                                objectiveUI.ChangeObjective(subGoal);

                                break;
                            }
                        }
                    

                       if (objectiveUI.Objective == null)
                       {
                            objectiveUI.TriggerCompletedObjective();

                        }
                    }
                }
                else
                {
                    foreach (GameObjective subGoal in Objective.GetActiveGameObjectives())
                    {
                        if (subGoal.GetObjectiveUI() == null)
                        {
                            objectiveUI.gameObject.SetActive(true);
                            objectiveUI.ChangeObjective(subGoal);
                            objectiveUI.transform.SetAsLastSibling();
                            break;
                        }
                    }

                    // A child that is still empty and has no sub-goal left to take is hidden.
                    if (objectiveUI.Objective == null && objectiveUI.gameObject.activeSelf == true)
                    {
                        objectiveUI.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                objectiveUI.gameObject.SetActive(false);
            }
        }
    }

    public LTDescr PlayCue()
    {
        // Plays a punch scale toward 1.5x over 1.5 seconds around a centered pivot, while the
        // highlight alpha punches at the same time. Callers chain onto the returned scale tween.
        LTDescr tween = LeanTween.scale(gameObject, Vector3.one * 1.5f, 1.5f).setEasePunch();
        UtilityClass.SetPivot(RectTransform, new Vector2(0.5f, 0.5f));
        GlobalSoundManager.PlayEffectSound(NotificationSound, false);
        LeanTween.value(gameObject, 0, 1f, 1.5f).setOnUpdate((float value) => HighlightImage.color = new Color(1f, 1f, 1f, value)).setEasePunch();
        return tween;
    }

    public void TriggerCompletedObjective()
    {
        ObjectiveText.color = OriginalColor;
        ObjectiveText.fontStyle |= FontStyles.Strikethrough;
        Objective = null;
        PlayCue().setOnComplete(() =>
        {
            UtilityClass.SetPivot(RectTransform, Vector2.one);
            // A completed main objective advances to the next one while any remain. Side
            // objectives, and the final main objective, fade out instead.
            if (!SideObjective && HubManager.Database.MainObjectivesLeft.Count > 0)
            {
                HubManager.Database.FindNextMainObjective();
                HubManager.UpdateMainObjective();
                HubManager.UpdateUI();
            }
            else
            {
                //Trigger the cue of the main objective getting fulfilled
                LeanTween.value(gameObject, 1f, 0, 0.3f).setOnUpdate((float value) => ObjectiveText.alpha = value).setOnComplete(() =>
                {
                    gameObject.SetActive(false);
                    if (!SideObjective && HubManager.Database.MainObjectivesLeft.Count <= 0)
                    {
                        // The current main objective is cleared only after the last one has
                        // finished and faded.
                        HubManager.Database.CurrentMainObject = null;
                    }
                });
            }
        });
    }

    public void TriggerFailedObjective()
    {
        ObjectiveText.color = Color.red;
        ObjectiveText.fontStyle |= FontStyles.Strikethrough;
        Objective = null;
        PlayCue().setOnComplete(() =>
        {
            UtilityClass.SetPivot(RectTransform, Vector2.one);
            // A failed main objective still advances to the next main objective, and this element
            // does not fade.
            if (!SideObjective)
            {
                HubManager.Database.FindNextMainObjective();
                HubManager.UpdateMainObjective();
            }
            else
            {
                LeanTween.value(gameObject, 1f, 0, 0.3f).setOnUpdate((float value) => ObjectiveText.alpha = value).setOnComplete(() =>
                {
                    gameObject.SetActive(false);
                });
            }
        });
    }


}
