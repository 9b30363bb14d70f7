/*
 * Makes the assigned Image ignore clicks where its pixel alpha is below 0.1.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAlphaHit : MonoBehaviour
{
    public Image Image;
    private void Start()
    {
        if (Image != null)
        { 
            Image.alphaHitTestMinimumThreshold = .1f;
        }
    }
}
