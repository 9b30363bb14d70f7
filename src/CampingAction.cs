/*
 * A ScriptableObject asset that describes one camp action: its cost, recipe, localized name and
 * description, icon, list of effects and how it is targeted. Callers assign the acting character,
 * and a target for targeted types. ResolveAction then runs every effect according to TargetType
 * and keeps the characters each effect returns in Targets. GetTargets reports those characters, or
 * the assigned character alone when there are none. Actions sort by their localized display name.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "New CampingAction", menuName = "Camping/CampingAction")]
public class CampingAction : ScriptableObject, System.IComparable
{
    public int ActionCost;
    private TextManager TextManager;
    public List<CraftingIngredient> CraftingRecipeCost = new List<CraftingIngredient>();

    // LOCALIZATION
    public UnityEngine.Localization.LocalizedString ActionNameKey;
    public UnityEngine.Localization.LocalizedString DescriptionKey;
    public GameText.GameTextStruct ActionName;
    public GameText.GameTextStruct Description;
    public SpriteScriptableObject Icon;

	public List<CampingActionEffect> CampingActionEffects;
    /// <summary>
    /// Each effect's returned list replaces this one rather than being appended, so after
    /// ResolveAction it holds only the last effect's characters.
    /// </summary>
    public List<Character> Targets = new List<Character>();
    public enum TargetParticleEffects
    {
        STANDARD,
        HEALING,
        MANA_EFFECT,
        BUFF_EFFECT,
        MORALE_EFFECT,
        RELATIONSHIP_EFFECT
    }
	public TargetParticleEffects TargetParticleEffect;
	public enum TargetTypes
	{
		UNTARGETED,
		TARGETED_OTHER,
		TARGETED_SELF,
        TARGETED_SELF_OR_OTHER
    }
	public TargetTypes TargetType;

    /// <summary>
    /// These are stored on the shared asset itself, and ResolveAction reads them, so assign them
    /// before resolving.
    /// </summary>
    protected Character AssignedCharacter;
    protected Character Target;
    public void AssignCharacter(Character character)
    {
        AssignedCharacter = character;
    }

    public void AssignTargetCharacter(Character character)
    {
        Target = character;
    }
	public void UnAssignCharacter()
	{
		AssignedCharacter = null;
	}

    public void UnAssignTarget()
    {
        Target = null;
    }

    public virtual void AssignBestCharacter(List<Character> characters)
    {
        // The default picks the first entry and throws on an empty list. Subclasses may override
        // it with their own choice.
        AssignedCharacter = characters[0];
    }

    public virtual bool ResolveAction(QuestMapManager questMapManager)
	{
        foreach(CampingActionEffect campingActionEffect in this.CampingActionEffects)
        {
            switch (TargetType)
            {
                case TargetTypes.TARGETED_OTHER:
                case TargetTypes.TARGETED_SELF_OR_OTHER:
                    // Both types pass Target, so a self-or-other action needs Target set, even
                    // when the assignee targets itself.
                    Targets = campingActionEffect.ApplyEffect(AssignedCharacter, Target, this, questMapManager);
                    break;
                case TargetTypes.TARGETED_SELF:
                    Targets = campingActionEffect.ApplyEffect(AssignedCharacter, AssignedCharacter, this, questMapManager);
                    break;
                case TargetTypes.UNTARGETED:
                    Targets = campingActionEffect.ApplyEffect(AssignedCharacter, questMapManager, this);
                    break;
            }

         }
        // The base action cannot fail. The skill-check subclass overrides this to report a failed
        // roll.
        return true;
    }


    public List<Character> GetTargets()
    {
        //A bit hacky but we want available non world bases actions such as "relax" to animate the hero
        if (Targets.Count > 0)
        {
            // This returns the live list instance, not a copy.
            return Targets;
        }
        else
        {
            return new List<Character>() { AssignedCharacter };
        }
    }


    public Character GetAssignedCharacter()
    {
        return AssignedCharacter;
    }

    public Character GetTargetCharacter()
    {
        return Target;
    }

    public int CompareTo(object obj)
    {
        UtilityClass.FindTextManager(ref TextManager);
        // A null argument is treated as equal.
        if (obj == null) return 0;
        CampingAction otherCampingAction = obj as CampingAction;
        // The comparison is by localized display text, so order follows the current language; for
        // example, "Cook" sorts before "Relax".
        return UtilityClass.GetLocalizedStringTextWithVariables(this.ActionNameKey, this.ActionName).CompareTo(UtilityClass.GetLocalizedStringTextWithVariables(otherCampingAction.ActionNameKey, otherCampingAction.ActionName));
    }

}
