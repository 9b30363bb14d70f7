using UnityEngine;

namespace DialogueSystem
{
    /// <summary>
    /// Component with no members.
    /// </summary>
    public class DialogueSystemNPC : MonoBehaviour
    {
    }
}
