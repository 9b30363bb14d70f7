/*
 * Each frame, places this object at the world point that matches OverlayParent's screen position,
 * with z set to zero and scale doubled. After the object has been enabled once, disabling it also
 * switches off PCLink and keeps this object inactive.
 */
using UnityEngine;

public class NewButtonGlowBehaviour : MonoBehaviour
{
    private bool EffectPlayed = false;
    public Transform OverlayParent;

    public NewButtonGlowBehaviour PCLink;

    private void OnEnable()
    {
        if (!EffectPlayed)
        {
            EffectPlayed = true;
        }
    }

    private void Update()
    {
        if (OverlayParent != null)
        {
            // OverlayParent's position is treated as screen coordinates. The two-argument Vector3
            // below then resets z to zero.
            transform.position = Camera.main.ScreenToWorldPoint(OverlayParent.position);
            transform.localScale = Vector3.one * 2;
            transform.position = new Vector3(transform.position.x, transform.position.y);
        }
    }

    private void OnDisable()
    {
        // EffectPlayed is set on the first enable and never cleared, so every later disable also
        // switches off the linked PC object.
        if (EffectPlayed)
        {
            if (PCLink != null)
            {
                PCLink.gameObject.SetActive(false);
            }
            gameObject.SetActive(false);
        }
    }
}
