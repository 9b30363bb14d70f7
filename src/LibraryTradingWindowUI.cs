/*
 * A component with no members, which LibraryServices references as its trading window.
 */
using UnityEngine;

public class LibraryTradingWindowUI : MonoBehaviour
{
}
