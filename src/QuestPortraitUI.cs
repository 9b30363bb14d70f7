/*
 * Shows one character's portrait on the quest map with health, SP and morale bars, floating change
 * numbers, status effect icons, speech bubbles and short flash and particle effects. setCharacter
 * must run first: it stores the managers, seeds the bars and the cached stat values, and registers
 * for UPDATE_UI events, whose handler calls refreshUI. refreshUI compares the character's current
 * stats with the cached values, pops up each difference and then updates the cache. One speech
 * coroutine runs at a time, held in CurrentSpeakingRoutine. A camp dialogue line can be cut short
 * by the interact key or a left click once CanCancelDialogue is set, and every way a camp line
 * ends calls IterateCampDialogue once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class QuestPortraitUI : MonoBehaviour, IListener, IPointerClickHandler
{
    public BarUI HealthBar;
    public BarUI SPBar;
    public BarUI MoraleBar;

    public Character Character;
    public PortraitUI PortraitUI;
    public SpeechBubble SpeechBubble;
    public LevelObject LevelObject;
    public EventManager EventManager;
    public List<QuestmapStatusEffectUI> QuestmapStatusEffectUIs;

    // PopUp Texts
    public TextMeshProUGUI HealthPopup;
    public TextMeshProUGUI SPPopup;
    public TextMeshProUGUI MoralePopup;

    public CampingCharacterUI CampingCharacterUI;

    // Refresh 
    private int CurrentHitpointsValue;
    /// <summary>
    /// These hold the stat values seen at the last active refresh, and refreshUI sizes its popups
    /// from them. setCharacter seeds them, so the refresh it triggers finds no change and shows no
    /// popup.
    /// </summary>
    private int CurrentManaValue;
    private int CurrentMoraleValue;

    QuestMapManager QuestMapManager;
    TextManager TextManager;

    /// <summary>
    /// Non-null while a line is being spoken. It is cleared when the line ends, is cancelled or the
    /// object is disabled.
    /// </summary>
    Coroutine CurrentSpeakingRoutine;

    public GeneralButtonUI GeneralButtonUI;

    public Image FlashingImage;

    // Colors
    public Color HealingColor;
    public Color BuffColor;

    // Particles
    public ParticleSystem HealParticleEffect;
    public ParticleSystem ManaParticleEffect;
    public ParticleSystem BuffParticleEffect;

    public Image NegativeMoraleEffectImage;

    public CanvasGroup GenericIconEffect;
    public Image GenericIconImage;

    public CanvasGroup RelationshipEffect;
    public PortraitUI RelationshipTarget;

    public Button CharacterPageCampButton;

    public void SpeakLine(string text)
    {
        // A new line is dropped, not queued, while another line is still running.
        if (this.CurrentSpeakingRoutine == null)
        {
            this.CurrentSpeakingRoutine = (StartCoroutine(StartSpeakingLine(text)));
        }
    }

    #region PopUp Effects
    public void PlayGenericIconEffect(Sprite sprite)
    {
        GenericIconImage.sprite = sprite;

        // The position is captured so the completion can put the icon back. During the tween the
        // icon rises as it fades: at value 0.5 the alpha is 0.5 and the offset is 27.5 units out
        // of 55.
        Vector3 originalPosition = GenericIconEffect.transform.localPosition;

        LeanTween.value(1f, 0f, 1f).setOnUpdate((value) =>
        {
            GenericIconEffect.alpha = value;
            GenericIconEffect.transform.localPosition = originalPosition + (Vector3.up * 55f * (1 - value));
        }).setOnComplete(() =>
        {
            GenericIconEffect.transform.localPosition = originalPosition;
        });
    }

    public void PlayHealingEffect()
    {
        FlashingImage.color = HealingColor;

        // The punch ease makes the alpha peak and settle back rather than stay at full, so the
        // tint shows only as a brief flash.
        LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
        {
            FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
        }).setEasePunch();

        // Simulate with restart set resets the system and its children, so Play starts a fresh
        // burst even if an earlier one is still running.
        HealParticleEffect.Simulate(0f, true, true);
        HealParticleEffect.Play();
    }

    public void PlayManaRestoreEffect()
    {
        FlashingImage.color = Color.cyan;

        LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
        {
            FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
        }).setEasePunch();

        ManaParticleEffect.Simulate(0f, true, true);
        ManaParticleEffect.Play();
    }

    public void PlayBuffEffect()
    {
        FlashingImage.color = BuffColor;

        LeanTween.value(0f, 1f, 1f).setOnUpdate((value) =>
        {
            FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
        }).setEasePunch();

        BuffParticleEffect.Simulate(0f, true, true);
        BuffParticleEffect.Play();
    }

    public void PlayPositiveMoraleEffect()
    {
        FlashingImage.color = Color.white;

        // Two chained half-second tweens; the second only starts from the first one's completion.
        LeanTween.value(0f, 0.1f, 0.5f).setOnUpdate((value) =>
        {
            FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
        }).setOnComplete(() =>
        {
            LeanTween.value(1f, 0f, 0.5f).setOnUpdate((value) =>
            {
                FlashingImage.color = new Color(FlashingImage.color.r, FlashingImage.color.g, FlashingImage.color.b, value);
            });
        });
    }

    public void PlayNegativeMoraleEffect()
    {
        // Activate Image that only shows, when Morale is low
        NegativeMoraleEffectImage.gameObject.SetActive(true);
        // Alpha starts at 0 so the image fades in from invisible. The completion deactivates it,
        // so it is only visible during the effect.
        NegativeMoraleEffectImage.color = new Color(NegativeMoraleEffectImage.color.r, NegativeMoraleEffectImage.color.g, NegativeMoraleEffectImage.color.b, 0);

        LeanTween.value(0f, 1f, 2f).setOnUpdate((value) =>
        {
            NegativeMoraleEffectImage.color = new Color(NegativeMoraleEffectImage.color.r, NegativeMoraleEffectImage.color.g, NegativeMoraleEffectImage.color.b, value);
        }).setEasePunch().setOnComplete(() =>
        {
            // Deactivate Image again
            NegativeMoraleEffectImage.gameObject.SetActive(false);
        });
    }

    public void PlayRelationshipEffect(Character relatedCharacter)
    {
        // The related character's portrait is set before the popup appears. The popup grows from
        // zero in 0.3s with a bounce, the shrink tween's 1s delay holds it on screen, and it then
        // shrinks in 0.1s and deactivates.
        RelationshipTarget.setCharacter(relatedCharacter);
        RelationshipEffect.gameObject.SetActive(true);
        RelationshipEffect.transform.localScale = Vector3.zero;

        LeanTween.scale(RelationshipEffect.gameObject, Vector3.one, 0.3f).setEaseOutBounce().setOnComplete(() =>
        {
            LeanTween.scale(RelationshipEffect.gameObject, Vector3.zero, 0.1f).setDelay(1f).setOnComplete(() =>
            {
                RelationshipEffect.gameObject.SetActive(false);
            });
        });
    }
    #endregion PopUp Effects

    public IEnumerator StartSpeakingLine(string text)
    {
        this.SpeechBubble.transform.localScale = Vector3.zero;

        // Words are counted by single spaces, so a double space adds an empty entry to the count.
        int wordCount = text.Split(' ').Length;

        // The line shows one second per three words, rounded up, with a minimum of two. For
        // example, 7 words give ceil(2.33) = 3s, while 4 words give 2s and 2 words give 1s, which
        // is raised to 2.
        float duration = Mathf.Ceil(wordCount / 3f);

        if (duration < 2)
        {
            duration = 2;
        }

        this.SpeechBubble.SpeakLine(text);

        yield return new WaitForSeconds(duration);

        this.SpeechBubble.gameObject.SetActive(false);

        // Clearing the routine is what lets the next SpeakLine start.
        this.CurrentSpeakingRoutine = null;
    }

    /// <summary>
    /// Only a present character who is still in the party gets an active camp button. Otherwise the
    /// button stays disabled, as setCharacter's InitialButtonBehaviour left it.
    /// </summary>
    public void SetUpForCamping()
    {
        // Early Return if there is no Character or the Character Left
        if (this.Character == null || this.Character.IsCharacterGone())
        {
            return;
        }

        GeneralButtonUI.enabled = true;
        this.GeneralButtonUI.Button.interactable = true;
        this.CampingCharacterUI.UpdateUI();
    }

    /// <summary>
    /// Unlike InitialButtonBehaviour, this also hides the camp action button.
    /// </summary>
    public void DisableButtonBehaviour()
    {
        CampingCharacterUI.HideCampActionButton();

        this.GeneralButtonUI.Button.interactable = false;
        this.GeneralButtonUI.enabled = false;
    }

    /// <summary>
    /// setCharacter calls this so the button stays inactive until SetUpForCamping runs.
    /// </summary>
    public void InitialButtonBehaviour()
    {
        this.GeneralButtonUI.Button.interactable = false;
        this.GeneralButtonUI.enabled = false;
    }

    #region Camping Dialogues

    public void SpeakCampDialogueLine(string text)
    {
        if (this.CurrentSpeakingRoutine == null)
        {
            this.CurrentSpeakingRoutine = (StartCoroutine(StartCampDialogueLine(text)));
        }
    }


    // So that the Character really does start Speaking at the same Time
    public IEnumerator StartCampDialogueLine(string text)
    {
        CanCancelDialogue = false;
        this.SpeechBubble.transform.localScale = Vector3.zero;

        float duration = UtilityClass.GetReadDurationForText(text);

        if (duration < 2)
        {
            duration = 2;
        }

        this.SpeechBubble.SpeakLine(text);

        // Cancelling stays blocked until the next fixed update. This keeps a key or mouse release
        // in the frame the line starts from ending it at once in Update.
        yield return new WaitForFixedUpdate();

        CanCancelDialogue = true;

        yield return new WaitForSeconds(duration);

        this.SpeechBubble.gameObject.SetActive(false);

        this.CurrentSpeakingRoutine = null;
        CanCancelDialogue = false;

        // Only a natural end reaches this call. Both cancel paths stop the coroutine first and
        // call IterateCampDialogue themselves, so the dialogue advances exactly once per line.
        QuestMapManager.IterateCampDialogue();
    }

    /// <summary>
    /// Stopping coroutines here ends a camp line without advancing the dialogue. Clearing the
    /// routine lets new lines start after the object is re-enabled.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
        this.CurrentSpeakingRoutine = null;
        this.SpeechBubble.gameObject.SetActive(false);
    }

    #endregion Camping Dialoges

    public void setCharacter(Character character, TextManager textManager, QuestMapManager questMapManager, CampingUI campingUI)
    {
        // The managers are stored before refreshUI runs at the end, because LoadStatusEffects
        // passes TextManager to every slot it shows.
        NegativeMoraleEffectImage.gameObject.SetActive(false);

        InitialButtonBehaviour();

        this.QuestMapManager = questMapManager;
        this.TextManager = textManager;
        this.CampingCharacterUI.SetCharacter(character, textManager, campingUI);

        HealthBar.InitValues(character.getCurrentHitpoints(), character.getHitpoints());
        SPBar.InitValues(character.GetCurrentMana(), character.GetMaxMana());
        MoraleBar.InitValues(character.GetCurrentMorale(), character.GetMaxMorale());

        this.Character = character;

        CurrentHitpointsValue = character.getCurrentHitpoints();
        CurrentManaValue = character.GetCurrentMana();
        CurrentMoraleValue = character.GetCurrentMorale();

        this.LevelObject.SetCharacter(character);
        this.PortraitUI.setCharacter(character);

        // Setup Listener
        UtilityClass.FindEventManager(ref EventManager);

        // EventManager is filled through the ref call above before this registration uses it.
        this.EventManager.addListener(this, Event.EventTypes.UPDATE_UI);

        refreshUI();
    }

    /// <summary>
    /// While the object is inactive this returns before the cache is updated. The next active
    /// refresh therefore pops up the total change since the last one.
    /// </summary>
    public void refreshUI() 
    {
        // Abandon early if not active
        if (!gameObject.activeSelf)
            return;

        // Early Return and disable if the Character fled the Battle quest
        if (this.Character != null && this.Character.GetCurrentCharacterState() == Character.CharacterStates.FLED)
        {
            // A FLED character hides the portrait, and later refreshes then stop at the activeSelf
            // check.
            gameObject.SetActive(false);
            return;
        }

        this.PortraitUI.setCharacter(this.Character);

        HealthBar.UpdateBarNewValue(this.Character.getCurrentHitpoints(), this.Character.getHitpoints());
        SPBar.UpdateBarNewValue(this.Character.GetCurrentMana(), this.Character.GetMaxMana());
        MoraleBar.UpdateBarNewValue(this.Character.GetCurrentMorale(), this.Character.GetMaxMorale());

        #region PopUps
        // Check if Health has changed
        if (CurrentHitpointsValue != this.Character.getCurrentHitpoints())
        {
            // Cancelling with the complete callback runs a running popup's completion, which moves
            // it back to its base position before that position is captured again.
            LeanTween.cancel(HealthPopup.gameObject, true);
            Vector3 healthOriginalPosition = HealthPopup.transform.localPosition;

            // Red marks a loss and green a gain, and the text shows the absolute difference: 40 to
            // 25 HP shows a red 15. The tween is attached to the popup object so the cancel above
            // can find it; it fades the popup over 2s while lifting it 10 units.
            Color newColor = Color.red;

            if (CurrentHitpointsValue < this.Character.getCurrentHitpoints())
            {
                newColor = Color.green;
            }

            HealthPopup.color = newColor;
            HealthPopup.alpha = 1;
            HealthPopup.gameObject.SetActive(true);
            HealthPopup.text = Mathf.Abs(CurrentHitpointsValue - this.Character.getCurrentHitpoints()).ToString();

            // Start Animation

            LeanTween.value(HealthPopup.gameObject, 1f, 0f, 2f).setOnUpdate((value) =>
            {
                HealthPopup.alpha = value;
                HealthPopup.transform.localPosition = healthOriginalPosition + Vector3.up * 10 *  (1 - value);
            }).setOnComplete(() =>
            {
                HealthPopup.gameObject.SetActive(false);
                HealthPopup.transform.localPosition = healthOriginalPosition;
            });
        }
        // The cache is updated whether or not the value changed.
        CurrentHitpointsValue = this.Character.getCurrentHitpoints();


        // Check if SP has changed
        if (CurrentManaValue != this.Character.GetCurrentMana())
        {
            LeanTween.cancel(SPPopup.gameObject, true);
            Vector3 spOriginalPosition = SPPopup.transform.localPosition;

            // Yellow marks an SP loss and cyan a gain.
            Color newColor = Color.yellow;

            if (CurrentManaValue < this.Character.GetCurrentMana())
            {
                newColor = Color.cyan;
            }

            SPPopup.color = newColor;
            SPPopup.alpha = 1;
            SPPopup.gameObject.SetActive(true);
            SPPopup.text = Mathf.Abs(CurrentManaValue - this.Character.GetCurrentMana()).ToString();

            // Start Animation

            LeanTween.value(SPPopup.gameObject, 1f, 0f, 2f).setOnUpdate((value) =>
            {
                SPPopup.alpha = value;
                SPPopup.transform.localPosition = spOriginalPosition + Vector3.up * 10 * (1 - value);
            }).setOnComplete(() =>
            {
                SPPopup.gameObject.SetActive(false);
                SPPopup.transform.localPosition = spOriginalPosition;
            });
        }
        CurrentManaValue = this.Character.GetCurrentMana();


        // Check if Morale has changed
        if (CurrentMoraleValue != this.Character.GetCurrentMorale())
        {
            LeanTween.cancel(MoralePopup.gameObject, true);
            Vector3 moraleOriginalPosition = MoralePopup.transform.localPosition;

            // A morale loss shows black text with a white outline and a gain shows the inverse.
            // Alpha is restored to 1 in the completion, not before the tween starts.
            Color newColor = Color.black;
            Color outlineColor = Color.white;

            if (CurrentMoraleValue < this.Character.GetCurrentMorale())
            {
                newColor = Color.white;
                outlineColor = Color.black;
            }

            MoralePopup.color = newColor;
            MoralePopup.outlineColor = outlineColor;
            MoralePopup.gameObject.SetActive(true);
            MoralePopup.text = Mathf.Abs(CurrentMoraleValue - this.Character.GetCurrentMorale()).ToString();

            // Start Animation

            LeanTween.value(MoralePopup.gameObject, 1f, 0f, 2f).setOnUpdate((value) =>
            {
                MoralePopup.alpha = value;
                MoralePopup.transform.localPosition = moraleOriginalPosition + Vector3.up * 10 * (1 - value);
            }).setOnComplete(() =>
            {
                MoralePopup.gameObject.SetActive(false);
                MoralePopup.transform.localPosition = moraleOriginalPosition;
                MoralePopup.alpha = 1;
            });
        }
        CurrentMoraleValue = this.Character.GetCurrentMorale();
        #endregion PopUps

        // Status effects are reloaded last, on every active refresh.
        LoadStatusEffects();
    }

    private void Update()
    {
        #region Check for closing Dialogue
        // CanCancelDialogue is only set true inside StartCampDialogueLine, so plain SpeakLine
        // lines are not cut short here.
        if (this.CurrentSpeakingRoutine != null && CanCancelDialogue)
        {
            if (Input.GetKeyUp(this.QuestMapManager.GetInteractKey()) || Input.GetMouseButtonUp(0))
            {
                // Stopping the coroutine here keeps it from reaching its own IterateCampDialogue
                // call.
                StopAllCoroutines();

                this.SpeechBubble.gameObject.SetActive(false);

                this.CurrentSpeakingRoutine = null;
                CanCancelDialogue = false;

                QuestMapManager.IterateCampDialogue();
            }
        }   
        #endregion Check for closing Dialogue
    }

    /// <summary>
    /// True only from the first fixed update of a camp line until that line ends or is cancelled.
    /// </summary>
    private bool CanCancelDialogue;

    /// <summary>
    /// Gives other code the same cancel path that Update uses.
    /// </summary>
    public void CancelDialogueController()
    {
        if (this.CurrentSpeakingRoutine != null && CanCancelDialogue)
        {
            StopAllCoroutines();

            this.SpeechBubble.gameObject.SetActive(false);

            this.CurrentSpeakingRoutine = null;
            CanCancelDialogue = false;

            QuestMapManager.IterateCampDialogue();
        }
    }

    #region StatusEffects

    public void LoadStatusEffects()
    {
        // Effects fill the slots in order, effects beyond the slot count are skipped, and unused
        // slots are hidden. With 5 slots, 3 effects show slots 0 to 2 and hide slots 3 and 4; 7
        // effects fill all 5 slots and the last two effects are not shown.
        int iterator = 0;

        foreach (QuestMapStatusEffect questMapStatusEffect in this.Character.GetQuestMapStatusEffects())
        {
            if (iterator < QuestmapStatusEffectUIs.Count)
            {
                QuestmapStatusEffectUIs[iterator].SetQuestMapStatusEffect(this.Character, questMapStatusEffect, this.TextManager);
                QuestmapStatusEffectUIs[iterator].gameObject.SetActive(true);

                iterator++;
            }
        }

        if (iterator < QuestmapStatusEffectUIs.Count)
        {
            for (int i = iterator; i < QuestmapStatusEffectUIs.Count; i++)
            {
                QuestmapStatusEffectUIs[i].gameObject.SetActive(false);
            }
        }
    }
    #endregion StatusEffects

    #region Listener

    public void handleEvent(System.Collections.Generic.List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        // Only UPDATE_UI is handled, and only once a character is set, because refreshUI
        // dereferences it.
        if (eventType == Event.EventTypes.UPDATE_UI)
        {
            if (this.Character != null)
                refreshUI();
        }

    }
    #endregion Listener

    #region Pointer
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // The overview opens when the quest map is unlocked, when the world event popup is
            // showing, or when the character page camp button is visible and interactable. It
            // never opens for a missing character or one gone from the quest.
            if (!QuestMapManager.IsLocked() || this.QuestMapManager.WorldEventManager.Popup.gameObject.activeSelf || (this.CharacterPageCampButton.gameObject.activeInHierarchy && this.CharacterPageCampButton.interactable))
            {
                if (Character != null && !Character.IsCharacterGoneFromQuest())
                {
                    QuestMapManager.AdventurerOverviewUIQuestMap.InitWindow(this.Character);
                }
            }
        }
    }
    #endregion
}
