/*
 * On Awake, deactivates every object in AllObjects, then activates JapaneseObjects when the
 * selected locale code is "ja" and DefaultObjects otherwise. Because the deactivation pass runs
 * first, an object listed in both AllObjects and the chosen list ends up active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;

public class LanguageDependentObject : MonoBehaviour
{
    public List<GameObject> AllObjects = new List<GameObject>();
    public List<GameObject> JapaneseObjects = new List<GameObject>();
    public List<GameObject> DefaultObjects = new List<GameObject>();

    private void Awake()
    {
        foreach (GameObject gameObject in AllObjects)
        {
            gameObject.SetActive(false);
        }
        // The locale is read only once, at Awake, so a language change afterwards does not swap
        // the objects.
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "ja")
        {
            foreach (GameObject gameObject in JapaneseObjects)
            {
                gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (GameObject gameObject in DefaultObjects)
            {
                gameObject.SetActive(true);
            }
        }
        
    }
}
