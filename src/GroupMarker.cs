/*
 * Shows a group's emblem by putting the given sprite on its image.
 */
using UnityEngine;
using UnityEngine.UI;

public class GroupMarker : MonoBehaviour
{
    public Image GroupEmblem;

    public void SetEmblem(Sprite sprite)
    {
        GroupEmblem.sprite = sprite;
    }
}
