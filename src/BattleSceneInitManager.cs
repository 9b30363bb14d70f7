/*
 * Battle scene's init hook for the global scene manager. InitScene reports completion at once, and
 * PlayIntro hands the sound manager to the BattleIntro. The remaining overrides do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleSceneInitManager : InitSceneManager
{
    public BattleManagerV2 BattleManager;

    public BattleIntro BattleIntro;

    private EventManager EventManager;

    private HubsceneEventManager HubsceneEventManager;
    public override IEnumerator InitScene(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        // No asset loading or waiting happens here; the scene is reported ready on the first step.
        globalSceneManager.OnInitDone();
        yield return null;
    }

    public override void LoadAssetsForScene(GlobalSceneManager globalSceneManager)
    {
    }

    public override void OnFeedbackFormClosed()
    {
    }

    public override void OnFeedbackFormOpened()
    {
    }

    public override void OnLoadNextScene()
    {
    }

    public override void PlayIntro(GlobalSceneManager globalSceneManager, GlobalSoundManager globalSoundManager)
    {
        BattleIntro.StartIntro(globalSoundManager);
    }

    public override void UnloadScene()
    {
    }
}
