// Stand-in for UnityEngine.MissingReferenceException.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Only a message constructor here; Unity's class also offers a parameterless one.
    /// </summary>
    public class MissingReferenceException : Exception { public MissingReferenceException(string message) : base(message) { } }
}
