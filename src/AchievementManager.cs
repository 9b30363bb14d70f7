/*
 * Connects achievements to the event system. After RegisterAsListener, an UPDATE_ACHIEVEMENTS
 * broadcast makes each character in the payload re-check its open achievements. An
 * ACHIEVEMENT_ACCOMPLISHED broadcast passes each achievement in the payload to the quick message
 * display. In both cases, payload entries of other info types are skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementManager : MonoBehaviour, IListener
{
    public QuickMessageManager QuickMessageManager;

    public void RegisterAsListener(EventManager eventManager)
    {
        eventManager.addListener(this, Event.EventTypes.ACHIEVEMENT_ACCOMPLISHED);
        eventManager.addListener(this, Event.EventTypes.UPDATE_ACHIEVEMENTS);
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.UPDATE_ACHIEVEMENTS:
                foreach(InfoObject infoObject in infoObjects)
                {
                    // Only CHARACTER1 entries are read, so a CHARACTER2 entry in the same payload
                    // is ignored.
                    if(infoObject.InfoType == InfoObject.InfoTypes.CHARACTER1)
                    {
                        Character character = infoObject.infoObject as Character;
                        List<Achievement> achievements = character.GetOpenAchievements();
                        foreach (Achievement achievement in achievements)
                        {
                            // Achievements that are already accomplished are skipped, so their
                            // condition is not evaluated again.
                            if (!achievement.HasCharacterAccomplishedAchievement())
                            {
                                achievement.CheckCondition();
                            }
                        }
                    }
                }
                break;
            case Event.EventTypes.ACHIEVEMENT_ACCOMPLISHED:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if(infoObject.InfoType == InfoObject.InfoTypes.ACHIEVEMENT)
                    {
                        Achievement achievement = infoObject.infoObject as Achievement;
                        QuickMessageManager.AddMessage(achievement);
                    }
                }
                break;
        }
    }
}
