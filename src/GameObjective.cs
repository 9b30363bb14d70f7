/*
 * Tracks one story objective and its tree of sub-objectives as a runtime instance cloned from a
 * design asset. Sub-objectives start in an inactive list and move to the active list once their
 * DatabaseRequirements hold. They leave the active list once completed. CheckGoal drives this each
 * time it is called and recurses into active children. An objective completes when any of its
 * RelatedStoryPoints is reached, unless a failure condition is met first. SaveData stores only
 * flags and child IDs, and LoadData rebuilds the children from the database's template objectives.
 */
using MyBox;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using static SingleRequirement;

[CreateAssetMenu(fileName = "GameObjective", menuName = "Others/GameObjective")]
public class GameObjective : BaseScriptableObject, ISavable
{
	public bool MainObjective = false;

	public LocalizedString ObjectiveTextKey;
	public GameText.GameTextStruct ObjectiveText;

	public List<StoryManager.StoryPoints> RelatedStoryPoints;

	public List<GameObjective> SubObjectives = new List<GameObjective>();

	[SerializeField]
	private List<GameObjective> ActiveObjectives = new List<GameObjective>();

	[SerializeField]
	private List<GameObjective> InactiveObjectives = new List<GameObjective>();

	[SerializeField]
	private bool Completed = false;
	/// <summary>
	/// Not serialized by Unity; set by FailQuest or by a met FailureRequirement in CheckGoal, and
	/// carried through save data.
	/// </summary>
	private bool Failed = false;

	private ObjectiveUI ObjectiveUI;

	public bool DisableEndturn = false;
	public bool DisableQuestButton = false;

	[ConditionalField("MainObjective", true)]
	public ObjectRequirements.ObjectRequirementStruct DatabaseRequirements;


	public bool CanBeFailed = false;

	[ConditionalField("CanBeFailed")]
	public ObjectRequirements.ObjectRequirementStruct FailureRequirement;


	public override BaseScriptableObject GetNewInstance()
	{
		GameObjective newObjective = Instantiate(this);
		// The clone's sub-objective list is cleared and rebuilt so it holds fresh instances rather
		// than the template's assets.
		newObjective.SubObjectives.Clear();

		foreach(GameObjective gameObjective in SubObjectives)
		{
			newObjective.SubObjectives.Add(gameObjective.GetNewInstance() as GameObjective);
			// A second, separate instance goes into InactiveObjectives, so the SubObjectives entry
			// and the tracked entry are different objects.
			newObjective.InactiveObjectives.Add(gameObjective.GetNewInstance() as GameObjective);
		}
		
		return newObjective;
	}

	public void DebugAddSubobjectives(List<GameObjective> subobjectives)
	{
		foreach(GameObjective gameObjective in subobjectives)
		{
			InactiveObjectives.Add(gameObjective.GetNewInstance() as GameObjective);
		}
	}

	public void CheckGoal(Database database)
	{
		//If Requirements are met, move from inactive to active
		foreach(GameObjective gameObjective in InactiveObjectives)
		{
			if (gameObjective.DatabaseRequirements.DoesStateFulfillRequirements(database))
			{
				ActiveObjectives.Add(gameObjective);
			}
		}
		// Removal runs after the loop because changing a list inside its own foreach throws;
		// Contains compares references, so only the objects just activated are removed.
		InactiveObjectives.RemoveAll((objective) => ActiveObjectives.Contains(objective));
		
		//Check all Active Objectives if they were reached
		foreach(GameObjective gameObjective in ActiveObjectives)
		{
			// Recursion lets deeper sub-objectives activate and complete within the same call.
			gameObjective.CheckGoal(database);
		}
		//Remove them from list of remaining goals if they were reached
		ActiveObjectives.RemoveAll((objective) => objective.IsCompleted());

		//If it can be failed, we need to check its failcondition
		if(CanBeFailed && (Failed || FailureRequirement.DoesStateFulfillRequirements(database)))
		{
			// Once Failed is true the condition holds on every later call, and returning here
			// means a failed objective never completes, even if a story point is also reached.
			FailQuest();
			return;
		}

		//Check if our goal is completed
		foreach(StoryManager.StoryPoints storyPoint in RelatedStoryPoints)
		{
			// Any single reached story point completes the goal; an empty RelatedStoryPoints list
			// never completes it here.
			if (database.StoryPointReached(storyPoint))
			{
				CompleteGoal();
				return;
			}
		}
	}

	public void FailQuest()
	{
		Failed = true;
	}

	public bool IsPreventingEndTurn()
	{
		// Only direct active children are checked, not deeper levels or inactive ones.
		foreach(GameObjective gameObjective in ActiveObjectives)
		{
			if (gameObjective.DisableEndturn)
				return true;
		}

		return DisableEndturn;
	}

	public bool IsPreventingQuestButton()
	{
		foreach (GameObjective gameObjective in ActiveObjectives)
		{
			if (gameObjective.DisableQuestButton)
				return true;
		}

		return DisableQuestButton;
	}

