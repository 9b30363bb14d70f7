/*
 * Animates a twenty-sided skill-check roll for one character and reports whether it passed.
 * InitDice stores the modifier, difficulty, character and handler, shows the object and resets the
 * animator to idle. The RollDice coroutine then shows random faces on the result labels for about
 * one second, reads the first label as the roll, and plays a positive or negative animation.
 * HandleResult sends the stored outcome to the handler, so it must run after a finished roll;
 * before that it reports the false set by ResetDice.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class AdventurerDiceUI : MonoBehaviour
{
     public List<TextMeshProUGUI> DiceResults;
    public Animator Animator;
    public AudioClipScript AudioClipScript;

    /// <summary>
    /// Faces of the die. Each animation step draws from a fresh copy of this list, so no two labels
    /// show the same face in the same step.
    /// </summary>
    private List<int> DiceNumbers = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 };
    public int DiceResult;
    public ISkillCheckHandler SkillCheckHandler;
    private int MaxSteps = 10;
    private float TotalTime = 1f;
    private bool Successful;
    private int Modifier;
    private int Difficulty;
    private Character Character;
    public void InitDice(int modifier, int difficulty, ISkillCheckHandler skillCheckHandler, Character character)
    {
        Character = character;
        SkillCheckHandler = skillCheckHandler;
        Modifier = modifier;
        Difficulty = difficulty;
        gameObject.SetActive(true);
        ResetDice();
    }
    public IEnumerator RollDice()
    {
        AudioClipScript.PlaySoundOf(0);
        // With the defaults, 1 second over 10 steps gives 0.1 seconds between face changes.
        float timeStep = TotalTime / MaxSteps;
        for (int j = 0; j < MaxSteps; j++)
        {
            List<int> AvaibleNumbers = new List<int>();
            AvaibleNumbers.AddRange(DiceNumbers);
            foreach (TextMeshProUGUI diceResult in DiceResults)
            {
                // Random.Range with int arguments excludes the upper bound, so the index is always
                // valid for the list.
                int i = AvaibleNumbers[Random.Range(0, AvaibleNumbers.Count)];
                diceResult.text = i.ToString();
                AvaibleNumbers.Remove(i);
            }
            yield return new WaitForSeconds(timeStep);
        }
        yield return null;
        // The roll is whatever the first label shows after the last step; the other labels only
        // add to the animation.
        DiceResult = int.Parse(DiceResults[0].text);
        // Ties pass: a roll of 12 with modifier 3 meets difficulty 15.
        if (DiceResult + Modifier >= Difficulty)
        {
            Successful = true;
            Animator.Play("PositiveResult");
        }
        else
        {
            Successful = false;
            Animator.Play("NegativeResult");
        }
    }

    public bool IsSuccessful()
    {
        return Successful;
    }

    public void ResetDice()
    {
        Animator.Play("Idle");
        Successful = false;
    }

    public void HandleResult()
    {
        SkillCheckHandler.HandleSkillCheckResult(new List<ISkillCheckHandler.DiceResultStruct>() { new ISkillCheckHandler.DiceResultStruct() { Character = Character, Success = Successful} });
    }
}
