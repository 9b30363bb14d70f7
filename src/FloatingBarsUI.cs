/*
 * Drives the floating panel above one battle character, with health, barrier, mana and morale
 * bars, their number labels, a damage or heal preview, hit-chance lines and a counter readout.
 * setCharacter must be called first: it binds the character, reads target values and snaps the
 * bars through ResetBars. Later changes go through updateUI, which reads new targets and starts
 * UpdateBarRoutine on the battle manager so a trailing bar catches up to the new value over
 * AnimationTime. With autohide on, Update fades the CanvasGroup in or out from ShowBarTimer, which
 * the other methods extend through AddShowBarCounter. The selection handlers show previews and
 * keep the panel visible until OnUnSelectCharacter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class FloatingBarsUI : MonoBehaviour
{

    public CanvasGroup CanvasGroup;
    public BattleCharacter Character;
    public Image HealthBar;
    public Image HealthDamageBar;

    public Image BarrierBar;
    public Image BarrierDamageBar;

    public Image ManaBar;
    public Image ManaDamageBar;
    public GameObject ManaBarObject;

    public Image MoraleBar;

    public Image DamagePreviewBarMax;
    public Image DamagePreviewBarMin;

    public Image RestoreHealthPreviewBarMax;
    public Image RestoreHealthPreviewBarMin;
    public Image MoraleDamageBar;
    public GameObject MoraleBarObject;
    [SerializeField]
    protected Canvas Canvas;

    public RectTransform HitChancesObject;
    public List<HitLineChanceUI> HitLineChanceUIs;
    public HitLineChanceUI ChainHitLineChanceUI;
    public StatusHorizontalGroupUI StatusHorizontalGroupUI;

    public TextMeshProUGUI HealthText;
    public TextMeshProUGUI BarrierText;
    public TextMeshProUGUI ManaText;
    public TextMeshProUGUI MoraleText;
    public ForceLayoutRefresh ForceLayoutRefresh;
    public MoraleUIWidget MoraleUIWidget;
    public RectTransform TextGroup;
    public GameObject CounterObject;
    public TextMeshProUGUI CounterText;
    /// <summary>
    /// Barrier value last shown. Barrier text holds parentheses or is empty, so unlike health, mana
    /// and morale it cannot be parsed back from its label and is kept here as the start of the
    /// barrier animation.
    /// </summary>
    int CurrentBarrierValue;
    /// <summary>
    /// Pending change stored by OnRelationshipChange; the next updateUI shows it once and clears
    /// it.
    /// </summary>
    RelationShipChange RelationShipChange;
    public RelationshipChangeEffectUI RelationshipChangeEffectUI;

    /// <summary>
    /// Seconds the panel should still stay visible under autohide; Update lowers it each frame and
    /// AddShowBarCounter raises it.
    /// </summary>
    float ShowBarTimer = 0f;
    /// <summary>
    /// True once a fade toward alpha 0 has started, so Update starts each fade once instead of
    /// every frame.
    /// </summary>
    bool Hidden;

    /// <summary>
    /// The running UpdateBarRoutine, started on the battle manager rather than on this object; null
    /// when none is running.
    /// </summary>
    Coroutine Coroutine;

    private float AnimationTime = 1f;
    /// <summary>
    /// Keep-visible routine from ShowBarIndefinitely; the null check there keeps at most one
    /// running.
    /// </summary>
    Coroutine CounterCoroutine;
    /// <summary>
    /// With autohide on, holding Tab keeps the timer at 0.5 s or more, and the panel fades when the
    /// timer crosses zero in either direction; with autohide off, a hidden panel fades back in
    /// once.
    /// </summary>
    void Update()
    {
        if (Character != null)
        {
            if (Character.BattleManager.GlobalDatabase.AutohideBars)
            {
                ShowBarTimer -= Time.deltaTime;
                if (Input.GetKey(KeyCode.Tab))
                {
                    AddShowBarCounter(0.5f);
                }

                if (ShowBarTimer <= 0 && !Hidden)
                {
                    HideBar();
                }
                else if (ShowBarTimer > 0 && Hidden)
                {
                    EnableBar();
                }
            }
            else if (Hidden)
            {
                EnableBar();
            }
        }
    }

    /// <summary>
    /// Only raises the timer, never shortens it: with 1.0 s left, a call with 0.5 leaves 1.0.
    /// </summary>
    public void AddShowBarCounter(float duration)
    {
        if(ShowBarTimer < duration)
            ShowBarTimer = duration;
    }

    void EnableBar()
    {
        Hidden = false;
        // The running fade is cancelled first so a fade-out and a fade-in never fight over alpha;
        // starting from the current alpha lets an interrupted fade carry on without a jump.
        LeanTween.cancel(CanvasGroup.gameObject);
        LeanTween.value(CanvasGroup.gameObject, CanvasGroup.alpha, 1f, 0.2f)
            .setOnUpdate((float value) =>
        {
            CanvasGroup.alpha = value;
        });
    }
    public void UpdateCounterText()
    {
        CounterText.text = Character.GetCounterAmount().ToString();
    }
    void HideBar()
    {
        Hidden = true;
        LeanTween.cancel(CanvasGroup.gameObject);
        LeanTween.value(CanvasGroup.gameObject, CanvasGroup.alpha, 0f, 0.2f)
            .setOnUpdate((float value) =>
            {
                CanvasGroup.alpha = value;
            });
    }
    int TargetHealth;
    int TargetMana;
    int TargetBarrier;
    int TargetMorale;

    /// <summary>
    /// Mana and morale targets are read only for heroes; for other characters they keep their
    /// earlier values.
    /// </summary>
    void SetTargetValues()
    {
        TargetHealth = Character.GetBattleCharacterForUI().GetCurrentHitPoints() ;
        TargetBarrier = Character.CurrentShield;
        if (Character.IsCharacterHero())
        {
            TargetMana = Character.GetCurrentMana();
            TargetMorale = Character.GetCurrentMorale();
        }
    }

    /// <summary>
    /// A positive damageMax shows a pulsing damage segment over the health bar, a negative one
    /// shows heal segments, and zero only stops an earlier pulse. Example: 60 of 100 HP, damage 10
    /// to 25: sizeProgress 0.6 shifts both bars left by 0.4 of their width, the min bar fills 0.1,
    /// the max bar fills 0.25 - 0.1 = 0.15 and is shifted a further 0.1 of the width so it sits
    /// beside the min segment.
    /// </summary>
    public void PreviewDamage(int damageMin, int damageMax)
    {
        LeanTween.cancel(DamagePreviewBarMin.gameObject);
        if (damageMax > 0)
        {
            float sizeProgress = (float)Character.GetBattleCharacterForUI().GetCurrentHitPoints() / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
            if (sizeProgress > 1)
            {
                sizeProgress = 1;
            }
            else if (sizeProgress < 0)
            {
                sizeProgress = 0;
            }
            float previewBar1ShiftValue = (1 - sizeProgress) * DamagePreviewBarMin.rectTransform.sizeDelta.x;
            DamagePreviewBarMin.fillAmount = (float)damageMin / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
            DamagePreviewBarMin.rectTransform.anchoredPosition = new Vector2(-previewBar1ShiftValue, 0);
            if (DamagePreviewBarMin.fillAmount > 1)
            {
                DamagePreviewBarMin.fillAmount = 1;
            }
            else if (DamagePreviewBarMin.fillAmount < 0)
            {
                DamagePreviewBarMin.fillAmount = 0;
            }
            DamagePreviewBarMax.fillAmount = (float)damageMax / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS) - DamagePreviewBarMin.fillAmount;
            DamagePreviewBarMax.rectTransform.anchoredPosition = new Vector2(-(previewBar1ShiftValue + DamagePreviewBarMin.fillAmount * DamagePreviewBarMax.rectTransform.sizeDelta.x), 0);
            if (DamagePreviewBarMax.fillAmount > 1)
            {
                DamagePreviewBarMax.fillAmount = 1;
            }
            else if (DamagePreviewBarMax.fillAmount < 0)
            {
                DamagePreviewBarMax.fillAmount = 0;
            }
            // Tweening 1 to -1 over 2 s in ping-pong gives alpha 1 - |value|, so both bars pulse
            // 0, 1, 0. The tween lives on the min bar's object so the cancel at the top of this
            // method and in UnpreviewDamage can stop it.
            LeanTween.value(DamagePreviewBarMin.gameObject, 1, -1, 2).setOnUpdate((float value) =>
            {
                DamagePreviewBarMin.color = new Color(DamagePreviewBarMin.color.r, DamagePreviewBarMin.color.g, DamagePreviewBarMin.color.b, 1 - Mathf.Abs(value));
                DamagePreviewBarMax.color = new Color(DamagePreviewBarMax.color.r, DamagePreviewBarMax.color.g, DamagePreviewBarMax.color.b, 1 - Mathf.Abs(value));
            }).setLoopPingPong();
        }
        else if (damageMax < 0)
        {
            // Damage is negative here, so subtracting it gives HP after healing: 60 of 100 HP with
            // damageMin -10 fills 0.7, and an overheal is clamped to 1.
            float sizeProgressMin = (float)(Character.GetBattleCharacterForUI().GetCurrentHitPoints() - damageMin) / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
            if (sizeProgressMin > 1)
            {
                sizeProgressMin = 1;
            }
            else if (sizeProgressMin < 0)
            {
                sizeProgressMin = 0;
            }
            float sizeProgressMax = (float)(Character.GetBattleCharacterForUI().GetCurrentHitPoints() - damageMax) / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
            if (sizeProgressMax > 1)
            {
                sizeProgressMax = 1;
            }
            else if (sizeProgressMax < 0)
            {
                sizeProgressMax = 0;
            }
            RestoreHealthPreviewBarMin.fillAmount = sizeProgressMin;
            RestoreHealthPreviewBarMax.fillAmount = sizeProgressMax;
            // Same pulse as the damage branch, kept on the min damage bar's object so one cancel
            // stops either.
            LeanTween.value(DamagePreviewBarMin.gameObject, 1, -1, 2).setOnUpdate((float value) =>
            {
                RestoreHealthPreviewBarMin.color = new Color(RestoreHealthPreviewBarMin.color.r, RestoreHealthPreviewBarMin.color.g, RestoreHealthPreviewBarMin.color.b, 1 - Mathf.Abs(value));
                RestoreHealthPreviewBarMax.color = new Color(RestoreHealthPreviewBarMax.color.r, RestoreHealthPreviewBarMax.color.g, RestoreHealthPreviewBarMax.color.b, 1 - Mathf.Abs(value));
            }).setLoopPingPong();
        }
    }
    /// <summary>
    /// Damage bars are hidden by alpha 0, heal bars by an empty fill; the heal bars keep whatever
    /// alpha the stopped tween left.
    /// </summary>
    public void UnpreviewDamage()
    {
        LeanTween.cancel(DamagePreviewBarMin.gameObject);
        DamagePreviewBarMin.color = new Color(DamagePreviewBarMin.color.r, DamagePreviewBarMin.color.g, DamagePreviewBarMin.color.b, 0);
        DamagePreviewBarMax.color = new Color(DamagePreviewBarMax.color.r, DamagePreviewBarMax.color.g, DamagePreviewBarMax.color.b, 0);
        RestoreHealthPreviewBarMin.fillAmount = 0;
        RestoreHealthPreviewBarMax.fillAmount = 0;
    }

    /// <summary>
    /// Alpha is set to 0 only under autohide, but Hidden is set either way, so with autohide off
    /// the next Update fades the panel in. Targets must be read before ResetBars, which draws from
    /// them.
    /// </summary>
    public void setCharacter(BattleCharacter character, TextManager textManager, GlobalSoundManager globalSoundManager, BattleManagerV2 battleManager)
    {
        RelationShipChange = null;
        if (battleManager.GlobalDatabase.AutohideBars)
        {
            CanvasGroup.alpha = 0;
        }
        Hidden = true;
        ShowBarTimer = 0;
        Character = character;
        CurrentBarrierValue = Character.CurrentShield;
        MoraleUIWidget.gameObject.SetActive(false);

        if (Character.IsCharacterHero())
        {
            ManaBarObject.SetActive(true);
            Character characterData = Character.GetBaseCharacter() as Character;
            RelationshipChangeEffectUI.SetCharacter(characterData, this, globalSoundManager);
        }
        else
        {
            ManaText.gameObject.SetActive(false);
            ManaBarObject.SetActive(false);
        }

        // The counter readout is shown when the character has either counter passive.
        CounterObject.SetActive(Character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.COUNTER) != null || 
                                Character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER) != null);
        CounterText.text = Character.GetCounterAmount().ToString();
        if (Character.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER)
        {
            MoraleBarObject.SetActive(true);
            MoraleUIWidget.gameObject.SetActive(true);
            MoraleUIWidget.setCharacter(Character.GetBaseCharacter(), textManager, globalSoundManager, battleManager);
        }
        else
        {
            MoraleText.gameObject.SetActive(false);
            MoraleBarObject.SetActive(false);
        }

        SetTargetValues();
        ResetBars();
        MoraleUIWidget.updateUI();
        StatusHorizontalGroupUI.SetStatusEffects(Character.GetStatusEffects(), Character);
    }

    /// <summary>
    /// Snaps each main bar and its trailing bar to the targets with no animation. The barrier fills
    /// as a fraction of max HP, so a 20 shield on 100 max HP fills 0.2, and its text is blank while
    /// the shield is 0. Morale is drawn for adventurers and bosses.
    /// </summary>
    public void ResetBars()
    {
        HealthBar.fillAmount = (float)TargetHealth / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
        HealthDamageBar.fillAmount = HealthBar.fillAmount;
        HealthText.text = TargetHealth.ToString();

        BarrierBar.fillAmount = (float)TargetBarrier / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS); ;
        BarrierDamageBar.fillAmount = BarrierBar.fillAmount;
        if (Character.CurrentShield > 0)
        {
            BarrierText.text = UtilityClass.GetLocalizedLeftParenthese() + TargetBarrier.ToString() + UtilityClass.GetLocalizedRightParenthese();
        }
        else
        {
            BarrierText.text = "";
        }

        if (Character.IsCharacterHero())
        {
            ManaBar.fillAmount = (float)TargetMana / (float)Character.GetMaxMana();
            ManaDamageBar.fillAmount = ManaBar.fillAmount;
            ManaText.text = TargetMana.ToString();
        }
        if (Character.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ADVENTURER || Character.GetBaseCharacter().GetCharacterType() == BaseCharacter.CharacterTypes.ENEMY_BOSS)
        {
            MoraleBar.fillAmount = (float)TargetMorale  / (float)Character.GetBaseCharacter().GetMaxMorale();
            MoraleDamageBar.fillAmount = MoraleBar.fillAmount;
            MoraleText.text = TargetMorale.ToString();
        }
        
    }
    /// <summary>
    /// Moves the panel in 10 equal steps, 0.01 real seconds apart, keeping its own z; the final
    /// assignment removes any drift from summing the steps.
    /// </summary>
    public IEnumerator moveToPositionAsync(Vector3 position)
    {
        // Asks the battle manager to wait 0.5 s more for this movement.
        Character.BattleManager.ExtendAnimationTimer(0.50f);
        Vector3 OriginalPosition = transform.position;
        Vector3 goalPosition = new(position.x, position.y, transform.position.z);
        Vector3 direction = goalPosition - OriginalPosition;
        Vector3 step = direction / 10;
        for (int i = 0; i < 10; i++)
        {
            transform.position = transform.position + step;
            yield return new WaitForSecondsRealtime(0.01f);
        }
        transform.position = goalPosition;
        yield return null;
    }

    /// <summary>
    /// This panel belongs to the target and currentCharacter is the actor. Each hit line is filled,
    /// and when a friendship attack can trigger, every other hero within reach shows a chain line
    /// on its own panel. The panel stays visible while selected, the skill's lowest and highest
    /// damage are previewed, and the hit lines are raised to 140, 70 or 10 depending on whether
    /// more than five, one to five or no status icons are active.
    /// </summary>
    public void OnSelectCharacter(BattleCharacter currentCharacter, ActiveSkill skill)
    {
        foreach (HitLineChanceUI ui in HitLineChanceUIs)
        {
            ui.SetHitChance(currentCharacter, Character, skill, currentCharacter.TextManager);

        }
        if (UtilityClass.CanTriggerFriendshipAttack(currentCharacter, Character, skill, Character.BattleManager))
        {
            foreach (BattleCharacter ally in currentCharacter.BattleManager.GetHeroes())
            {
                if (currentCharacter != ally && UtilityClass.FriendshipAttackReachable(Character, ally))
                {
                    ally.FloatingBarsUI.CheckChain(currentCharacter, Character, skill);
                }


            }
        }


        ShowBarIndefinitely();

        int damageMin = skill.GetDamage(UtilityClass.DamageVariances.LOWEST, currentCharacter, Character);
        int damageMax = skill.GetDamage(UtilityClass.DamageVariances.HIGHEST, currentCharacter, Character);

        PreviewDamage(damageMin, damageMax);

        if(StatusHorizontalGroupUI.ActiveIcons() > 5)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 140f);
        }
        else if(StatusHorizontalGroupUI.ActiveIcons() > 0)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 70f);
        }
        else
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 10f);
        }
    }
    /// <summary>
    /// Runs on an ally's panel: Character here is the ally joining the chain, and target is the
    /// selected character. It uses the same status-icon offsets as selection.
    /// </summary>
    public void CheckChain(BattleCharacter attacker, BattleCharacter target, ActiveSkill activeSkill)
    {
        ChainHitLineChanceUI.SetHitChanceChain(attacker, Character, target, activeSkill, Character.BattleManager.TextManager);
        if (StatusHorizontalGroupUI.ActiveIcons() > 5)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 140f);
        }
        else if (StatusHorizontalGroupUI.ActiveIcons() > 0)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 70f);
        }
        else
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 10f);
        }
        ChainHitLineChanceUI.gameObject.SetActive(true);
    }
    public void UnCheckChain()
    {
        ChainHitLineChanceUI.gameObject.SetActive(false);
    }
    /// <summary>
    /// Same flow as the skill overload but without chain lines; hit lines show the consumable form.
    /// </summary>
    public void OnSelectCharacter(BattleCharacter currentCharacter, Consumable consumable)
    {
        foreach (HitLineChanceUI ui in HitLineChanceUIs)
        {
            ui.SetConsumableHitChance(currentCharacter.TextManager);
        }

        ShowBarIndefinitely();


        int damageMin = consumable.GetDamage(UtilityClass.DamageVariances.LOWEST, currentCharacter, Character);
        int damageMax = consumable.GetDamage(UtilityClass.DamageVariances.HIGHEST, currentCharacter, Character);

        PreviewDamage(damageMin, damageMax);

        if (StatusHorizontalGroupUI.ActiveIcons() > 5)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 140f);
        }
        else if (StatusHorizontalGroupUI.ActiveIcons() > 0)
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 70f);
        }
        else
        {
            HitChancesObject.anchoredPosition = new Vector2(0f, 10f);
        }
    }
    /// <summary>
    /// Stopping the keep-visible routine lets ShowBarTimer run out so autohide can fade the panel
    /// again. Chain lines are cleared on every hero's panel, since selection may have set them on
    /// any of them.
    /// </summary>
    public void OnUnSelectCharacter()
    {
        StopShowBarRoutine();
        UnpreviewDamage();
        Character.BattleManager.TargetCharacterInfo.Unpreview();
        foreach (BattleCharacter ally in Character.BattleManager.GetHeroes())
        {
            ally.FloatingBarsUI.UnCheckChain();
        }
        foreach (HitLineChanceUI ui in HitLineChanceUIs)
        {
            ui.gameObject.SetActive(false);
        }
        ChainHitLineChanceUI.gameObject.SetActive(false);

    }

    /// <summary>
    /// Starting a coroutine on an inactive GameObject fails in Unity, so inactive panels are
    /// skipped.
    /// </summary>
    public void ShowBarIndefinitely()
    {
        if (CounterCoroutine == null && gameObject.activeInHierarchy)
        {
            CounterCoroutine = StartCoroutine(IndefinitelyShowBarRoutine());
        }
    }

    /// <summary>
    /// Refreshing the timer to 0.5 s every 0.4 s keeps it above zero; the loop ends once autohide
    /// is switched off.
    /// </summary>
    IEnumerator IndefinitelyShowBarRoutine()
    {
        if (Character != null)
        {
            while (Character.BattleManager.GlobalDatabase.AutohideBars)
            {
                AddShowBarCounter(0.5f);
                yield return new WaitForSeconds(0.4f);
            }
        }
    }

    public void StopShowBarRoutine()
    {
        if (CounterCoroutine != null)
        {
            StopCoroutine(CounterCoroutine);
            CounterCoroutine = null;
        }
    }


    public void OnRelationshipChange(RelationShipChange relationShipChange)
    {
        RelationShipChange = relationShipChange;
    }


    /// <summary>
    /// A morale widget change on a hero keeps the panel visible for 1.3 s. The bar animation then
    /// restarts from the current state toward the new targets, and a queued relationship change and
    /// the counter readout are refreshed.
    /// </summary>
    public void updateUI()
    {
        StatusHorizontalGroupUI.SetStatusEffects(Character.GetStatusEffects(), Character);

        if (Character.IsCharacterHero())
        {
            if (MoraleUIWidget.updateUI())
            {
                AddShowBarCounter(1.3f);
            }
        }

        if (Coroutine != null)
        {
            Character.BattleManager.StopCoroutine(Coroutine);
            // Need to reset the bars back to what they are before we update them because we might 
            // recalculate damages based on the bar values
            ResetBars();
            // TargetBarrier still holds the old target here, matching the barrier ResetBars just
            // drew, so the next animation starts from what is shown.
            CurrentBarrierValue = TargetBarrier;
        }
        SetTargetValues();
        Coroutine = Character.BattleManager.StartCoroutine(UpdateBarRoutine());

        if (RelationShipChange != null)
        {
            RelationshipChangeEffectUI.ShowRelationshipChangeEffect(RelationShipChange);
            RelationShipChange = null;
        }

        CounterObject.SetActive(Character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.COUNTER) != null ||
                                Character.GetSimplePassiveSkill(SimplePassiveSkill.SimplePassiveTypes.SPELL_COUNTER) != null);
        CounterText.text = Character.GetCounterAmount().ToString();
    }

    /// <summary>
    /// Start values are parsed from the labels. For a rise, the trailing bar jumps to the target
    /// and the main bar grows; for a drop, the main bar jumps and the trailing bar shrinks.
    /// Example: health 80 to 50 of 100 sets HealthBar to 0.5 at once while HealthDamageBar slides
    /// 0.8 to 0.5 and the text counts down 80 to 50.
    /// </summary>
    public IEnumerator UpdateBarRoutine()
    {
        float timer = 0f;

        int currentHealthValue = int.Parse(HealthText.text);
        int healthDifference = TargetHealth - currentHealthValue;
        float targetHealtFillAmount = (float)TargetHealth / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
        Image healthbarToCatchUp;
        if (healthDifference > 0)
        {
            healthbarToCatchUp = HealthBar;
            HealthDamageBar.fillAmount = targetHealtFillAmount;
        }
        else
        {
            healthbarToCatchUp = HealthDamageBar;
            HealthBar.fillAmount = targetHealtFillAmount;
        }
        float startHealthFillAmount = healthbarToCatchUp.fillAmount;
        
        int curBarrierDifference = TargetBarrier - CurrentBarrierValue;
        float targetBarrierFillAmount = (float)TargetBarrier / (float)Character.GetBattleCharacterForUI().GetCurrentBattleStat(UtilityClass.BattleStats.HITPOINTS);
        Image barrierbarToCatchUp = null;
        if (curBarrierDifference > 0)
        {
            barrierbarToCatchUp = BarrierBar;
            BarrierDamageBar.fillAmount = targetBarrierFillAmount;
        }
        else
        {
            barrierbarToCatchUp = BarrierDamageBar;
            BarrierBar.fillAmount = targetBarrierFillAmount;
        }
        float startBarrierFillAmount = barrierbarToCatchUp.fillAmount;

        Image ManabarToCatchUp = null;
        float targetManaFillAmount = 0f;
        int currentManaValue = 0;
        int ManaDifference = 0;
        float startManaFillAmount = 0f;
        Image MoralebarToCatchUp = null;
        float targetMoraleFillAmount = 0f;
        int currentMoraleValue = 0;
        int MoraleDifference = 0;
        float startMoraleFillAmount = 0f;
        // Mana and morale are animated only for heroes; otherwise their bars stay null and their
        // differences stay 0.
        if (Character.IsCharacterHero())
        {
            currentManaValue = int.Parse(ManaText.text);
            ManaDifference = TargetMana - currentManaValue;
            targetManaFillAmount = (float)TargetMana / (float)Character.GetMaxMana();
            if (ManaDifference >= 0)
            {
                ManabarToCatchUp = ManaBar;
                ManaDamageBar.fillAmount = targetManaFillAmount;
            }
            else
            {
                ManabarToCatchUp = ManaDamageBar;
                ManaBar.fillAmount = targetManaFillAmount;
            }
            startManaFillAmount = ManabarToCatchUp.fillAmount;

            currentMoraleValue = int.Parse(MoraleText.text);
            MoraleDifference = TargetMorale - currentMoraleValue;
            targetMoraleFillAmount = (float)TargetMorale / (float)Character.GetMaxMorale();
            if (MoraleDifference >= 0)
            {
                MoralebarToCatchUp = MoraleBar;
                MoraleDamageBar.fillAmount = targetMoraleFillAmount;
            }
            else
            {
                MoralebarToCatchUp = MoraleDamageBar;
                MoraleBar.fillAmount = targetMoraleFillAmount;
            }
            startMoraleFillAmount = MoralebarToCatchUp.fillAmount;

        }
        // With no change at all, nothing is animated and the show timer is left alone.
        if (healthDifference != 0 || curBarrierDifference != 0 || ManaDifference != 0 || MoraleDifference != 0)
        {
            // The extra 0.3 s keeps the panel visible a little past the end of the animation.
            AddShowBarCounter(AnimationTime + 0.3f);
            float healthFillDifference = targetHealtFillAmount - startHealthFillAmount;
            float barrierFillDifference = targetBarrierFillAmount - startBarrierFillAmount;
            // Progress is timer / AnimationTime, so values move linearly; the loop ends early if
            // the object is deactivated and the snap below then sets the final values.
            while (timer < AnimationTime && gameObject.activeSelf)
            {
                float prog = timer / AnimationTime;
                HealthText.text = (currentHealthValue + Mathf.RoundToInt(prog * healthDifference)).ToString();
                healthbarToCatchUp.fillAmount = startHealthFillAmount + prog * healthFillDifference;
                int currentBarrierValue = CurrentBarrierValue + Mathf.RoundToInt(prog * curBarrierDifference);
                if (currentBarrierValue > 0)
                {
                    BarrierText.text = UtilityClass.GetLocalizedLeftParenthese() + currentBarrierValue.ToString() + UtilityClass.GetLocalizedRightParenthese();
                }
                else
                {
                    BarrierText.text = "";
                }
                barrierbarToCatchUp.fillAmount = startBarrierFillAmount + prog * barrierFillDifference;
                if (ManabarToCatchUp != null)
                {
                    ManaText.text = (currentManaValue + Mathf.RoundToInt(prog * ManaDifference)).ToString();
                    ManabarToCatchUp.fillAmount = startManaFillAmount + prog * (targetManaFillAmount - startManaFillAmount);
                }
                if (MoralebarToCatchUp != null)
                {
                    MoraleText.text = (currentMoraleValue + Mathf.RoundToInt(prog * MoraleDifference)).ToString();
                    MoralebarToCatchUp.fillAmount = startMoraleFillAmount + prog * (targetMoraleFillAmount - startMoraleFillAmount);
                }

                timer += Time.deltaTime;
                // The loop yields per physics step but advances by Time.deltaTime.
                yield return new WaitForFixedUpdate();

            }
            // Final snap to the exact targets, so neither rounding nor an early exit leaves stale
            // values.
            healthbarToCatchUp.fillAmount = targetHealtFillAmount;
            HealthText.text = TargetHealth.ToString();
            barrierbarToCatchUp.fillAmount = targetBarrierFillAmount;
            if (Character.CurrentShield > 0)
            {
                BarrierText.text = UtilityClass.GetLocalizedLeftParenthese() + TargetBarrier.ToString() + UtilityClass.GetLocalizedRightParenthese();
            }
            else
            {
                BarrierText.text = "";
            }
            CurrentBarrierValue = TargetBarrier;
            
            if (Character.IsCharacterHero())
            {
                ManabarToCatchUp.fillAmount = targetManaFillAmount;
                ManaText.text = TargetMana.ToString();
                MoralebarToCatchUp.fillAmount = targetMoraleFillAmount;
                MoraleText.text = TargetMorale.ToString();
            }
        }
        // Cleared so updateUI knows no animation is running.
        Coroutine = null;

        yield return null;

    }

    public void ChangeSortingOrder(int order)
    {
        Canvas.sortingOrder = order;
    }

    public void ChangeLayer(int index)
    {
    }
}
