/*
 * Sets one color on every listed image, so they are tinted together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ColorGroup : MonoBehaviour
{
    public List<Image> Images;

    public void SetColor(Color color){
        foreach(Image image in Images){
            image.color = color;
        }
    }
}
