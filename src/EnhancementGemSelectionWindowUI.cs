/*
 * Pop-up that lists gem stacks for one enhancement slot. InitWindow receives the stacks, the slot
 * and the owning EnhancementWindowUI, clears any earlier choice, and lets the OptimizedGridlayout
 * page the stacks into pooled EnhancementGemSelectionLineUI rows through GetItemsSize and
 * SetItems. A row selection sets CurrentSelectedLine, CurrentSelectedItemStack and
 * CurrentEnhancementGem together, and the confirm button is enabled only while a stack is chosen.
 * Confirm hands the stack to the enhancement window, puts the gem into the slot and closes the
 * window; Cancel only closes it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EnhancementGemSelectionWindowUI : MonoBehaviour, ControllerInputWindow.IControllerInputWindowHandler, OptimizedGridlayout.IOptimizedGridlayoutHandler
{
    private List<ItemStack> EnhancementGemStacks = new List<ItemStack>();
    [SerializeField] public ControllerInputWindow ControllerInputWindow;
    public OptimizedGridlayout OptimizedGridlayout;
    [SerializeField] public AudioClip CraftSound;
    [SerializeField] public HubManager HubManager;

    public List<EnhancementGemSelectionLineUI> EnhancementGemSelectionLines;
    [SerializeField] public Transform EnhancementLinesGroupTransform;
    [SerializeField] public GameObject EnhancementGemSelectionLineUIPrefab;
    [SerializeField] public EnhancementGemSelectionLineUI CurrentSelectedLine;
    [SerializeField] public ItemStack CurrentSelectedItemStack;
    [SerializeField] public EnhancementGem CurrentEnhancementGem;
    [SerializeField] public Button ConfirmButton;
    [SerializeField] public EnhancementGem.EnhancementTypes EnhancementType;
    private BlacksmithEnhancementSlotUI EnhancementSlotUI;
    private EnhancementWindowUI EnhancementWindowUI;

    [MyBox.ButtonMethod]
    public void Init()
    {
        ControllerInputWindow.SetHandler(this);
        OptimizedGridlayout.SetHandler(this);
        foreach (EnhancementGemSelectionLineUI enhancementGemSelectionLine in EnhancementGemSelectionLines)
        {
            enhancementGemSelectionLine.ControllerInit();
        }
    }
    public void InitWindow(EnhancementWindowUI enhancementWindowUI, List<ItemStack> enhancementGems, BlacksmithEnhancementSlotUI enhancementSlotUI, EnhancementGem.EnhancementTypes enhancementType)
    {
        EnhancementWindowUI = enhancementWindowUI;
        EnhancementType = enhancementType;
        EnhancementSlotUI = enhancementSlotUI;
        EnhancementGemStacks = enhancementGems;
        if (CurrentSelectedLine != null) { CurrentSelectedLine.UnSelect(); CurrentSelectedLine = null; }
        CurrentSelectedItemStack = null;
        CurrentEnhancementGem = null;
        LoadEnhancementGems();
        UpdateUI();
        gameObject.SetActive(true);

    }

    public void LoadEnhancementGems()
    {
        OptimizedGridlayout.Init();
    }

    public void UpdateUI()
    {

        if (CurrentSelectedItemStack != null)
        {
            ConfirmButton.interactable = true;
        }
        else
        {
            ConfirmButton.interactable = false;
        }
    }

    public void OnLineSelected(EnhancementGemSelectionLineUI enhancementGemSelectionLineUI)
    {
        if (CurrentSelectedLine != null)
        {
            CurrentSelectedLine.UnSelect();
        }
        CurrentSelectedItemStack = enhancementGemSelectionLineUI.ItemUI.ItemStack;
        CurrentSelectedLine = enhancementGemSelectionLineUI;
        CurrentEnhancementGem = enhancementGemSelectionLineUI.EnhancementGem;
        CurrentSelectedLine.OnSelect();
        UpdateUI();
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public void Confirm()
    {
        EnhancementWindowUI.OnNewGemAdded(CurrentSelectedItemStack, EnhancementSlotUI);
        HubManager.GlobalSoundManager.PlayEffectSound(CraftSound, false);
        EnhancementSlotUI.SetEnhancementGem(CurrentEnhancementGem);
        EnhancementWindowUI.CheckEnhancementButton();
        gameObject.SetActive(false);
    }

    public void OnContinueInput()
    {
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
    }

    public void OnNorthButton()
    {

    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public int GetItemsSize(OptimizedGridlayout optimizedGridlayout)
    {
        return EnhancementGemStacks.Count;
    }

    public void SetItems(int lowerIndex, OptimizedGridlayout optimizedGridlayout)
    {
        if (CurrentSelectedLine != null && !ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            CurrentSelectedLine.UnSelect();
            CurrentSelectedLine = null;
        }

        for (int i = 0; i < EnhancementGemSelectionLines.Count; i++)
        {
            if (lowerIndex + i < EnhancementGemStacks.Count)
            {
                EnhancementGemSelectionLines[i].gameObject.SetActive(true);
                EnhancementGemSelectionLines[i].SetEnhancementGem(EnhancementGemStacks[lowerIndex + i], HubManager.TextManager, this);
                if (!ControllerInputWindow.ControllerInputManager.GetConnectState() && EnhancementGemStacks[lowerIndex + i] == CurrentSelectedItemStack)
                {
                    CurrentSelectedLine = EnhancementGemSelectionLines[i];
                    CurrentSelectedLine.OnSelect();
                }
            }
            else
            {
                EnhancementGemSelectionLines[i].gameObject.SetActive(false);
            }
        }
    }

    public int GetItemIndexOfSelectedIndex(int index, OptimizedGridlayout optimizedGridlayout)
    {
        if (index < 0)
        {
            return -1;
        }
        return EnhancementGemStacks.IndexOf(EnhancementGemSelectionLines[index].ItemUI.ItemStack);
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
