/*
 * Small data holders for effect bonuses and timed character keywords, and a MonoBehaviour with
 * empty Start and Update.
 */
using System.Collections.Generic;
using UnityEngine;

public class Enhancement
{
    public List<BaseEffect> Effects;
    public List<AttributeBoost> AttributeBoosts;
}


public class BaseCharacterKeyword
{
    public UtilityClass.CharacterKeywords Keyword;
    public int turns;
}

public class StunnedKeyword : MonoBehaviour
{
    void Start()
    {
        
    }

   
    void Update()
    {
        
    }
}
