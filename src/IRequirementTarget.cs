/// <summary>
/// Marks what an EventRequirement can be checked against.
/// </summary>
public interface IRequirementTarget
{
}
