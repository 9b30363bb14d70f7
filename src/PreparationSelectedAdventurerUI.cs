/*
 * Shows one selected adventurer in the preparation window and acts as the slot handler for that
 * adventurer's equipment loadout. SetCharacter fills the drop area, the loadout, the attribute
 * table, the skill lines and the loadout buttons; passing null leaves the panel empty. Each equip
 * or unequip call changes the character, redraws the loadout and then asks the window to UpdateUI.
 * Equip calls also take one unit from the quest inventory when the stack is not in the guild
 * inventory. Drag state and item lists stay in PreparationWindowUI, and the drag methods here pass
 * straight through to it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using MyBox;
using UnityEngine.Localization.Settings;
using System;

public class PreparationSelectedAdventurerUI : MonoBehaviour, IEquipmentSlotUIHandler
{
    public PreparationSelectedAdventurerUIController PreparationSelectedAdventurerUIController;
    public ControllerEquipmentWindow ControllerEquipmentWindow;

    public EquipmentLoadoutsWindowUI EquipmentLoadoutsWindowUI;
    public AttributeTableUI AttributeTableUI;
    public DropAdventurerAreaUI DropAdventurerAreaUI;
    public ControllerAdventurerAssignArea ControllerAdventurerAssignArea;
    public PreparationWindowUI PreparationWindowUI;

    /// <summary>
    /// Null while no adventurer is assigned; the equip, unequip and highlight calls all check it.
    /// </summary>
    Character Character;
    public AdventurerUICircle.EquipmentLoadoutStruct EquipmentLoadout;

    public GameObject UnavailableObject;


    public SkillLineUI[] SkillLineUIs;
    public GameObject EllipsisObject;
    public GameObject ButtonGroup;
    public Button LoadEquipmentButton;
    public Button SaveEquipmentButton;

    public Character GetCharacter()
    {
        return Character;
    }

    /// <summary>
    /// Hands this panel to the loadout as its handler, so the loadout's slot events come back
    /// through the methods below; run this before the loadout is used.
    /// </summary>
    public void Init(GlobalSoundManager globalSoundManager)
    {
        if (PreparationSelectedAdventurerUIController != null)
            PreparationSelectedAdventurerUIController.Init();

        EquipmentLoadout.Init(this, globalSoundManager);
    }

    /// <summary>
    /// Equips the item, redraws the loadout and then settles where the item came from. A stack
    /// found in the guild inventory stays where it is; any other stack counts as a quest item and
    /// loses one unit. The window refresh runs even when no character is set. The other Equip
    /// methods below follow the same steps for their own slots.
    /// </summary>
    public void EquipAccessoirA(BaseAccessoir accessoir, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipAccessoirA(accessoir, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }
        PreparationWindowUI.UpdateUI();
    }

    public void EquipAccessoirB(BaseAccessoir accessoir, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipAccessoirB(accessoir, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }

        PreparationWindowUI.UpdateUI();
    }

    public void EquipArmor(BaseArmor baseArmor, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipArmor(baseArmor, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }

        PreparationWindowUI.UpdateUI();
    }

    public void EquipItemA(Consumable consumable, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipItemA(consumable, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }

        PreparationWindowUI.UpdateUI();
    }

    /// <summary>
    /// Unlike the single-slot unequips, this one refreshes the window only when a character is set.
    /// </summary>
    public void UnequipCharacterCompletely()
    {
        if (Character != null)
        {
            Character.UnequipAllItems();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
            PreparationWindowUI.UpdateUI();
        }
    }

    /// <summary>
    /// Both methods open the same loadouts window for this character; the flag is true for saving
    /// the current gear and false for loading a stored set.
    /// </summary>
    public void OnSaveCurrentLoadout()
    {
        EquipmentLoadoutsWindowUI.Init(Character, true);
    }

    public void OnLoadLoadout()
    {
        EquipmentLoadoutsWindowUI.Init(Character, false);
    }

    public void SetAvailable(bool available)
    {
        // The overlay shows while the adventurer is unavailable, and the controller assign area is
        // blocked to match.
        UnavailableObject.SetActive(!available);

        if (ControllerAdventurerAssignArea != null)
            ControllerAdventurerAssignArea.SetBlocked(!available);
    }

    public void EquipItemB(Consumable consumable, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipItemB(consumable, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }

        PreparationWindowUI.UpdateUI();
    }

    public void EquipWeapon(BaseWeapon baseWeapon, ItemStack itemStack)
    {
        if (Character != null)
        {
            Character.EquipWeapon(baseWeapon, itemStack);
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);

            if (!PreparationWindowUI.HubManager.Database.GuildInventory.Contains(itemStack))
            {
                PreparationWindowUI.GetQuestInventory().removeItem(itemStack, 1);
            }
        }

        PreparationWindowUI.UpdateUI();
    }

    public GameObject GetCurrentlyDraggedItem()
    {
        return PreparationWindowUI.GetCurrentlyDraggedItem();
    }

    public bool IsCurrentlyDragging()
    {
        return PreparationWindowUI.IsCurrentlyDragging();
    }

    public void OnDragItem(GameObject gameObject, ItemStack itemStack)
    {
        PreparationWindowUI.OnDragItem(gameObject, itemStack);
    }

    /// <summary>
    /// Marks the loadout for the given item only while a character is shown. Unhighlight clears it
    /// without that check, so a mark can still be removed after the character is gone.
    /// </summary>
    public void Highlight(BaseItem baseItem)
    {
        if (Character != null)
        {
            EquipmentLoadout.EnableHighlightImage(baseItem);
        }
    }

    public void Unhighlight()
    {
        EquipmentLoadout.DisableHighlightImage();
    }

    public void OnEndDrag()
    {
        PreparationWindowUI.OnEndDrag();
    }

    /// <summary>
    /// Also the full refresh path, since UpdateUIAfterSwap calls it with the current character.
    /// With null, the skill list stays empty, so every skill line, the ellipsis and the loadout
    /// buttons are hidden.
    /// </summary>
    public void SetCharacter(Character character)
    {
        Character = character;
        DropAdventurerAreaUI.SetCharacter(character, PreparationWindowUI, PreparationWindowUI.HubManager, PreparationWindowUI.DraggableAdventurersOverview, false, 0, true);
        EquipmentLoadout.SetCharacter(character, PreparationWindowUI.TextManager);
        AttributeTableUI.SetCharacter(character);

        List<BaseSkill> baseSkills = new List<BaseSkill>();
        if (character != null)
        {
            baseSkills.AddRange(character.GetAllEquippedSkills(true));
            ButtonGroup.SetActive(true);

            // Load is enabled only if the database reports a possible class loadout for this
            // character. Save is enabled only if the character has at least one piece of
            // equipment.
            LoadEquipmentButton.interactable = PreparationWindowUI.HubManager.Database.HasPossibleClassLoadout(character);
            SaveEquipmentButton.interactable = Character.HasAtLeastOneEquipment();
        }
        else
            ButtonGroup.SetActive(false);

        // The ellipsis shows only when there are more skills than lines; if EllipsisObject is not
        // assigned, this step is skipped.
        if (EllipsisObject != null)
            EllipsisObject.SetActive(baseSkills.Count > SkillLineUIs.Length);

        for (int i = 0; i < SkillLineUIs.Length; i++)
        {
            if (i < baseSkills.Count)
            {
                SkillLineUIs[i].gameObject.SetActive(true);
                SkillLineUIs[i].SetSkill(baseSkills[i], character, PreparationWindowUI.TextManager);
            }
            else
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }

            if (i == SkillLineUIs.Length - 1 && baseSkills.Count > SkillLineUIs.Length)
            {
                SkillLineUIs[i].gameObject.SetActive(false);
            }
        }
    }

    //UnEquip Items
    public void UnEquipAccessoirA()
    {
        // Unequip calls clear the slot and redraw the loadout without touching either inventory
        // here. The window refresh after the check runs even with no character. The methods below
        // repeat this for their own slots.
        if (Character != null)
        {
            Character.UnEquipAccessoirA();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public void UnEquipAccessoirB()
    {
        if (Character != null)
        {
            Character.UnEquipAccessoirB();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public void UnEquipArmor()
    {
        if (Character != null)
        {
            Character.UnEquipArmor();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public void UnEquipItemA()
    {
        if (Character != null)
        {
            Character.UnEquipItemA();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public void UnEquipItemB()
    {
        if (Character != null)
        {
            Character.UnEquipItemB();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public void UnEquipWeapon()
    {
        if (Character != null)
        {
            Character.UnEquipWeapon();
            EquipmentLoadout.SetCharacter(Character, PreparationWindowUI.TextManager);
        }

        PreparationWindowUI.UpdateUI();
    }

    public bool EnoughSpaceForUnequip()
    {
        // This panel never refuses an unequip for lack of room.
        return true;
    }

    public void UpdateUIAfterSwap()
    {
        // Rebuilds the whole panel from the current character rather than updating single slots.
        SetCharacter(Character);
    }

    public void OnControllerSelect(EquipmentSlotUI equipmentSlotUI)
    {
    }

    public List<ItemStack> GetItemStacks()
    {
        // This handler's item list is the guild inventory; quest inventory items are not part of
        // it.
        return PreparationWindowUI.HubManager.Database.GuildInventory;
    }

    public void OnControllerSouthButton(EquipmentSlotUI equipmentSlotUI)
    {
        // Without a ControllerEquipmentWindow the south button does nothing here. Otherwise it
        // plays the click sound and opens a picker that lists the items the window returns for
        // this character and the pressed slot's type.
        if (ControllerEquipmentWindow != null)
        {
            // Sound
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();

            // Show window
            List<ItemStack> itemStackList = PreparationWindowUI.GetEquipabbleItems(Character, equipmentSlotUI.EquipmentSlotType);
            ControllerEquipmentWindow.InitWindow(itemStackList, Character, equipmentSlotUI.EquipmentSlotType, equipmentSlotUI);
        }
    }
}
