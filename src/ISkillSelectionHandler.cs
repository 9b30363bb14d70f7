/// <summary>
/// Owner of a skill selection.
/// </summary>
public interface ISkillSelectionHandler
{
}
