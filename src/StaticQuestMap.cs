/*
 * Scene component of a prebuilt quest map that holds its light, size bounds, tiles, interactable
 * and conditional objects, monster figures and ambient audio sources. LoadAssets passes the load
 * request on to each monster figure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class StaticQuestMap : MonoBehaviour
{
    public Light2D Light;
    public int MaxHeight;
    public int MaxWidth;
    public List<TileV2> AllTiles = new List<TileV2>();
    public List<InteractableTile> InteractableTiles = new List<InteractableTile>();
    public List<QuestmapConditionalObjects> QuestmapConditionalObjects = new List<QuestmapConditionalObjects>();
    public List<MonsterFigure> MonsterFigures;
    public List<QuestMapEnvironmentAudioSource> QuestMapEnvironmentAudioSources = new List<QuestMapEnvironmentAudioSource>();

    public void LoadAssets(GlobalSceneManager globalSceneManager)
    {
        // MonsterFigures has no initializer, so it may be null, in which case it is skipped.
        if (MonsterFigures != null)
        {
            foreach (MonsterFigure monsterFigure in MonsterFigures)
            {
                monsterFigure.LoadAssets(globalSceneManager);
            }
        }
    }
}
