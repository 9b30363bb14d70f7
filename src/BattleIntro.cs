/*
 * Runs the battle intro. StartIntro shows the object and switches the music to the encounter's own
 * BGM when one is set, otherwise to a random normal battle theme. IntroDone tells the battle
 * manager that setup is finished and hides the intro.
 */
using UnityEngine;

public class BattleIntro : MonoBehaviour
{
    public BattleManagerV2 BattleManager;
    private GlobalSoundManager GlobalSoundManager;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
    public void StartIntro(GlobalSoundManager globalSoundManager)
    {
        this.GlobalSoundManager = globalSoundManager;
        this.gameObject.SetActive(true);

        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Count-1
        // can be picked.
        AudioClip randomAudioClip = GlobalSoundManager.NormalBattleThemes[Random.Range(0, GlobalSoundManager.NormalBattleThemes.Count)];
        
        if (BattleManager.SourceEncounter != null && BattleManager.SourceEncounter.BGM != null)
        {
            randomAudioClip = BattleManager.SourceEncounter.BGM;
        }
        GlobalSoundManager.ChangeBGMTo(randomAudioClip);
    }
    public void IntroDone()
    {
        BattleManager.SetUpDone();
        this.gameObject.SetActive(false);
    }
}
