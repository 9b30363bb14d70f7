/*
 * Declares an empty MonoBehaviour component with no fields, methods or behaviour.
 */
using Febucci.UI.Core;
using ToolGood.Words;
using UnityEngine;

using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class CharacterSupplyLine : MonoBehaviour
{
   
}
