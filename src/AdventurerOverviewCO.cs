/*
 * Fills the character overview's biography, trait grid and achievement list from a Character,
 * pooling the row objects. Existing rows are refilled, extra rows are instantiated and surplus
 * rows are hidden. Traits are also wired into controller navigation as a grid six wide.
 * SetCharacter refreshes at once, while PublicUpdateUI refreshes only while the object is active.
 * The text manager is looked up on each load; the event manager is located in Awake.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AdventurerOverviewCO : MonoBehaviour
{
    public Character Character;
    public List<TraitUI> TraitUIs;
    public List<FeatUI> FeatUIs;
    public List<AchievementLineUI> AchievementLineUIs;
    public GameObject TraitUI;
    public GameObject FeatUI;
    public GameObject AchievementLineUIPrefab;
    public Transform TraitsTransform;
    public Transform FeatsTransform;
    public Transform AchievementsTransform;
    public TextMeshProUGUI BioText;
    public TraitGroupUI TraitGroupUI;


    public EventManager EventManager;
    public TextManager TextManager;

    private void Awake()
    {
        UtilityClass.FindEventManager(ref EventManager);
    }

    public void LoadTraits()
    {
        UtilityClass.FindTextManager(ref TextManager);
 
        int i = 0;
        foreach (Trait trait in Character.GetTraits())
        {
            TraitUI myTraitUI = null;
            if (i < TraitUIs.Count)
            {
                myTraitUI = TraitUIs[(i)];
                TraitUIs[i].SetTrait(trait, TextManager, Character, true);
                TraitUIs[i].gameObject.SetActive(true);
            }
            else
            {
                GameObject newTrait = Instantiate(TraitUI, TraitsTransform);
                TraitUI traitUI = newTrait.GetComponent<TraitUI>();
                traitUI.SetTrait(trait, TextManager, Character, true);
                myTraitUI = traitUI;
                this.TraitUIs.Add(traitUI);

                // Only newly instantiated traits are registered with the controller window and
                // scroll support; pooled ones were registered when they were created.
                TraitGroupUI.ControllerInputWindow.AddControllerSelectable(traitUI.ControllerSelectable);
                TraitGroupUI.ControllerScrollviewSupport.AddControllerSelectable(traitUI.ControllerSelectable);
            }


            if(myTraitUI != null)
            {
                // Neighbors are relinked on every load, including for reused rows, so navigation
                // follows the current trait order.
                if (i > 0)
                {
                    //Horizontal
                    myTraitUI.ControllerSelectable.LeftNeighbor = TraitUIs[i - 1].ControllerSelectable;
                    TraitUIs[i - 1].ControllerSelectable.RightNeighbor = myTraitUI.ControllerSelectable;

                    //Vertical
                    const int RIGHT_OBJECTS = 6;
                    if (i > 5)
                    {
                        myTraitUI.ControllerSelectable.TopNeighbor = TraitUIs[i - RIGHT_OBJECTS].ControllerSelectable;
                        TraitUIs[i - RIGHT_OBJECTS].ControllerSelectable.BottomNeighbor = myTraitUI.ControllerSelectable;
                    }

                }
            }
            
            i++;
        }

        // Hidden surplus rows keep their earlier content and navigation links until they are
        // reused.
        if (i < TraitUIs.Count)
        {
            for (int j = i; j < TraitUIs.Count; j++)
            {
                this.TraitUIs[j].gameObject.SetActive(false);
            }
        }

    }

    public void LoadAchievements()
    {
        UtilityClass.FindTextManager(ref TextManager);

        int i = 0;
        // Same pooling as the traits but without controller wiring; new rows are parented to
        // AchievementsTransform.
        foreach (Achievement achievement in Character.GetAllAchievements())
        {
            if (i < AchievementLineUIs.Count)
            {
                AchievementLineUIs[(i)].SetAchievement(achievement, TextManager);
                AchievementLineUIs[i].gameObject.SetActive(true);
            }
            else
            {
                GameObject gameObject = GameObject.Instantiate(AchievementLineUIPrefab, AchievementsTransform);
                AchievementLineUI achievementLineUI = gameObject.GetComponent<AchievementLineUI>();
                achievementLineUI.SetAchievement(achievement, TextManager);

                this.AchievementLineUIs.Add(achievementLineUI);
            }
            i++;
        }

        if (i < AchievementLineUIs.Count)
        {
            for (int j = i; j < AchievementLineUIs.Count; j++)
            {
                this.AchievementLineUIs[j].gameObject.SetActive(false);
            }
        }
    }

    public void SetCharacter(Character character)
    {
        Character = character;
        UpdateUI();
    }

    private void UpdateUI()
    {
        // The biography is set before the lists. Character must already be set, since every load
        // dereferences it.
        this.BioText.text = Character.Biography;
        LoadTraits();
        LoadAchievements();
    }

    public void PublicUpdateUI()
    {
        // Calls on an inactive overview are ignored, so its content can be stale until
        // SetCharacter or a later call while active.
        if (this.gameObject.activeSelf)
        {
            UpdateUI();
        }
    }
}
