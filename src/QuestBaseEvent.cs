using UnityEngine;

/// <summary>
/// An event that the EventPopup can show on the quest map.
/// </summary>
public interface QuestBaseEvent
{
    void BaseInit(EventPopup eventPopup);
    Sprite GetEventImage();
    void OnTriggered(Database database);
    AudioClip GetBGMToChangeTo();
    bool StopMusic();
    bool SetCharactersAsActors();
}
