/*
 * Asset holding three integers, Variance, BaseValue and ScaleValue, with no logic.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New MoraleRestoration", menuName = "Effects/MoraleRestoration")]
public class MoraleRestoration : ScriptableObject
{
    public int Variance;
    public int BaseValue;
    public int ScaleValue;
}
