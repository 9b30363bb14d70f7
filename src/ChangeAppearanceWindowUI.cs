/*
 * Edits a character's appearance on a copy and writes the result back to the real character only
 * on Accept. Init must run before InitWindow, because InitWindow reads the database. InitWindow
 * makes the preview copy, seeds the color pickers and picker indices, and spawns a scaled battle
 * model whose AppearanceManager UpdateCharacter refreshes. Hair, face and beard are chosen by
 * wrapping indices into lists fetched again on every call, and the hair list depends on the
 * preview's gender. UpdateButtons renders "n/total" counters and enables or disables the gender
 * and orientation buttons. Mouse and controller callbacks funnel into the same change methods,
 * while Cancel only hides the window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChangeAppearanceWindowUI : MonoBehaviour, ColorPicker.IColorPickerHandler,
    CustomPortraitsWindow.ICustomPortraitsWindowHandler, ControllerInputWindow.IControllerInputWindowHandler
{
    public List<GameObject> FemaleObjects = new List<GameObject>();

    public List<GameObject> MaleObjects = new List<GameObject>();

    public TMPro.TextMeshProUGUI
        HairCountText;

    public UnityEngine.Localization.LocalizedString ChosenHairGameTextKey;
    public GameText.GameTextStruct ChosenHairGameText;

    /// <summary>
    /// Hair index into GetSelectableHairs() and beard index into AllBeards. In InitWindow the hair
    /// index is -1 when the current hair is not in the selectable list, and the counter then reads
    /// 0/total until it changes.
    /// </summary>
    private int CurrentHairIndex;
    private int CurrentBeardIndex;

    public TMPro.TextMeshProUGUI
        FaceCountText;

    public UnityEngine.Localization.LocalizedString ChosenFaceGameTextKey;
    public GameText.GameTextStruct ChosenFaceGameText;

    public TMPro.TextMeshProUGUI
        BeardCountText;

    public UnityEngine.Localization.LocalizedString ChosenBeardGameTextKey;
    public GameText.GameTextStruct ChosenBeardGameText;

    /// <summary>
    /// Index into GetSelectableFaces(); InitWindow falls back to 0 when the current face is not
    /// found.
    /// </summary>
    private int CurrentFaceIndex;

    public PortraitUI PortraitUI;

    /// <summary>
    /// PreviewCharacter is a copy that is edited live, while OriginalCharacter only receives values
    /// in Accept.
    /// </summary>
    private Character OriginalCharacter;
    private Character PreviewCharacter;

    public ColorPicker HairColorPicker;
    public ColorPicker EyeColorPicker;

    public GameObject BattleCharacterLocation;

    public Button LeftHairButton;
    public Button RightHairButton;

    public Button LeftFaceButton;
    public Button RightFaceButton;

    public Button LeftBeardButton;
    public Button RightBeardButton;

    public Button MaleButton;
    public Button FemaleButton;

    public Button HeteroButton;
    public Button HomoButton;
    public Button BiButton;

    public GameObject BeardPicker;

    public List<Image> SkinColorButtonImage;

    /// <summary>
    /// Notified after Accept has copied the values back and hidden the window.
    /// </summary>
    private IChangeAppearanceWindowHandler Handler;

    public interface IChangeAppearanceWindowHandler
    {
        void OnAcceptChangeAppearance();
    }

    public CustomPortraitsWindow CustomPortraitsWindow;

    private Database Database;
    private TextManager TextManager;
    private AppearanceManager AppearanceManager;

    public ControllerSelectable BeardControllerSelectable;
    public ControllerSelectable HairControllerSelectable;
    public ControllerSelectable FaceControllerSelectable;

    public ControllerInputWindow ControllerInputWindow;

    /// <summary>
    /// Must be called before InitWindow, which uses Database through the index lookups and the
    /// model spawn.
    /// </summary>
    public void Init(Database database, TextManager textManager,
        IChangeAppearanceWindowHandler handler)
    {
        Handler = handler;
        TextManager = textManager;
        Database = database;
        ControllerInputWindow.SetHandler(this);
    }

    /// <summary>
    /// The portrait starts from the original character, and later refreshes use the preview.
    /// Indices are resolved against the preview's lists before UpdateButtons renders the counters.
    /// </summary>
    public void InitWindow(Character character)
    {
        PreviewCharacter = character.GetCharacterCopy();
        OriginalCharacter = character;

        PortraitUI.setCharacter(character);
        HairColorPicker.Init(this, PreviewCharacter.HairColor);
        EyeColorPicker.Init(this, PreviewCharacter.EyeColor);

        LoadSkinColorOptions();

        CurrentFaceIndex = GetSelectableFaces().IndexOf(PreviewCharacter.GetFace());
        if (CurrentFaceIndex < 0)
            CurrentFaceIndex = 0;
        CurrentHairIndex = GetSelectableHairs().IndexOf(PreviewCharacter.Hair);
        CurrentBeardIndex = Database.HairDB.AllBeards.IndexOf(PreviewCharacter.Beard);

        UpdateButtons();

        // Only child 0 is removed. Unity's Destroy takes effect at the end of the frame, so the
        // old model still exists while the new one is created.
        if (BattleCharacterLocation.transform.childCount > 0)
        {
            Destroy(BattleCharacterLocation.transform.GetChild(0).gameObject);
        }

        BeardPicker.SetActive(character.Gender == Character.Genders.MALE);

        GameObject newBattleCharacter =
            UtilityClass.createNewBattleCharacter(PreviewCharacter, BattleCharacterLocation.transform, Database);
        AppearanceManager = newBattleCharacter.GetComponent<AppearanceManager>();

        // Uses the same scale and sorting values as ChangeGender; keep the two blocks in step.
        newBattleCharacter.transform.localScale = Vector3.one * 30f;
        UnityEngine.Rendering.SortingGroup sortingGroup = newBattleCharacter.GetComponent<UnityEngine.Rendering.SortingGroup>();

        sortingGroup.sortingLayerID = SortingLayer.NameToID("BattleCharacterPos02");
        sortingGroup.sortingOrder = 50;

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Button i maps to PossibleSkinColors[i], which OnSkinColorPicked relies on. Buttons beyond
    /// the number of available colors are hidden.
    /// </summary>
    private void LoadSkinColorOptions()
    {
        GlobalVariableTable gvt = GlobalVariableTable.GetInstance();
        for (int i = 0; i < SkinColorButtonImage.Count; i++)
        {
            if (i < gvt.PossibleSkinColors.Count)
            {
                SkinColorButtonImage[i].color = gvt.PossibleSkinColors[i].ColorBase;
                SkinColorButtonImage[i].gameObject.SetActive(true);
            }
            else
            {
                SkinColorButtonImage[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// genderIndex is cast straight to Character.Genders, so its numeric value must match the enum.
    /// Female resets the beard to AllBeards[0]. Hair is replaced only when it is tagged for the
    /// other gender or CUSTOM, and the index is clamped into the new list; for example, index 7
    /// with 5 female hairs becomes 4. For male, the beard is restored from CurrentBeardIndex inside
    /// that same hair condition.
    /// </summary>
    public void ChangeGender(int genderIndex)
    {
        Character.Genders selectedGender = (Character.Genders) genderIndex;

        PreviewCharacter.Gender = selectedGender;

        switch (selectedGender)
        {
            case Character.Genders.FEMALE:
                CurrentBeardIndex = 0;
                PreviewCharacter.Beard = Database.HairDB.AllBeards[CurrentBeardIndex];
                if (PreviewCharacter.Hair.HairGenderState == Hair.HairGenderStates.MALE ||
                    PreviewCharacter.Hair.HairGenderState == Hair.HairGenderStates.CUSTOM)
                {
                    List<Hair> selectableHairs = GetSelectableHairs();
                    if (CurrentHairIndex < 0)
                        CurrentHairIndex = 0;
                    if (CurrentHairIndex >= selectableHairs.Count)
                    {
                        CurrentHairIndex = selectableHairs.Count - 1;
                    }

                    PreviewCharacter.Hair = selectableHairs[CurrentHairIndex];
                }

                break;
            case Character.Genders.MALE:
                if (PreviewCharacter.Hair.HairGenderState == Hair.HairGenderStates.FEMALE ||
                    PreviewCharacter.Hair.HairGenderState == Hair.HairGenderStates.CUSTOM)
                {
                    PreviewCharacter.Beard = Database.HairDB.AllBeards[CurrentBeardIndex];
                    List<Hair> selectableHairs = GetSelectableHairs();
                    if (CurrentHairIndex < 0)
                        CurrentHairIndex = 0;
                    if (CurrentHairIndex >= selectableHairs.Count)
                    {
                        CurrentHairIndex = selectableHairs.Count - 1;
                    }

                    PreviewCharacter.Hair = selectableHairs[CurrentHairIndex];
                }

                break;
        }

        // The model is rebuilt here rather than refreshed with UpdateCharacter, repeating
        // InitWindow's spawn steps for the new gender.
        if (BattleCharacterLocation.transform.childCount > 0)
        {
            Destroy(BattleCharacterLocation.transform.GetChild(0).gameObject);
        }

        BeardPicker.SetActive(PreviewCharacter.Gender == Character.Genders.MALE);

        GameObject newBattleCharacter =
            UtilityClass.createNewBattleCharacter(PreviewCharacter, BattleCharacterLocation.transform, Database);
        AppearanceManager = newBattleCharacter.GetComponent<AppearanceManager>();

        newBattleCharacter.transform.localScale = Vector3.one * 30f;
        UnityEngine.Rendering.SortingGroup sortingGroup = newBattleCharacter.GetComponent<UnityEngine.Rendering.SortingGroup>();

        sortingGroup.sortingLayerID = SortingLayer.NameToID("BattleCharacterPos02");
        sortingGroup.sortingOrder = 50;

        PortraitUI.setCharacter(PreviewCharacter);
        UpdateButtons();
    }

    /// <summary>
    /// Female hairs come from the female non-custom list. Males get BaldHair appended with
    /// List.Add, so for males the last index is bald.
    /// </summary>
    private List<Hair> GetSelectableHairs()
    {
        List<Hair> selectableHairs;
        if (PreviewCharacter.Gender == Character.Genders.FEMALE)
        {
            selectableHairs = Database.HairDB.GetNonCustomHairs(Hair.HairGenderStates.FEMALE);
        }
        else
        {
            selectableHairs = Database.HairDB.GetNonCustomHairs(Hair.HairGenderStates.MALE);
            selectableHairs.Add(Database.HairDB.BaldHair);
        }

        return selectableHairs;
    }

    private List<Face> GetSelectableFaces()
    {
        return Database.CharactersDB.GetNonCustomFaces();
    }

    /// <summary>
    /// Refreshes both the portrait and the spawned model from the preview; it does not touch the
    /// counters.
    /// </summary>
    public void UpdateCharacter()
    {
        PortraitUI.setCharacter(PreviewCharacter);
        AppearanceManager.initAppearance();
    }

    public void OnSkinColorPicked(int index)
    {
        PreviewCharacter.SkinColor = GlobalVariableTable.GetInstance().PossibleSkinColors[index];
        UpdateCharacter();
    }

    /// <summary>
    /// "#INDEX" becomes the 1-based position over the count; for example, hair index 2 with 9 hairs
    /// gives "3/9". Arrow buttons always stay interactable because stepping wraps around. The
    /// button for the current gender, and for the current sexuality, is disabled. The male-only and
    /// female-only objects are toggled only when FemaleButton is assigned.
    /// </summary>
    void UpdateButtons()
    {
        HairCountText.text = UtilityClass.GetLocalizedStringTextWithVariables(ChosenHairGameTextKey, ChosenHairGameText,
            new List<VariableReplacer>()
            {
                new ("#INDEX", (CurrentHairIndex + 1).ToString() + "/" + GetSelectableHairs().Count.ToString()),
            });
        LeftHairButton.interactable = true;
        RightHairButton.interactable = true;

        FaceCountText.text = UtilityClass.GetLocalizedStringTextWithVariables(ChosenFaceGameTextKey, ChosenFaceGameText,
            new List<VariableReplacer>()
            {
                new ("#INDEX", (CurrentFaceIndex + 1).ToString() + "/" + GetSelectableFaces().Count.ToString()),
            });
        LeftFaceButton.interactable = true;
        RightFaceButton.interactable = true;

        BeardCountText.text = UtilityClass.GetLocalizedStringTextWithVariables(ChosenBeardGameTextKey, ChosenBeardGameText,
            new List<VariableReplacer>()
            {
                new ("#INDEX", (CurrentBeardIndex + 1).ToString() + "/" + Database.HairDB.AllBeards.Count.ToString()),
            });
        LeftBeardButton.interactable = true;
        RightBeardButton.interactable = true;

        if (MaleButton != null)
            MaleButton.interactable = PreviewCharacter.Gender == Character.Genders.FEMALE;
        if (FemaleButton != null)
        {
            FemaleButton.interactable = PreviewCharacter.Gender == Character.Genders.MALE;

            foreach (GameObject maleObject in MaleObjects)
                maleObject.SetActive(PreviewCharacter.Gender == Character.Genders.MALE);

            foreach (GameObject femaleObject in FemaleObjects)
                femaleObject.SetActive(PreviewCharacter.Gender == Character.Genders.FEMALE);
        }
        if (HeteroButton != null)
            HeteroButton.interactable = PreviewCharacter.Sexuality !=
                                        Character.Sexualities.HETERO;
        if (HomoButton != null)
            HomoButton.interactable =
                !(PreviewCharacter.Sexuality == Character.Sexualities.HOMO);

        if (BiButton != null)
            BiButton.interactable =
                !(PreviewCharacter.Sexuality == Character.Sexualities.BI);
    }

    public void OnSexualOrientation(int i)
    {
        // The int is cast directly to Character.Sexualities. Only the buttons are refreshed,
        // because orientation does not change the model.
        PreviewCharacter.Sexuality = (Character.Sexualities) i;
        UpdateButtons();
    }

    /// <summary>
    /// direction is -1 or +1 from the arrows and shoulder buttons, and the index wraps at both
    /// ends. With 6 hairs, index 5 plus 1 gives 0, and index 0 minus 1 gives 5.
    /// </summary>
    public void OnHairChange(int direction)
    {
        CurrentHairIndex += direction;

        if (CurrentHairIndex < 0)
        {
            CurrentHairIndex = GetSelectableHairs().Count - 1;
        }
        else if (CurrentHairIndex >= GetSelectableHairs().Count)
        {
            CurrentHairIndex = 0;
        }

        PreviewCharacter.Hair = GetSelectableHairs()[CurrentHairIndex];
        UpdateCharacter();
        UpdateButtons();
    }

    public void OnBeardChange(int direction)
    {
        // Wraps over AllBeards the same way that OnHairChange wraps over hairs.
        CurrentBeardIndex += direction;

        if (CurrentBeardIndex < 0)
        {
            CurrentBeardIndex = Database.HairDB.AllBeards.Count - 1;
        }
        else if (CurrentBeardIndex >= Database.HairDB.AllBeards.Count)
        {
            CurrentBeardIndex = 0;
        }

        PreviewCharacter.Beard = Database.HairDB.AllBeards[CurrentBeardIndex];
        UpdateCharacter();
        UpdateButtons();
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so every drawn index is valid. Hair
    /// and eye colors come from the pickers' button colors, and the pickers are then re-initialised
    /// to show them. Only males get a random beard, and gender and sexuality are left unchanged.
    /// </summary>
    public void RandomizeCharacter()
    {
        List<Hair> hairs = GetSelectableHairs();
        
        CurrentHairIndex = Random.Range(0, hairs.Count);
        CurrentFaceIndex = Random.Range(0, GetSelectableFaces().Count);

        PreviewCharacter.SkinColor = GlobalVariableTable.GetInstance().PossibleSkinColors[
            Random.Range(0, GlobalVariableTable.GetInstance().PossibleSkinColors.Count)];
        PreviewCharacter.Hair =
            hairs[CurrentHairIndex];
        PreviewCharacter.HairColor =
            HairColorPicker.ColorButtons[Random.Range(0, HairColorPicker.ColorButtons.Length)].image
                .color;
        PreviewCharacter.EyeColor =
            EyeColorPicker.ColorButtons[Random.Range(0, EyeColorPicker.ColorButtons.Length)].image
                .color;
        PreviewCharacter.SetFace(GetSelectableFaces()[CurrentFaceIndex]);

        HairColorPicker.Init(this, PreviewCharacter.HairColor);
        EyeColorPicker.Init(this, PreviewCharacter.EyeColor);

        if (PreviewCharacter.Gender == Character.Genders.MALE)
        {
            CurrentBeardIndex = Random.Range(0, Database.HairDB.AllBeards.Count);
            PreviewCharacter.Beard = Database.HairDB.AllBeards[CurrentBeardIndex];
        }

        UpdateCharacter();
        UpdateButtons();
    }

    public void OnFaceChange(int direction)
    {
        CurrentFaceIndex += direction;

        if (CurrentFaceIndex < 0)
        {
            CurrentFaceIndex = GetSelectableFaces().Count - 1;
        }
        else if (CurrentFaceIndex >= GetSelectableFaces().Count)
        {
            CurrentFaceIndex = 0;
        }

        PreviewCharacter.SetFace(GetSelectableFaces()[CurrentFaceIndex]);
        UpdateCharacter();
        UpdateButtons();
    }

    /// <summary>
    /// Decides which picker sent the color by comparing references; a color from any other picker
    /// changes nothing but still refreshes the model.
    /// </summary>
    public void OnHandleColorPicked(Color color, ColorPicker colorPicker)
    {
        if (colorPicker == HairColorPicker)
        {
            PreviewCharacter.HairColor = color;
        }
        else if (colorPicker == EyeColorPicker)
        {
            PreviewCharacter.EyeColor = color;
        }

        UpdateCharacter();
    }

    /// <summary>
    /// The 3D model is hidden while the portrait window is open. It is shown again through
    /// OnWindowDisabled, which calls EnableAppearanceManager.
    /// </summary>
    public void OpenCustomPortraitWindow()
    {
        CustomPortraitsWindow.InitWindow(PreviewCharacter, this);
        AppearanceManager.gameObject.SetActive(false);
    }

    public void EnableAppearanceManager()
    {
        AppearanceManager.gameObject.SetActive(true);
    }

    /// <summary>
    /// Copies only the listed fields back to the original, so any new appearance field must be
    /// added here as well. The window is hidden before the handler is notified.
    /// </summary>
    public void Accept()
    {
        OriginalCharacter.Sexuality = PreviewCharacter.Sexuality;
        OriginalCharacter.Gender = PreviewCharacter.Gender;
        OriginalCharacter.Hair = PreviewCharacter.Hair;
        OriginalCharacter.HairColor = PreviewCharacter.HairColor;
        OriginalCharacter.SetFace(PreviewCharacter.GetFace());
        OriginalCharacter.EyeColor = PreviewCharacter.EyeColor;
        OriginalCharacter.Beard = PreviewCharacter.Beard;
        OriginalCharacter.SkinColor = PreviewCharacter.SkinColor;

        OriginalCharacter.UserPortrait = PreviewCharacter.UserPortrait;
        OriginalCharacter.UserPortraitFilePath = PreviewCharacter.UserPortraitFilePath;

        gameObject.SetActive(false);

        Handler.OnAcceptChangeAppearance();
    }

    /// <summary>
    /// Discards the edits just by hiding the window; the next InitWindow makes a fresh copy from
    /// the original.
    /// </summary>
    public void Cancel()
    {
        gameObject.SetActive(false);
    }

    public void OnCustomPortraitChanged()
    {
        UpdateCharacter();
    }

    public void OnWindowDisabled()
    {
        EnableAppearanceManager();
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

    /// <summary>
    /// The east button behaves like Cancel.
    /// </summary>
    public void OnEastButton()
    {
        Cancel();
    }

    public void OnNorthButton()
    {
    }

    public void OnWestButton()
    {
        // The custom portrait window opens from the controller only when IsRunningOnSteamDeck
        // returns false.
        if (!ControllerInputWindow.ControllerInputManager.IsRunningOnSteamDeck())
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OpenCustomPortraitWindow();
        }
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    /// <summary>
    /// The shoulder buttons step whichever picker row is selected: the left button goes back by one
    /// and the right button goes forward by one. Nothing happens when no picker row is selected.
    /// </summary>
    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.CurrentSelected == FaceControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnFaceChange(-1);
        }
        else if (ControllerInputWindow.CurrentSelected == BeardControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnBeardChange(-1);
        }
        else if (ControllerInputWindow.CurrentSelected == HairControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnHairChange(-1);
        }
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
        if (ControllerInputWindow.CurrentSelected == FaceControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnFaceChange(1);
        }
        else if (ControllerInputWindow.CurrentSelected == BeardControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnBeardChange(1);
        }
        else if (ControllerInputWindow.CurrentSelected == HairControllerSelectable)
        {
            UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
            OnHairChange(1);
        }
    }

    /// <summary>
    /// The start button accepts the edits with a click sound.
    /// </summary>
    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
        UtilityClass.GetGlobalSceneManager().GetGlobalSoundManager().PlayButtonClickedSound();
        Accept();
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
