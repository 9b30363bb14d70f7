/*
 * Shows a portal that scales in and is marked with the icon for the room it leads to. The teleport
 * target is stored by ActivatePortal and used later by Teleport.
 */
using UnityEngine;
using UnityEngine.UI;

public class PortalEffect : MonoBehaviour
{
    public Image PortalTypeIcon;

    public Sprite BattleRoomSprite;
    public Sprite TreasureRoomSprite;
    public Sprite EliteRoomSprite;
    public Sprite BossBattleRoomSprite;

    public GameObject PortalObject;

    public AudioClip PortalEffectSound;

    public float ScaleTime;

    public TOWKCenterTile TOWKCenterTile;

    private TileV2.TOKRoomTypeTypes CurrentTeleportType;

    private void OnEnable()
    {
        // Each time the portal is enabled, it grows from zero to full size over ScaleTime.
        PortalObject.transform.localScale = Vector3.zero;
        LeanTween.scale(PortalObject, Vector3.one, ScaleTime);
    }

    public void ActivatePortal(TileV2.TOKRoomTypeTypes teleportType)
    {
        CurrentTeleportType = teleportType;

        // Room types without a case keep whatever icon was set before.
        switch (teleportType)
        {
            case TileV2.TOKRoomTypeTypes.BOSS_BATTLE:
                {
                    PortalTypeIcon.sprite = BossBattleRoomSprite;
                    break;
                }
            case TileV2.TOKRoomTypeTypes.ELITE_BATTLE:
                {
                    PortalTypeIcon.sprite = EliteRoomSprite;
                    break;
                }
            case TileV2.TOKRoomTypeTypes.NORMAL_BATTLE:
                {
                    PortalTypeIcon.sprite = BattleRoomSprite;
                    break;
                }
            case TileV2.TOKRoomTypeTypes.TREASURE:
                {
                    PortalTypeIcon.sprite = TreasureRoomSprite;
                    break;
                }
        }

        // Activating the object runs OnEnable when it was inactive, which plays the scale-in.
        gameObject.SetActive(true);
    }

    public void Teleport()
    {
        // Uses the type stored by the last ActivatePortal.
        TOWKCenterTile.TeleportToNextRoom(CurrentTeleportType);
    }
}
