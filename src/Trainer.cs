/*
 * A Trainer asset pairs an NPC with the character classes it can teach, and GetNewInstance returns
 * a runtime clone made by Unity's Instantiate.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "Trainer", menuName = "Others/Trainer")]
public class Trainer : BaseScriptableObject, IInfoObject
{
    public NPC TrainerNPC;
    public List<CharacterClass> LearnableClasses = new List<CharacterClass>();

    public override BaseScriptableObject GetNewInstance()
    {
        return Instantiate(this);
    }
}
