/*
 * Queues floating text popups above one battle character and shows them one after another from a
 * fixed pool of DamagePopup objects. Each setUp variant fills the first pooled popup that is
 * neither floating nor queued, appends it to PopupQueue, and starts the Pop coroutine on the
 * battle manager if one is not already running. Pop moves queued popups into ActivePopups every
 * 0.3 seconds and restacks them with SortPopups. After a short pause it fades them all out in
 * OnPopupDone. Init must run before any setUp, because it creates the queue and links the
 * character and popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization;

public class PopupController : MonoBehaviour
{
    [SerializeField] public LocalizedString Parry;
    [SerializeField] public LocalizedString AttackOfOpportunity;
    [SerializeField] public LocalizedString ChainAttack;
    [SerializeField] public LocalizedString SneakAttack;

    public List<DamagePopup> DamagePopups;
    /// <summary>
    /// Popups that are filled but not yet shown, in order; it is created in Init.
    /// </summary>
    private List<DamagePopup> PopupQueue;
    /// <summary>
    /// Popups on screen, newest at index 0; SortPopups stacks them in this order and OnPopupDone
    /// empties it.
    /// </summary>
    private List<DamagePopup> ActivePopups = new List<DamagePopup>();

    public BattleCharacter BattleCharacter;

    [SerializeField] public LocalizedString APRecoveredGameTextKey;
    [SerializeField] public GameText.GameTextStruct APRecoveredGameText;
    /// <summary>
    /// Set as soon as Pop starts and cleared in OnPopupDone, so setUp calls made during a run only
    /// queue and do not start a second Pop.
    /// </summary>
    private bool PopupRunning;

    private GlobalSoundManager GlobalSoundManager;
    private TextManager TextManager;

    public void Init(BattleCharacter battleCharacter, TextManager textManager, GlobalSoundManager globalSoundManager)
    {
        TextManager = textManager;
        PopupRunning = false;
        PopupQueue = new List<DamagePopup>();
        BattleCharacter = battleCharacter;
        BattleCharacter.PopupController = this;
        GlobalSoundManager = globalSoundManager;
        foreach (DamagePopup popup in DamagePopups)
        {
            popup.Init(this,globalSoundManager,textManager);
        }
    }

    public void setUpAPRecovered(int amount)
    {
        // Fills the localized text with #AMOUNT replaced by the number (for example, 3 puts "3"
        // there) and shows it with no icon through the text setUp.
        setUp(null, UtilityClass.GetLocalizedStringTextWithVariables(APRecoveredGameTextKey, APRecoveredGameText, new List<VariableReplacer> { new VariableReplacer("#AMOUNT", amount.ToString()) }));
    }

    public void setUp(BattleCharacter.AttackResults attackResult, int amount, DamagePopup.DamageTypes damageType, AudioClip soundEffect = null)
    {
        AudioClip sound;
        // Morale damage always uses the manager's morale loss sound and ignores soundEffect.
        if (damageType == DamagePopup.DamageTypes.MORALE)
        {
            sound = GlobalSoundManager.MoraleLossSound;
        }
        else
        {
            sound = soundEffect;
        }
        
        // Takes the first idle popup that is not already queued; if every popup is busy, nothing
        // is queued and the call only makes sure Pop is running.
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].setUp(attackResult,amount,damageType, sound);
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }


    public IEnumerator Pop()
    {
        PopupRunning = true;
        while(PopupQueue.Count > 0)
        {
            // Each pass adds half a second per popup still queued; with 3 queued it adds 1.5
            // seconds.
            BattleCharacter.BattleManager.ExtendAnimationTimer(.5f * PopupQueue.Count);
            PopupQueue[0].TextMeshPro.alpha = 1f;
            PopupQueue[0].gameObject.SetActive(true);
            // Starts at a height of one unit times the character's x scale and copies the
            // character's scale, so spacing follows the character's size.
            PopupQueue[0].transform.localPosition = new Vector2(0, 0 + 1f * BattleCharacter.transform.localScale.x);
            PopupQueue[0].transform.localScale = BattleCharacter.transform.localScale;
            // The newest popup goes to the front, so SortPopups puts it in the lowest slot and
            // pushes older ones up.
            ActivePopups.Insert(0, PopupQueue[0]);
            PopupQueue.RemoveAt(0);
            SortPopups();
            // The 0.3 second gap matches the 0.3 second slide in SortPopups.
            yield return new WaitForSeconds(.3f);
        }
        BattleCharacter.BattleManager.ExtendAnimationTimer(.7f);
        yield return new WaitForSeconds(.5f);
        OnPopupDone();
        // Popups queued during the final wait are shown by a fresh Pop, since OnPopupDone has
        // already cleared PopupRunning.
        if (PopupQueue.Count > 0)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }

        yield return null;
    }


    public void SortPopups()
    {
        // Cancels this object's earlier slides, so each restack starts every popup from its
        // current height.
        LeanTween.cancel(this.gameObject);
        // The first slot is at twice the scale and each later one is 1.1 scale higher; at scale 1
        // the slots are 2, 3.1, 4.2.
        float newPosition = 2 * BattleCharacter.transform.localScale.x;
        foreach(DamagePopup popup in ActivePopups)
        {

            LeanTween.value(gameObject, popup.transform.localPosition.y, newPosition, .3f)
                .setOnUpdate((float value) =>
                {

                    popup.transform.localPosition = new Vector2(0, value);
                });
            newPosition += 1.1f * BattleCharacter.transform.localScale.x;
        }
    }

    /// <summary>
    /// The fades are not tied to this object, so the cancel in SortPopups does not stop them; each
    /// closure keeps its own popup after the list is cleared.
    /// </summary>
    public void OnPopupDone()
    {
        foreach (DamagePopup activePopup in ActivePopups)
        {
            LeanTween.value(1f, 0f, .2f)
                .setOnUpdate((float value) =>
                {
                    activePopup.TextMeshPro.alpha = value;
                })
                .setOnComplete(() =>
                {
                    activePopup.gameObject.SetActive(false);
                });
        }
        PopupRunning = false;
        ActivePopups.Clear();
    }

    /// <summary>
    /// Same slot choice and Pop start as the damage variant, but fills the popup from a status
    /// effect.
    /// </summary>
    public void setUp(StatusEffect statusEffect, bool resisted, bool removed = false)
    {
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].setUp(statusEffect,resisted,removed);
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }

    /// <summary>
    /// Shows free text with an optional icon; setUpAPRecovered passes a null icon.
    /// </summary>
    public void setUp(Sprite icon, string text)
    {
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].SetUp(icon, text);
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }

    /// <summary>
    /// Queues the deathblow-resisted popup using the same slot rules.
    /// </summary>
    public void setUpDeathblowResist()
    {
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].setUpDeathBlowResisted();
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }

    /// <summary>
    /// Queues the delay popup using the same slot rules.
    /// </summary>
    public void setUpDelay()
    {
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].SetUpDelay();
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }

    /// <summary>
    /// Queues the skip popup using the same slot rules.
    /// </summary>
    public void setUpSkip()
    {
        for (int i = 0; i < DamagePopups.Count; i++)
        {
            if (!DamagePopups[i].AlreadyFloating && !PopupQueue.Contains(DamagePopups[i]))
            {
                DamagePopups[i].SetUpSkip();
                PopupQueue.Add(DamagePopups[i]);
                break;
            }
        }
        if (!PopupRunning)
        {
            BattleCharacter.BattleManager.StartCoroutine(Pop());
        }
    }
}
