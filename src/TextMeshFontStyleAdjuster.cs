/*
 * Keeps a list of TextMeshPro texts, a default style number and a list of country-code/style pairs
 * for the inspector. It registers once with the event manager for UPDATE_LANGUAGE, then calls
 * UpdateFontStyles right away and again on every such event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextMeshFontStyleAdjuster : MonoBehaviour, IListener
{
    [System.Serializable] public struct TextFontstyleGuide
    {
        public string CountryCode;
        public int FontStyle;
    }
    public List<TextMeshProUGUI> TextMeshProUGUIs = new List<TextMeshProUGUI>();
    public int StandardTextFontStyle = new int();
    public List<TextFontstyleGuide> TextFontstyleGuides = new List<TextFontstyleGuide>();

    /// <summary>
    /// Guards against registering the listener twice, since Init can be called directly and
    /// OnEnable runs again each time the object is re-enabled.
    /// </summary>
    bool Initialized = false;

    /// <summary>
    /// Events of any other type passed to this listener are ignored.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        if (eventType == Event.EventTypes.UPDATE_LANGUAGE) UpdateFontStyles();
    }

    public void Init(EventManager eventManager)
    {
        // UpdateFontStyles runs before Initialized is set, so on first setup it runs with the
        // language current at that moment.
        if (Initialized == false)
        {
            eventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);
            UpdateFontStyles();
            Initialized = true;
        }
    }

    private void OnEnable()
    {
        if (Initialized == false)
        {
            // Used when nothing called Init earlier; the event manager then comes from the global
            // scene manager instead of from a caller.
            EventManager eventManager = UtilityClass.GetGlobalSceneManager().GetEventManager();
            Init(eventManager);
        }
    }

    private void UpdateFontStyles()
    {
    }
}
