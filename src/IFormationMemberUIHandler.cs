/// <summary>
/// Told by a FormationMemberUI after it has set its character.
/// </summary>
public interface IFormationMemberUIHandler
{
    void AfterSetCharacter();
}
