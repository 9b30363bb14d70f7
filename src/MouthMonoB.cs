/*
 * Shows one of four mouth objects to match a face state.
 */
using UnityEngine;

public class MouthMonoB : MonoBehaviour
{
    public GameObject Attack;
    public GameObject Hit;
    public GameObject Idle;
    public GameObject Casting1;

    public void ChangeMouthState(UtilityClass.FaceStates face) {
        // Each listed state turns on its own object and turns off the other three; a state without
        // a case leaves all four as they are.
        switch (face)
        {
            case UtilityClass.FaceStates.ATTACK:
                Attack.SetActive(true); Hit.SetActive(false); Idle.SetActive(false); Casting1.SetActive(false);
                break;
            case UtilityClass.FaceStates.HIT:
                Attack.SetActive(false); Hit.SetActive(true); Idle.SetActive(false); Casting1.SetActive(false);
                break;
            case UtilityClass.FaceStates.IDLE:
                Attack.SetActive(false); Hit.SetActive(false); Idle.SetActive(true); Casting1.SetActive(false);
                break;
            case UtilityClass.FaceStates.CASTING_1:
                Attack.SetActive(false); Hit.SetActive(false); Idle.SetActive(false); Casting1.SetActive(true);
                break;
        }
    }
}
