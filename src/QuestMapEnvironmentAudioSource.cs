/*
 * Fades an ambient sound's volume by how far the adventurer's tile is from this tile. Init must
 * supply the dungeon before any volume change can happen.
 */
using UnityEngine;

public class QuestMapEnvironmentAudioSource : MonoBehaviour
{
    public TileV2 TileV2;
    public AudioSource AudioSource;
    public DungeonV2 DungeonV2;
    public int MaxAudioDistance;

    public void Init(DungeonV2 dungeonV2)
    {
        this.DungeonV2 = dungeonV2;
    }

    private void OnEnable()
    {
        UpdateVolume();
        AudioSource.Play();
    }

    public void UpdateVolume()
    {
        if (gameObject.activeSelf && DungeonV2 != null && DungeonV2.AdventurerFigure != null)
        {
            float distance = (DungeonV2.AdventurerFigure.CurrentTile.Location - TileV2.Location).magnitude;

            // The 1.2 start keeps full volume within 0.2 × MaxAudioDistance. With MaxAudioDistance
            // 10, distance 2 gives 1, distance 7 gives 0.5, and 12 or more gives 0.
            float volumePercentage = 1.2f - distance / MaxAudioDistance;

            if (volumePercentage < 0)
            {
                volumePercentage = 0;
            }
            else
            {
                if (volumePercentage > 1)
                {
                    volumePercentage = 1;
                }
            }

            // Cancels earlier fades on this object so only one tween sets the volume.
            LeanTween.cancel(gameObject);

            // Fades over half a second to the effect volume setting times the distance factor.
            LeanTween.value(gameObject, AudioSource.volume, DungeonV2.QuestMapManager.GlobalSoundManager.EffectVolume * volumePercentage, 0.5f)
                .setOnUpdate((float value) =>
                {
                    AudioSource.volume = value;
                });
        }
    }
}
