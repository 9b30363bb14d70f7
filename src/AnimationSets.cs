/// <summary>
/// Animation sets of a battle character, compared with its CurrentAnimationSet. A set above 0 adds
/// its number to the animation names, so MALE plays "Idle1" and MONSTER "Idle2".
/// </summary>
public enum AnimationSets
{
    DEFAULT = 0,
    MALE = 1,
    MONSTER = 2
}
