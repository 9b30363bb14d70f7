/*
 * Data asset with an integer damage value and an integer variance for morale damage.
 */
using UnityEngine;
using static GameText;

[CreateAssetMenu(fileName = "New MoraleDamage", menuName = "Effects/MoraleDamage")]
public class MoraleDamage : ScriptableObject
{
    public int Variance;
    public int DamageValue;    
}
