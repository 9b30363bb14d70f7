/*
 * Sets up a battle portrait: the portrait shows the given character. The background takes the
 * color the global variable table assigns to its side: adventurer, ally, enemy or neutral.
 */
using UnityEngine;
using UnityEngine.UI;

public class HiddenCharacterBattlePortrait : MonoBehaviour
{
    public PortraitUI PortraitUI;
    public Image Background;
    public Canvas SortingGroup;
    public Image HitImage;
    public Image FrameImage;
    public CanvasGroup CanvasGroup;

    public void SetCharacter(BaseCharacter baseCharacter, BattleCharacter.BattleCharacterTypes battleCharacterType, TextManager textManager)
    {
        GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
        PortraitUI.setBaseCharacter(baseCharacter, textManager);

        // Any other battle character type leaves the background color as it was, for example from
        // a previous character.
        switch (battleCharacterType)
        {
            case BattleCharacter.BattleCharacterTypes.ADVENTURER:
                Background.color = globalVariableTable.AdventurerColor;
                break;
            case BattleCharacter.BattleCharacterTypes.ALLY:
                Background.color = globalVariableTable.AllyColor;
                break;
            case BattleCharacter.BattleCharacterTypes.ENEMY:
                Background.color = globalVariableTable.EnemyColor;
                break;
            case BattleCharacter.BattleCharacterTypes.NEUTRAL:
                Background.color = globalVariableTable.NeutralColor;
                break;
        }
    }
}
