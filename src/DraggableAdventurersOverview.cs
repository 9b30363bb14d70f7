/*
 * Builds and runs a side panel with two tabs: adventurers and parties, each listed as draggable
 * rows over a scrolling content area. Init wires the filters, handler and drop areas, then fills
 * both lists. Rows come from pooled lists by index and are instantiated from prefabs only when a
 * list outgrows its pool; each row is linked to its neighbours for controller navigation. The
 * OnDrag overloads set the drag state and OnEndDrag resets it, while the sort methods leave the
 * dragged row where it is. Scrolling, re-layout and sliding the panel in and out are all LeanTween
 * animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Kryz.CharacterStats;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using UnityEngine.EventSystems;

public class DraggableAdventurersOverview : MonoBehaviour, CharacterFilter.ICharacterFilterHandler, AdventurerPartyFilter.IAdventurerPartyFilterHandler, ControllerInputWindow.IControllerInputWindowHandler
{
	
	/// <summary>
	/// Receives every newly created adventurer row, and its ControllerInputManager provides the
	/// input lock in MoveIn and MoveOut and the connect check in Init, so those paths need it
	/// assigned.
	/// </summary>
	public ControllerInputWindow AdventurerControllerInputWindow = null;
	public ControllerInputWindow AdventurerPartyControllerInputWindow = null;

	/// <summary>
	/// NONE while idle; ADVENTURER or PARTY depending on which OnDrag overload ran last.
	/// </summary>
	public enum DragStates {NONE, ADVENTURER,PARTY};

	/// <summary>
	/// Supplied by the owning screen: it decides each row's status and provides the selected and
	/// available characters and the selected party used to mark rows.
	/// </summary>
	public interface IDraggableAdventurersOverviewHandler
	{
		void UpdateDraggableAdventurerStatus(DraggableAdventurerUI draggableAdventurerUI);
		void UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUI draggableAdventurerPartyUI);
		List<Character> GetSelectedCharacters();
		List<Character> GetAvailableCharacters();
		AdventurerParty GetSelectedParty();
	}

	public IDraggableAdventurersOverviewHandler Handler;

	public Camera Camera;


	public AdventurerOverviewUI AdventurerOverviewUI = null;
	public PartyOverviewUI PartyOverviewUI = null;

	public List<DropAdventurerAreaUI> DropAdventurerAreaUIs = new List<DropAdventurerAreaUI>();
	public List<DropAdventurerPartyAreaUI> DropAdventurerPartyAreaUIs = new List<DropAdventurerPartyAreaUI>();

	/// <summary>
	/// Set by OnDrag; SortAdventurers leaves this row out of the re-layout.
	/// </summary>
	public DraggableAdventurerUI CurrentDraggedAdventurerUI = null;
	public DraggableAdventurerPartyUI CurrentDraggedAdventurerPartyUI = null;

	/// <summary>
	/// Row pools reused by index: they only grow, and rows past the current item count are
	/// deactivated rather than destroyed.
	/// </summary>
	public List<DraggableAdventurerUI> DraggableAdventurerUIs;
	public List<DraggableAdventurerPartyUI> DraggableAdventurerPartyUIs;

	public RectTransform MaskTransform;
	public RectTransform DraggableAdventurersGroupTransform;
	public GameObject DraggableAdventurerUIPrefab;

	public RectTransform DraggableAdventurerPartyGroupTransform;
	public GameObject DraggableAdventurerPartyUIPrefab;

	public bool IsDragging = false;

	public CharacterFilter CharacterFilter = null;
	public AdventurerPartyFilter AdventurerPartyFilter = null;

	private HubManager HubManager;

	public RectTransform RectTransform;

	public GlobalSoundManager GlobalSoundManager;

	public GameObject AdventurersGroup;
	public GameObject AdventurersPartyGroup;

	public List<Button> TabButtons;

	public TextMeshProUGUI AdventurersNumber;
	public TextMeshProUGUI PartyNumber;

	public Toggle ShowOnlyAvailableToggle;

	/// <summary>
	/// When true, UpdateUI does nothing.
	/// </summary>
	public bool Dummy = false;

	public TextManager TextManager;

	/// <summary>
	/// The uniqueId of the current slide tween, cancelled before the next slide starts so that an
	/// in and an out animation never run together.
	/// </summary>
	public int MoveLTDdescr;

	public DragStates CurrentDragState = DragStates.NONE;

	/// <summary>
	/// Registers this object as handler for whichever input windows are assigned and prepares
	/// controller data for party rows already present in the pool.
	/// </summary>
	private void Awake()
	{
		if(AdventurerControllerInputWindow != null)
		{
			AdventurerControllerInputWindow.SetHandler(this);
		}
		if(AdventurerPartyControllerInputWindow != null)
		{
			AdventurerPartyControllerInputWindow.SetHandler(this);
		}

		foreach (DraggableAdventurerPartyUI draggableAdventurerPartyUI in DraggableAdventurerPartyUIs)
		{
			draggableAdventurerPartyUI.ControllerInit();
		}
	}






	private void Update()
	{
		// Only wheel movement while the pointer is over the panel scrolls it, at 100 units per
		// wheel step; wheel up gives positive steps, which scroll toward the top.
		if (RectTransformUtility.RectangleContainsScreenPoint(RectTransform, Input.mousePosition, Camera))
		{
			if(Input.mouseScrollDelta != Vector2.zero)
			{
				Scroll(Input.mouseScrollDelta.y * 100);
			}
		}
	}

	/// <summary>
	/// Highlights only active adventurer drop areas; party drop areas are left as they are.
	/// </summary>
	public void OnDrag(DraggableAdventurerUI draggableAdventurerUI)
	{
		IsDragging = true;
		CurrentDraggedAdventurerUI = draggableAdventurerUI;
		CurrentDragState = DragStates.ADVENTURER;
		foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
		{
			if(dropAdventurerAreaUI.gameObject.activeSelf)
				dropAdventurerAreaUI.Highlight();
		}
	}

	/// <summary>
	/// The toggle value is read from ShowOnlyAvailableToggle.isOn inside the rebuild methods.
	/// Nothing happens until a rebuild has stored HubManager.
	/// </summary>
	public void OnShowAvailableToggle(bool toggle)
	{
		if(HubManager != null)
		{
			CreateAdventurersObjects(HubManager);
			CreateAdventurerPartyObject(HubManager);
		}
	}

	public void OnDrag(DraggableAdventurerPartyUI draggableAdventurerPartyUI)
	{
		IsDragging = true;
		CurrentDraggedAdventurerPartyUI = draggableAdventurerPartyUI;
		CurrentDragState = DragStates.PARTY;
		foreach (DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI in DropAdventurerPartyAreaUIs)
		{
			if(dropAdventurerPartyAreaUI.gameObject.activeSelf)
				dropAdventurerPartyAreaUI.Highlight();
		}
	}

	/// <summary>
	/// Tab 0 shows adventurers and tab 1 shows parties. The chosen button is made non-interactable
	/// to mark it as open, so tab must be a valid index into TabButtons.
	/// </summary>
	public void OpenTab(int tab)
	{
		if(CharacterFilter != null)
		{
			CharacterFilter.gameObject.SetActive(false);
			AdventurerPartyFilter.gameObject.SetActive(false);
		}

        AdventurersGroup.SetActive(false);
        AdventurersPartyGroup.SetActive(false);
        foreach (Button button in TabButtons)
        {
        	button.interactable = true;
        }
        TabButtons[tab].interactable = false;
        switch (tab)
        {
        	case 0:

        		if(CharacterFilter != null)
				{
					CharacterFilter.gameObject.SetActive(true);
				}
        		AdventurersGroup.SetActive(true);

        		break;
        	case 1:

        		if(AdventurerPartyFilter != null)
				{
					// The party filter stays hidden while a controller is connected to the party
					// input window.
					if(AdventurerPartyControllerInputWindow == null || !AdventurerPartyControllerInputWindow.ControllerInputManager.GetConnectState())
					{
						AdventurerPartyFilter.gameObject.SetActive(true);
					}
				}
        		AdventurersPartyGroup.SetActive(true);

        		break;
        }
		
		
	}
	/// <summary>
	/// True while the LoadAdventurers coroutine is placing rows; UpdateUI skips the adventurer sort
	/// during that time so the two do not move the same rows.
	/// </summary>
	public bool CreatingAdventurersObjects = false;

	/// <summary>
	/// Stores hubManager for later rebuilds, then picks available or all recruited characters,
	/// sorts them, updates the count label and content height, resets scrolling and restarts the
	/// row loader.
	/// </summary>
	public void CreateAdventurersObjects(HubManager hubManager)
	{
		this.HubManager = hubManager;
 		List<Character> characters;

    	if (ShowOnlyAvailableToggle != null && ShowOnlyAvailableToggle.isOn)
    	{
    		characters = Handler.GetAvailableCharacters();
    	}
    	else
    	{
    		characters = hubManager.Database.GetRecruitedCharacters();
    	}

    	if(CharacterFilter != null)
    	{
    		characters = CharacterFilter.Sort(characters);
    	}


    	// The label reads shown/limit, e.g. 12 listed characters with a limit of 20 gives "12/20".
    	AdventurersNumber.text = (characters.Count).ToString() + "/" + hubManager.Database.AdventurerLimit.ToString();

    	// Content height is one row per character plus a fifth of a row of padding, with the row
    	// height taken from the first party row, so the party pool needs at least one element.
    	// Example: 80 px rows and 10 characters give 800 + 16 = 816.
    	DraggableAdventurersGroupTransform.sizeDelta = new Vector2(DraggableAdventurersGroupTransform.sizeDelta.x, DraggableAdventurerPartyUIs[0].RectTransform.rect.height * characters.Count + DraggableAdventurerPartyUIs[0].RectTransform.rect.height * 0.2f);

    	
    	// Resets the scroll of whichever group is visible, so on the party tab it is the party
    	// content that returns to the top.
    	RectTransform rectTransform = DraggableAdventurersGroupTransform;
    	if(AdventurersPartyGroup.activeSelf)
    		rectTransform = DraggableAdventurerPartyGroupTransform;
    	
    	rectTransform.anchoredPosition = new Vector2(0, 0);

		// The coroutine runs on the Database component, so it is stopped there; otherwise two
		// loaders could write into the same rows.
		if (Coroutine != null)
		{
    		hubManager.Database.StopCoroutine(Coroutine);
		}
    	Coroutine = hubManager.Database.StartCoroutine(LoadAdventurers(characters,hubManager));
	}

    private Coroutine Coroutine;

    /// <summary>
    /// First hides every pooled row, then binds characters to rows index by index, links controller
    /// neighbours, stacks the rows downward and marks selected ones. It yields after every tenth
    /// row to spread the work over several fixed-update steps.
    /// </summary>
    IEnumerator LoadAdventurers(List<Character> characters, HubManager hubManager)
    {
    	List<Character> selected = Handler.GetSelectedCharacters();
    	CreatingAdventurersObjects = true;
    	int i = 0;
    	// With i still 0, this covers the whole pool whenever it is non-empty.
    	if (i < DraggableAdventurerUIs.Count)
    	{
    		for (int j = i; j < DraggableAdventurerUIs.Count; j++)
    		{
    			DraggableAdventurerUIs[j].ControllerInit();
    			DraggableAdventurerUIs[j].gameObject.SetActive(false);
    		}
    	}
    		  
    	float nextYPosition = 0;
    	foreach(Character character in characters)
    	{

    		DraggableAdventurerUI draggableAdventurerUI = null;

    		if (i < DraggableAdventurerUIs.Count)
    		{
    			draggableAdventurerUI = DraggableAdventurerUIs[i];
    			DraggableAdventurerUIs[i].SetCharacter(character,hubManager,this, AdventurerOverviewUI);
    			DraggableAdventurerUIs[i].gameObject.SetActive(true);
    		}
    		else
    		{
		    	draggableAdventurerUI = Instantiate(DraggableAdventurerUIPrefab,DraggableAdventurersGroupTransform).GetComponent<DraggableAdventurerUI>();
    			draggableAdventurerUI.ControllerInit();
    			DraggableAdventurerUIs.Add(draggableAdventurerUI);
		    	draggableAdventurerUI.SetCharacter(character,hubManager,this, AdventurerOverviewUI);
				// A new row is the last one so far; the next row, if any, sets this link below.
				draggableAdventurerUI.ControllerSelectable.BottomNeighbor = null;
				// New rows are registered with the adventurer input window.
				AdventurerControllerInputWindow.AddControllerSelectable(draggableAdventurerUI.ControllerSelectable);
    		}


			if(draggableAdventurerUI != null)
			{
    				if (i > 0)
    				{
					draggableAdventurerUI.ControllerSelectable.TopNeighbor = DraggableAdventurerUIs[i-1].ControllerSelectable;
					DraggableAdventurerUIs[i-1].ControllerSelectable.BottomNeighbor = draggableAdventurerUI.ControllerSelectable;
    				}
			}
		    	


		    // Here DraggableAdventurerUIs[i] is always the row just bound, because a new row is
		    // appended exactly when i equals the pool size.
		    Handler.UpdateDraggableAdventurerStatus(DraggableAdventurerUIs[i]);

			DraggableAdventurerUIs[i].RectTransform.anchoredPosition = new Vector2(0, nextYPosition);
		    DraggableAdventurerUIs[i].ResetInstant();
		    DraggableAdventurerUIs[i].SetSelected(selected.Contains(character));

		    // Rows stack downward by scaled height, e.g. 80 px rows at scale 1 sit at 0, -80 and
		    // -160.
		    nextYPosition -= DraggableAdventurerUIs[i].RectTransform.rect.height * DraggableAdventurerUIs[i].transform.localScale.y;

		    // The counter is incremented before the test, so the loader pauses after the 10th,
		    // 20th and later rows.
		    if(++i % 10 == 0)
		    	yield return new WaitForFixedUpdate();
    	}


		CreatingAdventurersObjects = false;
    }

	/// <summary>
	/// Scrolls so the row fits inside the mask. If its bottom falls below the mask, the group is
	/// moved to align the bottoms. Example: height 80, row y -400, mask 300, group y 0 gives
	/// distance 180, and Scroll(-180) moves the group to 180. If its top is above the view, the
	/// group moves to the row's top instead.
	/// </summary>
	public void CheckPosition(RectTransform rectTransform, RectTransform groupTransform)
	{
		if(-rectTransform.anchoredPosition.y + rectTransform.rect.height - groupTransform.anchoredPosition.y > MaskTransform.rect.height)
		{
			float distance = rectTransform.rect.height - rectTransform.anchoredPosition.y - MaskTransform.rect.height;

			Scroll(groupTransform.anchoredPosition.y - distance);
		}
		else if (-rectTransform.anchoredPosition.y - groupTransform.anchoredPosition.y < 0)
		{
			float distance = -rectTransform.anchoredPosition.y;

			Scroll(groupTransform.anchoredPosition.y - distance);
		}
	}

	/// <summary>
	/// Builds the party list in one pass, unlike the coroutine used for adventurers. Content height
	/// and the count label use all parties, even when the toggle filters some out.
	/// </summary>
	public void CreateAdventurerPartyObject(HubManager hubManager)
 	{
		int i = 0;
		float nextYPosition = 0;
		DraggableAdventurerPartyGroupTransform.sizeDelta = new Vector2(DraggableAdventurerPartyGroupTransform.sizeDelta.x, DraggableAdventurerPartyUIs[0].RectTransform.rect.height * hubManager.Database.AdventurerParties.Count + DraggableAdventurerPartyUIs[0].RectTransform.rect.height * 0.2f);


        List<AdventurerParty> adventurerParties;
    	if (ShowOnlyAvailableToggle != null && ShowOnlyAvailableToggle.isOn)
    	{
    		// "Available" keeps only parties with at least one available member.
    		adventurerParties = hubManager.Database.AdventurerParties.Where(party => party.GetAvailableMembers().Count > 0).ToList();
    	}
    	else
    	{
    		adventurerParties = hubManager.Database.AdventurerParties;
    	}
    	if(AdventurerPartyFilter != null)
    	{
    		adventurerParties = AdventurerPartyFilter.Sort(adventurerParties);
    	}

		foreach(AdventurerParty adventurerParty in adventurerParties)
		{
			DraggableAdventurerPartyUI draggableAdventurerPartyUI = null;

    		if (i < DraggableAdventurerPartyUIs.Count)
    		{
    			draggableAdventurerPartyUI =DraggableAdventurerPartyUIs[i];
    			DraggableAdventurerPartyUIs[i].SetParty(adventurerParty,hubManager,this,PartyOverviewUI);
    			DraggableAdventurerPartyUIs[i].gameObject.SetActive(true);
    		}
    		else
    		{
		    	draggableAdventurerPartyUI = Instantiate(DraggableAdventurerPartyUIPrefab,DraggableAdventurerPartyGroupTransform).GetComponent<DraggableAdventurerPartyUI>();
				DraggableAdventurerPartyUIs.Add(draggableAdventurerPartyUI);
				draggableAdventurerPartyUI.ControllerInit();

		    	draggableAdventurerPartyUI.SetParty(adventurerParty,hubManager,this, PartyOverviewUI);
				AdventurerPartyControllerInputWindow.AddControllerSelectable(draggableAdventurerPartyUI.ControllerSelectable);
    		}

			if(draggableAdventurerPartyUI != null)
			{
	    		if (i > 0)
	    		{
					draggableAdventurerPartyUI.ControllerSelectable.TopNeighbor = DraggableAdventurerPartyUIs[i-1].ControllerSelectable;
					DraggableAdventurerPartyUIs[i-1].ControllerSelectable.BottomNeighbor = draggableAdventurerPartyUI.ControllerSelectable;
	    		}
			}

			DraggableAdventurerPartyUIs[i].RectTransform.anchoredPosition = new Vector2(0, nextYPosition);

		    Handler.UpdateDraggableAdventurerPartiesStatus(DraggableAdventurerPartyUIs[i]);

		    nextYPosition -= DraggableAdventurerPartyUIs[i].RectTransform.rect.height * DraggableAdventurerPartyUIs[i].transform.localScale.y;
		    i++;
		}

    	// Hides pooled rows beyond the number of parties placed.
    	if (i < DraggableAdventurerPartyUIs.Count)
    	{
    		for (int j = i; j < DraggableAdventurerPartyUIs.Count; j++)
    		{
    			DraggableAdventurerPartyUIs[j].gameObject.SetActive(false);
    		}
    	}

    	PartyNumber.text = (hubManager.Database.AdventurerParties.Count).ToString() + "/" + hubManager.Database.PartyLimit.ToString();
 	}

 	/// <summary>
 	/// Re-lays rows in whichever tab is visible, except the adventurer tab while its loader is
 	/// running. Nothing happens when Dummy is set or no handler exists.
 	/// </summary>
 	public void UpdateUI()
 	{
 		if(!Dummy)
 		{
	 		if (Handler != null)
	 		{
	    		if (AdventurersGroup.activeSelf && !CreatingAdventurersObjects)
	    		{
	    			SortAdventurers();
	    		}
	    		else if (AdventurersPartyGroup.activeSelf)
	    		{
	    			SortParties();
	    		}
	 		}
 		}
 	}

 	/// <summary>
 	/// Rebinds every visible row to the character it already shows, so its contents refresh without
 	/// changing the list.
 	/// </summary>
 	public void UpdateLines()
 	{
 		AdventurerOverviewUI adventurerOverviewUI = null;


 		if(HubManager != null)
 		{
 			adventurerOverviewUI = HubManager.AdventurerOverviewUI;
 		}

		foreach (DraggableAdventurerUI draggableAdventurerUI in DraggableAdventurerUIs)
		{
			if(draggableAdventurerUI.gameObject.activeSelf)
				draggableAdventurerUI.SetCharacter(draggableAdventurerUI.AdventurerUICircle.Character,HubManager,this,adventurerOverviewUI);
		}
 	}

 	/// <summary>
 	/// Keeps the pool order and closes gaps: each active row except the dragged one tweens over 0.2
 	/// s to the next free y. Its selected state is also refreshed.
 	/// </summary>
 	public void SortAdventurers()
 	{
 		float nextYPosition = 0;

    	List<Character> selected = Handler.GetSelectedCharacters();

		// Tweens are bound to AdventurersGroup, so cancelling here stops a previous sort still in
		// motion.
		LeanTween.cancel(AdventurersGroup);

    	foreach(DraggableAdventurerUI draggableAdventurerUI in DraggableAdventurerUIs)
    	{
    		if(draggableAdventurerUI.gameObject.activeSelf)
    		{
    			if(draggableAdventurerUI != CurrentDraggedAdventurerUI)
				{
					draggableAdventurerUI.SetSelected(selected.Contains(draggableAdventurerUI.AdventurerUICircle.Character));
				    
				    LeanTween.value(AdventurersGroup, draggableAdventurerUI.RectTransform.anchoredPosition.y, nextYPosition, 0.2f).setOnUpdate((float value) =>
				        {
				            draggableAdventurerUI.RectTransform.anchoredPosition = new Vector2(0, value);
				        });
				    nextYPosition -= draggableAdventurerUI.RectTransform.rect.height * draggableAdventurerUI.transform.localScale.y;
				}
    		}
		}
 	}
 	/// <summary>
 	/// Same re-layout for parties; selection compares each row's party by reference with the single
 	/// selected party.
 	/// </summary>
 	public void SortParties()
 	{
 		float nextYPosition = 0;

    	AdventurerParty selected = Handler.GetSelectedParty();

		LeanTween.cancel(AdventurersPartyGroup);

    	foreach(DraggableAdventurerPartyUI draggableAdventurerPartyUI in DraggableAdventurerPartyUIs)
    	{
    		if(draggableAdventurerPartyUI.gameObject.activeSelf)
    		{
    			if(draggableAdventurerPartyUI != CurrentDraggedAdventurerPartyUI)
				{
					draggableAdventurerPartyUI.SetSelected(selected == draggableAdventurerPartyUI.AdventurerParty);
				    

				    LeanTween.value(AdventurersPartyGroup, draggableAdventurerPartyUI.RectTransform.anchoredPosition.y, nextYPosition, 0.2f).setOnUpdate((float value) =>
				        {
				            draggableAdventurerPartyUI.RectTransform.anchoredPosition = new Vector2(0, value);
				        });
				    nextYPosition -= draggableAdventurerPartyUI.RectTransform.rect.height * draggableAdventurerPartyUI.transform.localScale.y;
				}
    		}
		}
 	}

 	/// <summary>
 	/// Positive steps scroll toward the top, lowering y but not below 0; negative steps scroll
 	/// down, no further than content height minus mask height. Example: y 50 and steps 100 are
 	/// clamped to a tween to 0. With content 816, mask 300 and y 500, steps -100 are clamped so the
 	/// tween ends at 516.
 	/// </summary>
 	public void Scroll(float steps)
 	{
    	RectTransform rectTransform = DraggableAdventurersGroupTransform;
    	
    	// Scroll tweens are bound to this object, so a new scroll replaces one still running.
    	LeanTween.cancel(gameObject);

    	if(AdventurersPartyGroup.activeSelf)
    		rectTransform = DraggableAdventurerPartyGroupTransform;

    	if(steps > 0)
		{
			if(rectTransform.anchoredPosition.y > 0)
			{
				if(rectTransform.anchoredPosition.y - steps < 0)
				{
					steps = rectTransform.anchoredPosition.y;
				}
				
			    LeanTween.value(gameObject, rectTransform.anchoredPosition.y, rectTransform.anchoredPosition.y - steps, 0.2f).setOnUpdate((float value) =>
			    {
			        rectTransform.anchoredPosition = new Vector2(0, value);
			    });
		    }
		}
    	else if(rectTransform.anchoredPosition.y < rectTransform.rect.height - MaskTransform.rect.height)
    	{
			if(rectTransform.anchoredPosition.y - steps > rectTransform.rect.height - MaskTransform.rect.height)
			{
				steps = rectTransform.anchoredPosition.y - (rectTransform.rect.height - MaskTransform.rect.height);
			}
		    LeanTween.value(gameObject, rectTransform.anchoredPosition.y, rectTransform.anchoredPosition.y - steps, 0.2f).setOnUpdate((float value) =>
		    {
		        rectTransform.anchoredPosition = new Vector2(0, value);
		    });
		}
 	}

 /// <summary>
 /// Stops tweens bound to this object so their callbacks no longer move its transforms.
 /// </summary>
 private void OnDestroy()
{
    LeanTween.cancel(gameObject);
}
/// <summary>
/// MoveUp and MoveDown scroll by one fixed step of 100 units.
/// </summary>
public void MoveUp()
{
	Scroll(100);
}

public void MoveDown()
{
	Scroll(-100);
}
/// <summary>
/// Slides the panel in from the left unless it already sits at x 0. It starts controller input for
/// the visible tab and holds an input lock until the slide finishes. It snaps to -width, then
/// tweens to 0 over 0.5 s; with width 400, halfway gives x = 200 - 400 = -200.
/// </summary>
public void MoveIn()
{
	if(RectTransform.anchoredPosition.x == 0)
	{
		return;
	}
	
	if(AdventurersGroup.activeSelf)
	{
		AdventurerControllerInputWindow.StartControllerInput();
	}

	if(AdventurersPartyGroup.activeSelf)
	{
		AdventurerPartyControllerInputWindow.StartControllerInput();
	}

    AdventurerControllerInputWindow.ControllerInputManager.AddLock(gameObject);

	LeanTween.cancel(MoveLTDdescr);
	RectTransform.anchoredPosition = new Vector2(-RectTransform.rect.width,RectTransform.anchoredPosition.y);
	MoveLTDdescr = LeanTween.value(
	    0,
	    1,
	    0.5f).setOnUpdate((float value) => {
	    RectTransform.anchoredPosition = new Vector2(RectTransform.rect.width * value - RectTransform.rect.width,RectTransform.anchoredPosition.y);
	}).setOnComplete(()=>{
		AdventurerControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
	}).uniqueId;
	
}
/// <summary>
/// Slides the panel out to -width over 0.1 s from wherever it is, so interrupting MoveIn continues
/// smoothly. It stops input on both windows and holds the lock until done; if the panel is already
/// fully out, nothing happens.
/// </summary>
public void MoveOut()
{
	if(RectTransform.anchoredPosition.x == -RectTransform.rect.width)
	{
		return;
	}
	AdventurerControllerInputWindow.StopControllerInput();
	AdventurerPartyControllerInputWindow.StopControllerInput();

    AdventurerControllerInputWindow.ControllerInputManager.AddLock(gameObject);

	LeanTween.cancel(MoveLTDdescr);
	MoveLTDdescr = LeanTween.value(
	    RectTransform.anchoredPosition.x,
	    -RectTransform.rect.width,
	    0.1f).setOnUpdate((float value) => {
	    RectTransform.anchoredPosition = new Vector2(value,RectTransform.anchoredPosition.y);
	}).setOnComplete(()=>{
		AdventurerControllerInputWindow.ControllerInputManager.RemoveLock(gameObject);
	}).uniqueId;
}

	/// <summary>
	/// Clears highlights on both kinds of drop area whichever drag was active; the dragged-row
	/// fields are left as they are.
	/// </summary>
	public void OnEndDrag()
	{
		IsDragging = false;
		CurrentDragState = DragStates.NONE;

		foreach (DropAdventurerAreaUI dropAdventurerAreaUI in DropAdventurerAreaUIs)
		{
			dropAdventurerAreaUI.UnHighlight();
		}
		foreach (DropAdventurerPartyAreaUI dropAdventurerPartyAreaUI in DropAdventurerPartyAreaUIs)
		{
			dropAdventurerPartyAreaUI.UnHighlight();
		}
	}
	/// <summary>
	/// Statuses are refreshed before re-sorting so rows are laid out with their new state.
	/// </summary>
	public void OnDropAdventurer()
	{
		UpdateDraggableStatuses();
		UpdateUI();
	}

	/// <summary>
	/// Covers every pooled row, including hidden ones.
	/// </summary>
	public void UpdateDraggableStatuses()
	{
		if(Handler != null)
		{
			foreach (DraggableAdventurerUI draggableAdventurerUI in DraggableAdventurerUIs)
			{
				Handler.UpdateDraggableAdventurerStatus(draggableAdventurerUI);
			}
			foreach (DraggableAdventurerPartyUI draggableAdventurerPartyUI in DraggableAdventurerPartyUIs)
			{
				Handler.UpdateDraggableAdventurerPartiesStatus(draggableAdventurerPartyUI);
			}
		}
	}



	/// <summary>
	/// Re-sorts the visible list after a dismissal.
	/// </summary>
	public void OnDismissAdventurer(DropAdventurerAreaUI dropAdventurerAreaUI)
	{
		UpdateUI();
	}

	/// <summary>
	/// Full setup. Both filters must be assigned, and Handler must be set before the lists are
	/// built, because both builders call it during their first synchronous pass. The panel slides
	/// in only when no controller is connected, and the final UpdateUI skips adventurers if their
	/// loader is still running.
	/// </summary>
	public void Init(int tab, List<DropAdventurerAreaUI> dropAdventurerAreaUIs, List<DropAdventurerPartyAreaUI> dropAdventurerPartyAreaUIs, HubManager hubManager, IDraggableAdventurersOverviewHandler draggableAdventurersOverviewHandler)
	{
		CharacterFilter.Init(this, hubManager.TextManager);
		AdventurerPartyFilter.Init(this, hubManager.TextManager);
		Handler = draggableAdventurersOverviewHandler;
		this.TextManager = hubManager.TextManager;


		DropAdventurerAreaUIs = dropAdventurerAreaUIs;
		DropAdventurerPartyAreaUIs = dropAdventurerPartyAreaUIs;
		CreateAdventurersObjects(hubManager);
		CreateAdventurerPartyObject(hubManager);
		GlobalSoundManager = hubManager.GlobalSoundManager;
		OpenTab(tab);

		if(!AdventurerControllerInputWindow.ControllerInputManager.GetConnectState())
		{
			MoveIn();
		}

		
		UpdateUI();
	}
	/// <summary>
	/// Lightweight setup that only stores references. No list is built and HubManager stays null,
	/// so the rebuild handlers that check it do nothing.
	/// </summary>
	public void Init(int tab, List<DropAdventurerAreaUI> dropAdventurerAreaUIs, List<DropAdventurerPartyAreaUI> dropAdventurerPartyAreaUIs, GlobalSoundManager globalSoundManager, TextManager textManager, IDraggableAdventurersOverviewHandler draggableAdventurersOverviewHandler)
	{
		TextManager = textManager;
		DropAdventurerAreaUIs = dropAdventurerAreaUIs;
		DropAdventurerPartyAreaUIs = dropAdventurerPartyAreaUIs;
		GlobalSoundManager = globalSoundManager;
	}

    /// <summary>
    /// Rebuilds only when the matching list is visible.
    /// </summary>
    public void HandleSortingDirectionSelectedPartyFilter()
    {
    	if(HubManager != null && AdventurersPartyGroup.activeSelf)
    		CreateAdventurerPartyObject(HubManager);
    }

    public void HandleSortingDirectionSelected(CharacterFilter characterFilter)
    {
    	if(HubManager != null && AdventurersGroup.activeSelf)
    		CreateAdventurersObjects(HubManager);
    }

    /// <summary>
    /// Returns a new list: the handler's available characters, all recruited characters when there
    /// is no handler, or an empty list when neither is set.
    /// </summary>
    public List<Character> GetCharactersToSort(CharacterFilter characterFilter)
    {
    	List<Character> characters = new List<Character>();
    	if(Handler != null)
    	{
    		characters.AddRange(Handler.GetAvailableCharacters());
    	}
    	else if (HubManager != null)
    	{
    		characters.AddRange(HubManager.Database.GetRecruitedCharacters());
    	}
    	return characters;
    }

    /// <summary>
    /// Returns the database list itself rather than a copy.
    /// </summary>
    public List<AdventurerParty> GetPartiesToSort()
    {
    	if(HubManager != null)
    	{
    		return HubManager.Database.AdventurerParties;
    	}
    	else
    	{
    		return new List<AdventurerParty>();
    	}
    }

    /// <summary>
    /// Opens the matching tab and slides the panel in for an assignment request.
    /// </summary>
    public void OnAssignCharacter(ControllerAdventurerAssignArea controllerAdventurerAssignArea)
	{
		OpenTab(0);
		MoveIn();
	}

	public void OnAssignParty(ControllerAdventurerPartyAssignArea controllerAdventurerPartyAssignArea)
	{
		OpenTab(1);
		MoveIn();
	}

	/// <summary>
	/// Controller callbacks without an action here are empty; the east button closes the panel and
	/// the west button flips the show-only-available toggle.
	/// </summary>
	public void OnContinueInput(){}
	public void OnStartInput(){}
	public void OnSouthButton(){}
	public void OnEastButton(){MoveOut();}
	public void OnNorthButton(){}
	public void OnWestButton()
	{
		ShowOnlyAvailableToggle.isOn = !ShowOnlyAvailableToggle.isOn;
	}
	public void OnMoveRight(){}
	public void OnMoveLeft(){}
	public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow){}
	public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow){}
	public void OnStartPress(ControllerInputWindow controllerInputWindow){}
	public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow){}
	public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow){}
	public void OnRightStickPress(ControllerInputWindow controllerInputWindow){}
	public void OnLeftStickPress(ControllerInputWindow controllerInputWindow){}
	public void OnMoveUp(){}
	public void OnMoveDown(){}
	public void OnSelectPress(ControllerInputWindow controllerInputWindow){}

}
