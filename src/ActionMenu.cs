/*
 * Runs the battle action bar for the acting character. It fills the skill slots, slides the bar in
 * and out with a tween, and routes gamepad input between four controller input windows: main
 * actions, skills, favourite skills and brave actions. Init(EventManager) does the one-time wiring
 * of handlers, neighbours and hotkeys, and Init(BattleCharacter) runs for each turn. When a
 * controller is connected, a coroutine fills a separate set of controller skill buttons, and the
 * face and shoulder buttons switch between windows. Otherwise, mouse-mode slots are laid out in
 * rows of ten, with hotkeyed skills placed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyBox;
using UnityEngine;

using UnityEngine.UI;

/// <summary>
/// Acts as the handler that all four ControllerInputWindows call back into once Init(EventManager)
/// has registered it.
/// </summary>
public class ActionMenu : MonoBehaviour,ControllerInputWindow.IControllerInputWindowHandler
{
    /// <summary>
    /// Whether the bar is meant to be shown. OnStartInput and OnContinueInput read it to decide
    /// whether to slide the bar back in.
    /// </summary>
    public bool Active;

    /// <summary>
    /// The skill button being dragged. OnBeginDrag sets it and OnEndDrag clears it, so it is null
    /// whenever no drag is running.
    /// </summary>
    public SkillUI DraggedSkillUI;

    public List<ActionButtonUI> MainActionButtonUIs;
    /// <summary>
    /// Mouse-mode skill buttons. Each slot that LoadSkills clones also appends its SkillUI here.
    /// </summary>
    public List<SkillUI> SkillActionButtonUIs;
    /// <summary>
    /// Mouse-mode slot containers. Element 0 is the template for cloning, so the list must not be
    /// empty when LoadSkills needs more slots.
    /// </summary>
    public List<BattleSkillSlotUI> SkillSlotUIs;
    public List<ActionMoraleUIButton> ActionMoraleUIButtons;

    
    /// <summary>
    /// Both glow objects are switched on together when a showing tween completes while
    /// NewButtonGlow is set.
    /// </summary>
    public ParticleSystem MoraleNewButtonGlow;
    public GameObject ControllerMoraleNewButtonGlow;
    
    /// <summary>
    /// The last character passed to Init(BattleCharacter). OpenRing reruns Init with it.
    /// </summary>
    private BattleCharacter CurrentCharacter;
    public BattleManagerV2 BattleManager;

    public RectTransform RectTransform;

    public RectTransform SkillButtonsRectTransform;
    
    public Button UpButton;
    public Button DownButton;

    /// <summary>
    /// Set by OnBraveryTutorialCompleted and consumed by the next showing tween, whose completion
    /// turns on the glow and resets this flag.
    /// </summary>
    private bool NewButtonGlow = false;

    public GameObject ControllerMainActionGroup;
    public GameObject ControllerSkillActionGroup;
    public GameObject ControllerBraveActionGroup;
    public GameObject ControllerFavouriteSkillActionGroup;

    /// <summary>
    /// The move entry in the main controller window. OnStartInput moves it to index 0 or 1
    /// depending on whether the character can still move.
    /// </summary>
    public ControllerSelectable MoveSelectable;
    
    /// <summary>
    /// Controller-mode skill buttons, filled in skill order by ControllerLoadSkills. Buttons past
    /// the skill count are hidden.
    /// </summary>
    public List<SkillUI> ControllerSkillActionButtonUIs;
    /// <summary>
    /// Controller-mode favourite buttons, filled only with skills whose ID is in the adventurer's
    /// SkillFavourites.
    /// </summary>
    public List<SkillUI> ControllerFavouriteSkillActionButtonUIs;
    public List<ActionButtonUI> ControllerMainActionButtonUIs;
    public List<ActionMoraleUIButton> ControllerActionMoraleUIButtons;

    public ControllerInputWindow MainActionControllerInputWindow;
    public ControllerInputWindow SkillActionControllerInputWindow;
    public ControllerInputWindow FavouriteSkillActionControllerInputWindow;
    public ControllerInputWindow BraveryActionControllerInputWindow;

    public List<ActionButtonUIControllerSupport> ActionButtonUIControllerSupports;

    public GameObject ControllerPromptHintsGroup;

    public GameObject FavouritesPrompt;
    public GameObject BraveActionPrompt;

    public GameObject ReverseMovementPrompt;
    
    /// <summary>
    /// Makes this object the handler of every controller window, then chains the skill and
    /// favourite selectables into rows, then registers all buttons with the event manager.
    /// </summary>
    public void Init(EventManager eventManager)
    {
        MainActionControllerInputWindow.SetHandler(this);
        SkillActionControllerInputWindow.SetHandler(this);
        BraveryActionControllerInputWindow.SetHandler(this);
        FavouriteSkillActionControllerInputWindow.SetHandler(this);
        foreach (var actionButtonUIControllerSupport in ActionButtonUIControllerSupports)
        {
            actionButtonUIControllerSupport.Init();   
        }

        // Links neighbours pairwise: for each i > 0, element i gets i-1 as its left neighbour and
        // i-1 gets i as its right neighbour. The favourite window is indexed with the skill
        // window's count, so it must hold at least that many selectables.
        for (int i = 0; i < SkillActionControllerInputWindow.ControllerSelectables.Count; i++)
        {
            if (i>0)
            {
                SkillActionControllerInputWindow.ControllerSelectables[i].LeftNeighbor =
                    SkillActionControllerInputWindow.ControllerSelectables[i - 1];
                SkillActionControllerInputWindow.ControllerSelectables[i - 1].RightNeighbor =
                    SkillActionControllerInputWindow.ControllerSelectables[i];
            }

            if (i>0)
            {
                FavouriteSkillActionControllerInputWindow.ControllerSelectables[i].LeftNeighbor =
                    FavouriteSkillActionControllerInputWindow.ControllerSelectables[i - 1];
                FavouriteSkillActionControllerInputWindow.ControllerSelectables[i - 1].RightNeighbor =
                    FavouriteSkillActionControllerInputWindow.ControllerSelectables[i];
            }
        }
        
        
        List<ActionButtonUI> actionUIs = new List<ActionButtonUI>();
        actionUIs.AddRange(MainActionButtonUIs);
        actionUIs.AddRange(SkillActionButtonUIs);
        actionUIs.AddRange(ActionMoraleUIButtons);
        foreach (var actionButtonUI in actionUIs)
        {
            actionButtonUI.AddListener(eventManager);
            // Only buttons whose runtime type is exactly SkillUI skip fixed hotkey setup. Main
            // action buttons and morale buttons get their hotkey and hotkey text here.
            if (actionButtonUI.GetType() != typeof(SkillUI))
            {
                actionButtonUI.SetHotKey();
                actionButtonUI.UpdateHotKeyText(BattleManager.TextManager);
            }
        }
        
        NewButtonGlow = false;
    }

    /// <summary>
    /// With a controller, the bar is hidden and the prompt hints are shown while a target is
    /// picked. The reverse-movement prompt is hidden here and turned on only from OnEastButton.
    /// </summary>
    public void OnSelectionModeStart()
    {
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            SetActionRingActive(false);
            ControllerPromptHintsGroup.SetActive(true);
            ReverseMovementPrompt.SetActive(false);
        }
    }
    
    public void OnSelectionModeCanceled()
    {
        
    }

    /// <summary>
    /// Stops all four windows, whichever is active, and hides the hints.
    /// </summary>
    public void StopControllerInput()
    {
        MainActionControllerInputWindow.StopControllerInput();
        SkillActionControllerInputWindow.StopControllerInput();
        BraveryActionControllerInputWindow.StopControllerInput();
        FavouriteSkillActionControllerInputWindow.StopControllerInput();
        ControllerPromptHintsGroup.SetActive(false);
    }
    
    /// <summary>
    /// Bar height is 72.59 for the base row plus 33 for each extra row; for example, 2 extra rows
    /// give 72.59 + 66 = 138.59. With no acting character, rows is 0. Up is enabled while rows is
    /// at most 2, and Down while rows is above 0.
    /// </summary>
    public void UpdateSize()
    {
        int rows = 0;
        if (BattleManager.GetCurrentActingCharacter() != null)
        {
            rows = BattleManager.GetCurrentActingCharacter().GetBaseCharacter().AdditionalRowsBattle;
        }
        SkillButtonsRectTransform.sizeDelta = new Vector2(SkillButtonsRectTransform.sizeDelta.x,72.59f+33*rows);

        UpButton.interactable = rows <= 2;
        DownButton.interactable = rows > 0;
    }
    
    /// <summary>
    /// Per-turn entry point. Note that LoadSkills reads BattleManager's current acting character,
    /// not this argument, so the two are expected to match.
    /// </summary>
    public void Init(BattleCharacter battleCharacter)
    {
        CurrentCharacter = battleCharacter;
        foreach (var actionMoraleUIButton in ActionMoraleUIButtons)
        {
            actionMoraleUIButton.Init(BattleManager);
        }
        // Every entry must be a MainActionButtonUI, or the cast throws.
        foreach (var actionUI in MainActionButtonUIs)
        {
            ((MainActionButtonUI)actionUI).Init(BattleManager);
        }
        LoadSkills();
        SetActionRingActive(true);
        UpdateSize();

        // With a controller, each turn starts in the main action group. The brave-action prompt,
        // which gates OnShoulderFrontRight, appears only once the bravery tutorial flag is set.
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            ControllerMainActionGroup.SetActive(true);
            ControllerSkillActionGroup.SetActive(false);
            ControllerBraveActionGroup.SetActive(false);
            ControllerFavouriteSkillActionGroup.SetActive(false);
            MainActionControllerInputWindow.StartControllerInput();
            ControllerPromptHintsGroup.SetActive(false);
            BraveActionPrompt.SetActive(BattleManager.GlobalDatabase.BraveryTutorial);
        }
    }

    /// <summary>
    /// Handle to the running controller load, so that a new load can stop the previous one before
    /// it writes to the same buttons.
    /// </summary>
    private Coroutine LoadSkillRoutine;
    
    /// <summary>
    /// Uses one index for all skill buttons and another for favourites, each capped by its list
    /// size. After the 15th, 20th, 25th and later skills it waits one fixed update, which spreads
    /// long lists over several frames. Buttons that were not filled are hidden only after the whole
    /// loop finishes.
    /// </summary>
    private IEnumerator<WaitForFixedUpdate> ControllerLoadSkills(Character character,List<ActiveSkill> activeSkills)
    {
         int count = 0;
         int favouriteCount = 0;
         foreach (var activeSkill in activeSkills )
         {
             if (count<ControllerSkillActionButtonUIs.Count)
             {
                 ControllerSkillActionButtonUIs[count].gameObject.SetActive(true);
                 ControllerSkillActionButtonUIs[count].SetSkill(activeSkill,BattleManager,this);
             }

             // character is null for anyone who is not an adventurer, so those characters never
             // fill favourites.
             if (character!=null && character.SkillFavourites.Contains(activeSkill.ID) && favouriteCount < ControllerFavouriteSkillActionButtonUIs.Count)
             {
                 ControllerFavouriteSkillActionButtonUIs[favouriteCount].gameObject.SetActive(true);
                 ControllerFavouriteSkillActionButtonUIs[favouriteCount].SetSkill(activeSkill,BattleManager,this);
                 favouriteCount++;
             }
             count++;

             if (count>10 && count%5==0)
             {
                 yield return new WaitForFixedUpdate();
             }
         }

         // The prompt shows only when at least one favourite was placed, and OnShoulderFrontLeft
         // requires the prompt to be showing.
         FavouritesPrompt.SetActive(favouriteCount>0);
         // If there were more skills than buttons, count exceeds the list size and this loop does
         // nothing.
         for (int i = count; i < ControllerSkillActionButtonUIs.Count; i++)
         {
             ControllerSkillActionButtonUIs[i].gameObject.SetActive(false);
         }
         for (int i = favouriteCount; i < ControllerFavouriteSkillActionButtonUIs.Count; i++)
         {
             ControllerFavouriteSkillActionButtonUIs[i].gameObject.SetActive(false);
         }
    }

    /// <summary>
    /// Expects a current acting character to exist.
    /// </summary>
    private void LoadSkills()
    {
        List<ActiveSkill> activeSkills = BattleManager.GetCurrentActingCharacter().GetAllActiveEquippedSkillsNoMultiple();

        Character character = null;
        // character stays null unless the base character has type ADVENTURER.
        if (BattleManager.GetCurrentActingCharacter().GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            character = BattleManager.GetCurrentActingCharacter().GetBaseCharacter() as Character;
        }
        
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            if (LoadSkillRoutine!=null)
            {
                StopCoroutine(LoadSkillRoutine);
            }
            LoadSkillRoutine = StartCoroutine(ControllerLoadSkills(character,activeSkills));
        }
        else
        {
            if (BattleManager.GetCurrentActingCharacter().IsCharacterHero())
            {
                Character characterHero = BattleManager.GetCurrentActingCharacter().GetBaseCharacter() as Character;
                characterHero.UpdateSkillHotKeys();
                // The slot count is the largest of three values (the highest hotkey, 20 plus 10
                // per extra row, and the skill count), rounded up to a multiple of ten. For
                // example, a highest hotkey of 23 with 1 extra row (30) and 12 skills gives 30; a
                // highest hotkey of 34 gives 40.
                int maxSkillCount = characterHero.GetHightestHotkey();
                if (maxSkillCount < 20 + 10 * characterHero.AdditionalRowsBattle)
                {
                    maxSkillCount = 20 + 10 * characterHero.AdditionalRowsBattle;
                }
                if (maxSkillCount < activeSkills.Count)
                {
                    maxSkillCount = activeSkills.Count;
                }

                int remainder = maxSkillCount % 10;
                if (remainder > 0)
                {
                    maxSkillCount += 10 - remainder;
                }
                // == DETERMINE NUMBER OF SKILL SLOTS TO SHOW == 
                int slotCount = SkillSlotUIs.Count;
                // Clones slot 0 under the same parent until the slot count reaches maxSkillCount.
                if (maxSkillCount > slotCount)
                {
                    for (int i = 0; i < maxSkillCount - slotCount; i++)
                    {
                        BattleSkillSlotUI battleSkillSlotUI = Instantiate(SkillSlotUIs[0].gameObject, SkillSlotUIs[0].transform.parent).GetComponent<BattleSkillSlotUI>();
                        SkillSlotUIs.Add(battleSkillSlotUI);
                        SkillActionButtonUIs.Add(battleSkillSlotUI.SkillUI);

                    }
                }

                // == FIRST RENDER THOSE WITH HOTKEYS == 
                string[] ids = characterHero.SkillHotkeys;
                // Slot i receives the equipped skill whose ID equals ids[i]. When none matches,
                // FirstOrDefault passes null to the slot, and the Remove call then finds nothing
                // to remove. Slots at or past ids.Length are not touched by this loop.
                for (int i = 0; i < ids.Length; i++)
                {
                    ActiveSkill activeSkill;

                    if (i < maxSkillCount && i < SkillSlotUIs.Count)
                    {
                        activeSkill = activeSkills.FirstOrDefault(skill => skill.ID == ids[i]);

                        SkillSlotUIs[i].SetSkill(activeSkill, BattleManager, this, i);
                        SkillSlotUIs[i].gameObject.SetActive(true);
                        // Removing each placed skill means the next pass places only skills that
                        // have no hotkey slot.
                        activeSkills.Remove(activeSkill);
                    }
                    else if (i < SkillSlotUIs.Count)
                    {
                        SkillSlotUIs[i].gameObject.SetActive(false);
                    }
                }

                // == THEN RENDER IN ORDER THE REST == 
                foreach (var activeSkill in activeSkills)
                {
                    // Treats a slot as free when the slot is shown but its SkillUI object is
                    // inactive. A skill that finds no free slot is not displayed.
                    for (int i = 0; i < SkillSlotUIs.Count; i++)
                    {

                        if (SkillSlotUIs[i].gameObject.activeSelf && !SkillSlotUIs[i].SkillUI.gameObject.activeSelf)
                        {
                            SkillSlotUIs[i].SetSkill(activeSkill, BattleManager, this, i);

                            break;
                        }
                    }
                }
            }
            else
            {
                // Rounds the skill count up to a multiple of ten. For example, 13 skills give 20:
                // slots 0 to 12 get skills, slots 13 to 19 are shown empty, and the rest are
                // hidden. Zero skills give zero, so every slot is hidden.
                int count = activeSkills.Count;
                int remainder = count % 10;
                if (remainder > 0)
                {
                    count += 10 - remainder;
                }
                int i = 0;
                foreach (BattleSkillSlotUI battleSkillSlotUI in SkillSlotUIs)
                {
                    if (i < activeSkills.Count)
                    {
                        SkillSlotUIs[i].SetSkill(activeSkills[i], BattleManager, this, i);

                        SkillSlotUIs[i].gameObject.SetActive(true);
                    }
                    else if (i < count)
                    {

                        SkillSlotUIs[i].SetSkill(null, BattleManager, this, i);
                        SkillSlotUIs[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        SkillSlotUIs[i].gameObject.SetActive(false);
                    }
                    i++;
                }
            }
        }
        
    }

    /// <summary>
    /// Skill buttons are refreshed only while their objects are active. Main action and morale
    /// buttons are always refreshed, so each main action entry must cast to MainActionButtonUI.
    /// </summary>
    public void UpdateUI()
    {
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            foreach (var skillUI in ControllerSkillActionButtonUIs)
            {
                if (skillUI.gameObject.activeSelf)
                {
                    skillUI.UpdateUI();
                }
            }
            foreach (var skillUI in ControllerFavouriteSkillActionButtonUIs)
            {
                if (skillUI.gameObject.activeSelf)
                {
                    skillUI.UpdateUI();
                }
            }
            foreach (var actionUI in ControllerMainActionButtonUIs)
            {
                ((MainActionButtonUI)actionUI).UpdateUI();
            }
            foreach (var actionButtonUI in ControllerActionMoraleUIButtons)
            {
                actionButtonUI.UpdateUI();
            }
        }
        else
        {
            foreach (var skillUI in SkillActionButtonUIs)
            {
                if (skillUI.gameObject.activeSelf)
                {
                    skillUI.UpdateUI();
                }
            }
            foreach (var actionUI in MainActionButtonUIs)
            {
                ((MainActionButtonUI)actionUI).UpdateUI();
            }
            foreach (var actionButtonUI in ActionMoraleUIButtons)
            {
                actionButtonUI.UpdateUI();
            }
        }
        
    }

    /// <summary>
    /// The glow plays at the end of the next tween that shows the bar.
    /// </summary>
    public void OnBraveryTutorialCompleted()
    {
        NewButtonGlow = true;
    }
    /// <summary>
    /// Changes the row count stored on the base character, then resizes the bar and reloads the
    /// skills, so the hero's minimum slot count of 20 + 10 per row takes effect. No bounds are
    /// applied here.
    /// </summary>
    public void ChangeAdditionalRows(int add)
    {
        if (BattleManager.GetCurrentActingCharacter()!=null)
        {
            BattleManager.GetCurrentActingCharacter().GetBaseCharacter().AdditionalRowsBattle += add;
            UpdateSize();
            LoadSkills();
        }
    }

    /// <summary>
    /// Refreshes the buttons before the bar slides in, so the values are current while it becomes
    /// visible.
    /// </summary>
    public void SetActionRingActive(bool active)
    {
        
        Active = active;
    
        if (Active)
        {
            UpdateUI();
        }
        
        // Cancels any running tween on this object, so that a show and a hide started close
        // together do not both drive the position.
        LeanTween.cancel(gameObject);
        

        // When hiding, the bar moves down by its own height plus 20; for example, a height of
        // 138.59 gives a target of -158.59. Because it reads the current sizeDelta, a resize made
        // before hiding changes how far the bar travels.
        float targetY = active  ? 5.1f : -(SkillButtonsRectTransform.sizeDelta.y+20);

        // Animates from the current y position, so a tween that was interrupted continues from
        // wherever the bar stopped.
        var actionMenuTween = LeanTween.value(gameObject, RectTransform.anchoredPosition.y, targetY, 0.2f)
            .setOnUpdate((value) =>
            {
                RectTransform.anchoredPosition = new Vector2(RectTransform.anchoredPosition.x, value);
            });
        if (active)
        {
            if (NewButtonGlow)
            {
                actionMenuTween.setOnComplete(() =>
                {
                    ControllerMoraleNewButtonGlow.SetActive(true);
                    MoraleNewButtonGlow.gameObject.SetActive(true);
                    NewButtonGlow = false;
                });
            }
        }
    }

    /// <summary>
    /// Sets the flag only, without tweening or refreshing the bar.
    /// </summary>
    public void SetActive(bool active)
    {
        Active = active;
    }
    
    /// <summary>
    /// Does nothing until Init(BattleCharacter) has been called at least once.
    /// </summary>
    public void OpenRing()
    {
        if (CurrentCharacter!=null)
        {
            Init(CurrentCharacter);
        }
    }

    /// <summary>
    /// Cancels any target selection in progress, then highlights every visible slot as a drop
    /// target.
    /// </summary>
    public void OnBeginDrag(SkillUI skillUI)
    {
        DraggedSkillUI = skillUI;
        BattleManager.GlobalSoundManager.PlayDragSound();

        if (BattleManager.SelectionMode)
        {
            BattleManager.RightMouseCancel();
        }

        foreach (var battleSkillSlotUI in SkillSlotUIs)
        {
            if (battleSkillSlotUI.gameObject.activeSelf)
            {
                battleSkillSlotUI.SetHightlightImage(true);
            }
        }
    }
    
    /// <summary>
    /// Restores raycasting and interactivity on the dragged button and snaps it back to its
    /// parent's position. The slot highlights are removed even when nothing was being dragged.
    /// </summary>
    public void OnEndDrag()
    {
        if (DraggedSkillUI!=null)
        {
            DraggedSkillUI.CanvasGroup.interactable = true;
            DraggedSkillUI.CanvasGroup.blocksRaycasts = true;
            DraggedSkillUI.Canvas.overrideSorting = false;
            DraggedSkillUI.RectTransform.position = DraggedSkillUI.transform.parent.position;
        }

        foreach (var battleSkillSlotUI in SkillSlotUIs)
        {
            if (battleSkillSlotUI.gameObject.activeSelf)
            {
                battleSkillSlotUI.SetHightlightImage(false);
            }
        }
        DraggedSkillUI = null;
    }
    
    public void CloseRing()
    {
        SetActionRingActive(false);
    }


    /// <summary>
    /// Switches from the main group to the skill group and hands input to the skill window.
    /// </summary>
    public void ControllerStartSkillInput()
    {
        ControllerMainActionGroup.SetActive(false);
        ControllerSkillActionGroup.SetActive(true);
        ControllerBraveActionGroup.SetActive(false);
        ControllerFavouriteSkillActionGroup.SetActive(false);
        SkillActionControllerInputWindow.StartControllerInput();
    }

    /// <summary>
    /// Slides the bar back in only during ALLY_TURN, and only if it is hidden.
    /// </summary>
    public void OnContinueInput()
    {
        BattleManager.BattleManagerControllerSupport.UpdateDelayPrompt();
        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            if (!Active && BattleManager.GetBattleStage()==BattleManagerV2.BattleMenuStages.ALLY_TURN)
            {
                ControllerPromptHintsGroup.SetActive(false);
                SetActionRingActive(true);
            }

        }
        
    }
    /// <summary>
    /// Focuses the controller cursor on the acting character's first map tile.
    /// </summary>
    public void OnStartInput()
    {
        
        BattleManager.BattleManagerControllerSupport.UpdateDelayPrompt();

        if (BattleManager.BattleManagerControllerSupport.ControllerInputManager.GetConnectState())
        {
            if (!Active)
            {
                ControllerPromptHintsGroup.SetActive(false);
                SetActionRingActive(true);
            }
            
            BattleManager.BattleManagerControllerSupport.OnSelectTile(BattleManager.GetCurrentActingCharacter().BattleMapTiles[0]);

            if (MainActionControllerInputWindow.IsActive())
            {
                // When the character cannot move and Move is first, it becomes second, so another
                // action takes the first position. Once the character can move again, Move returns
                // to first. Insert(1) needs at least one other selectable to remain after Move is
                // removed.
                if (!BattleManager.GetCurrentActingCharacter().IsCanMove() && MainActionControllerInputWindow.ControllerSelectables.IndexOf(MoveSelectable) == 0)
                {
                    MainActionControllerInputWindow.ControllerSelectables.Remove(MoveSelectable);
                    MainActionControllerInputWindow.ControllerSelectables.Insert(1,MoveSelectable);
                }else if (BattleManager.GetCurrentActingCharacter().IsCanMove() && MainActionControllerInputWindow.ControllerSelectables.IndexOf(MoveSelectable) > 0)
                {
                    MainActionControllerInputWindow.ControllerSelectables.Remove(MoveSelectable);
                    MainActionControllerInputWindow.ControllerSelectables.Insert(0,MoveSelectable);
                }
            }
        }
    }
    public void OnSouthButton()
    {
        
    }
    /// <summary>
    /// Acts as back. The first active sub-window returns to the main group. From the main window,
    /// the bar is hidden and view mode begins, with the prompt hints shown.
    /// </summary>
    public void OnEastButton()
    {
        if (SkillActionControllerInputWindow.IsActive())
        {
            ControllerSkillActionGroup.SetActive(false);
            ControllerMainActionGroup.SetActive(true);
            SkillActionControllerInputWindow.StopControllerInput();
            return;
        }
        if (BraveryActionControllerInputWindow.IsActive())
        {
            ControllerBraveActionGroup.SetActive(false);
            ControllerMainActionGroup.SetActive(true);
            BraveryActionControllerInputWindow.StopControllerInput();
            return;
        }
        if (FavouriteSkillActionControllerInputWindow.IsActive())
        {
            ControllerFavouriteSkillActionGroup.SetActive(false);
            ControllerMainActionGroup.SetActive(true);
            FavouriteSkillActionControllerInputWindow.StopControllerInput();
            return;
        }
        if (MainActionControllerInputWindow.IsActive())
        {
            SetActionRingActive(false);
            MainActionControllerInputWindow.StopControllerInput();
            BattleManager.BattleManagerControllerSupport.StartViewMode();
            ControllerPromptHintsGroup.SetActive(true);
            // The reverse-movement prompt appears only when the battle manager reports that the
            // movement can be cancelled.
            ReverseMovementPrompt.SetActive(BattleManager.CanCancelMovement());
        }
    }
    public void OnNorthButton()
    {
        BattleManager.ToggleSpeed();
    }
    public void OnWestButton()
    {
        BattleManager.BattleManagerControllerSupport.OnWestButton();
        
    }
    public void OnMoveRight()
    {
    }
    public void OnMoveLeft()
    {
    }
    public void OnMoveUp()
    {
    }
    public void OnMoveDown()
    {
    }

    /// <summary>
    /// Opens favourites only from the main window, and only while the favourites prompt is visible,
    /// which means at least one favourite was loaded.
    /// </summary>
    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (MainActionControllerInputWindow.IsActive() && FavouritesPrompt.activeSelf)
        {
            
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            ControllerMainActionGroup.SetActive(false);
            ControllerFavouriteSkillActionGroup.SetActive(true);
            FavouriteSkillActionControllerInputWindow.StartControllerInput();
        }
    }

    /// <summary>
    /// Opens brave actions only from the main window, and only while BraveActionPrompt is visible,
    /// which Init ties to the bravery tutorial flag.
    /// </summary>
    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (MainActionControllerInputWindow.IsActive() && BraveActionPrompt.activeSelf)
        {
            
            BattleManager.GlobalSoundManager.PlayButtonClickedSound();
            ControllerMainActionGroup.SetActive(false);
            ControllerBraveActionGroup.SetActive(true);
            BraveryActionControllerInputWindow.StartControllerInput();
        }
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }
    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    /// <summary>
    /// Passes the press on to the battle manager's controller support together with the window it
    /// came from.
    /// </summary>
    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
        BattleManager.BattleManagerControllerSupport.OnSelectPress(controllerInputWindow);
    }
}
