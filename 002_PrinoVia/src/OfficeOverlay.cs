/*
 * Extends the default ink overlay for the host processes listed in CreateOverlay and keeps its
 * mode in step with an add-in running inside the host. Add-in messages enter through
 * ProcessMessage, which either feeds a mode into m_toolbar_SmartInkActivationChanged or updates
 * AddInIsActive, whose setter swaps the toolbar panels. Pen and eraser events go back out through
 * ShowPenToolRibbon and SendOverlayMessageToAddin. The overlay mode, whether BoardInfo reports an
 * attached board, and the _bAlwaysOnMode and _bNoPensTabSuport flags together decide the toolbar
 * layout, its state and the title from GetToolBarTitle. A hint bubble is shown, kept in z order
 * and closed around these flows, and a timer started in Initialize offers a one-time prompt when
 * no add-in connects.
 */
using Microsoft.Win32;
using SMARTInkBase;
using SMARTInkDefaultOverlay;
using SMARTInkOverlayBase;
using SMARTInkSBSDKConnector;
using SMARTInkToolbar;
using SMARTInkToolbar.View;
using SMARTInkWindowTracker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace PrinoVia
{
    /// <summary>
    /// Acts as its own toolbar title source: the constructor, the AddInIsActive setter and the
    /// add-in pens-tab messages each assign this instance to m_toolBar.TitleSource, so
    /// GetToolBarTitle is queried whenever the toolbar needs a title.
    /// </summary>
    public class OfficeOverlay : SMARTInkDefaultOverlay.SMARTDefaultOverlay, IToolBarTitleSource
    {
        /// <summary>
        /// Built once in the constructor with ShowPenToolRibbon as its callback; the AddInIsActive
        /// setter installs it as the inactive menu panel only while pens-tab support is on.
        /// </summary>
        protected OfficeToolbarToolPanel _toolbarToolPanel;
        /// <summary>
        /// Created lazily, only once, the first time the add-in is reported inactive with pens-tab
        /// support still on.
        /// </summary>
        protected OfficeToolbarNoAddinPanel _toolbarNoAddinPanel;
        /// <summary>
        /// Created on first use by CreateOfficeToolbarExtraInfoPanelIfNotYet, so code that calls
        /// SetSMARTInkActive on it directly must check for null first.
        /// </summary>
        protected OfficeToolbarExtraInfoPanel _toolbarExtraInfoPanel;
        /// <summary>
        /// Set only around the mode change in ProcessMessage, so
        /// m_toolbar_SmartInkActivationChanged skips its early-return branches and passes the
        /// add-in's mode straight to the base class.
        /// </summary>
        private bool _bProcessingAddinMessage;
        /// <summary>
        /// Set by the "noofficepenstab" message and cleared by "resetofficepenstab"; while set, no
        /// tool panel is installed and the alternative title is never returned.
        /// </summary>
        private bool _bNoPensTabSuport;

        //stuff for the notification bubble
        private ToolNotificationBubble m_notiBubble;

        //hwnd for the notification
        private IntPtr hWndNotificationBubble;

        //int for the colour change notification counts
        private int m_iPenNotiCount;
        /// <summary>
        /// Each counter is only ever incremented, in ShowPenColorNotificationBubble, and any value
        /// of 1 or more blocks that kind of bubble, so each hint shows at most once per overlay
        /// instance.
        /// </summary>
        private int m_iEraserNotiCount;

        /// <summary>
        /// Stays at its default value when the process name matches none of the three application
        /// cases, including the functional-test process, and is later passed to the add-in
        /// uninstall call in Close.
        /// </summary>
        private OfficeApps _currentAppType;
        /// <summary>
        /// True only when the show-foreground-only setting equals 1 and IsMPPEInstalledAndActivated
        /// succeeds; when no board is attached it forces the overlay window to stay shown.
        /// </summary>
        private bool _bAlwaysOnMode;
        /// <summary>
        /// Set only on a first registration whose startup setting is enabled; otherwise every later
        /// registration checks the startup setting again.
        /// </summary>
        private bool bFirstWindowRegistrationReceived = false;
        /// <summary>
        /// Not started here; Initialize starts it, and its tick handler stops it at once, so it
        /// fires a single time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer addinConnectTimer = new System.Windows.Threading.DispatcherTimer();

        /// <summary>
        /// Raised with true when the user moves from write or disabled mode to a non-write or
        /// print-friendly mode while the add-in is active, and with false for the reverse move; in
        /// both cases the overlay mode itself is left unchanged.
        /// </summary>
        public event WriteOverEnabledHandler WriteOverEnabled;

        /// <summary>
        /// Parameterless form leaves every field at its default; it serves as the prototype on
        /// which CreateOverlay is called.
        /// </summary>
        public OfficeOverlay()
            : base()
        {
        }

        /// <summary>
        /// Derives the application type from the process name, wires the toolbar to this instance
        /// and reads the always-on setting; the add-in connection timer is only configured here.
        /// </summary>
        public OfficeOverlay(IOverlayHelper helper, IProcessInfo processInfo, IWindowTracker windowTracker)
            : base(helper, processInfo, windowTracker)
        {
            // A null process name becomes an empty string, which matches no case, so the
            // application type keeps its default.
            switch (processInfo.ProcessName != null ? processInfo.ProcessName.ToLower() : "")
            {
                case "winword":
                    _currentAppType = OfficeApps.OFFICE_WORD;
                    break;
                case "excel":
                    _currentAppType = OfficeApps.OFFICE_EXCEL;
                    break;
                case "powerpnt":
                    _currentAppType = OfficeApps.OFFICE_PPT;
                    break;
                case "knitramstest":
                    // Test mode makes AddInIsInstalled report true without querying the privileged
                    // access client.
                    bFunctionalTestMode = true;
                    break;
            }

            _toolbarToolPanel = new OfficeToolbarToolPanel(ShowPenToolRibbon);
            // The toolbar is created by the base constructor and may be absent, so every toolbar
            // access in this class is guarded.
            if (m_toolBar != null)
            {
                m_toolBar.TitleSource = this;
                m_toolBar.SetOfficeOverlay = true;
            }

            addinConnectTimer.Interval = TimeSpan.FromSeconds(5);//if the addin isn't connected within 5 seconds...
            addinConnectTimer.Tick += addinConnectTimer_Tick;//...give the user a popup that they should install smart ink or reinstall office...

            // A missing or non-integer setting leaves _bAlwaysOnMode false; an integer 1 turns it
            // on only when the MPPE check also passes.
            var mode = Settings.GetSettingValue(null, Settings.SHOWFOREGROUNDONLY_SUBTYPE, null);//switch this to false if the setting is not true or mppe is not installed
            if (mode != null && mode is int)
            {
                _bAlwaysOnMode = ((int)mode == 1);
                if (_bAlwaysOnMode && !SettingsHelper.IsMPPEInstalledAndActivated())
                {
                    _bAlwaysOnMode = false;
                }
            }

        }

        /// <summary>
        /// The timer is started before base.Initialize so the five-second wait covers the whole
        /// start-up.
        /// </summary>
        public override void Initialize()
        {
            addinConnectTimer.Start();
            base.Initialize();
            if (m_toolBar != null)
            {
                // Moving the toolbar closes an open hint bubble, because the bubble's arrow was
                // placed from the toolbar location at the moment it was shown.
                m_toolBar.LocationChanged += m_toolBar_LocationChanged;

                object val = Settings.GetSettingValue(null, Settings.OFFICEACETATEMODE_SUBTYPE, null);
                Settings.OFFICEOVERLAYMODE requestedOverlayMode = val != null && val is int ? (Settings.OFFICEOVERLAYMODE)val : Settings.OFFICEOVERLAYMODE.OFFICE_DISABLED;

                // A missing or non-integer acetate setting counts as disabled; while the add-in
                // has not reported itself active, Office_NonWrite is applied whatever the setting
                // says.
                if ((requestedOverlayMode == Settings.OFFICEOVERLAYMODE.OFFICE_ENABLED) || !AddInIsActive)
                {
                    this.m_toolbar_SmartInkActivationChanged(OverlayMode.Office_NonWrite);
                }
            }
        }

        /// <summary>
        /// Only a bubble that is currently visible is closed here; a hidden or transparent bubble
        /// is left for ClosePenColorNotificationBubble to handle elsewhere.
        /// </summary>
        void m_toolBar_LocationChanged(object sender, EventArgs e)
        {
            if (m_notiBubble != null && m_notiBubble.IsVisible)
            {
                ClosePenColorNotificationBubble();
            }
        }


        /// <summary>
        /// Factory used by the overlay framework; it returns null unless both the process name and
        /// the window tracker are present and the lowered name is accepted.
        /// </summary>
        public override IOverlay CreateOverlay(IOverlayHelper helper, IProcessInfo processInfo, IWindowTracker windowTracker)
        {
            string[] overlayProcesses = new string[]
            {
                "winword",
                "excel",
                "powerpnt",
                "knitramstest" //used for functional testing
            };

            if(processInfo.ProcessName != null && windowTracker != null)
            {
                string loweredProcName = processInfo.ProcessName.ToLower();
                
                // On Windows XP only the third entry is accepted, so there "excel" yields null; on
                // later systems any of the four names yields a new overlay.
                if( 
                    (Constants.IsWindowsXP() && overlayProcesses[2] == loweredProcName ||
                    ((!Constants.IsWindowsXP()) && overlayProcesses.Contains(loweredProcName))))
                {
                    // The process is one of the acceptable processes
                    return new OfficeOverlay(helper, processInfo, windowTracker);
                }
            }

            // Null signals that this overlay type does not apply to the process.
            return null;
        }

        /// <summary>
        /// Declared here, but its initializer runs before any constructor body, so the assignment
        /// in the constructor is not overwritten.
        /// </summary>
        bool bFunctionalTestMode = false;
        /// <summary>
        /// Applies a new overlay mode and keeps the toolbar, the info panel and the overlay window
        /// in line with it. While the add-in is active and the call does not come from an add-in
        /// message, a switch between the write/disabled pair and the non-write/print-friendly pair
        /// is reported through WriteOverEnabled and returns early without calling the base class.
        /// For example, from Office_Write to SmartInkPrintFriendlyMode the event is raised with
        /// true and m_overlayMode stays Office_Write.
        /// </summary>
        protected override void m_toolbar_SmartInkActivationChanged(OverlayMode newMode, bool bSaveValue = true, bool animate = true, bool bApplyToAllOverlays = false)
        {
            //an important part of the toolbar has changed, pass the information on the to the user.
            if (m_overlayMode != newMode)
            {
                // Both early-return checks run only when the mode actually changes; calling with
                // the current mode always reaches the base call.
                if (AddInIsActive && !this._bProcessingAddinMessage)
                {
                    //switching to SMARTink, user switched from ON to Print mode on the toolbar
                    if (((m_overlayMode == OverlayMode.Office_Write) || (m_overlayMode == OverlayMode.DisabledMode))
                        && ((newMode == OverlayMode.Office_NonWrite) || (newMode == OverlayMode.SmartInkPrintFriendlyMode)))
                    {
                        if (this.WriteOverEnabled != null)
                        {
                            this.WriteOverEnabled(true);
                        }
                        if (this._toolbarExtraInfoPanel != null)
                        {
                            this._toolbarExtraInfoPanel.SetSMARTInkActive(true);
                        }

                        if (m_toolBar != null)
                        {
                            m_toolBar.ToolbarControlSMARTInkActive = true;
                        }
                        return;
                    }
                }
                if (AddInIsActive && !this._bProcessingAddinMessage)
                {
                    if ((m_overlayMode == OverlayMode.Office_NonWrite) || (m_overlayMode == OverlayMode.SmartInkPrintFriendlyMode))
                    {
                        if ((newMode == OverlayMode.DisabledMode) || (newMode == OverlayMode.Office_Write))
                        {
                            if (this.WriteOverEnabled != null)
                            {
                                this.WriteOverEnabled(false);
                            }
                            if (this._toolbarExtraInfoPanel != null)
                            {
                                this._toolbarExtraInfoPanel.SetSMARTInkActive(false);
                            }

                            if (m_toolBar != null)
                            {
                                m_toolBar.ToolbarControlSMARTInkActive = false;
                            }
                            return;
                        }

                    }
                }
            }
            
            //UI: Hide or Show
            BoardInfo board = BoardInfo.GetInstance();
            // With no board attached, the OverlayHide and OverlayShow modes only hide or show the
            // window; this relies on those values sorting at or above OverlayHide in the enum.
            bool bHasAttachedBoard = board.HasAttachedBoard();
            if (!(bHasAttachedBoard))
            {
                // Any mode ordered at or above OverlayHide also switches the menu to the active
                // layout and collapses the info panel, even when it is neither hide nor show.
                if ((newMode >= OverlayMode.OverlayHide))
                {
                    if ((newMode == OverlayMode.OverlayHide))
                    {
                        this.HideOverlayWindow();
                    }
                    else if ((newMode == OverlayMode.OverlayShow))
                    {
                        this.ShowOverlayWindow();
                    }

                    UpdateToolbarMenuUI(true, bHasAttachedBoard);
                    HideOfficeToolbarExtraInfoPanel();
                }
            }
            else if (m_overlayMode >= OverlayMode.OverlayHide && newMode == OverlayMode.DisabledMode)
            {
                // A board has been attached while the overlay was in a hide/show mode, so the
                // window is hidden before the toolbar returns to disabled mode.
                this.HideOverlayWindow();

                if (!this._bNoPensTabSuport)
                {
                    UpdateToolbarMenuUI(false, bHasAttachedBoard);
                    UpdateOfficeToolbarExtraInfoPanel(false);
                }
                else
                {
                    this.m_toolBar.SetOfficeOverlay = false;
                    HideOfficeToolbarExtraInfoPanel();
                }
            }

            // The base call runs for every path that did not return early, including hide and
            // show, so m_overlayMode and the saved value update there.
            base.m_toolbar_SmartInkActivationChanged(newMode, bSaveValue, animate, bApplyToAllOverlays);
            // Reapplied after the mode change because SetToolbarState coerces the state according
            // to the new m_overlayMode.
            SetToolbarState(m_toolbarState);

            //special case where we always want to show 
            if (_bAlwaysOnMode && !bHasAttachedBoard)
            {
                // Runs after the base call so it overrides whatever the base did with the window;
                // the menu is active for any mode except DisabledMode.
                ShowOverlayWindow();
                UpdateToolbarMenuUI(newMode != OverlayMode.DisabledMode, false);
                UpdateOfficeToolbarExtraInfoPanel(true);
            }
        }

        /// <summary>
        /// Sets the toolbar flags for the active or inactive menu layout. bHasAttachedBoard only
        /// matters for the inactive layout, where the office-overlay flag is cleared when always-on
        /// mode is set and no board is attached.
        /// </summary>
        private void UpdateToolbarMenuUI(bool bSMARTInk, bool bHasAttachedBoard = true)
        {
            if (m_toolBar != null)
            {
                if (bSMARTInk)
                {
                    this.m_toolBar.SetOfficeOverlay = false;
                    this.m_toolBar.ToolbarMenuSMARTInkActive = true;
                    this.m_toolBar.ToolbarControlSMARTInkActive = true;
                    // In always-on mode only the menu is docked and the active menu panel is
                    // removed; otherwise the docked menu opens expanded.
                    if (_bAlwaysOnMode)
                    {
                        this.m_toolBar.ToolbarRenderState = ToolbarMain.ToolbarDisplayState.OpenWithMenuOnlyDocked;
                        this.m_toolBar.MenuPanelActive = null;
                    }
                    else
                    {
                        m_toolBar.ToolbarRenderState = ToolbarMain.ToolbarDisplayState.OpenWithMenuDockedButExpanded;
                    }

                }
                else
                {
                    if (bHasAttachedBoard)
                    {
                        this.m_toolBar.SetOfficeOverlay = true;
                    }
                    else
                    {
                        this.m_toolBar.SetOfficeOverlay = !_bAlwaysOnMode;
                    }

                    this.m_toolBar.ToolbarMenuSMARTInkActive = false;
                    this.m_toolBar.ToolbarControlSMARTInkActive = false;
                    m_toolBar.ToolbarRenderState = ToolbarMain.ToolbarDisplayState.OpenWithMenu;
                }
            }
        }

        /// <summary>
        /// Shows the info panel and sets its active flag, creating it first if needed, so callers
        /// need no null check.
        /// </summary>
        private void UpdateOfficeToolbarExtraInfoPanel(bool bSMARTInk)
        {
            CreateOfficeToolbarExtraInfoPanelIfNotYet();

            _toolbarExtraInfoPanel.Visibility = System.Windows.Visibility.Visible;
            _toolbarExtraInfoPanel.SetSMARTInkActive(bSMARTInk);
        }

        /// <summary>
        /// Collapses rather than removes the panel, so the same instance is reused when it is shown
        /// again.
        /// </summary>
        private void HideOfficeToolbarExtraInfoPanel()
        {
            CreateOfficeToolbarExtraInfoPanelIfNotYet();

            _toolbarExtraInfoPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Assigns the panel to MenuPanelInfo only at creation; when the no-add-in panel later
        /// replaces MenuPanelInfo, a later call here does not put this panel back.
        /// </summary>
        private void CreateOfficeToolbarExtraInfoPanelIfNotYet()
        {
            if (_toolbarExtraInfoPanel == null)
            {
                _toolbarExtraInfoPanel = new OfficeToolbarExtraInfoPanel();

                if (m_toolBar != null)
                {
                    m_toolBar.MenuPanelInfo = _toolbarExtraInfoPanel;
                }
            }
        }

        /// <summary>
        /// The base handler runs first; afterwards only the show-foreground-only setting is
        /// handled. The new value changes the flag but triggers no toolbar or window update here.
        /// </summary>
        public override void SettingUpdated(string settingSubtype, Object newValue)
        {
            base.SettingUpdated(settingSubtype, newValue);
            //we need to do something specific for overlay
            switch (settingSubtype)
            {
                case Settings.SHOWFOREGROUNDONLY_SUBTYPE:
                    if ((newValue != null) && newValue is Int32)
                    {
                        _bAlwaysOnMode = ((int)newValue == 1);
                        if (_bAlwaysOnMode && !SettingsHelper.IsMPPEInstalledAndActivated())
                        {
                            _bAlwaysOnMode = false; //this is the case where it was updated to be true but mppe is not installed
                            return;
                        }
                    }
                    else
                    {
                        // A null or non-integer value turns always-on mode off.
                        _bAlwaysOnMode = false;//safety, return to not always in front if we hit bad values
                    }
                    break;
            }
        }

        /// <summary>
        /// Only when a board is attached is the requested state coerced; otherwise it is passed
        /// through unchanged.
        /// </summary>
        public override void SetToolbarState(ToolbarState state)
        {
            //if the office overlay is deactivated, we want to coerce the toolbar back to being minimized so the user
            //isn't left thinking that it will write over print friendly mode
            //likewise if the office overlay is in write mode and the toolbar is minimized, we want to make it always full sized
            //optimally in future, we would just disable the locative buttons on office when they are not in write mode, but
            //we don't love the panels enough to rewrite things just so

            ToolbarState currState = state;
            BoardInfo board = BoardInfo.GetInstance();
            if (board.HasAttachedBoard())
            {
                // Minimized becomes Collapsed only when the add-in is active and the mode is write
                // or disabled.
                if (currState == ToolbarState.Minimized && AddInIsActive && ((m_overlayMode == OverlayMode.Office_Write) || (m_overlayMode == OverlayMode.DisabledMode)))
                {
                    currState = ToolbarState.Collapsed;
                }
                else if (state == ToolbarState.Collapsed && (m_overlayMode != OverlayMode.Office_Write && m_overlayMode != OverlayMode.DisabledMode))
                {
                    // A collapsed request in any mode other than write or disabled becomes
                    // Minimized, whether or not the add-in is active.
                    currState = ToolbarState.Minimized;
                }
            }
            // The coerced value goes to the base, while m_toolbarState itself is left to the base
            // class to keep.
            base.SetToolbarState(currState);
        }

        /// <summary>
        /// Dispatches one add-in message by its "Type" entry. The dictionary indexer throws when
        /// "Type" is missing; the other keys are read with TryGetValue, except "HWND" in the hide
        /// and show cases.
        /// </summary>
        public void ProcessMessage(Dictionary<string, string> messageData)
        {
            String mType = messageData["Type"];

            // A registration carries "Register"; if it is missing nothing happens, and if it
            // cannot be parsed it counts as false, which selects Office_NonWrite.
            if (mType == "WindowRegistered")
            {
                string s = null;
                messageData.TryGetValue("Register", out s);
                if (s != null)
                {
                    Boolean bRegister = false;
                    Boolean.TryParse(s, out bRegister);
                    //update to the state we recieved from the UI
                    //it's just a UI mode change. 

                    _bProcessingAddinMessage = true;//so that we don't loop infinitely
                    // Passes false for bSaveValue so a mode reported by the add-in is not stored
                    // as the user's choice.
                    this.m_toolbar_SmartInkActivationChanged(bRegister ? OverlayMode.Office_Write : OverlayMode.Office_NonWrite, false);
                    _bProcessingAddinMessage = false;

                    // Runs after the registration mode has been applied, so an enabled startup
                    // setting overrides it with the print-friendly mode and closes any hint
                    // bubble.
                    if (bRegister && !bFirstWindowRegistrationReceived)//apply the starting mode from the settings when we get the first registration
                    {
                        //is app start mode == write
                        object val = Settings.GetSettingValue(null, Settings.OFFICEACETATEMODE_SUBTYPE, null);
                        Settings.OFFICEOVERLAYMODE startupMode = val != null && val is int ? (Settings.OFFICEOVERLAYMODE)val : Settings.OFFICEOVERLAYMODE.OFFICE_DISABLED;

                        if (startupMode == Settings.OFFICEOVERLAYMODE.OFFICE_ENABLED)
                        {
                            this.m_toolbar_SmartInkActivationChanged(OverlayMode.SmartInkPrintFriendlyMode);
                            ClosePenColorNotificationBubble();
                            bFirstWindowRegistrationReceived = true;
                        }
                    }
                }
            }
            else if (mType == "OverlayMessage" && m_toolBar != null)
            {
                string s = null;
                messageData.TryGetValue("SubType", out s);
                // Messages that carry no pens tab remove the tool panel and collapse the info
                // panel; the title source is reassigned, presumably so the toolbar picks up the
                // changed title.
                if (s == "noofficepenstab")
                {
                    this._bNoPensTabSuport = true;
                    m_toolBar.TitleSource = this;
                    m_toolBar.MenuPanelInactive = null;
                    m_toolBar.SetOfficeOverlay = false;
                    this.HideOfficeToolbarExtraInfoPanel();
                }
                else if (s == "resetofficepenstab")
                {
                    // Cleared before AddInIsActive is set, because the setter reads the flag to
                    // decide whether to install the tool panel.
                    this._bNoPensTabSuport = false;
                    m_toolBar.TitleSource = this;
                    m_toolBar.MenuPanelInactive = null;
                    this.AddInIsActive = true;
                    m_toolBar.SetOfficeOverlay = true;

                    // With no board attached, the office-overlay flag set just above is cleared
                    // again.
                    if (!BoardInfo.GetInstance().HasAttachedBoard())
                    {
                        m_toolBar.SetOfficeOverlay = false;
                    }
                }
                else if (s == "addinshuttingdown")
                {
                    // The setter swaps in the no-add-in panel and may leave write mode, as
                    // described on AddInIsActive.
                    this.AddInIsActive = false;
                }

                else if (s == "HideOverlay")
                {
                    // Starts at 0; a missing or unparsable "HWND" leaves it at 0 before the
                    // comparison with the attached window handle.
                    Int32 hwnd = 0;
                    try
                    {
                        string str = messageData["HWND"];
                        hwnd = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)//do nothing, in this case we hide anyway
                    {
                    }

                    // Hiding applies only to this overlay when the handle matches its attached
                    // window; TemporarilyHide keeps the current mode.
                    if (hwnd == m_hWndAttached.ToInt32())//all windows attached from this connection
                    {
                        base.TemporarilyHide(true);
                    }
                }
                else if (s == "ShowOverlay")
                {
                    Int32 hwnd = 0;
                    try
                    {
                        string str = messageData["HWND"];
                        hwnd = Int32.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (Exception)//do nothing, in this case we will show anyway
                    {
                    }

                    if (hwnd == m_hWndAttached.ToInt32())//all windows attached from this connection
                    {
                        base.TemporarilyHide(false);
                    }
                }
                else if (s == "ClearAllInk")
                {
                    // Clears ink through the base class; no mode or toolbar state changes.
                    this.ClearInk();
                }
                else//rechecking origin here in case the msg didn't pass a hwnd
                {
                    // Reapplies the coerced toolbar state for every remaining subtype, including
                    // unknown ones.
                    SetToolbarState(this.m_toolbarState);
                    if (s == "showchoosecolorbubble")
                    {
                        // No hint is shown while the toolbar context menu is open.
                        if (!m_toolBar.IsContextMenuShown())
                            this.ShowPenColorNotificationBubble(false);
                    }
                    else if (s == "showeraserbubble")
                    {
                        if (!m_toolBar.IsContextMenuShown())
                            this.ShowPenColorNotificationBubble(true);
                    }
                }

            }

        }


        /// <summary>
        /// Shows the pen-colour or eraser hint next to the toolbar arrow. It returns without
        /// showing anything unless the mode is write or disabled, the popup setting is enabled, and
        /// that kind of hint has not been shown yet; an existing bubble is replaced.
        /// </summary>
        private void ShowPenColorNotificationBubble(bool bEraser)
        {
            if (m_overlayMode != OverlayMode.Office_Write && m_overlayMode != OverlayMode.DisabledMode)
                //a bubble arrow that is not off of the screen indicates to the user they are in write mode
                return;

            //Don't show the notification bubble if it is disabled TOOLBAR-900
            object val = Settings.GetSettingValue(null, Settings.OFFICEPENERASERPOPUPMODE_SUBTYPE, null);
            // A missing or non-integer setting counts as enabled.
            Settings.OFFICPENERASERPOPUPMODE penEraserPopupSetting = val != null && val is int ? (Settings.OFFICPENERASERPOPUPMODE)val : Settings.OFFICPENERASERPOPUPMODE.OFFICEPENERASERPOP_ENABLED;
            if (penEraserPopupSetting == Settings.OFFICPENERASERPOPUPMODE.OFFICEPENERASERPOP_DISABLED)
                return;

            // The two checks together let a pen hint follow an eraser hint and the reverse, but
            // never a second hint of the same kind.
            if (m_iEraserNotiCount >= 1)
            {
                if (bEraser)
                    return;
            }

            if (m_iPenNotiCount >= 1)
            {
                if (!bEraser)
                    return;
            }

            // Counted before the toolbar check below, so a hint skipped because there is no
            // toolbar still uses up its one showing.
            if (bEraser)
                m_iEraserNotiCount++;
            else
                m_iPenNotiCount++;

            // The old bubble is closed without clearing hWndNotificationBubble; bubble_Loaded sets
            // that handle again for the new one.
            if (this.m_notiBubble != null)
            {
                this.m_notiBubble.Close();
                this.m_notiBubble = null;
            }

            if (m_toolBar != null)
            {
                Point arrowLocation;
                // Screen pixels; below they are divided by the DPI factors to get
                // device-independent units for the bubble.
                Rect r = NativeInteropHelpers.GetWindowRectEx(m_hWndAttached); //this is in screen coords
                SkinType skin = XAMLHelpers.GetCurrentSkinType();
                bool bArrowDown = true;
                // The Classic skin points the arrow up; an invisible toolbar also forces it up.
                if (skin == SkinType.Classic)
                    bArrowDown = false;
                Point centerOfWindow;
                if (m_toolBar.IsVisible)
                {
                    arrowLocation = m_toolBar.GetArrowLocation();
                }
                else
                {
                    // Example: window Left 100, Top 200, Width 800, Height 600 gives centre (500,
                    // 500); DivideByDPI turns that into device-independent units.
                    centerOfWindow = new Point((r.Left + r.Width / 2), (r.Top + r.Height / 2));
                    arrowLocation = DPIUtils.DivideByDPI(centerOfWindow);
                    bArrowDown = false;
                }
                // The attached window's rectangle, in device-independent units, passed to the
                // bubble as bounds.
                Rect bounds = new Rect(r.Left / DPIUtils.DPIX, r.Top / DPIUtils.DPIY, r.Width / DPIUtils.DPIX, r.Height / DPIUtils.DPIY);


                SMARTInkToolbar.ToolBarLocation loc = m_toolBar.Location; //where is the toolbar docked

                // The bubble gets ShowPenToolRibbon as its callback, so its button sends the event
                // to the add-in like the tool panel does.
                m_notiBubble = new ToolNotificationBubble(arrowLocation, bounds, loc.Dock, bEraser, bArrowDown, ShowPenToolRibbon);
                m_notiBubble.Loaded += new RoutedEventHandler(bubble_Loaded);

                this.m_notiBubble.Show();

            }
        }

        /// <summary>
        /// Runs once the bubble window exists: it records the handle, makes the bubble transparent
        /// and puts it in z order, then makes it opaque only if its corners are checked to lie over
        /// the attached window.
        /// </summary>
        void bubble_Loaded(object sender, RoutedEventArgs e)//hide this bubble until we can guarantee it's position
        {
            // Without this handle WindowPositionsUpdated returns at once, so it has to be set
            // before that call.
            hWndNotificationBubble = new System.Windows.Interop.WindowInteropHelper(m_notiBubble).Handle;
            m_notiBubble.Opacity = 0;
            WindowPositionsUpdated(false);//update its z order


            if (m_toolBar == null)
                return;
            // A hidden toolbar means the bubble points at the window centre, so it is shown
            // without the corner test.
            if (m_toolBar.IsVisible)
            {
                //now, tha main purpose of this element is to block input from the toolbar when the user is looking at the 
                //notification but writing on "applications" so that the notification bubble itself cannot be clicked on.
                //we initially want it to be invisiable until we can guarantee where it works.
                //we need to place it slightly inside the office window so we about 10px on each side so as to not trigger a
                //click on the false button

                Point arrowLocation = m_toolBar.GetArrowLocation();//where is the arrow, in dev-independent pixels
                double left = m_notiBubble.Left * DPIUtils.DPIX;//convert to screen coordinates
                double top = m_notiBubble.Top * DPIUtils.DPIY;  // and just in case, this whole thing won't work for dpi of 2 and over.
                double width = m_notiBubble.ActualWidth * DPIUtils.DPIX;//convert to screen coordinates
                double height = m_notiBubble.ActualHeight * DPIUtils.DPIY;//convert to screen coordinates
                // The bubble rectangle converted to screen pixels, so it can be compared with the
                // window rectangle and the points passed to WindowFromPoint.
                Rect outbounds = new Rect(left, top, width, height);
                outbounds.Intersect(NativeInteropHelpers.GetWindowRectEx(m_hWndAttached));
                // Rect.Intersect yields Rect.Empty when there is no overlap, so the untrimmed
                // bubble rectangle is used instead.
                if (outbounds == Rect.Empty)
                    outbounds = new Rect(left, top, width, height); //in this case there was no intersection
                // Each edge moves 10 device-independent units inward, scaled to pixels, e.g. 12.5
                // px per side at a factor of 1.25.
                outbounds.Inflate(-10 * DPIUtils.DPIX, -10 * DPIUtils.DPIY);//make sure the entire bounds are inside the arrow

                Point upperLeftBound = new Point(outbounds.Left, outbounds.Top);
                Point upperRightBound = new Point(outbounds.Right, outbounds.Top);
                Point lowerLeftBound = new Point(outbounds.Left, outbounds.Bottom);
                Point lowerRightBound = new Point(outbounds.Right, outbounds.Bottom);

                // The two corners on the toolbar side are pulled to 100 units from the arrow, into
                // the window. For Dock.Right with arrow X 1500 and DPIX 1.25, both right corners
                // get X = (1500 − 100) × 1.25 = 1750.
                switch (m_toolBar.Location.Dock)//we can check if the other points in the arrow image are in the visible window
                {
                    case System.Windows.Controls.Dock.Right://just the top points
                        upperRightBound.X = (arrowLocation.X - 100) * DPIUtils.DPIX;
                        lowerRightBound.X = (arrowLocation.X - 100) * DPIUtils.DPIX;
                        break;
                    case System.Windows.Controls.Dock.Left: //just the bottom points
                        upperLeftBound.X = (arrowLocation.X + 100) * DPIUtils.DPIX;
                        lowerLeftBound.X = (arrowLocation.X + 100) * DPIUtils.DPIX;
                        break;
                    case System.Windows.Controls.Dock.Top: //and right point
                        upperLeftBound.Y = (arrowLocation.Y + 100) * DPIUtils.DPIY;
                        upperRightBound.Y = (arrowLocation.Y + 100) * DPIUtils.DPIY;
                        break;
                    case System.Windows.Controls.Dock.Bottom://and left point
                        lowerRightBound.Y = (arrowLocation.Y - 100) * DPIUtils.DPIY;
                        lowerLeftBound.Y = (arrowLocation.Y - 100) * DPIUtils.DPIY;
                        break;
                }


                // Each corner is tested through hit-testing, so a window covering the attached
                // window at that point fails the test.
                bool bUpperLeft = PointInWindow(upperLeftBound, m_hWndAttached);
                bool bUpperRight = PointInWindow(upperRightBound, m_hWndAttached);
                bool bLowerLeft = PointInWindow(lowerLeftBound, m_hWndAttached);
                bool bLowerRight = PointInWindow(lowerRightBound, m_hWndAttached);

                // If any corner fails, the bubble stays in place at opacity 0 and is never shown.
                if (bUpperLeft && bUpperRight && bLowerLeft && bLowerRight)//then we're good to show the window
                {
                    m_notiBubble.Opacity = 1;
                    m_notiBubble.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                // With the toolbar hidden, the bubble is made visible without the corner checks.
                m_notiBubble.Opacity = 1;
                m_notiBubble.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// True when the top-level ancestor of the window under the screen point is hWndPtr; the
        /// handles are compared as 32-bit integers.
        /// </summary>
        private Boolean PointInWindow(Point pt, IntPtr hWndPtr)
        {
            // The coordinates are truncated to whole pixels.
            System.Drawing.Point ptn = new System.Drawing.Point((int)pt.X, (int)pt.Y);
            IntPtr hWndFromPoint = NativeInterop.GetInstance().WindowFromPoint(ptn);

            if (GetTopLevelParent(hWndFromPoint) == hWndPtr.ToInt32())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Climbs GetParent links until none is left and returns the last handle reached; a zero
        /// handle returns zero.
        /// </summary>
        private int GetTopLevelParent(IntPtr hWnd)
        {
            IntPtr hWndStart = hWnd;
            IntPtr hWndParent = NativeInteropMethods.GetParent(hWndStart);
            while (hWndParent != IntPtr.Zero)
            {
                hWndStart = hWndParent;
                hWndParent = NativeInteropMethods.GetParent(hWndStart);
            }
            return hWndStart.ToInt32();
        }

        /// <summary>
        /// Called by the base class when window positions change, and by bubble_Loaded. It closes
        /// the bubble if the context menu is open or the window is minimized, otherwise it
        /// re-stacks the bubble.
        /// </summary>
        protected override void WindowPositionsUpdated(bool bIsIconic)
        {
            // Returns when there is no bubble, it is not visible, or the handle was cleared by
            // ClosePenColorNotificationBubble.
            if (m_notiBubble == null || !m_notiBubble.IsVisible || hWndNotificationBubble == IntPtr.Zero)
                return;

            if (m_toolBar != null)
            {
                if (m_toolBar.IsContextMenuShown() || bIsIconic)
                {
                    ClosePenColorNotificationBubble();
                    return;
                }
            }


            if (m_toolBar != null)
            {
                // The bubble is stacked against the toolbar when the toolbar is visible, otherwise
                // against the attached window.
                IntPtr refWindow = m_toolBar.IsVisible ? m_toolBar.HWND : m_hWndAttached;
                // GW_HWNDPREV gives the window just above the reference window; inserting the
                // bubble after it places the bubble directly above the reference window. A zero
                // result lets SetWindowPos treat it as the top of the order.
                IntPtr hWndAbove = NativeInteropMethods.GetWindow(refWindow, NativeInteropMethods.GetWindow_Cmd.GW_HWNDPREV);


                // Only the z order changes: SWP_NOMOVE and SWP_NOSIZE ignore the zero coordinates,
                // and SWP_NOACTIVATE leaves focus with the host.
                NativeInteropMethods.SetWindowPos(hWndNotificationBubble, hWndAbove, 0, 0, 0, 0,
                    NativeInteropMethods.SetWindowPosFlags.SWP_NOACTIVATE |
                    NativeInteropMethods.SetWindowPosFlags.SWP_NOMOVE |
                    NativeInteropMethods.SetWindowPosFlags.SWP_NOSIZE);
            }
        }

        /// <summary>
        /// Sends only Type and SubType, unlike ShowPenToolRibbon, which also adds the window
        /// handle.
        /// </summary>
        public void SendOverlayMessageToAddin(string overlayMessage)
        {
            Dictionary<string, string> messageToAddin = new Dictionary<string, string>();
            messageToAddin["Type"] = "OverlayMessage";
            messageToAddin["SubType"] = overlayMessage;
            m_helper.SendAddinMessage(m_hWndAttached, messageToAddin);
        }

        public override void Close()
        {
            // Runs before the bubble is closed and the base close, using the application type
            // chosen in the constructor.
            OfficeAddinUtils.UninstallOfficeAddin(_currentAppType, true);
            this.ClosePenColorNotificationBubble();
            base.Close();
        }

        /// <summary>
        /// Clears the handle first so WindowPositionsUpdated stops acting on a window that is being
        /// closed; safe to call when no bubble exists.
        /// </summary>
        private void ClosePenColorNotificationBubble()
        {
            if (m_notiBubble != null)
            {
                hWndNotificationBubble = IntPtr.Zero;
                m_notiBubble.Close();
                m_notiBubble = null;
            }
        }

        /// <summary>
        /// Handles only "closeBubble"; every other request is dropped and not passed to the base
        /// class.
        /// </summary>
        protected override void HandleMenuActionRequest(string requestType, params object[] args)
        {
            if (requestType == "closeBubble")
            {
                ClosePenColorNotificationBubble();
            }
        }

        /// <summary>
        /// Callback for the tool panel and the bubble. It hides the context menu, shows the eraser
        /// hint for the eraser event, and then forwards the event ID with the attached window
        /// handle to the add-in; without a toolbar nothing is sent.
        /// </summary>
        internal void ShowPenToolRibbon(string eventID)
        {
            if (m_toolBar != null)
            {
                m_toolBar.HideContextMenu();

                // ShowPenColorNotificationBubble still applies its mode, setting and show-once
                // checks.
                if (eventID == "ChangeToolToEraser")
                {
                    this.ShowPenColorNotificationBubble(true);
                }

                Dictionary<string, string> messageToAddin = new Dictionary<string, string>();
                messageToAddin["Type"] = "OverlayMessage";
                messageToAddin["SubType"] = eventID;
                // IntPtr.ToString writes the handle as a decimal number.
                messageToAddin["HWND"] = m_hWndAttached.ToString();
                m_helper.SendAddinMessage(m_hWndAttached, messageToAddin);
            }
        }

        private bool _addInIsActive;
        /// <summary>
        /// The setter does more than store the value: it swaps toolbar panels and may change the
        /// overlay mode, and it runs each time, even when the value is unchanged.
        /// </summary>
        public bool AddInIsActive
        {
            get
            {
                return _addInIsActive;
            }
            set
            {
                _addInIsActive = value;

                if (m_toolBar != null)
                {
                    if (value == true)
                    {
                        // The tool panel is installed only while pens-tab support is on.
                        m_toolBar.MenuPanelInactive = this._bNoPensTabSuport ? null : this._toolbarToolPanel;
                        m_toolBar.TitleSource = this;
                        // The control active flag is the inverse of board attachment: true only
                        // when no board is attached.
                        m_toolBar.ToolbarControlSMARTInkActive = (BoardInfo.GetInstance().HasAttachedBoard()) ? false : true;
                        this.CreateOfficeToolbarExtraInfoPanelIfNotYet();
                        // Reapplied because SetToolbarState's coercion depends on AddInIsActive,
                        // which has just changed.
                        this.SetToolbarState(this.m_toolbarState);

                        //the user told us they want to start PP in write mode
                        object val = Settings.GetSettingValue(null, Settings.OFFICEACETATEMODE_SUBTYPE, null);
                        // With the add-in already marked active, this call can take the
                        // early-return branch of m_toolbar_SmartInkActivationChanged, raising
                        // WriteOverEnabled instead of changing the mode.
                        if ((val != null) && val is int && ((int)val == (int)Settings.OFFICEOVERLAYMODE.OFFICE_ENABLED))
                        {
                            this.m_toolbar_SmartInkActivationChanged(OverlayMode.SmartInkPrintFriendlyMode);
                        }
                    }
                    else
                    {
                        m_toolBar.MenuPanelInactive = null;
                        if (!this._bNoPensTabSuport)
                        {
                            // Reusing one instance keeps repeated inactive reports from creating
                            // new panels.
                            if (this._toolbarNoAddinPanel == null)//create this once
                            {
                                this._toolbarNoAddinPanel = new OfficeToolbarNoAddinPanel();
                            }
                            m_toolBar.MenuPanelInfo = this._toolbarNoAddinPanel;

                            // MSFT Ink is not installed or activated - check if the overlay is in MSFT Ink mode and bail if necessary
                            if (!AddInIsInstalled())
                            {
                                // When the add-in is not installed, the menu is forced to the
                                // active layout.
                                if (!m_toolBar.ToolbarMenuSMARTInkActive)
                                {
                                    this.m_toolBar.ToolbarMenuSMARTInkActive = true;
                                }

                                if (m_overlayMode != OverlayMode.Office_NonWrite && m_overlayMode != OverlayMode.SmartInkPrintFriendlyMode)
                                {
                                    // Office_Write maps to SmartInkPrintFriendlyMode and every
                                    // other mode to Office_NonWrite; AddInIsActive is already
                                    // false, so the change reaches the base class, with bSaveValue
                                    // false.
                                    m_toolbar_SmartInkActivationChanged(m_overlayMode == OverlayMode.Office_Write ? OverlayMode.SmartInkPrintFriendlyMode : OverlayMode.Office_NonWrite, false);
                                }
                            }
                            else
                            {
                                // An installed but inactive add-in only marks the toolbar control
                                // active.
                                this.m_toolBar.ToolbarControlSMARTInkActive = true;
                            }
                        }
                        else
                        {
                            // Without pens-tab support no info panel is shown at all.
                            m_toolBar.MenuPanelInfo = null;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Chooses between the two title strings. The mode is first resolved for the hide and show
        /// cases, then mapped as if no board were attached when none is. The add-in title is
        /// returned only for write or disabled mode with an active add-in and pens-tab support, so
        /// with no board attached the default title is always returned.
        /// </summary>
        public string GetToolBarTitle(OverlayMode currentMode)
        {
            OverlayMode titleMode = currentMode;
            // For a hidden overlay the mode saved before boards were lost, _preNoBoardsState,
            // decides the title.
            if (currentMode == OverlayMode.OverlayHide)
            {
                titleMode = _preNoBoardsState;
            }
            else if (m_toolBar != null && currentMode == OverlayMode.OverlayShow)
            {
                // For a shown overlay the menu flag stands in for the mode: active maps to
                // Office_NonWrite, otherwise DisabledMode.
                titleMode = m_toolBar.ToolbarMenuSMARTInkActive ? OverlayMode.Office_NonWrite : OverlayMode.DisabledMode;
            }

            bool bHasAttachedBoard = BoardInfo.GetInstance().HasAttachedBoard();
            // Example: with no board, DisabledMode becomes Office_NonWrite and Office_Write
            // becomes SmartInkPrintFriendlyMode.
            if (!bHasAttachedBoard)
            {
                if (titleMode == OverlayMode.DisabledMode || titleMode == OverlayMode.Office_Write)
                {
                    titleMode = titleMode == OverlayMode.DisabledMode ? OverlayMode.Office_NonWrite : OverlayMode.SmartInkPrintFriendlyMode;
                }
            }

            if (_addInIsActive && !this._bNoPensTabSuport)
            {
                if (titleMode == OverlayMode.DisabledMode || titleMode == OverlayMode.Office_Write)
                {
                    return "Microsoft Ink";
                }
            }
            return "SMART Ink";
        }

        /// <summary>
        /// Fires once, five seconds after Initialize. It acts only if the add-in is still inactive
        /// and not installed, the overlay is not closing and the toolbar is loaded and visible; the
        /// prompt is then shown at most once per user, tracked by a registry value.
        /// </summary>
        private void addinConnectTimer_Tick(object sender, EventArgs e)
        {
            //we have waited at least 5 seconds for the addin to connect
            addinConnectTimer.Stop();
            if ((!AddInIsActive) && (!bIsClosing) && !AddInIsInstalled() && (m_toolBar != null && m_toolBar.IsLoaded && m_toolBar.IsVisible))
            {
                // Reapplies the inactive state through the setter, which swaps panels and may
                // leave write mode, even though the flag is already false.
                this.AddInIsActive = false; // This will force the state to Disabled mode
                if (m_toolBar.Location != null)
                {
                    // The key is opened writable so the shown flag can be stored; if the key does
                    // not exist, no prompt is shown.
                    RegistryKey ad = Registry.CurrentUser.OpenSubKey("Software\\SMART Technologies\\SMART Ink", true);
                    if (ad != null)
                    {
                        object val = ad.GetValue(Settings.OFFICE_UPGRADE_WARNING_SHOWN);
                        // Any value other than 1, or no value, lets the prompt show; after it
                        // shows, the value is set to 1.
                        if (val == null || ((int)val) != 1)
                        {
                            AddinAvailablePopup p = new AddinAvailablePopup();
                            switch (m_toolBar.Location.Dock)
                            {
                                case System.Windows.Controls.Dock.Top:
                                    // For horizontal docking the target sits at three quarters of
                                    // the toolbar width and half its height. Example: Left 0,
                                    // Width 400 and popup Width 200 give target X 300 and popup
                                    // Left 200, with the popup centred under that point.
                                    p.Target = new Point(m_toolBar.Left + ((m_toolBar.Width) * 3) / 4, m_toolBar.Top + (m_toolBar.Height / 2));
                                    p.Left = m_toolBar.Left + (((m_toolBar.Width) * 3) / 4) - (p.Width / 2);
                                    p.Top = m_toolBar.Top + m_toolBar.Height;
                                    break;
                                case System.Windows.Controls.Dock.Bottom:
                                    p.Target = new Point(m_toolBar.Left + ((m_toolBar.Width) * 3) / 4, m_toolBar.Top + (m_toolBar.Height / 2));
                                    p.Left = m_toolBar.Left + (((m_toolBar.Width) * 3) / 4) - (p.Width / 2);
                                    p.Top = m_toolBar.Top - p.Height;
                                    break;
                                case System.Windows.Controls.Dock.Left:
                                    p.Target = new Point(m_toolBar.Left + (m_toolBar.Width / 2), m_toolBar.Top + (((m_toolBar.Height) / 4) * 3));
                                    // For vertical docking the target sits at three quarters of
                                    // the height; a left-docked toolbar puts the popup 10 units to
                                    // its right.
                                    p.Left = m_toolBar.Left + m_toolBar.Width + 10;
                                    p.Top = (m_toolBar.Top + ((m_toolBar.Height * 3) / 4) - (p.Height / 2));
                                    break;
                                case System.Windows.Controls.Dock.Right:
                                    p.Target = new Point(m_toolBar.Left + (m_toolBar.Width / 2), m_toolBar.Top + (((m_toolBar.Height) / 4) * 3));
                                    // A right-docked toolbar puts the popup flush against its left
                                    // edge, with no gap.
                                    p.Left = m_toolBar.Left - p.Width;
                                    p.Top = (m_toolBar.Top + ((m_toolBar.Height * 3) / 4) - (p.Height / 2));
                                    break;
                            }
                            // The registry value is written right after the popup's timer starts,
                            // so the prompt is marked shown whether or not the user notices it.
                            p.StartTimer();
                            ad.SetValue(Settings.OFFICE_UPGRADE_WARNING_SHOWN, 1);
                        }
                        // The key is closed only when it was opened, and also when the prompt was
                        // not shown.
                        ad.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Functional-test mode reports the add-in as installed; otherwise the privileged access
        /// client is asked about the attached window.
        /// </summary>
        private Boolean AddInIsInstalled()
        {
            return bFunctionalTestMode || OfficeAddinUtils.HasInstalledAddin(m_helper.GetPrivilegedAccessClient(), m_hWndAttached) ;
        }
    }
}
