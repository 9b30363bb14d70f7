/*
 * Fills each portrait with a random character and lets the Space key step through them. Start
 * builds one character per portrait from a random template and class, hides the helmet, sometimes
 * adds a random accessory, clears the weapon, spawns an inactive half-scale battle character under
 * BattleCharacterPos and assigns the character to the portrait.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestAppearanceRoulette : MonoBehaviour
{
    public List<CharacterClass> CharacterClasses;
    public List<CharacterTemplate> CharacterTemplates;
    public List<PortraitUI> Portraits;
    public List<BaseAccessoir> Accessoirs;
    public Transform BattleCharacterPos;

    public Database Database;
    public TextManager TextManager;

    void Start()
    {
        foreach (var portrait in Portraits)
        {
            Character character = CharacterTemplates[Random.Range(0, CharacterTemplates.Count)]
                .GetRandomCharacter(Database, TextManager, 1);
            character.CharacterClass = CharacterClasses[Random.Range(0, CharacterClasses.Count)];
            character.HideHelmet = true;

            if (UtilityClass.RandomChance(15))
            {
                character.Accessoir1 = Accessoirs[Random.Range(0, Accessoirs.Count)];
            }

            character.EquippedWeapon = null;

            GameObject battleCharacterObject = UtilityClass.createNewBattleCharacter(character, BattleCharacterPos, Database);
            battleCharacterObject.transform.localScale = Vector3.one * 0.5f;
            // Placing each new battle character last keeps child index i matched to portrait i, as
            // long as BattleCharacterPos starts with no other children; RotatePortraits depends on
            // that.
            battleCharacterObject.transform.SetAsLastSibling();
            battleCharacterObject.gameObject.SetActive(false);
            portrait.setCharacter(character);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Space))
        {
            StartCoroutine(RotatePortraits());
        }
    }

    IEnumerator RotatePortraits()
    {
        int lastIndex = 0;
        // Every half second the previous portrait and battle character are hidden and the next
        // shown; portrait 0 is never activated here, and the last pair stays visible.
        BattleCharacterPos.GetChild(0).gameObject.SetActive(true);
        for (int i = 1; i < Portraits.Count; i++)
        {
            yield return new WaitForSeconds(0.5f);
            Portraits[lastIndex].gameObject.SetActive(false);
            Portraits[i].gameObject.SetActive(true);
            BattleCharacterPos.GetChild(lastIndex).gameObject.SetActive(false);
            BattleCharacterPos.GetChild(i).gameObject.SetActive(true);
            lastIndex = i;
        }
    }
}
