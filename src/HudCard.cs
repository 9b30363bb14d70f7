using UnityEngine;

/// <summary>
/// A card shown in the black jack game; BlackJackManager keeps them in its deck and hand lists.
/// </summary>
public class HudCard : MonoBehaviour
{
}
