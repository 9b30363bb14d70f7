/*
 * Abstract ScriptableObject base carrying a string ID, tagged by an empty marker attribute;
 * subclasses must implement GetNewInstance.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

// ReSharper disable once CheckNamespace

public class ScriptableObjectIdAttribute : PropertyAttribute
{
}

public abstract class BaseScriptableObject : ScriptableObject
{
    [ScriptableObjectId] public string ID;

    public abstract BaseScriptableObject GetNewInstance();
}
