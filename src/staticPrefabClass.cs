/// <summary>
/// Resource paths to the base adventurer templates, one per weapon style.
/// </summary>
public static class staticPrefabClass
{
    /// <summary>
    /// Only the sword-and-shield and two-handed paths name a male template.
    /// </summary>
    public static string BaseSwordShield = "Adventurers/BaseMaleTemplateSword&Shield";
    public static string BaseTwoHanded = "Adventurers/BaseMaleTemplateTwohanded";
    public static string BaseBow = "Adventurers/BaseTemplateBow";
    public static string BaseDagger = "Adventurers/BaseTemplateDagger";
    public static string BaseStaff = "Adventurers/BaseTemplateStaff";
}
