using System.Collections.Generic;
using UnityEngine;

public class BGMManager : MonoBehaviour
{
    private AudioSource BGMSource;
    public List<AudioClip> BattleMusics;
    // Start is called before the first frame update
    void Start()
    {
        // Needs an AudioSource on this object and at least one entry in BattleMusics.
        BGMSource = GetComponent<AudioSource>();
        // The int overload of Random.Range excludes the max, so every index is valid.
        BGMSource.clip = BattleMusics[Random.Range(0, BattleMusics.Count)];
        BGMSource.Play();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
