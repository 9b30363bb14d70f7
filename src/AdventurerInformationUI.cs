/*
 * Fills an adventurer information panel from a Character: name, title, class, party, gender, rank,
 * lifetime counters, strongest foe slain, a sexuality icon and, when known, who killed them. The
 * Nickname and KilledByEnemy fields are checked for null, so a panel layout can omit them.
 * Fallback strings for a missing title or party come from localized strings combined with game
 * text structs. Database lookups turn the recorded death source into a character or non-playable
 * character name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerInformationUI : MonoBehaviour
{
    /// <summary>
    /// Localized key and game text pair used when the character has no party; the next pair covers
    /// a missing title.
    /// </summary>
    public UnityEngine.Localization.LocalizedString UnaffiliatedGameTextKey;
    public UnityEngine.Localization.LocalizedString NoTitleGameTextKey;
    public GameText.GameTextStruct UnaffiliatedGameText;
    public GameText.GameTextStruct NoTitleGameText;

    public RectTransform RectTransform;
    public CanvasGroup CanvasGroup;

    public TextMeshProUGUI AdventurerName;

    public TextMeshProUGUI GenderText;
    public TextMeshProUGUI Nickname;
    public TextMeshProUGUI Class;
    public TextMeshProUGUI PartyName;
    public TextMeshProUGUI Rank;

    public TextMeshProUGUI DaysHired;
    public TextMeshProUGUI QuestsCleared;
    public TextMeshProUGUI QuestsFailed;
    public TextMeshProUGUI EnemiesKilled;
    public TextMeshProUGUI StrongestEnemySlain;
    public TextMeshProUGUI KilledByEnemy;
    public TextMeshProUGUI TotalDamageDealt;
    public TextMeshProUGUI TotalHealing;

    public Database Database;
    public GameObject HeteroObject;
    public GameObject HomoMaleObject;
    public GameObject HomoFemaleObject;
    public GameObject BiMaleObject;
    public GameObject BiFemaleObject;

    private void OnEnable()
    {
        // On each enable, resets the panel's anchored y to 100 and keeps its x, before the
        // blend-in call.
        RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, 100);

        UtilityClass.BlendInWindow(CanvasGroup, RectTransform, 0.0f);
    }

    public void SetCharacter(Character character, TextManager textManager, Database database)
    {
        // The database is stored because the killer lookups below read it through the field.
        this.Database = database;
        AdventurerName.text = character.GetName(textManager);

        if(Nickname != null)
        {
            if (character.AdventurerTitle != null)
            {
                Nickname.text = character.AdventurerTitle.GetTitleNameText(textManager);
            }
            else
            {
                Nickname.text = UtilityClass.GetLocalizedStringTextWithVariables(NoTitleGameTextKey, NoTitleGameText);
            }
        }

        Class.text = character.CharacterClass.GetClassName(textManager);

        if (character.Party != null)
        {
            PartyName.text = character.Party.Name;
        }
        else
        {
            PartyName.text = UtilityClass.GetLocalizedStringTextWithVariables(UnaffiliatedGameTextKey, UnaffiliatedGameText);
        }

        GenderText.text = textManager.GetGenderDescription(character.Gender);
        // The rank text is derived from the character's level through
        // UtilityClass.GetAdventurerRank.
        Rank.text = textManager.GetAdventurerRankDescription(UtilityClass.GetAdventurerRank(character.GetLevel()));

        DaysHired.text = character.DaysHired.ToString();
        QuestsCleared.text = character.QuestSucceded.ToString();
        QuestsFailed.text = character.QuestFailed.ToString();
        EnemiesKilled.text = character.EnemiesSlain.ToString();

        if(character.StrongestFoeSlain != null)
        {
            StrongestEnemySlain.text = character.StrongestFoeSlain.GetName(textManager);
        }
        else
        {
            // A dash is shown when no strongest foe is recorded.
            StrongestEnemySlain.text = "-";
        }

        // All five icons are hidden first, so at most one stays active. A HOMO or BI character
        // whose gender is neither female nor male shows none, and so does any value outside the
        // three cases.
        this.HeteroObject.SetActive(false);
        this.HomoFemaleObject.SetActive(false);
        this.HomoMaleObject.SetActive(false);
        this.BiMaleObject.SetActive(false);
        this.BiFemaleObject.SetActive(false);
        switch (character.Sexuality)
        {
            case Character.Sexualities.HETERO:
                this.HeteroObject.SetActive(true);
                break;
            case Character.Sexualities.HOMO:
                if (character.Gender == Character.Genders.FEMALE)
                {
                    this.HomoFemaleObject.SetActive(true);
                }
                else if (character.Gender == Character.Genders.MALE)
                {
                    this.HomoMaleObject.SetActive(true);
                }
                break;
            case Character.Sexualities.BI:
                if (character.Gender == Character.Genders.FEMALE)
                {
                    this.BiFemaleObject.SetActive(true);
                }
                else if (character.Gender == Character.Genders.MALE)
                {
                    this.BiMaleObject.SetActive(true);
                }
                break;
        }



        // Damage and healing totals are written with default ToString formatting.
        TotalDamageDealt.text = character.DamageDealt.ToString();
        TotalHealing.text = character.AmountHealed.ToString();

       // The text is cleared first so the previous character's killer never stays visible.
       if (KilledByEnemy != null)
       {
           KilledByEnemy.text = "";
       }
       // A lookup happens only when the death source is non-empty; the death type decides where
       // the name comes from.
       if(KilledByEnemy != null && !string.IsNullOrEmpty(character.DeathInformation.Source))
        {
            KilledByEnemy.text = "";
            switch (character.DeathInformation.DeathType)
            {
                case Character.DeathInformations.DeathTypes.KILLED_BY_ALLY: 
                    
                    // The source is first tried as a playable character, then as a non-playable
                    // character. On a non-playable match, the stored death type is rewritten to
                    // KILLED_BY_ENEMY. The record itself therefore changes, and later calls go
                    // straight to the enemy branch.
                    Character characterEnemy = Database.GetCharacter(character.DeathInformation.Source);
                    if (characterEnemy != null)
                    {
                        KilledByEnemy.text = characterEnemy.GetName(textManager);
                    }
                    else
                    {
                        BaseNonPlayableCharacter nonPlayableCharacter = Database.GetNonPlayableCharacter(character.DeathInformation.Source);
                        if (nonPlayableCharacter != null)
                        {
                            KilledByEnemy.text = nonPlayableCharacter.GetName(textManager);
                            character.DeathInformation.DeathType = Character.DeathInformations.DeathTypes.KILLED_BY_ENEMY;
                        }
                    }
                    break;
                case Character.DeathInformations.DeathTypes.KILLED_BY_ENEMY:
                    // If no non-playable character matches the source, the killer text stays
                    // empty.
                    BaseNonPlayableCharacter baseNonPlayableCharacter = Database.GetNonPlayableCharacter(character.DeathInformation.Source);
                    if (baseNonPlayableCharacter != null)
                    {
                        KilledByEnemy.text = baseNonPlayableCharacter.GetName(textManager);
                    }

                    break;
            }
        }
    }
}
