/*
 * Runs one d20 skill-check die on screen. InitDice stores the character, modifier and difficulty
 * and clears any old result. The RollDice coroutine then animates the faces, decides success and
 * reports to SkillCheckWindowUI through HandleDiceResult. On a failure, ShowResult fades in a
 * panel that offers to spend morale, and SpendMoraleToSucceed pays that cost and asks the window
 * to roll this die again. Successful is shared state that IsSuccessful reads, and the roll relies
 * on the Modifier, Difficulty and Character that InitDice set.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using UnityEngine.Localization;

public class DiceUI : MonoBehaviour
{
    public List<TextMeshProUGUI> DiceResults;
    public SkillCheckWindowUI SkillCheckWindowUI;

    public GameObject SuccessfulText;
    public GameObject FailureText;

    public TextMeshProUGUI ModifierText;

    /// <summary>
    /// Raw die face from the last roll, before the modifier is added; it is only assigned once
    /// RollDice has finished animating.
    /// </summary>
    public int DiceResult;
    public CanvasGroup SpendMoraleCanvasGroup;
    public TextMeshProUGUI SpendMoraleInfoText;

    public LocalizedString SuccessfulGameTextKey;
    public LocalizedString CriticalSuccesGameTextKey;
    public LocalizedString FailedGameTextKey;
    public LocalizedString CriticalFailGameTextKey;
    public LocalizedString SpendMoraleInfoGameTextKey;
    public GameText.GameTextStruct SuccessfulGameText;
    public GameText.GameTextStruct CriticalSuccesGameText;
    public GameText.GameTextStruct FailedGameText;
    public GameText.GameTextStruct CriticalFailGameText;
    public GameText.GameTextStruct SpendMoraleInfoGameText;


    public TextMeshProUGUI SuccessfulTextMesh;
    public TextMeshProUGUI FailedTextMesh;

    public Button SpendMoraleButton;
    public ControllerPrompt SpendMoralePrompt;

    /// <summary>
    /// Pool of faces 1 to 20. Each animation step copies it so the dice in DiceResults show
    /// different numbers within that step.
    /// </summary>
    List<int> DiceNumbers = new List<int>() { 1,2,3,4,5,6,7,8,9,10,11,12,13,14,15,16,17,18,19,20 };
    /// <summary>
    /// With these defaults the animation runs 10 steps of 2 / 10 = 0.2 seconds each.
    /// </summary>
    int MaxSteps = 10;
    float TotalTime = 2;

    private Character Character;
    private bool Successful;
    private int Modifier;
    private int Difficulty;
    public void InitDice(Character character, int modifier, int difficulty)
    {
        Character = character;
        Modifier = modifier;
        Difficulty = difficulty;
        ModifierText.text = Modifier.ToString();
        // Zero gets no color prefix; a positive modifier gets green and a negative one red.
        if(Modifier > 0)
        {
            ModifierText.text = "<color=green>"+ ModifierText.text;
        }else if(Modifier < 0)
        {
            ModifierText.text = "<color=red>" + ModifierText.text;
        }

        // The morale panel starts hidden because ShowResult only brings it up after a failed roll.
        if(SpendMoraleCanvasGroup != null)
        {
            SpendMoraleCanvasGroup.gameObject.SetActive(false);
        }

        ResetDice();
    }

    public Character GetCharacter()
    {
        return Character;
    }

    public IEnumerator RollDice()
    {
        int steps = MaxSteps;
        float timeStep = TotalTime / MaxSteps;
        // The database flag cuts the animation to a single step followed by a half-second wait, so
        // the result still appears after a short pause.
        if (SkillCheckWindowUI.QuestMapManager.GlobalDatabase.NoDiceAnimation)
        {
            steps = 1;
            timeStep = 0.5f;
        }

        // Spending morale is blocked while the dice spin; ShowResult re-enables it only after a
        // failure that the character can pay for.
        SpendMoraleButton.interactable = false;
        SpendMoralePrompt.UpdateUI();
        for (int i = 0; i < steps; i++)
        {
            List<int> tempNumberlist = new List<int>();
            tempNumberlist.AddRange(DiceNumbers);
            foreach(TextMeshProUGUI text in DiceResults)
            {
                // Faces are drawn without replacement: each picked face is removed from the copy,
                // so later dice in the same step get a different number.
                int number = tempNumberlist[Random.Range(0,tempNumberlist.Count)];
                text.text = number.ToString();
                tempNumberlist.Remove(number);
            }

            yield return new WaitForSeconds(timeStep);
        }

        yield return null;

        // Only the first die decides the outcome. It is read back from its label, so the last face
        // shown is exactly the value that counts.
        DiceResult = int.Parse(DiceResults[0].text);
        

        // A natural 20 always succeeds and a natural 1 always fails, whatever the modifier; any
        // other roll needs roll + modifier to reach the difficulty. Example: a roll of 12 with
        // modifier -2 against difficulty 10 gives 10 >= 10, a success, while a roll of 1 with
        // modifier +15 still fails.
        if((DiceResult + Modifier >= Difficulty || DiceResult == 20) && DiceResult != 1)
        {
            Successful = true;

            if (DiceResult == 20)
            {
                SuccessfulTextMesh.text = UtilityClass.GetLocalizedStringTextWithVariables(CriticalSuccesGameTextKey, CriticalSuccesGameText);
            }
            else
            {
                SuccessfulTextMesh.text = UtilityClass.GetLocalizedStringTextWithVariables(SuccessfulGameTextKey, SuccessfulGameText);
            }
        }
        else
        {
            Successful = false;
            if(DiceResult == 1)
            {
                FailedTextMesh.text = UtilityClass.GetLocalizedStringTextWithVariables(CriticalFailGameTextKey, CriticalFailGameText);
            }else
            {
                FailedTextMesh.text = UtilityClass.GetLocalizedStringTextWithVariables(FailedGameTextKey, FailedGameText);
            }
        }

        // The result is displayed before the window is notified, so the window's handler already
        // sees Successful set.
        ShowResult(Successful);
        SkillCheckWindowUI.HandleDiceResult(this);
    }

    public bool IsSuccessful()
    {
        return Successful;
    }

    public void ResetDice()
    {
        SuccessfulText.SetActive(false);
        FailureText.SetActive(false);

        Successful = false;
    }

    /// <summary>
    /// Charges a flat 10 morale, hides both result labels and hands this die back to the window for
    /// a fresh roll. It then plays the loss sound and broadcasts UPDATE_UI with no payload.
    /// </summary>
    public void SpendMoraleToSucceed()
    {
        SuccessfulText.SetActive(false);
        FailureText.SetActive(false);
        int moraleCost = 10;
        Character.ReduceMorale(moraleCost);
        SkillCheckWindowUI.ReRollDice(this);
        SkillCheckWindowUI.QuestMapManager.GlobalSoundManager.PlayMoraleLossSound();
        SkillCheckWindowUI.QuestMapManager.EventManager.triggerEvent(Event.EventTypes.UPDATE_UI,null);
    }

    public void ShowResult(bool successful)
    {
        if (successful)
        {
            SuccessfulText.SetActive(true);
            LeanTween.scale(SuccessfulText.gameObject, Vector3.one * 1.3f, 0.3f).setEasePunch();
            // The fade-out only runs when the panel is fully visible, as it is after an earlier
            // failure on this die; the panel is deactivated once alpha reaches 0.
            if(SpendMoraleCanvasGroup != null && SpendMoraleCanvasGroup.alpha == 1)
            {
                LeanTween.value(1, 0, 0.5f).setOnUpdate((float value) =>
                {
                    SpendMoraleCanvasGroup.alpha = value;
                }).setOnComplete(() =>
                {
                    SpendMoraleCanvasGroup.gameObject.SetActive(false);
                });
            }
        }
        else
        {
            FailureText.SetActive(true);
            LeanTween.scale(FailureText.gameObject, Vector3.one * 1.3f, 0.3f).setEasePunch();
            if (SpendMoraleCanvasGroup != null)
            {
                // Alpha is set to 0 before activation so the panel fades in from invisible over
                // 0.5 seconds.
                SpendMoraleCanvasGroup.alpha = 0;
                SpendMoraleCanvasGroup.gameObject.SetActive(true);
                LeanTween.value(0, 1, 0.5f).setOnUpdate((float value) =>
                {
                    SpendMoraleCanvasGroup.alpha = value;
                });

                int cost = 10;
                string moraleText = cost.ToString() + "/" + Character.GetCurrentMorale();
                // The line reads cost/current morale. With morale 7 it becomes 10/7, gets color
                // tags and the button is disabled; with morale 10 the cost is exactly affordable
                // and the button stays enabled.
                if(cost > Character.GetCurrentMorale())
                {
                    moraleText = UtilityClass.AddColorTags(moraleText,false,false);
                    SpendMoraleButton.interactable = false;
                }
                else
                {
                    SpendMoraleButton.interactable = true;
                }

                // The prompt is refreshed after interactable is set, the same order RollDice uses.
                SpendMoralePrompt.UpdateUI();
                // The #AMOUNT placeholder in the localized text is replaced by the cost/morale
                // string.
                SpendMoraleInfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(SpendMoraleInfoGameTextKey, 
                    SpendMoraleInfoGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", moraleText) });
            }
        }
    }
}
