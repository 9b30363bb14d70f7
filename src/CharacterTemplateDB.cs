/*
 * Asset holding a list of Character entries, creatable from the editor's Create menu.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CharacterTemplateDatabase", menuName = "Databases/CharacterTemplatesDB")]
public class CharacterTemplateDB : ScriptableObject
{
    public List<Character> AllCharacterTemplates;
}
