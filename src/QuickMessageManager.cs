/*
 * Turns game events and direct calls into short on-screen notices and shows them one at a time.
 * Each text is built from a localized template with placeholders such as #CHARACTER1 or #AMOUNT
 * filled in. AddMessage then puts the text into a free QuickMessage from the QuickMessages pool
 * and appends it to MessageQueue. Pop plays the notification sound and starts the head of the
 * queue. When that notice finishes animating, it calls OnPopupDone, which removes the head and
 * pops the next, so the queue drains itself. Init must run first to subscribe to events and to set
 * the sound manager and TextManager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class QuickMessageManager : MonoBehaviour , IListener
{
    /// <summary>
    /// Set by Pop and cleared by OnPopupDone when the queue empties. AddMessage checks it so that a
    /// second display chain is not started while one is running.
    /// </summary>
    bool QueueRunning;

    /// <summary>
    /// Localization keys, each paired with the GameTextStruct of matching name below. Both are
    /// passed together to UtilityClass.GetLocalizedStringTextWithVariables.
    /// </summary>
    public LocalizedString LoadoutIncompleteKey;
    public LocalizedString SomethingWentWrongKey;
    public LocalizedString TitleLostMessageKey;
    public LocalizedString TitleUpgradableMessageKey;
    public LocalizedString PartyTrainingFinishedKey;
    public LocalizedString NewSideStoryAvailabeMessageKey;
    public LocalizedString NewStoryQuestAvailableMessageKey;
    public LocalizedString ProposalCompletMessageKey;
    public LocalizedString ClassChangeFinishedMessageKey;
    public LocalizedString EquipmentLoadoutSavedMessageKey;
    public LocalizedString FormationSavedMessageKey;
    public LocalizedString QuicksavedMessageKey;

    public GameText.GameTextStruct LoadoutIncomplete;
    public GameText.GameTextStruct SomethingWentWrong;
    public GameText.GameTextStruct TitleLostMessage;
    public GameText.GameTextStruct TitleUpgradableMessage;
    public GameText.GameTextStruct PartyTrainingFinished;
    public GameText.GameTextStruct NewSideStoryAvailabeMessage;
    public GameText.GameTextStruct NewStoryQuestAvailableMessage;
    public GameText.GameTextStruct ProposalCompletMessage;
    public GameText.GameTextStruct ClassChangeFinishedMessage;
    public GameText.GameTextStruct EquipmentLoadoutSavedMessage;
    public GameText.GameTextStruct FormationSavedMessage;
    public GameText.GameTextStruct QuicksavedMessage;
     
    /// <summary>
    /// These templates are read through GameText.GetText in TextManager.CurrentLanguage, not
    /// through the localization keys above.
    /// </summary>
    public GameText AchievementQuickMessage;
    public GameText CharacterDiedMessage;
    public GameText LockJammedMessage;
    public GameText VigourLostMessage;
    public GameText ExperienceEarnedMessage;
    public GameText CharacterReceivedExpMessage;
    public AudioClip NotificationSound;
    GlobalSoundManager GlobalSoundManager;
    /// <summary>
    /// Notices waiting or showing, in display order. Index 0 is the one Pop animates.
    /// </summary>
    public List<QuickMessage> MessageQueue;
    /// <summary>
    /// Reusable pool of notice objects. Its size caps how many notices can be queued at once.
    /// </summary>
    public List<QuickMessage> QuickMessages;
    public TextManager TextManager;
    /// <summary>
    /// Gate checked by AddMessage. While it is false, new texts are discarded rather than queued.
    /// </summary>
    bool QuickMessagesActive;
    /// <summary>
    /// Enables messages and subscribes to each event type that handleEvent has a case for.
    /// </summary>
    public void Init(TextManager textManager, EventManager eventManager, GlobalSoundManager globalSoundManager)
    {
        QuickMessagesActive = true;
        GlobalSoundManager = globalSoundManager;
        eventManager.addListener(this, Event.EventTypes.QUICKSAVED);
        eventManager.addListener(this, Event.EventTypes.CHARACTER_STATE_CHANGED);
        eventManager.addListener(this, Event.EventTypes.CHARACTER_RECEIVED_EXP);
        eventManager.addListener(this, Event.EventTypes.PROPOSAL_COMPLETETED);
        eventManager.addListener(this, Event.EventTypes.CHARACTER_FINISHED_CLASSCHANGE);
        eventManager.addListener(this, Event.EventTypes.NEW_STORYQUEST_AVAILABLE);
        eventManager.addListener(this, Event.EventTypes.NEW_SIDESTORY_AVAILABLE);
        eventManager.addListener(this, Event.EventTypes.TITLE_LOST);
        eventManager.addListener(this, Event.EventTypes.TITLE_UPGRADABLE);
        eventManager.addListener(this, Event.EventTypes.TITLE_UPGRADABLE);
        eventManager.addListener(this, Event.EventTypes.SOMETHING_WENTWRONG);
        eventManager.addListener(this, Event.EventTypes.PARTY_TRAINING_FINISEHD);
        eventManager.addListener(this, Event.EventTypes.LOADOUT_INCOMPLETE);
        eventManager.addListener(this, Event.EventTypes.EQUIPMENTLOADOUT_SAVED);
        eventManager.addListener(this, Event.EventTypes.FORMATION_SAVED);
        TextManager = textManager;
    }

    /// <summary>
    /// Runs synchronously up to its yield when started, so QueueRunning is already true when
    /// StartCoroutine returns. It only starts the head notice's animation and ends after one frame.
    /// Advancing the queue is left to OnPopupDone.
    /// </summary>
    public IEnumerator Pop()
    {
        QueueRunning = true;

        if (MessageQueue.Count > 0)
        {
            GlobalSoundManager.PlayEffectSound(NotificationSound, false);
            MessageQueue[0].StartDisplayMessage();

        }
        yield return null;
    }

    public void SetQuickMessageActive(bool active)
    {
        QuickMessagesActive = active;
    }

    /// <summary>
    /// Takes the first pooled QuickMessage that is not already queued, fills it, and appends it.
    /// Example: with a pool of three and two already queued, the third is used. A fourth call
    /// before any finish finds none, and its text is dropped.
    /// </summary>
    public void AddMessage(string message)
    {
        if (QuickMessagesActive)
        {
            foreach (var quickMessage in QuickMessages)
            {
                if (!MessageQueue.Contains(quickMessage))
                {
                    quickMessage.SetMessage(message, null, this);
                    MessageQueue.Add(quickMessage);
                    break;
                }
            }
            // A chain is started only when idle. If one is running, the new entry is reached later
            // through OnPopupDone.
            if (!QueueRunning)
            {
                StartCoroutine(Pop());
            }
        }
    }
    public void AddProposalCompletedMessage(GuildUpgrade guildUpgrade)
    {
        AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(ProposalCompletMessageKey,ProposalCompletMessage, new List<VariableReplacer>() { new VariableReplacer("#PROPOSAL", UtilityClass.GetLocalizedStringTextWithVariables(guildUpgrade.UpgradeNameKey, guildUpgrade.UpgradeName)) }));
    }

    public void AddVigourLostMessage(int amount)
    {
        AddMessage(VigourLostMessage.GetText(TextManager.CurrentLanguage,new List<VariableReplacer>() { new VariableReplacer("#AMOUNT",amount.ToString()) }));
    }
    public void AddLockJammedMessage()
    {
        AddMessage(LockJammedMessage.GetText(TextManager.CurrentLanguage, null));
    }
    public void AddPartyReceivedExpMessage(int amount)
    {

        AddMessage(ExperienceEarnedMessage.GetText(TextManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", amount.ToString()) }));
    }


    /// <summary>
    /// Only the achievement's character name is inserted, as #CHARACTER1.
    /// </summary>
    public void AddMessage(Achievement achievement)
    {
        VariableReplacer variableReplacer1 = new VariableReplacer("#CHARACTER1", achievement.GetCharacter().GetName(TextManager));
        AddMessage(AchievementQuickMessage.GetText(TextManager.CurrentLanguage, new List<VariableReplacer>() { variableReplacer1 }));
    }


    /// <summary>
    /// Called by the notice that just finished. That notice is MessageQueue[0], because Pop only
    /// ever starts index 0. Removing it frees the object for reuse by AddMessage.
    /// </summary>
    public void OnPopupDone()
    {
        MessageQueue.RemoveAt(0);
        if (MessageQueue.Count == 0)
        {
            QueueRunning = false;
        }
        else
        {
            StartCoroutine(Pop());
        }
    }

   
    /// <summary>
    /// Most cases queue one notice per InfoObject of the expected InfoType, so one event can
    /// produce several notices. Events without a subject queue one fixed text.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {

        switch (eventType)
        {
            case Event.EventTypes.QUICKSAVED:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(QuicksavedMessageKey,QuicksavedMessage));
                break;
            case Event.EventTypes.CHARACTER_STATE_CHANGED:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character1 = infoObject.infoObject as Character;
                        // Only a change to DEAD produces a notice; other state changes are
                        // ignored.
                        if (character1.GetCurrentCharacterState() == Character.CharacterStates.DEAD)
                        {
                            AddMessage(CharacterDiedMessage.GetText(TextManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#CHARACTER1", character1.GetName(TextManager)) }));
                        }
                    }
                }
                break;
            case Event.EventTypes.CHARACTER_RECEIVED_EXP:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character1 = infoObject.infoObject as Character;
                        int amount = infoObject.infoObjectInt;
                        AddMessage(CharacterReceivedExpMessage.GetText(TextManager.CurrentLanguage, new List<VariableReplacer>() { new VariableReplacer("#CHARACTER1", character1.GetName(TextManager)), new VariableReplacer("#AMOUNT", amount.ToString()) }));
                    }
                }
                break;
            case Event.EventTypes.PROPOSAL_COMPLETETED:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.GUILD_PROPOSAL)
                    {
                        GuildUpgrade guildUpgrade1 = infoObject.infoObject as GuildUpgrade;
                        AddProposalCompletedMessage(guildUpgrade1);
                    }
                }
                break;
            case Event.EventTypes.CHARACTER_FINISHED_CLASSCHANGE:
                // Only the first InfoObject is read here, and only if it is a character.
                if (infoObjects.Count > 0 && infoObjects[0].InfoType == InfoObject.InfoTypes.CHARACTER1)
                {
                    Character character1 = infoObjects[0].infoObject as Character;
                    List<VariableReplacer> variableReplacers = new List<VariableReplacer>() { new VariableReplacer("#CHARACTER1", character1.GetName(TextManager)) };
                    // Gender pronoun replacers from TextManager are added after the name, so the
                    // template can use them alongside #CHARACTER1.
                    variableReplacers.AddRange(TextManager.GetPronounReplacers(character1.Gender, 1));
                    AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(ClassChangeFinishedMessageKey, ClassChangeFinishedMessage, variableReplacers));

                }
                break;
            case Event.EventTypes.NEW_STORYQUEST_AVAILABLE:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.STORYQUEST)
                    {
                        SpecialQuest specialQuest = infoObject.infoObject as SpecialQuest;
                        AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(NewStoryQuestAvailableMessageKey, NewStoryQuestAvailableMessage, new List<VariableReplacer>() { new VariableReplacer("#QUEST", UtilityClass.GetLocalizedStringTextWithVariables(specialQuest.QuestTitleKey, specialQuest.QuestTitle)) }));
                    }
                }
                break;
            case Event.EventTypes.NEW_SIDESTORY_AVAILABLE:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(NewSideStoryAvailabeMessageKey, NewSideStoryAvailabeMessage));
                break;
            case Event.EventTypes.TITLE_LOST:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character1 = infoObject.infoObject as Character;
                        // Here the pronoun list is the base, and the name replacer is appended to
                        // it.
                        List<VariableReplacer> variableReplacers = TextManager.GetPronounReplacers(character1.Gender, 1);
                        variableReplacers.Add(new VariableReplacer("#CHARACTER1", character1.GetName(TextManager)));
                        AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(TitleLostMessageKey, TitleLostMessage, variableReplacers));
                    }
                }
                break;
            case Event.EventTypes.TITLE_UPGRADABLE:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character1 = infoObject.infoObject as Character;
                        AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(TitleUpgradableMessageKey, TitleUpgradableMessage, new List<VariableReplacer>() { new VariableReplacer("#CHARACTER1", character1.GetName(TextManager)) }));
                    }
                }
                break;
            case Event.EventTypes.SOMETHING_WENTWRONG:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(SomethingWentWrongKey,SomethingWentWrong));
                break;
            case Event.EventTypes.LOADOUT_INCOMPLETE:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(LoadoutIncompleteKey, LoadoutIncomplete));
                break;
            case Event.EventTypes.EQUIPMENTLOADOUT_SAVED:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(EquipmentLoadoutSavedMessageKey, EquipmentLoadoutSavedMessage));
                break;
            case Event.EventTypes.FORMATION_SAVED:
                AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(FormationSavedMessageKey, FormationSavedMessage));
                break;
            case Event.EventTypes.PARTY_TRAINING_FINISEHD:
                    // No InfoType filter here: every InfoObject yields a notice, with its
                    // infoObjectString used as #PARTY.
                    foreach (InfoObject infoObject in infoObjects)
                {


                    AddMessage(UtilityClass.GetLocalizedStringTextWithVariables(PartyTrainingFinishedKey, PartyTrainingFinished, new List<VariableReplacer>() { new VariableReplacer("#PARTY", infoObject.infoObjectString) }));

                }
                break;



        }

    }
}
