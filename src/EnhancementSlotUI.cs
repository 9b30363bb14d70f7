/*
 * Displays one equipment enhancement slot. An empty slot keeps blank text and a hidden icon. A
 * slot holding a gem shows the gem's sprite and one line per equipment bonus, worded by the
 * TextManager that SetEnhancementSlot stores.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EnhancementSlotUI : MonoBehaviour
{
    public TextMeshProUGUI EnhancementText;

    private TextManager TextManager;

    public Image ItemImage;

    private EventManager EventManager;

    public void SetEnhancementSlot(BaseEquipment.EquipmentEnhancementSlot equipmentEnhancementSlot, TextManager textManager)
    {
        TextManager = textManager;
        EnhancementText.text = "";
        ItemImage.gameObject.SetActive(false);
        if (equipmentEnhancementSlot.EnhancementGem != null)
        {
            SetEnhancementGemParts(equipmentEnhancementSlot.EnhancementGem);
        }
    }

    /// <summary>
    /// Uses the TextManager stored by SetEnhancementSlot. A newline goes before every bonus except
    /// the first, so two bonuses give "A\nB". A gem with no bonuses shows its icon with empty text.
    /// </summary>
    public void SetEnhancementGemParts(EnhancementGem enhancementGem)
    {
        EnhancementText.text = "";
        ItemImage.sprite = enhancementGem.GetItemSprite();

        foreach (EquipmentBonus equipmentBonus in enhancementGem.EquipmentBonus)
        {
            if (EnhancementText.text != "")
            {
                EnhancementText.text += "\n";
            }
            EnhancementText.text += TextManager.GetEquipmentBonusDescription(equipmentBonus);
        }


        ItemImage.gameObject.SetActive(true);
    }
}
