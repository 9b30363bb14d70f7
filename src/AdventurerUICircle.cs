/*
 * Draws one adventurer as a portrait circle with a name, a party emblem and a background. When a
 * HubManager is given, it also shows mood, injury, state and level-up icons. SetCharacter stores
 * the character, the managers and the TextManager that the click handler, the tooltip and the
 * equipment loadout use later, so it must run before them. A right click opens the adventurer
 * overview if one was supplied. SpeakLine shows a timed speech bubble through a coroutine, and
 * CustomUpdate keeps that bubble turned so it stays on screen while it is visible.
 */
using System.Collections;
using MyBox;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AdventurerUICircle : TooltipHandler, IPointerClickHandler
{
    [System.Serializable]
    public struct EquipmentLoadoutStruct
    {
        public EquipmentSlotUI ArmorSlot;
        public EquipmentSlotUI WeaponSlot;
        public EquipmentSlotUI AccessoirSlot1;
        public EquipmentSlotUI AccessoirSlot2;

        public void SetCharacter(Character character, TextManager textManager)
        {
            // Each slot receives the character even when it is null, and only afterwards are the
            // items cleared or filled.
            WeaponSlot.SetCharacter(character);
            ArmorSlot.SetCharacter(character);
            AccessoirSlot1.SetCharacter(character);
            AccessoirSlot2.SetCharacter(character);
            if (character == null)
            {
                WeaponSlot.SetNullItem();
                ArmorSlot.SetNullItem();
                AccessoirSlot1.SetNullItem();
                AccessoirSlot2.SetNullItem();

                return;
            }

            WeaponSlot.SetItem(character.EquippedWeapon, textManager);
            ArmorSlot.SetItem(character.EquippedArmor, textManager);
            AccessoirSlot1.SetItem(character.Accessoir1, textManager);
            AccessoirSlot2.SetItem(character.Accessoir2, textManager);
        }

        public void Init(IEquipmentSlotUIHandler equipmentSlotUIHandler, GlobalSoundManager globalSoundManager)
        {
            WeaponSlot.Init(equipmentSlotUIHandler, globalSoundManager);
            ArmorSlot.Init(equipmentSlotUIHandler, globalSoundManager);
            AccessoirSlot1.Init(equipmentSlotUIHandler, globalSoundManager);
            AccessoirSlot2.Init(equipmentSlotUIHandler, globalSoundManager);

            WeaponSlot.Init(equipmentSlotUIHandler, globalSoundManager);
            ArmorSlot.Init(equipmentSlotUIHandler, globalSoundManager);
            AccessoirSlot1.Init(equipmentSlotUIHandler, globalSoundManager);
            AccessoirSlot2.Init(equipmentSlotUIHandler, globalSoundManager);
        }

        public void EnableHighlightImage(BaseItem baseItem)
        {
            WeaponSlot.EnableHighLightImage(baseItem);
            ArmorSlot.EnableHighLightImage(baseItem);
            AccessoirSlot1.EnableHighLightImage(baseItem);
            AccessoirSlot2.EnableHighLightImage(baseItem);

            WeaponSlot.EnableHighLightImage(baseItem);
            ArmorSlot.EnableHighLightImage(baseItem);
            AccessoirSlot1.EnableHighLightImage(baseItem);
            AccessoirSlot2.EnableHighLightImage(baseItem);
        }

        public void DisableHighlightImage()
        {
            WeaponSlot.DisableHighLightImage();
            ArmorSlot.DisableHighLightImage();
            AccessoirSlot1.DisableHighLightImage();
            AccessoirSlot2.DisableHighLightImage();

            WeaponSlot.DisableHighLightImage();
            ArmorSlot.DisableHighLightImage();
            AccessoirSlot1.DisableHighLightImage();
            AccessoirSlot2.DisableHighLightImage();
        }
    }

    public Image Background;
    public PortraitUI PortraitUI;
    public Image PartyEmblem;
    public TextMeshProUGUI NameText;
    public Character Character;
    public LevelObject LevelObject;
    public RectTransform RectTransform;
    public MoodUI MoodUI;
    public InjuryUI InjuryUI;
    private AdventurerOverviewUI AdventurerOverviewUI;
    private HubManager HubManager;
    public CharacterStateIconUI CharacterStateIconUI;
    public Image LevelUpIcon;

    public SpeechBubble SpeechBubble;
    public Canvas Canvas;
    private Coroutine CurrentSpeakingRoutine;
    private TextManager TextManager;

    public bool DontShowTooltip;
    public bool ShowEquipment;

    [ConditionalField("ShowEquipment")] public EquipmentLoadoutStruct EquipmentLoadout;

    public void SetCharacter(Character character, TextManager textManager,
        HubManager hubManager = null, AdventurerOverviewUI adventurerOverviewUI = null)
    {
        Character = character;
        HubManager = hubManager;
        AdventurerOverviewUI = adventurerOverviewUI;
        PortraitUI.setCharacter(character);
        TextManager = textManager;

        // Status icons need a hub. With no HubManager, or for a character who is gone, the state,
        // mood, injury and level-up icons are all hidden.
        if (HubManager != null && !Character.IsCharacterGone())
        {
            CharacterStateIconUI.gameObject.SetActive(true);
            MoodUI.gameObject.SetActive(true);
            InjuryUI.gameObject.SetActive(true);
            InjuryUI.SetCharacter(Character, hubManager.GetHealingRate(character), hubManager.TextManager);
            MoodUI.SetMood(Character, hubManager.TextManager);
            CharacterStateIconUI.SetCharacter(Character);
            if (Character.LevelUpReady)
                LevelUpIcon.gameObject.SetActive(true);
            else
                LevelUpIcon.gameObject.SetActive(false);
        }
        else
        {
            CharacterStateIconUI.gameObject.SetActive(false);
            MoodUI.gameObject.SetActive(false);
            InjuryUI.gameObject.SetActive(false);
            LevelUpIcon.gameObject.SetActive(false);
        }

        // Party members take the emblem, the emblem colour, the background sprite and the
        // background colour from their party. Everyone else gets the global adventurer colour and
        // the vignette background, and the emblem is hidden.
        if (character.Party != null)
        {
            PartyEmblem.gameObject.SetActive(true);
            PartyEmblem.sprite = character.Party.GetEmblem();
            PartyEmblem.color = character.Party.GetEmblemColor();
            Background.sprite = character.Party.GetEmblemBackground();
            Background.color = character.Party.GetBackgroundColor();
        }
        else
        {
            Background.color = GlobalVariableTable.GetInstance().AdventurerColor;
            Background.sprite = GlobalVariableTable.GetInstance().VignetteBackground;
            PartyEmblem.gameObject.SetActive(false);
        }

        NameText.text = character.GetName();

        if (LevelObject != null) LevelObject.SetCharacter(character);
        // Equipment is refreshed only when ShowEquipment is set, so the loadout struct is not
        // touched otherwise.
        if (ShowEquipment) EquipmentLoadout.SetCharacter(character, TextManager);
    }

    public void OpenAdventurerOverview()
    {
        // Does nothing unless the last SetCharacter call was given an overview window.
        if (AdventurerOverviewUI != null) AdventurerOverviewUI.InitWindow(Character);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only right clicks on a circle that holds a character do anything; left clicks are
        // ignored here.
        if (eventData.button == PointerEventData.InputButton.Right && Character != null)
        {
            if (HubManager != null)
            {
                // The hub plays its click sound and is told about the right-click open before the
                // overview opens. The overview still opens when there is no hub.
                HubManager.GlobalSoundManager.PlayButtonClickedSound();
                HubManager.OnAdventurerOverviewOpenedWithRightclick();
            }

            OpenAdventurerOverview();
        }
    }

    public void SpeakLine(string text)
    {
        // Only one line plays at a time: a SpeakLine call made while a line is running is dropped,
        // not queued.
        if (CurrentSpeakingRoutine == null) CurrentSpeakingRoutine = StartCoroutine(StartSpeakingLine(text));
    }

    //To adjust the bubble position to make it images remain inside the screen
    public override void CustomUpdate()
    {
        if (SpeechBubble != null)
            if (SpeechBubble.gameObject.activeSelf)
                AdjustSpeechBubblePosition();
    }

    //To adjust the bubble position to make it images remain inside the screen
    public void AdjustSpeechBubblePosition()
    {
        var bubbleRectTransform = SpeechBubble.gameObject.GetComponent<RectTransform>();
        // The bubble's size in screen pixels is rect size times canvas scale factor times lossy
        // scale. For example, width 200 at factor 1.5 and scale 1 gives 300.
        var sizeX =
            bubbleRectTransform.rect.width * Canvas.scaleFactor * bubbleRectTransform.lossyScale.x;
        var sizeY =
            bubbleRectTransform.rect.height * Canvas.scaleFactor * bubbleRectTransform.lossyScale.y;
        // Every call first resets the bubble to the right-hand offset of 120 with zero rotation,
        // so flips from earlier calls never pile up.
        bubbleRectTransform.anchoredPosition = new Vector2(120, 0);
        SpeechBubble.transform.localEulerAngles =
            SpeechBubble.GetSpeechBubbleTransform().localEulerAngles = Vector3.zero;
        // Example: a 300 pixel wide bubble at x 1700 on a 1920 wide screen reaches 2000, so it is
        // turned 180 degrees about Y and moved to the left side at -120.
        if (sizeX + SpeechBubble.transform.position.x > Screen.width)
        {
            SpeechBubble.transform.localEulerAngles =
                SpeechBubble.GetSpeechBubbleTransform().localEulerAngles =
                    SpeechBubble.transform.localEulerAngles + new Vector3(0, 180);
            bubbleRectTransform.anchoredPosition = new Vector2(-120, 0);
        }

        // A bubble that sticks out above the screen is flipped 180 degrees about X. The turn is
        // added to the current angles, so a bubble already flipped about Y keeps that turn.
        if (sizeY + SpeechBubble.transform.position.y > Screen.height)
            SpeechBubble.transform.localEulerAngles =
                SpeechBubble.GetSpeechBubbleTransform().localEulerAngles =
                    SpeechBubble.transform.localEulerAngles + new Vector3(180, 0);
    }

    public override void OnCustomDisable()
    {
        base.OnCustomDisable();
        if (SpeechBubble != null)
        {
            // Stopping the coroutines and clearing the handle lets the next SpeakLine start a line
            // after the circle is enabled again.
            StopAllCoroutines();
            CurrentSpeakingRoutine = null;
            SpeechBubble.gameObject.SetActive(false);
        }
    }

    public IEnumerator StartSpeakingLine(string text)
    {
        // The bubble is set to zero scale before SpeechBubble.SpeakLine is given the text.
        SpeechBubble.transform.localScale = Vector3.zero;
        // Read time is one second per three words, rounded up, with a two second minimum. For
        // example, 10 words give ceil(3.33) = 4 seconds and 4 words give 2. An empty string still
        // splits into one entry and gets 2.
        var readTime = Mathf.Ceil(text.Split(' ').Length / 3f);
        if (readTime < 2) readTime = 2;
        SpeechBubble.SpeakLine(text);
        yield return new WaitForSeconds(readTime);
        SpeechBubble.gameObject.SetActive(false);
        // Clearing the handle when the line ends is what lets SpeakLine accept the next line.
        CurrentSpeakingRoutine = null;
        yield break;
    }

    public override void ShowTooltip()
    {
        // The tooltip uses the TextManager stored by SetCharacter, so SetCharacter must have been
        // called first. Setting DontShowTooltip turns the tooltip off.
        if (!DontShowTooltip) ToolTip.ShowSimpleTooltip(Character.GetNameWithTitle(TextManager), TextManager, this);
    }

    private void OnValidate()
    {
        // This is an editor check: a missing Background is logged as an error, because
        // SetCharacter always writes the Background's sprite and colour.
        if (Background == null) Debug.LogError("Missing Background Image", this);
    }
}
