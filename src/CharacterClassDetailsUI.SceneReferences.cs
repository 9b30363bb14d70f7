/*
 * Scene references for a class-details panel: title, description, attack-pattern image and close
 * button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class CharacterClassDetailsUI : MonoBehaviour
{
    public TMP_Text Title;
    public TMP_Text Description;

    public Image AttackPattern;

    public Button CloseButton;

}
