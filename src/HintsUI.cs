/*
 * Builds the hub's hint panel from current game state. CheckHints tests a fixed set of conditions
 * over recruited characters, gold against expenses and available quests; for each one it refreshes
 * the matching HintlineUI and adds it to or removes it from ActiveHintLineUIs, queuing rows that
 * disappear. Queued rows shrink out, the remaining rows are tweened into a vertical stack, and the
 * panel height is tweened to fit, capped at MaxHeight. ToggleHints, OpenHints and CloseHints show
 * or hide the panel opposite the HintsDisabled image, and HasHints reports whether any row is
 * active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class HintsUI : MonoBehaviour
{
	public ControllerInputWindow ControllerInputWindow;
	public ControllerPrompt ViewHintsPrompt;

	/// <summary>
	/// Upper bound for the animated content height; a shorter stack uses its own height instead.
	/// </summary>
	public float MaxHeight;
	public RectTransform RectTransform;

	public RectTransform ContentRectTransform;

	/// <summary>
	/// Added to the content height when sizing the outer panel while rows are active, but not when
	/// the panel collapses.
	/// </summary>
	public float YOffSet;

	public HubManager HubManager;


	[Header("CHARACTER CAN LVLUP")]
	public LocalizedString LevelUpReadyHintGameTextKey;
	public GameText.GameTextStruct LevelUpReadyHintGameText;
	public HintlineUI LevelUpReadyAdventurersHintUI;

	[Header("CHARACTER CAN RETRAIN")]
	public LocalizedString HigherClassAvailableHintGameTextKey;
	public GameText.GameTextStruct HigherClassAvailableHintGameText;
	public HintlineUI HigherClassAvailableHintUI;

	public LocalizedString TargetClassAvailableHintGameTextKey;
	public GameText.GameTextStruct TargetClassAvailableHintGameText;
	public HintlineUI TargetClassAvailableHintUI;

	[Header("CHARACTER HAS SKILL SLOTS FREE")]
	public LocalizedString LearnableSkillsHintGameTextKey;
	public GameText.GameTextStruct LearnableSkillsHintGameText;
	public HintlineUI LearnableSkillsHintLineUI;

	[Header("CHARACTER IS TRAINING A CLASS EVIL")]
	public LocalizedString BadMoodHintGameTextKey;
	public GameText.GameTextStruct BadMoodHintGameText;
	public HintlineUI BadMoodHintLineUI;

	[Header("GUILD NEARLY OUT OF MONEY")]
	public LocalizedString NearlyOutOfMoneyGameTextKey;
	public GameText.GameTextStruct NearlyOutOfMoneyGameText;
	public HintlineUI NearlyOutOfMoneyHintLineUI;

	[Header("Story Quest Expiring")]
	public LocalizedString StoryQuestExpiringGameTextKey;
	public GameText.GameTextStruct StoryQuestExpiringGameText;
	public HintlineUI StoryQuestExpiringHintLineUI;

	[Header("Character under equipped")]
	public HintlineUI InsufficientlyEquippedHintLineUI;

	[Header("Character can get fame")]
	public LocalizedString FameCanBeImprovedTextKey;
	public GameText.GameTextStruct FameCanBeImprovedText;
	public HintlineUI FameCanBeImproved;

	public Image HintsDisabled;


	/// <summary>
	/// Rows currently shown, in the order they first became active; this order sets their stacking
	/// from top to bottom. Every add is guarded by Contains, so a row appears at most once.
	/// </summary>
	private List<HintlineUI> ActiveHintLineUIs = new List<HintlineUI>();
	public void CheckHints()
    {
		//Temporary list for animations
		List<HintlineUI> toRemove = new List<HintlineUI>();
		List<HintlineUI> toAdd = new List<HintlineUI>();

		//CHECK for hintlines

		//LEVEL UP READY?
		List<Character> levelUpReadyCharacters = HubManager.Database.GetRecruitedCharacters().Where(character => character.LevelUpReady).ToList();

        // Character hints share one pattern: the text is refreshed with the match count in place
        // of #AMOUNT and the first match as click target even if the row is already shown, the row
        // is added only if new, and with no matches it is queued for removal only if it was
        // active.
        if (levelUpReadyCharacters.Count > 0)
        {
			LevelUpReadyAdventurersHintUI.SetHintline(HintlineUI.HintInteractableTypes.OPEN_CHARACTER_VIEW, levelUpReadyCharacters[0], UtilityClass.GetLocalizedStringTextWithVariables(LevelUpReadyHintGameTextKey, LevelUpReadyHintGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", levelUpReadyCharacters.Count.ToString())}), this);
			if (!ActiveHintLineUIs.Contains(LevelUpReadyAdventurersHintUI))
			{
				ActiveHintLineUIs.Add(LevelUpReadyAdventurersHintUI);
				toAdd.Add(LevelUpReadyAdventurersHintUI);
			}
		}
        else
        {

			if (ActiveHintLineUIs.Contains(LevelUpReadyAdventurersHintUI))
			{
				toRemove.Add(LevelUpReadyAdventurersHintUI);

				ActiveHintLineUIs.Remove(LevelUpReadyAdventurersHintUI);
			}
		}


		//CLASS TRAINING AVAILABLE?
		levelUpReadyCharacters = HubManager.Database.GetRecruitedCharacters().Where(character => character.HasRetrainableClass() && character.GetCurrentCharacterState() == Character.CharacterStates.NORMAL && character.CurrentClassTraining == null).ToList();

		// Characters that pass the retraining filter are split by whether TargetClass is set:
		// those with one feed the TargetClassAvailable row and the rest feed the
		// HigherClassAvailable row, so each character counts toward only one of the two.
		List<Character> hasHigherClassAvailable = new List<Character>();
		List<Character> readyForClassTraining = new List<Character>();

		foreach (Character c in levelUpReadyCharacters)
        {
			if(c.TargetClass != null)
            {
				hasHigherClassAvailable.Add(c);
			}
			else
            {
				readyForClassTraining.Add(c);
            }
        }

		//Class to advance to:
		if (readyForClassTraining.Count > 0)
        {
			// Both retraining rows open with OPEN_TRAININGSGROUND_TEACH_CLASS; only their text and
			// count differ.
			HigherClassAvailableHintUI.SetHintline(HintlineUI.HintInteractableTypes.OPEN_TRAININGSGROUND_TEACH_CLASS, readyForClassTraining[0], UtilityClass.GetLocalizedStringTextWithVariables(HigherClassAvailableHintGameTextKey, HigherClassAvailableHintGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", readyForClassTraining.Count.ToString()) }), this);

			if (!ActiveHintLineUIs.Contains(HigherClassAvailableHintUI))
			{
				ActiveHintLineUIs.Add(HigherClassAvailableHintUI);
				toAdd.Add(HigherClassAvailableHintUI);
			}

		}
        else
        {

			if (ActiveHintLineUIs.Contains(HigherClassAvailableHintUI))
			{
				toRemove.Add(HigherClassAvailableHintUI);

				ActiveHintLineUIs.Remove(HigherClassAvailableHintUI);
			}
		}

		//Advancement

		if (hasHigherClassAvailable.Count > 0)
		{
			TargetClassAvailableHintUI.SetHintline(HintlineUI.HintInteractableTypes.OPEN_TRAININGSGROUND_TEACH_CLASS, hasHigherClassAvailable[0], UtilityClass.GetLocalizedStringTextWithVariables(TargetClassAvailableHintGameTextKey, TargetClassAvailableHintGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", hasHigherClassAvailable.Count.ToString()) }), this);

			if (!ActiveHintLineUIs.Contains(TargetClassAvailableHintUI))
			{
				ActiveHintLineUIs.Add(TargetClassAvailableHintUI);
				toAdd.Add(TargetClassAvailableHintUI);
			}

		}
		else
		{

			if (ActiveHintLineUIs.Contains(TargetClassAvailableHintUI))
			{
				toRemove.Add(TargetClassAvailableHintUI);

				ActiveHintLineUIs.Remove(TargetClassAvailableHintUI);
			}
		}


		//Has free skill slots?
		levelUpReadyCharacters = HubManager.Database.GetRecruitedCharacters().Where(character => character.HasPlaceForNewSkill()).ToList();

        // Free skill slots are not hinted until TrainingsgroundTutorialPlayed is set.
        if (HubManager.Database.TrainingsgroundTutorialPlayed && levelUpReadyCharacters.Count > 0)
        {
			LearnableSkillsHintLineUI.SetHintline(HintlineUI.HintInteractableTypes.OPEN_TRAININGSGROUND_TEACHSKILL, levelUpReadyCharacters[0], UtilityClass.GetLocalizedStringTextWithVariables(LearnableSkillsHintGameTextKey, LearnableSkillsHintGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", levelUpReadyCharacters.Count.ToString()) }), this);

			if (!ActiveHintLineUIs.Contains(LearnableSkillsHintLineUI))
            {
				ActiveHintLineUIs.Add(LearnableSkillsHintLineUI);
				toAdd.Add(LearnableSkillsHintLineUI);
			}
        }
        else
        {
            
			if (ActiveHintLineUIs.Contains(LearnableSkillsHintLineUI))
            {
				toRemove.Add(LearnableSkillsHintLineUI);

				ActiveHintLineUIs.Remove(LearnableSkillsHintLineUI);
			}
        }

		//Has depressed characters
		List<Character> depressedCharacters = HubManager.Database.GetRecruitedCharacters().Where(character => character.GetCurrentMood() == Character.Moods.DESPAIR).ToList();

		if (depressedCharacters.Count > 0)
        {
			BadMoodHintLineUI.SetHintline(HintlineUI.HintInteractableTypes.OPEN_CHARACTER_VIEW, depressedCharacters[0], UtilityClass.GetLocalizedStringTextWithVariables(BadMoodHintGameTextKey, BadMoodHintGameText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", depressedCharacters.Count.ToString()) }), this);

			if (!ActiveHintLineUIs.Contains(BadMoodHintLineUI))
			{
				ActiveHintLineUIs.Add(BadMoodHintLineUI);
				toAdd.Add(BadMoodHintLineUI);
			}
		}
		else
		{
			if (ActiveHintLineUIs.Contains(BadMoodHintLineUI))
			{
				toRemove.Add(BadMoodHintLineUI);

				ActiveHintLineUIs.Remove(BadMoodHintLineUI);
			}
		}

		// Shown while gold is below total expenses. Its text has no count and is set only when the
		// row first becomes active; NONE leaves its button non-interactable.
		if(HubManager.GetGold() < HubManager.GetTotalExpenses())
        {
            if (!ActiveHintLineUIs.Contains(NearlyOutOfMoneyHintLineUI))
            {
                ActiveHintLineUIs.Add(NearlyOutOfMoneyHintLineUI);
                toAdd.Add(NearlyOutOfMoneyHintLineUI);

                NearlyOutOfMoneyHintLineUI.SetHintline(HintlineUI.HintInteractableTypes.NONE, null, UtilityClass.GetLocalizedStringTextWithVariables(NearlyOutOfMoneyGameTextKey, NearlyOutOfMoneyGameText), this);
            }
        }
		else
        {
			if (ActiveHintLineUIs.Contains(NearlyOutOfMoneyHintLineUI))
			{
				toRemove.Add(NearlyOutOfMoneyHintLineUI);

				ActiveHintLineUIs.Remove(NearlyOutOfMoneyHintLineUI);
			}
		}

		// Matches a SPECIAL quest with 1 or 2 days left; a quest at 0 days does not count. As with
		// the money row, the text is set only on first activation and the row has no click action.
		if(HubManager.Database.CurrentAvailableQuests.FirstOrDefault(quest => quest.DaysUntilExpired > 0 && quest.DaysUntilExpired <= 2 && quest.GetQuestCategory() == BaseQuest.QuestCategories.SPECIAL))
        {
			if (!ActiveHintLineUIs.Contains(StoryQuestExpiringHintLineUI))
			{
				ActiveHintLineUIs.Add(StoryQuestExpiringHintLineUI);
				toAdd.Add(StoryQuestExpiringHintLineUI);

				StoryQuestExpiringHintLineUI.SetHintline(HintlineUI.HintInteractableTypes.NONE, null, UtilityClass.GetLocalizedStringTextWithVariables(StoryQuestExpiringGameTextKey, StoryQuestExpiringGameText), this);
			}
		}
		else
        {
			if (ActiveHintLineUIs.Contains(StoryQuestExpiringHintLineUI))
			{
				toRemove.Add(StoryQuestExpiringHintLineUI);

				ActiveHintLineUIs.Remove(StoryQuestExpiringHintLineUI);
			}
		}

        // No condition here adds the under-equipped row, so if it is active when CheckHints runs,
        // it is queued for removal.
        if (ActiveHintLineUIs.Contains(InsufficientlyEquippedHintLineUI))
        {
			toRemove.Add(InsufficientlyEquippedHintLineUI);

			ActiveHintLineUIs.Remove(InsufficientlyEquippedHintLineUI);
		}

		List<Character> charactersWithTitlesToBeImproved =  HubManager.Database.GetRecruitedCharacters().Where(character => character.AdventurerTitleCanBeImproved()).ToList();

		if(charactersWithTitlesToBeImproved.Count > 0)
        {
			FameCanBeImproved.SetHintline(HintlineUI.HintInteractableTypes.OPEN_TAVERN_SPREADINGNAME, charactersWithTitlesToBeImproved[0], UtilityClass.GetLocalizedStringTextWithVariables(FameCanBeImprovedTextKey, FameCanBeImprovedText, new List<VariableReplacer>() { new VariableReplacer("#AMOUNT", charactersWithTitlesToBeImproved.Count.ToString()) }), this);

			if (!ActiveHintLineUIs.Contains(FameCanBeImproved))
			{
				ActiveHintLineUIs.Add(FameCanBeImproved);
				toAdd.Add(FameCanBeImproved);
			}
		}
        else
        {
			if (ActiveHintLineUIs.Contains(FameCanBeImproved))
            {
				toRemove.Add(FameCanBeImproved);

				ActiveHintLineUIs.Remove(FameCanBeImproved);
			}
		}

		// With no removals, repositioning starts at once; otherwise it waits 0.5 s, so the 0.3 s
		// shrink-out of removed rows finishes first.
		float delay = 0.0f;

		//Remove inactive hintlines
		if (toRemove.Count > 0)
        {
            foreach (HintlineUI hintlineUI in toRemove)
            {
				LeanTween.scale(hintlineUI.gameObject, Vector3.zero, 0.3f).setOnComplete(() => hintlineUI.gameObject.SetActive(false));
			}
			delay = 0.5f;
		}

		// Running y offset that stacks rows downward from 0. Example: rows 20 and 30 high go to y
		// 0 and -20, leaving height at -50.
		float height = 0.0f;

		//Move active ones that are left into place
		foreach (HintlineUI hintlineUI in ActiveHintLineUIs)
        {
            // Every active row, old or new, tweens from its current y to its slot over 1 s and is
            // activated when its tween starts, which brings back rows hidden by an earlier
            // removal.
            LeanTween.value(hintlineUI.gameObject, hintlineUI.RectTransform.anchoredPosition.y, height, 1.0f).setOnUpdate((float value) =>
            {
                hintlineUI.RectTransform.anchoredPosition = new Vector2(hintlineUI.RectTransform.anchoredPosition.x, value);
            }).setOnStart(() => 
            { 
                hintlineUI.gameObject.SetActive(true);
            
            }).setDelay(delay);

            // Uses the height SetHintline last gave the row.
            height -= hintlineUI.RectTransform.sizeDelta.y;
        }

		if(ActiveHintLineUIs.Count > 0)
        {
			// Content height is the smaller of MaxHeight and the stack height; with the example
			// above and MaxHeight 40, it tweens to 40.
			float maxHeight = MaxHeight;

			if(MaxHeight > Mathf.Abs(height))
            {
				maxHeight = Mathf.Abs(height);
            }

			LeanTween.value(gameObject, ContentRectTransform.sizeDelta.y, maxHeight, 1f).setOnUpdate((float value) =>
			{
				ContentRectTransform.sizeDelta = new Vector2(ContentRectTransform.sizeDelta.x, value);
				RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, value + YOffSet);
			});
		}
        else
        {
			// With no active rows, both content and panel tween to height -1, without YOffSet.
			LeanTween.value(gameObject, ContentRectTransform.sizeDelta.y, -1, 1f).setOnUpdate((float value) =>
			{
                ContentRectTransform.sizeDelta = new Vector2(ContentRectTransform.sizeDelta.x, value);
                RectTransform.sizeDelta = new Vector2(RectTransform.sizeDelta.x, value);
            });
        }

		// The view-hints prompt is interactable only while at least one row is active.
		ViewHintsPrompt.SetInteractable(ActiveHintLineUIs.Count > 0);
	}

	public void ToggleHints()
    {
		// Visibility is judged by the panel's own active flag.
		if (RectTransform.gameObject.activeSelf)
		{
			CloseHints();
		}
		else
		{
			OpenHints();
		}
	}

	public bool HasHints()
    {
		return ActiveHintLineUIs.Count > 0;
    }

	public void CloseHints()
    {
		RectTransform.gameObject.SetActive(false);

		// Hiding the panel shows the HintsDisabled image; OpenHints reverses both.
		HintsDisabled.gameObject.SetActive(true);
	}

	public void OpenHints()
    {
		HintsDisabled.gameObject.SetActive(false);

		// Scale is reset to zero before activation so the panel grows in over 0.3 s on every open.
		RectTransform.transform.localScale = Vector3.zero;
		RectTransform.gameObject.SetActive(true);

		LeanTween.scale(RectTransform.gameObject, Vector3.one, 0.3f);
	}
}