	public List<GameObjective> GetActiveGameObjectives()
	{
		return ActiveObjectives;
	}

	public List<GameObjective> GetInactiveGameObjectives()
	{
		return InactiveObjectives;
	}

	public ObjectiveUI GetObjectiveUI()
	{
		return ObjectiveUI;
	}

	public void SetObjectiveUI(ObjectiveUI objectiveUI)
	{
		ObjectiveUI = objectiveUI;
	}

	public void CompleteGoal()
	{
		Completed = true;
	}

	public bool IsCompleted()
	{
		return Completed;
	}

	public bool ObjectiveFailed()
	{
		// Returns false when CanBeFailed is off, even after FailQuest has set Failed.
		return CanBeFailed && Failed;
	}

	public SaveDataType SaveData()
	{
		SaveDataGameObjective saveDataGameObjective = new SaveDataGameObjective();
		saveDataGameObjective.ID = ID;
		saveDataGameObjective.Completed = Completed;
		saveDataGameObjective.Failed = Failed;

		// Only child IDs are written, not the children's own progress; LoadData rebuilds the
		// children from templates.
		foreach(GameObjective gameObjective in ActiveObjectives)
		{
			saveDataGameObjective.ActiveSubObjectives.Add(gameObjective.ID);
		}
		foreach(GameObjective gameObjective in InactiveObjectives)
		{
			saveDataGameObjective.InactiveSubObjectives.Add(gameObjective.ID);
		}
		
		return saveDataGameObjective;
	}

	public void LoadData(SaveDataType saveDataType, Database globalDatabase)
	{
		SaveDataGameObjective saveDataGameObjective = saveDataType as SaveDataGameObjective;
		ID = saveDataGameObjective.ID;
		Completed = saveDataGameObjective.Completed;
		Failed = saveDataGameObjective.Failed;

		// Template with this objective's ID; if it is null, the design fields keep the blank
		// instance's values.
		GameObjective originalVersion = globalDatabase.GetObjective(ID);

		foreach(string id in saveDataGameObjective.ActiveSubObjectives)
		{
			// A saved sub-objective ID that GetObjective no longer finds is skipped.
			GameObjective activeOriginal = globalDatabase.GetObjective(id);
			if (activeOriginal != null)
				ActiveObjectives.Add(activeOriginal.GetNewInstance() as GameObjective);
		}
		foreach(string id in saveDataGameObjective.InactiveSubObjectives)
		{
			GameObjective inactiveOriginal = globalDatabase.GetObjective(id);
			if (inactiveOriginal != null)
				InactiveObjectives.Add(inactiveOriginal.GetNewInstance() as GameObjective);
		}


		//Add updated Subobjectives
		if(originalVersion != null)
		{
			RelatedStoryPoints = originalVersion.RelatedStoryPoints;
			ObjectiveTextKey = originalVersion.ObjectiveTextKey;
			ObjectiveText = originalVersion.ObjectiveText;
			DisableEndturn = originalVersion.DisableEndturn;
			DisableQuestButton = originalVersion.DisableQuestButton;
			MainObjective = originalVersion.MainObjective;
			DatabaseRequirements = originalVersion.DatabaseRequirements;
			CanBeFailed = originalVersion.CanBeFailed;
			FailureRequirement = originalVersion.FailureRequirement;

			foreach (GameObjective subobjective in originalVersion.SubObjectives)
			{
				// A template sub-objective missing from both restored lists was either completed
				// earlier or added to the template after the save.
				if(InactiveObjectives.FirstOrDefault((objectiv) => (objectiv.ID == subobjective.ID)) == null && ActiveObjectives.FirstOrDefault((objectiv) => (objectiv.ID == subobjective.ID)) == null)
				{
					bool check = true;
					foreach (StoryManager.StoryPoints storyPoint in subobjective.RelatedStoryPoints)
					{
						if (!globalDatabase.StoryPointReached(storyPoint))
						{
							check = false;
							break;
						}
					}

					// It is re-added as inactive only if some related story point is still
					// unreached. Example: with story points A and B and only A reached, check is
					// false, so it is added. If all are reached, or the list is empty, it is not
					// added.
					if (!check)
					{
						InactiveObjectives.Add(subobjective.GetNewInstance() as GameObjective);
					}
				}
			}
		}
	}

	public void LoadReferences(SaveDataType saveDataType, Database globalDatabase)
	{}

	[System.Serializable]
	public class SaveDataGameObjective : SaveDataType
	{
		public string ID;

		public bool Completed;
		public bool Failed;

		public List<string> ActiveSubObjectives = new List<string>();
		public List<string> InactiveSubObjectives = new List<string>();

		public override ISavable GetLoadedData(Database globalDatabase)
		{
			// Creates a blank instance by type name and fills it entirely from this save data and
			// the database.
			GameObjective gameObjective = ScriptableObject.CreateInstance("GameObjective") as GameObjective;
			gameObjective.LoadData(this, globalDatabase);
			return gameObjective;
		}
	}
}
