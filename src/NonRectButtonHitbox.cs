/*
 * Lets clicks pass through the transparent parts of this object's image.
 */
using UnityEngine;
using UnityEngine.UI;

public class NonRectButtonHitbox : MonoBehaviour
{
    private void Awake()
    {
        this.GetComponent<Image>().alphaHitTestMinimumThreshold = 0.1f;
    }
}
