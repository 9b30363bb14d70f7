	/*
	 * Feat asset bought with reputation points. A character must have at least ReputationCost
	 * points and meet ObjectRequirement when one is set, while the party check looks at points
	 * alone. GetName and GetDescription return empty strings at this level.
	 */
	using UnityEngine;

	[CreateAssetMenu(fileName = "Feat", menuName = "Character/Feat")]
	public class Feat : BaseScriptableObject
	{
		[SerializeField] protected GameText.GameTextStruct Name;
		public Sprite Icon;
		[SerializeField] protected GameText.GameTextStruct Description;
		public int ReputationCost;

		public ObjectRequirements ObjectRequirement;
		public virtual string GetName(TextManager textManager)
		{
			return "";
		}

		public virtual string GetDescription(TextManager textManager)
		{
			return "";
		}

		public bool IsPurchasable(Character character)
		{
			// Equal points are enough: 5 available points against a cost of 5 passes.
			if (character.GetAvaileReputationPoints() < ReputationCost)
			{
				return false;
			}

			if (ObjectRequirement != null)
			{
				if (!ObjectRequirement.DoesCharacterFulfillRequirements(character))
				{
					return false;
				}
			}

			return true;
		}

		public bool IsPurchasable(AdventurerParty adventurerParty)
		{
			if (adventurerParty.GetAvaileReputationPoints() < ReputationCost)
			{
				return false;
			}

			return true;
		}

		public override BaseScriptableObject GetNewInstance()
		{
			return Instantiate(this);
		}
	}
