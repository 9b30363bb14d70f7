/*
 * Fills one enemy row of a quest: the enemy's portrait, its name from the text manager, and the
 * count written as "X " plus the amount (3 shows "X 3"). The enemy is also kept in BaseEnemy.
 */
using TMPro;
using UnityEngine;

public class QuestEnemyLineUI : MonoBehaviour
{
    public PortraitUI PortraitUI;
    public TextMeshProUGUI AmountText;
    public TextMeshProUGUI EnemyNameText;
    public BaseNonPlayableCharacter BaseEnemy;

    public void SetEnemy(BaseNonPlayableCharacter enemy, int amount, TextManager textManager)
    {
        BaseEnemy = enemy;
        PortraitUI.setEnemy(BaseEnemy, textManager);
        AmountText.text = "X " + amount.ToString();
        EnemyNameText.text = enemy.GetName(textManager);
    }
}
