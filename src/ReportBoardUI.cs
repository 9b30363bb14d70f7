/*
 * Shows the hub's report board as a pool of ReportLineUI rows that mirrors
 * HubManager.Database.Reports, the list of record. Reports arrive through REPORT events and are
 * stamped with the current day. UPDATE_UI drops reports more than five days old and reassigns rows
 * in list order, and UPDATE_LANGUAGE refreshes the texts. Rows are hidden rather than destroyed,
 * new rows are registered with the controller window and scroll support, and Update opens an
 * unread important report once the hub UI is free.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ReportBoardUI : MonoBehaviour, IListener, ControllerInputWindow.IControllerInputWindowHandler
{
    public ControllerInputWindow ControllerInputWindow;
    public ControllerScrollviewSupport ControllerScrollviewSupport;

    public RectTransform RectTransform;

    public List<ReportLineUI> ReportLineUIs;
    public GameObject ReportLinePrefab;
    public Transform ReportGroup;
    public TextManager TextManager;
    public ReportUI ReportUI;
    public HubManager HubManager;
    
    public Report ImportantReportToOpen;

    public AudioClip RemoveReportSound;

    public HubAdventurersOverviewUI HubAdventurersOverviewUI;


    /// <summary>
    /// Must run before events arrive. It registers for the three event types and prepares
    /// controller support on the rows already in ReportLineUIs.
    /// </summary>
    public void Init(TextManager textManager, EventManager eventManager)
    {
        TextManager = textManager;
        
        eventManager.addListener(this, Event.EventTypes.REPORT);
        eventManager.addListener(this, Event.EventTypes.UPDATE_UI);
        eventManager.addListener(this, Event.EventTypes.UPDATE_LANGUAGE);

        ControllerInputWindow.SetHandler(this);
        
        foreach (var ReportLineUI in ReportLineUIs)
        {
            ReportLineUI.ControllerInit();
        }
        
        ReportUI.Init();
    }

    public void UpdateText()
    {
        foreach (var reportLineUI in ReportLineUIs)
        {
            if(reportLineUI.gameObject.activeSelf)
                reportLineUI.UpdateText();
        }
        
        ReportUI.UpdateText();
    }

    /// <summary>
    /// Several reports in one event are added in order; UPDATE_UI is ignored while the board object
    /// is inactive.
    /// </summary>
    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType)
        {
            case Event.EventTypes.REPORT:
                foreach (InfoObject infoObject in infoObjects)
                {
                    if (infoObject.InfoType == InfoObject.InfoTypes.REPORT)
                    {
                        var report = infoObject.infoObject as Report;
                        AddReport(report);
                    }
                }

                break;
            
            case Event.EventTypes.UPDATE_UI:
                if (gameObject.activeSelf)
                    UpdateUI();
                break;
            
            case Event.EventTypes.UPDATE_LANGUAGE:
                UpdateText();
                break;
        }
    }

    /// <summary>
    /// Opens the pending important report once per request. It waits while HubManager.IsUIBusy, and
    /// with a controller connected it also waits until the adventurers overview window is in the
    /// input stack. The field is cleared even when no active row shows that report, so the request
    /// is not retried.
    /// </summary>
    private void Update()
    {
        if (ImportantReportToOpen == null)
            return;
        
        if(HubManager.IsUIBusy())
            return;

        if (ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            if(!HubManager.HubAdventurersOverviewUI.ControllerInputWindow.IsInStack())
                return;
        }

        ReportLineUI reportToOpen = null;
        foreach (var reportLineUI in ReportLineUIs)
        {
            if (reportLineUI.gameObject.activeSelf && ImportantReportToOpen == reportLineUI.Report)
            {
                reportToOpen = reportLineUI;
            }
        }
        
        if(reportToOpen != null) //could be not active
            ReportUI.InitWindow(reportToOpen);
        ImportantReportToOpen = null;
    }

    /// <summary>
    /// Empties the database list and hides every row, all at once rather than per report.
    /// </summary>
    public void ClearReports()
    {
        HubManager.Database.Reports.Clear();
        
        HubManager.GlobalSoundManager.PlayEffectSound(RemoveReportSound);
        
        foreach (var reportLineUI in ReportLineUIs)
        {
            reportLineUI.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Overwrites any existing TimeStamp with the current day. The first hidden row is reused; a
    /// new row is created and registered with controller input and scrolling only when all rows are
    /// visible. When several unread important reports arrive, the last one is the one opened.
    /// </summary>
    public void AddReport(Report report)
    {
        report.TimeStamp = HubManager.Database.CurrentDay;
        
        bool reportAdded = false;
        foreach (var ReportLineUI in ReportLineUIs)
        {
            if (!ReportLineUI.gameObject.activeSelf)
            {
                ReportLineUI.SetReport(report, TextManager, ReportUI, this);
                ReportLineUI.gameObject.SetActive(true);
                ReportLineUI.PlayIncomingMessageAnimation();

                if (!report.Read && report.Important)
                    ImportantReportToOpen = report;
                
                reportAdded = true;
                break;
            }
        }

        if (!reportAdded)
        {
            var reportLineUI = Instantiate(ReportLinePrefab, ReportGroup).GetComponent<ReportLineUI>();
            reportLineUI.SetReport(report, TextManager, ReportUI, this);
            reportLineUI.PlayIncomingMessageAnimation();
            ReportLineUIs.Add(reportLineUI);

            if (!report.Read && report.Important)
                ImportantReportToOpen = report;
            
            // Neighbors are cleared before ControllerInit so the new row starts unlinked;
            // UpdateSelectables below relinks all rows.
            reportLineUI.ControllerSelectable.TopNeighbor = null;
            reportLineUI.ControllerSelectable.BottomNeighbor = null;
            
            reportLineUI.ControllerInit();
            
            ControllerInputWindow.AddControllerSelectable(reportLineUI.ControllerSelectable);
            ControllerScrollviewSupport.AddControllerSelectable(reportLineUI.ControllerSelectable);
        }
        
        // The report is appended to the end of the database list while it may have filled an
        // earlier hidden row. Row order and list order can therefore differ until the next
        // UpdateUI.
        HubManager.Database.Reports.Add(report);
        
        HubAdventurersOverviewUI.UpdateReportButton();
        
        UpdateSelectables();
    }

    /// <summary>
    /// Only this row is hidden; the remaining rows keep their places until the next UpdateUI
    /// reassigns them.
    /// </summary>
    public void RemoveReport(ReportLineUI reportLineUI)
    {
        HubManager.Database.Reports.Remove(reportLineUI.Report);
        
        HubManager.GlobalSoundManager.PlayEffectSound(RemoveReportSound);
        
        reportLineUI.gameObject.SetActive(false);
        
        HubAdventurersOverviewUI.UpdateReportButton();
    }

    private void RemoveOldReports()
    {
        // A report expires once more than five days have passed since its stamp: one stamped on
        // day 10 is kept through day 15 and removed on day 16.
        HubManager.Database.Reports.RemoveAll(report => report.TimeStamp + 5 < HubManager.Database.CurrentDay);
        
        HubAdventurersOverviewUI.UpdateReportButton();
    }

    private void UpdateUI()
    {
        UtilityClass.FindTextManager(ref TextManager);
        
        int i = 0;

        // Expired reports are removed first so the rows built below never show them.
        RemoveOldReports();

        // Report i goes to row i; rows beyond the report count are hidden after the loop.
        foreach (var report in HubManager.Database.Reports)
        {
            ReportLineUI ReportLineUI = null;
            
            if (i < ReportLineUIs.Count)
            {
                ReportLineUI = ReportLineUIs[i];
                ReportLineUIs[i].SetReport(report, TextManager, ReportUI,this);
                ReportLineUIs[i].gameObject.SetActive(true);
            }
            else //make new report line
            {
                var newReportLineUI = Instantiate(ReportLinePrefab, ReportGroup);

                ReportLineUI = newReportLineUI.GetComponent<ReportLineUI>();
                
                ReportLineUI.ControllerInit();
                
                ControllerInputWindow.AddControllerSelectable(ReportLineUI.ControllerSelectable);
                ControllerScrollviewSupport.AddControllerSelectable(ReportLineUI.ControllerSelectable);
                
                ReportLineUI.SetReport(report, TextManager, ReportUI,this);

                ReportLineUIs.Add(ReportLineUI);
            }

            i++;
        }

        if (i < ReportLineUIs.Count) //disable leftover report lines
        {
            for (int j = i; j < ReportLineUIs.Count; j++)
            {
                ReportLineUIs[j].gameObject.SetActive(false);
            }
        }
        
        UpdateSelectables();
    }

    /// <summary>
    /// With a controller connected, row i's bottom neighbor is row i-1 and row i-1's top neighbor
    /// is row i, so moving up walks toward later rows. With three rows, row 0 goes up to row 1, row
    /// 1 goes up to row 2, and row 2 has no top neighbor.
    /// </summary>
    private void UpdateSelectables()
    {
        if (ControllerInputWindow.ControllerInputManager.GetConnectState())
        {
            for (int i = 0; i < ReportLineUIs.Count; i++)
            {
                ReportLineUIs[i].ControllerSelectable.TopNeighbor = null;
                
                if (i > 0)
                {
                    ReportLineUIs[i].ControllerSelectable.BottomNeighbor = ReportLineUIs[i - 1].ControllerSelectable;
                    ReportLineUIs[i - 1].ControllerSelectable.TopNeighbor = ReportLineUIs[i].ControllerSelectable;
                }
                
            }
        } 
    }

    /// <summary>
    /// Leaves controller input on this board as soon as no reports remain.
    /// </summary>
    public void OnContinueInput()
    {
        if (HubManager.Database.Reports.Count <= 0)
        {
            ControllerInputWindow.StopControllerInput();
        }
    }

    public void OnStartInput()
    {
    }

    public void OnSouthButton()
    {
    }

    public void OnEastButton()
    {
    }

    /// <summary>
    /// North clears the whole board, not only the selected row, and then leaves controller input.
    /// </summary>
    public void OnNorthButton()
    {
        ClearReports();
        ControllerInputWindow.StopControllerInput();
    }

    public void OnWestButton()
    {
    }

    public void OnMoveRight()
    {
    }

    public void OnMoveLeft()
    {
    }

    public void OnShoulderFrontLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderFrontRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackLeft(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnShoulderBackRight(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnStartPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnRightStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnLeftStickPress(ControllerInputWindow controllerInputWindow)
    {
    }

    public void OnMoveUp()
    {
    }

    public void OnMoveDown()
    {
    }

    public void OnSelectPress(ControllerInputWindow controllerInputWindow)
    {
    }
}
