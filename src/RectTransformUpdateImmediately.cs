/*
 * Holds a private RectTransform field and empty Start and Update methods, so attaching it does no
 * work.
 */
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.SceneManagement;

public class RectTransformUpdateImmediately : MonoBehaviour
{
    private RectTransform rectTransform;


    void Start()
    {
    }

    void Update()
    {
    }
}
