/*
 * On Awake, picks one random index and activates the Options entry at that index plus the
 * same-index entry of each group list, then disables itself so it runs once.
 */
using System.Collections.Generic;
using UnityEngine;

public class BattleNPCRandomizer : MonoBehaviour
{
    public List<GameObject> Options;
    public List<GameObject> Group1 = new();
    public List<GameObject> Group2 = new();
    public List<GameObject> Group3 = new();
    public List<GameObject> Group4 = new();
    public List<GameObject> Group5 = new();

    private void Awake()
    {
        // Integer Random.Range excludes the upper bound, e.g. 3 options yields 0, 1 or 2; shorter
        // groups are skipped.
        var randomInt = Random.Range(0, Options.Count);

        Options[randomInt].SetActive(true);

        if (randomInt < Group1.Count)
        {
            Group1[randomInt].SetActive(true);
        }

        if (randomInt < Group2.Count)
        {
            Group2[randomInt].SetActive(true);
        }

        if (randomInt < Group3.Count)
        {
            Group3[randomInt].SetActive(true);
        }

        if (randomInt < Group4.Count)
        {
            Group4[randomInt].SetActive(true);
        }

        if (randomInt < Group5.Count)
        {
            Group5[randomInt].SetActive(true);
        }

        enabled = false;
    }
}
