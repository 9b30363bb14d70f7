/*
 * Shows one party member as a line in the class-teaching menu: portrait, current class, a status
 * or retrain hint, and a preview figure dressed in a class outfit. SetCharacter fills the line and
 * sets Selectable from whether the character is in the NORMAL state. UpdateUI then refreshes the
 * background colour and rebuilds the preview. Selecting a line by left click or controller focus
 * reports it to TeachClassGroupUI, and class buttons call PreviewCharacterClass to swap the outfit
 * shown. Init must run first, because most methods reach the hub manager through the stored group.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Localization;
using UnityEngine.InputSystem;

public class ClassTrainingLineUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler,
    ControllerSelectable.IControllerSelectableHandler {

    public ControllerSelectable ControllerSelectable;
    public GameObject ControllerHighlightImage;

    public LevelObject LevelObject;
    public PartyBackgroundUI PartyBackgroundUI;
    public TeachClassGroupUI TeachClassGroupUI;

    /// <summary>
    /// Selected marks the line the group has chosen, and Interactable comes from the caller of
    /// SetCharacter. Pointer and controller handlers also require Selectable before acting.
    /// </summary>
    private bool Selected = false;
    private bool Interactable = false;

    /// <summary>
    /// This is the class to preview. When it is null, the preview shows the character's own class
    /// and equipped weapon.
    /// </summary>
    public CharacterClass CharacterClass;
    public Character Character;
    public Image BackGround;
    public GameObject PreviewLocation;
    public GameObject PreviewClassObject;
    public GameObject PreviewGoal;

    public TextMeshProUGUI PreviewClassText;
    public TextMeshProUGUI InfoText;

    public GameText CharacterIsBusyText;
    public LocalizedString HigherClassAvailableGameTextKey;
    public LocalizedString TargetClassAvailableGameTextKey;
    public LocalizedString InTrainingTextKey;
    [HideInInspector] public GameText.GameTextStruct HigherClassAvailableGameText;
    [HideInInspector] public GameText.GameTextStruct TargetClassAvailableGameText;
    [HideInInspector] public GameText.GameTextStruct InTrainingText;

    public Image HighlightImage;
    public AudioClipScript AudioClipScript;
    public TextMeshProUGUI CurrentClassText;
    public TextMeshProUGUI HigherClassAvailableText;
    public PortraitUI PortraitUI;

    //Standard weapons
    public BaseWeapon StandardGreatsword;
    public BaseWeapon StandardSwordShield;
    public BaseWeapon StandardBow;
    public BaseWeapon StandardStaff;
    public BaseWeapon StandardDaggers;

    /// <summary>
    /// This is true only when the character was in the NORMAL state at the last SetCharacter. It is
    /// not recomputed when the state changes later.
    /// </summary>
    private bool Selectable = false;

    public void Init(TeachClassGroupUI teachClassGroupUI) {
        TeachClassGroupUI = teachClassGroupUI;
        ControllerSelectable.Init(this);
    }

    public void SetCharacter(Character character, CharacterClass characterClass, bool interactable) {
        if(LevelObject != null) {
            LevelObject.SetCharacter(character);
        }
        PortraitUI.setCharacter(character);
        PartyBackgroundUI.SetCharacter(character);
        CharacterClass = characterClass;
        // A class already in training overrides the passed class, so the preview shows the class
        // being trained toward.
        if(character.CurrentClassTraining != null) {
            CharacterClass = character.CurrentClassTraining.CharacterClass;
        }
        HighlightImage.gameObject.SetActive(false);
        Character = character;
        CurrentClassText.text = character.CharacterClass.GetClassName(TeachClassGroupUI.HubManager.TextManager);
        Interactable = interactable;
        // Selectable is computed only after Character is assigned, because CanChangeClass reads
        // it.
        Selectable = CanChangeClass();
        HigherClassAvailableText.gameObject.SetActive(false);
        if (Selectable) {
            InfoText.gameObject.SetActive(false);
            // The hint appears only if the character has a retrainable class. Its text is the
            // target-class message when a TargetClass is set, and the higher-class message
            // otherwise.
            HigherClassAvailableText.gameObject.SetActive(character.HasRetrainableClass());
            if (character.TargetClass != null) {
                HigherClassAvailableText.text = UtilityClass.GetLocalizedStringTextWithVariables(TargetClassAvailableGameTextKey, TargetClassAvailableGameText);
            }
            else {
                HigherClassAvailableText.text = UtilityClass.GetLocalizedStringTextWithVariables(HigherClassAvailableGameTextKey, HigherClassAvailableGameText);
            }            
        } else {
            // A busy character shows InfoText instead of the hint, and SetText picks which
            // message.
            InfoText.gameObject.SetActive(true);
            SetText();
        }
        UpdateUI();
    }

    public bool IsInteractable() {
        return Interactable;
    }

    public bool CanChangeClass() {
        // Only the NORMAL state allows a class change. Retraining or any other state blocks it.
        if (Character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL) {
            return true;
        }
        return false;
    }

    /*
     * Tell the menu that this line was selected. Update UI to display that it is selected.
     */
    public void OnSelect() {
        Selected = true;
        // The hover highlight is hidden because the selected background colour now marks the line.
        HighlightImage.gameObject.SetActive(false);
        TeachClassGroupUI.OnCharacterSelected(this);
        UpdateSelectedLine();
    }

    public void UnSelect() {
        Selected = false;
        UpdateSelectedLine();
    }

    public void UpdateUI() {
        PortraitUI.setCharacter(Character);
        UpdateSelectedLine();
        UpdateClassPreview();

        if (LevelObject != null) {
            LevelObject.SetCharacter(Character);
        }
    }

    public void UpdateSelectedLine() {
        if (Character != null) {
            // Background priority: the selected colour first, then the unselectable colour for a
            // character who cannot change class, otherwise the normal colour. Nothing changes when
            // no character is set.
            GlobalVariableTable globalVariableTable = GlobalVariableTable.GetInstance();
            if (Selected) {
                BackGround.color = globalVariableTable.GenericLineSelectedColor;
            }
            else {
                if (!CanChangeClass()) {
                    BackGround.color = globalVariableTable.GenericLineUnSelectableColor;
                }
                else {
                    BackGround.color = globalVariableTable.GenericLineUnselectedColor;
                }
            }
        }
    }

    public void PreviewCharacterClass(CharacterClass characterClass) {
        CharacterClass = characterClass;
        UpdateClassPreview();
    }

    /// <summary>
    /// Maps the class's weapon type to a preview weapon. Any type not listed here falls through to
    /// StandardSwordShield.
    /// </summary>
    public BaseWeapon GetStandardWeaponForClass(CharacterClass characterClass) {
        switch (characterClass.WeaponType) {
            case BaseWeapon.WeaponTypes.BOW:
                return StandardBow;
            case BaseWeapon.WeaponTypes.DAGGERS:
                return StandardDaggers;
            case BaseWeapon.WeaponTypes.GREATSWORD:
                return StandardGreatsword;
            case BaseWeapon.WeaponTypes.STAFF:
                return StandardStaff;
            default:
                return StandardSwordShield;
        }
    }

    public void UpdateClassPreview() {
        // The old preview figure is destroyed before a new one is built, so only one stays under
        // PreviewLocation.
        if (PreviewClassObject != null) {
            Destroy(PreviewClassObject);
            PreviewClassObject = null;
        }
        BaseWeapon weapon;
        if (CharacterClass != null) {
            // With a class to preview, that class's outfit for the character's gender is built,
            // its standard weapon is used, and PreviewGoal and its label are shown.
            PreviewClassObject = Instantiate(CharacterClass.GetOutfit(Character.Gender, TeachClassGroupUI.HubManager.Database), PreviewLocation.transform);
            PreviewGoal.SetActive(true);
            PreviewClassText.text = CharacterClass.GetClassName(TeachClassGroupUI.HubManager.TextManager);
            weapon = GetStandardWeaponForClass(CharacterClass);
        }
        else {
            PreviewGoal.SetActive(false);
            // Without one, the character's own class outfit and equipped weapon are shown and
            // PreviewGoal is hidden.
            PreviewClassObject = Instantiate(Character.CharacterClass.GetOutfit(Character.Gender, TeachClassGroupUI.HubManager.Database), PreviewLocation.transform);
            weapon = Character.EquippedWeapon;
        }
        // The outfit prefab must carry AppearanceManager, SortingGroup and BattleCharacter,
        // because they are used without checks. The instance is scaled by 12, bound to this
        // character, put on the BattleCharacterPos02 layer, drawn only inside a sprite mask, and
        // has BattleCharacter disabled.
        PreviewClassObject.transform.localScale = Vector3.one * 12f;
        AppearanceManager appearanceManager = PreviewClassObject.GetComponent<AppearanceManager>();
        SortingGroup sortingGroup = PreviewClassObject.GetComponent<SortingGroup>();
        appearanceManager.Character = Character;
        appearanceManager.initAppearance();
        sortingGroup.sortingLayerID = SortingLayer.NameToID("BattleCharacterPos02");
        appearanceManager.ChangeMaskInteraction(SpriteMaskInteraction.VisibleInsideMask);
        appearanceManager.ChangeWeapon(weapon);
        PreviewClassObject.GetComponent<BattleCharacter>().enabled = false;
    }

    public void OnPointerEnter(PointerEventData eventData) {
        // Hover highlighting needs the line to be unselected, interactable and selectable. Exit
        // hides it without the Selectable test.
        if (!Selected && Interactable && Selectable) {
            HighlightImage.gameObject.SetActive(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData) {
        if (!Selected && Interactable) {
            HighlightImage.gameObject.SetActive(false);
        }
    }

    public void OnPointerClick(PointerEventData eventData) {
        // A left click selects only an unselected, usable line. A right click opens the character
        // window in every state.
        if (eventData.button == PointerEventData.InputButton.Left && Interactable && !Selected && Selectable) {
            AudioClipScript.PlaySound();
            OnSelect();
        }
        else if (eventData.button == PointerEventData.InputButton.Right){
            AudioClipScript.PlayClickSound();
            OpenCharacterWindow();
        }
    }

    public void SetText() {
        InfoText.gameObject.SetActive(true);
        // In the NORMAL state the InfoText text is left unchanged. RETRAINING shows the training
        // text, and any other state shows the busy text in the current language.
        if(Character.GetCurrentCharacterState() != Character.CharacterStates.NORMAL) {
            if(Character.GetCurrentCharacterState() == Character.CharacterStates.RETRAINING) {
                InfoText.text = UtilityClass.GetLocalizedStringTextWithVariables(InTrainingTextKey, InTrainingText);
            }
            else {
                InfoText.text = CharacterIsBusyText.GetText(TeachClassGroupUI.HubManager.TextManager.CurrentLanguage, null);
            }
        }
    }

    public void OpenCharacterWindow() {
        TeachClassGroupUI.HubManager.AdventurerOverviewUI.InitWindow(Character);
    }

    public void OnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightImage.SetActive(true);
        // Controller focus highlights the line and, when it is usable, selects it right away, so
        // moving onto a line chooses that character.
        if (Interactable && Selectable) {
            OnSelect();
        }
    }

    public void OnPress(ControllerSelectable controllerSelectable) {
        // A press confirms the character for teaching, but only while the group's teach button is
        // interactable.
        if (Interactable && Selectable && TeachClassGroupUI.SelectToTeachButton.interactable) {
            TeachClassGroupUI.HubManager.GlobalSoundManager.PlayButtonClickedSound();
            TeachClassGroupUI.OnSelectCharacterToTeach(Character);
        }        
    }

    public void OnControllerStateChanged(bool connected) {
        ControllerHighlightImage.SetActive(false);
    }

    public void UnSelect(ControllerSelectable controllerSelectable) {
        ControllerHighlightImage.SetActive(false);
    }

    public bool CanBeSelected() {
        return true;
    }

    public void OnMoveUp(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveDown(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveRight(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnMoveLeft(InputAction.CallbackContext context, ControllerSelectable controllerSelectable) { }

    public void OnButtonNorth() { }

    public void OnButtonWest() { }

    public bool HasTooltip() {
        return true;
    }

    public void ShowTooltipController() {
        // The controller tooltip action opens the full character window rather than a tooltip.
        OpenCharacterWindow();
    }

}
