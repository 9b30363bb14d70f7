/*
 * Plain class with no members; it is not a Unity component.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class CustomCharacterLookUpTable
{
}
