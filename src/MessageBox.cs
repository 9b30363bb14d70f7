/*
 * Shows a dialog with a title and message, and either a row of option buttons or a single confirm
 * button, then passes the player's choice to an IMessageBoxHandler. The four-argument InitWindow
 * does the shared setup: it stores the handler, hides the image, enemy, character and item groups,
 * fills or hides the buttons and activates the window. Each other overload calls it first and then
 * fills and shows one extra section. The enemy and item sections reuse pooled row objects: they
 * fill as many rows as needed, clone more when the pool runs out and hide the rest. A button press
 * hides the window and reports the choice to the handler stored by the most recent InitWindow
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MessageBox : MonoBehaviour
{
    public Hotkey ConfirmHotkey;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Message;
    public List<GeneralButtonUI> Buttons;
    /// <summary>
    /// Indexed with the same index as Buttons, so there must be a Hotkey for every button that
    /// receives an option.
    /// </summary>
    public List<Hotkey> Hotkeys;
    public UnityEngine.Localization.LocalizedString ConfirmButtonGameTextKey;
    public GameText.GameTextStruct ConfirmButtonGameText;
    public TextMeshProUGUI ConfirmButtonText;
    public GeneralButtonUI ConfirmButton;
    /// <summary>
    /// Replaced on every InitWindow call; both button callbacks report to whichever handler was
    /// stored last.
    /// </summary>
    IMessageBoxHandler MessageBoxHandler;

    public GameObject EnemyGroup;
    public List<QuestEnemyLineUI> QuestEnemyLineUIs;

    public GameObject CharacterGroup;
    public PortraitUI PortraitUI;
    public PortraitUI TargetPortraitUI;

    public List<ItemUI> ItemUIs;
    public GameObject ItemUIPrefab;
    public Transform ItemGroup;
    public GameObject ItemGroupObject;
    public TextManager TextManager;
    public GameObject ImageObject;
    public Image MessageImage;
    EventManager EventManager;

    /// <summary>
    /// The base call hides ImageObject, so the sprite and image object must be set after it.
    /// </summary>
    public void InitWindow(string title, Sprite image, string description, List<string> options, IMessageBoxHandler messageBoxHandler)
    {
        InitWindow(title, description, options, messageBoxHandler);
        MessageImage.sprite = image;
        ImageObject.SetActive(true);
    }

    public void InitWindow(string title, string description, List<string> options, IMessageBoxHandler messageBoxHandler)
    {
        ImageObject.SetActive(false);

        UtilityClass.FindTextManager(ref TextManager);
        // The localized CONFIRM text is used below for two things: to recognise the confirm option
        // among the options, and as the plain label of the single confirm button.
        string confirmButtonText = TextManager.GetTextByID("CONFIRM");

        // Moving the window to the end of its parent's children makes Unity UI draw it above its
        // siblings.
        transform.SetAsLastSibling();
        this.Title.text = title;
        this.Message.text = description;
        this.MessageBoxHandler = messageBoxHandler;

        EnemyGroup.SetActive(false);
        CharacterGroup.SetActive(false);
        ItemGroupObject.SetActive(false);

        // Counts every option, including options past Buttons.Count, so the hiding loop below
        // starts after the last button that was used.
        int buttonIndex = 0;
        // Any non-null list, even an empty one, hides the single confirm button. An empty list
        // therefore leaves the window with no buttons at all.
        if (options != null)
        {
            ConfirmButton.gameObject.SetActive(false);

            if (options.Count > 0)
            {
                foreach(string option in options)
                {
                    // Options beyond the number of existing buttons are skipped; no new buttons
                    // are created.
                    if (buttonIndex < Buttons.Count)
                    {
                        Buttons[buttonIndex].gameObject.SetActive(true);

                        // Only an option whose text equals the localized CONFIRM text gets the
                        // interact hotkey, and only when no controller is connected. Its label
                        // then becomes the option text followed by the key name in square
                        // brackets.
                        if (option == confirmButtonText && !UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState())
                        {
                            UtilityClass.FindEventManager(ref EventManager);

                            Hotkeys[buttonIndex].enabled = true;
                            Hotkeys[buttonIndex].SetKeyFunction(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_INTERACT);
                            Buttons[buttonIndex].SetButtonText(option + "[" + TextManager.GetKeyCodeString(Hotkeys[buttonIndex].GetCurrentKeycode()) + "]");
                        }
                        else
                        {
                            // Turning off the hotkey here stops a reused button from keeping a
                            // hotkey set up by an earlier dialog.
                            Hotkeys[buttonIndex].enabled = false;
                            Buttons[buttonIndex].SetButtonText(option);
                        }
                    }
                    buttonIndex++;
                }
            }
        }
        else
        {
            // A null options list means a single confirm button. Its label includes the key name
            // only when no controller is connected.
            if (!UtilityClass.GetGlobalSceneManager().ControllerInputManager.GetConnectState())
            {
                UtilityClass.FindEventManager(ref EventManager);

                // The hotkey is set up only the first time, while it has no key yet.
                if (ConfirmHotkey.GetCurrentKeycode() == KeyCode.None)
                {
                    ConfirmHotkey.InitKeycode(EventManager, TextManager, UtilityClass.GetGlobalSceneManager().ControllerInputManager);
                }

                GlobalVariableTable.HotKeyStandardKey standardKey = GlobalVariableTable.GetInstance().GetStandardKey(GlobalVariableTable.Hotkeys.EXPLORATION_HOTKEY_INTERACT);
                // The displayed key is the player's saved binding, stored under "HOTKEY" plus the
                // hotkey name, with the standard key as the fallback.
                KeyCode key = (KeyCode)PlayerPrefs.GetInt("HOTKEY" + standardKey.Hotkey.ToString(), (int)standardKey.StandardKeycode);

                ConfirmButtonText.text = UtilityClass.GetLocalizedStringTextWithVariables(ConfirmButtonGameTextKey, ConfirmButtonGameText, new List<VariableReplacer> { new VariableReplacer("#BUTTON", TextManager.GetKeyCodeString(key)) });
            }
            else
            {
                ConfirmButtonText.text = confirmButtonText;
            }

            ConfirmButton.gameObject.SetActive(true);
        }

        // With 5 buttons and 2 options, buttons 2 to 4 are hidden. When there are at least as many
        // options as buttons, nothing is hidden.
        if (buttonIndex < Buttons.Count)
        {
            for(int i = buttonIndex; i < Buttons.Count; i++)
            {
                Buttons[i].gameObject.SetActive(false);
            }
        }

        this.gameObject.SetActive(true);
    }

    public void InitWindow(string title, string description, List<string> options, IMessageBoxHandler messageBoxHandler, List<BaseNonPlayableCharacter> enemies)
    {
        ImageObject.SetActive(false);

        // The base call hides EnemyGroup; it is shown again once the lines are filled.
        InitWindow(title, description, options, messageBoxHandler);

        // Every ID seen is recorded, so only the first enemy with a given ID produces a line.
        List<string> enemyIDs = new List<string>();
        int enemyLineUIAmount = 0;
        foreach(BaseNonPlayableCharacter baseEnemy in enemies)
        {
            if (!enemyIDs.Contains(baseEnemy.GetID()))
            {
                // The line shows how many enemies share the ID: enemies A, B, A give the lines A×2
                // and B×1.
                int numberOfEnemy = enemies.Where(enemy => enemy.GetID() == baseEnemy.GetID()).ToList().Count;
                // When the pool is used up, element 0 is cloned under the same parent. This needs
                // at least one pooled line. Element 0 was already activated earlier in this loop,
                // so the clone starts active.
                if (enemyLineUIAmount < QuestEnemyLineUIs.Count)
                {
                    QuestEnemyLineUIs[enemyLineUIAmount].SetEnemy(baseEnemy, numberOfEnemy, TextManager);
                    QuestEnemyLineUIs[enemyLineUIAmount].gameObject.SetActive(true);
                }
                else
                {
                    //Create new item
                    QuestEnemyLineUI questItemLineUI = GameObject.Instantiate(QuestEnemyLineUIs[0].gameObject, QuestEnemyLineUIs[0].transform.parent).GetComponent<QuestEnemyLineUI>();
                    questItemLineUI.SetEnemy(baseEnemy, numberOfEnemy, TextManager);

                    QuestEnemyLineUIs.Add(questItemLineUI);
                }

                enemyIDs.Add(baseEnemy.GetID());
                // Counts distinct IDs, which is also the number of lines in use.
                enemyLineUIAmount++;
            }
            else
            {
                enemyIDs.Add(baseEnemy.GetID());
            }
        }

        // Lines left over from a longer previous list are hidden.
        if (enemyLineUIAmount < QuestEnemyLineUIs.Count)
        {
            for (int i = enemyLineUIAmount; i < QuestEnemyLineUIs.Count; i++)
            {
                QuestEnemyLineUIs[i].gameObject.SetActive(false);
            }
        }

        EnemyGroup.gameObject.SetActive(true);

        this.gameObject.SetActive(true);
    }

    public void InitWindow(string title, string description, List<string> options, IMessageBoxHandler messageBoxHandler, BaseCharacter executor, BaseCharacter target)
    {
        ImageObject.SetActive(false);

        InitWindow(title, description, options, messageBoxHandler);

        // The executor goes in the left portrait and the target in TargetPortraitUI. The group
        // becomes visible again after the base call hid it.
        PortraitUI.setBaseCharacter(executor, TextManager);
        TargetPortraitUI.setBaseCharacter(target, TextManager);

        CharacterGroup.gameObject.SetActive(true);

        this.gameObject.SetActive(true);
    }

    public void InitWindow(string title, string description, List<string> options, IMessageBoxHandler messageBoxHandler, List<ItemStack> items)
    {
        ImageObject.SetActive(false);

        InitWindow(title, description, options, messageBoxHandler);

        int itemLineUIAmount = 0;

        //ItemStacks need to be split
        List<ItemStack> itemStacks = new List<ItemStack>();
        // Stackable stacks are shown as they are. A non-stackable stack is split into single
        // items, so a stack of 3 becomes three stacks of amount 1, each with its own ItemUI. An
        // amount of 0 or less adds nothing.
        foreach (ItemStack itemStack in items)
        {
            if (itemStack.BaseItem.IsStackable())
            {
                itemStacks.Add(itemStack);
            }
            else
            {
                for (int i = 0; i < itemStack.Amount; i++)
                {
                    // Each split copy is a new ItemStack ScriptableObject created by type name and
                    // set to amount 1.
                    ItemStack clone = ScriptableObject.CreateInstance("ItemStack") as ItemStack;
                    clone.InitItemStack(itemStack.BaseItem, 1);
                    itemStacks.Add(clone);
                }
            }
        }

        foreach (ItemStack itemStack in itemStacks)
        {
            // Existing ItemUIs are reused in order. Extra ones are instantiated from ItemUIPrefab
            // under ItemGroup and kept in ItemUIs for later calls.
            if (itemLineUIAmount < ItemUIs.Count)
            {
                ItemUIs[itemLineUIAmount].SetItem(itemStack, null, null, TextManager);
                ItemUIs[itemLineUIAmount].gameObject.SetActive(true);
            }
            else
            {
                //Create new item
                ItemUI itemLineUI = GameObject.Instantiate(ItemUIPrefab, ItemGroup).GetComponent<ItemUI>();
                itemLineUI.SetItem(itemStack, null, null, TextManager);

                ItemUIs.Add(itemLineUI);
            }

            itemLineUIAmount++;
        }

        // ItemUIs beyond the number of stacks shown are hidden.
        if (itemLineUIAmount < ItemUIs.Count)
        {
            for (int i = itemLineUIAmount; i < ItemUIs.Count; i++)
            {
                ItemUIs[i].gameObject.SetActive(false);
            }
        }

        ItemGroupObject.SetActive(true);

        this.gameObject.SetActive(true);
    }


    /// <summary>
    /// The window is hidden before the handler runs, so a handler that reopens this same box
    /// through InitWindow leaves it visible. The index is passed on unchanged.
    /// </summary>
    public void OnOptionButton(int index)
    {
        this.gameObject.SetActive(false);
        MessageBoxHandler.HandleOption(index);
    }

    /// <summary>
    /// Here the window is hidden after the handler runs, so if HandleConfirm reopens this same box,
    /// the line after it hides the box again.
    /// </summary>
    public void OnConfirmButton()
    {
        MessageBoxHandler.HandleConfirm();
        this.gameObject.SetActive(false);
    }
}
