/*
 * Gives a battle character a random look once the database is available. Update waits until
 * BattleCharacter.GlobalDatabase is set while AppearanceManager has no character, then builds one
 * with hair and beard chosen by Gender, random hair, eye and skin colours and a face picked from
 * its traits. It hands the character to AppearanceManager, and because Character is now set, later
 * frames skip the block.
 */
using UnityEngine;

public class RandomAdventurerBattleCharacter : MonoBehaviour
{
    public BattleCharacter BattleCharacter;
    public AppearanceManager AppearanceManager;

    public Character.Genders Gender;

    void Update()
    {
        // One Time initialization of the BattleCharacter

        if (BattleCharacter.GlobalDatabase && AppearanceManager.Character == null)
        {
            Character character = UtilityClass.CreateCharacterInstance();

            // Females always get the first beard entry. Genders other than these two keep whatever
            // hair and beard the new instance has.
            switch (Gender)
            {
                case Character.Genders.FEMALE:
                    character.Hair = BattleCharacter.GlobalDatabase.GetRandomHair(Hair.HairGenderStates.FEMALE);
                    character.Beard = BattleCharacter.GlobalDatabase.HairDB.AllBeards[0];
                    break;
                case Character.Genders.MALE:
                    character.Hair = BattleCharacter.GlobalDatabase.GetRandomHair(Hair.HairGenderStates.MALE);
                    character.Beard = BattleCharacter.GlobalDatabase.GetRandomBeard();
                    break;
            }

            character.HairColor = UtilityClass.GetRandomHairColor();
            character.EyeColor = UtilityClass.GetRandomEyeColor();

            character.SkinColor = UtilityClass.GetRandomSkinColor();

            character.SetFace(BattleCharacter.GlobalDatabase.GetRandomFace(character.GetTraits()));

            AppearanceManager.Character = character;

            AppearanceManager.initAppearance();
        }
    }
}
