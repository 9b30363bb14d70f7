// Stand-in for MyBox (Deadcows) inspector attributes: plain markers with the constructor forms the scripts use; nothing draws them here.
using System;

namespace MyBox
{
    /// <summary>Shows a field in the inspector only when another field has one of the given values.</summary>
    public class ConditionalFieldAttribute : Attribute
    {
        public ConditionalFieldAttribute(string fieldToCheck = null, bool inverse = false, params object[] compareValues) { }
    }

    /// <summary>Marks a field that must be set in the inspector.</summary>
    public class MustBeAssignedAttribute : Attribute { }

    /// <summary>Marks a method that the inspector shows as a button.</summary>
    public class ButtonMethodAttribute : Attribute { }

    /// <summary>Marks a field the inspector shows but does not let edit.</summary>
    public class ReadOnlyAttribute : Attribute { }
}
