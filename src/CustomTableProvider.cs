using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class CustomTableProvider : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
