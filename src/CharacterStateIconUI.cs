/*
 * Shows an icon for a character's current state, with a remaining-duration number for some states,
 * and hides itself for states that have no icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CharacterStateIconUI : MonoBehaviour
{
    public Image CharacterStateIcon;

    public Sprite RestingIcon;
    public Sprite TrainingIcon;
    public Sprite DrinkingIcon;
    public Sprite OnAssignmentIcon;
    public Sprite UnavailableIcon;
    public TextMeshProUGUI DurationText;

    /// <summary>
    /// Each call first shows the object and hides the number, which clears what the previous
    /// character displayed. Both training states and being out of commission show the forced state
    /// length, while retraining and assignment show their own durations only when that data exists.
    /// </summary>
    public void SetCharacter(Character character)
    {
        gameObject.SetActive(true);
        DurationText.gameObject.SetActive(false);

        switch (character.GetCurrentCharacterState())
        {
            case Character.CharacterStates.RESTING:
            case Character.CharacterStates.FORCED_HEALING:
                CharacterStateIcon.sprite = RestingIcon;
                break;
            case Character.CharacterStates.IN_TAVERN:
                CharacterStateIcon.sprite = DrinkingIcon;
                break;
            case Character.CharacterStates.TRAINING:
            case Character.CharacterStates.TEAMWORK_TRAINING:
                {
                    DurationText.text = character.ForcedCharacterStateLength.ToString();
                    DurationText.gameObject.SetActive(true);

					CharacterStateIcon.sprite = TrainingIcon;
					break;
                }
            case Character.CharacterStates.RETRAINING:
                if (character.CurrentClassTraining != null)
                {
					CharacterStateIcon.sprite = TrainingIcon;

					DurationText.text = character.CurrentClassTraining.Duration.ToString();
					DurationText.gameObject.SetActive(true);
                    break;
                }
                break;
            case Character.CharacterStates.ON_ASSIGNMENT:
                if (character.CurrentAssignment != null)
                {
                    CharacterStateIcon.sprite = OnAssignmentIcon;

                    DurationText.text = character.CurrentAssignment.CompletionTImeLeft.ToString();
                    DurationText.gameObject.SetActive(true);
                    break;
                }
                break;
            case Character.CharacterStates.OUT_OF_COMISSION:
                {
                    CharacterStateIcon.sprite = UnavailableIcon;

                    DurationText.text = character.ForcedCharacterStateLength.ToString();
                    DurationText.gameObject.SetActive(true);
                    break;
                }
            // Any state not listed above hides the whole icon.
            default:
                gameObject.SetActive(false);
                break;
        }
    }
}
