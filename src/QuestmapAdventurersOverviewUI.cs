/*
 * Slide-down panel that lists the living characters from QuestMapManager. Pressing the button
 * fills the slots, animates the panel to its shown or hidden position over 0.2 seconds and flips
 * the arrow. The show button stays disabled while the animation runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class QuestmapAdventurersOverviewUI : MonoBehaviour
{
    public List<ClickableAdventurerUI> ClickableAdventurerUIs;
    public Transform ArrowTransform;
    public RectTransform RectTransform;
    public bool Showing = false;
    public Button ShowButton;
    public QuestMapManager QuestMapManager;
    /// <summary>
    /// Fills the slots in order. Characters beyond the slot count are skipped, but index still
    /// counts them, so the hiding loop then starts past the end. With four slots and two
    /// characters, slots 2 and 3 are hidden.
    /// </summary>
    public void SetCharacters(List<Character> characters)
    {
        int index = 0;

        foreach (Character character in characters)
        {
            if (index < ClickableAdventurerUIs.Count)
            {
                ClickableAdventurerUIs[index].SetCharacter(character);
                ClickableAdventurerUIs[index].gameObject.SetActive(true);
            }
            index++;
        }

        for(int i = index; i< ClickableAdventurerUIs.Count; i++)
        {
            ClickableAdventurerUIs[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Moves linearly from the start position. Going from (0, 300) to zero, a timer of 0.1 gives a
    /// percentage of 0.5 and a position of (0, 150). Time advances by Time.deltaTime per
    /// fixed-update wait.
    /// </summary>
    public IEnumerator MoveToPositionAsync(Vector2 vector2)
    {
        ShowButton.interactable = false;
        float totalTime = .2f;
        float timer = 0;
        Vector2 distance = vector2 - RectTransform.anchoredPosition;
        Vector2 originalPosition = RectTransform.anchoredPosition;
        while(timer < totalTime)
        {
            float percentage = timer / totalTime;
            RectTransform.anchoredPosition = originalPosition + (percentage * distance);
            timer += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        // Snaps to the exact target, because the loop ends before the percentage reaches 1.
        RectTransform.anchoredPosition = vector2;
        ShowButton.interactable = true;
        yield return null;
    }

    public void OnClickableAdventurerUIPressed()
    {
        foreach (ClickableAdventurerUI clickableAdventurerUI in ClickableAdventurerUIs)
        {
            clickableAdventurerUI.ResetButton();
        }
    }

    /// <summary>
    /// Showing flips immediately rather than when the animation ends. Hiding moves the panel up by
    /// its own height.
    /// </summary>
    public void OnPressButton()
    {
        if (!Showing)
        {
            SetCharacters(QuestMapManager.GetLivingCharacters());
            StartCoroutine(MoveToPositionAsync(Vector2.zero));
            Showing = true;
            ArrowTransform.localEulerAngles = new Vector3(0f, 0f, 0f);
        }
        else
        {
            StartCoroutine(MoveToPositionAsync(new Vector2(0, RectTransform.rect.height)));
            Showing = false;
            ArrowTransform.localEulerAngles = new Vector3(0f, 0f, 180f);
        }
    }
}
