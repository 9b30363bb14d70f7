/*
 * Unity component that only stores an attribute and a boost magnitude.
 */
using UnityEngine;

public class AttributeBoost : MonoBehaviour
{
    public UtilityClass.Attributes Attribute;
    public int Magnitude = 0;


}
