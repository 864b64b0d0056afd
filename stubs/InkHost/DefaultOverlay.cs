// Stand-in for the ink host application's default overlay: a transparent ink window over the
// attached window, and the toolbar docked at its top.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SMARTInkBase;
using SMARTInkOverlayBase;
using SMARTInkToolbar.View;
using SMARTInkWindowTracker;

namespace SMARTInkDefaultOverlay
{
    public class SMARTDefaultOverlay : IOverlay
    {
        protected IOverlayHelper m_helper;
        protected IntPtr m_hWndAttached;
        protected ToolbarMain m_toolBar;
        protected OverlayMode m_overlayMode = OverlayMode.DisabledMode;
        /// <summary>
        /// The mode before the last change to OverlayHide or OverlayShow.
        /// </summary>
        protected OverlayMode _preNoBoardsState = OverlayMode.DisabledMode;
        protected ToolbarState m_toolbarState = ToolbarState.Collapsed;
        protected bool bIsClosing;

        private Window m_overlayWindow;
        private InkCanvas m_inkCanvas;
        private bool m_bOverlayShown;
        private bool m_bTemporarilyHidden;
        private readonly DispatcherTimer m_trackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        public SMARTDefaultOverlay()
        {
        }

        /// <summary>
        /// Attaches to the main window of the first running process of that name that has one,
        /// and makes the toolbar, which Initialize shows.
        /// </summary>
        public SMARTDefaultOverlay(IOverlayHelper helper, IProcessInfo processInfo, IWindowTracker windowTracker)
        {
            m_helper = helper;
            m_toolBar = new ToolbarMain();
            m_toolBar.SmartInkActivationChanged += mode => m_toolbar_SmartInkActivationChanged(mode);
            m_toolBar.ContextMenuOpening += (sender, e) => HandleMenuActionRequest("closeBubble");
            foreach (Process process in Process.GetProcessesByName(processInfo.ProcessName ?? ""))
            {
                if (m_hWndAttached == IntPtr.Zero)
                {
                    m_hWndAttached = process.MainWindowHandle;
                }
            }
        }

        public virtual IOverlay CreateOverlay(IOverlayHelper helper, IProcessInfo processInfo, IWindowTracker windowTracker)
        {
            return new SMARTDefaultOverlay(helper, processInfo, windowTracker);
        }

        /// <summary>
        /// Creates the ink window and shows the toolbar, then follows the attached window.
        /// </summary>
        public virtual void Initialize()
        {
            m_inkCanvas = new InkCanvas { Background = new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)) };
            m_overlayWindow = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                Topmost = true,
                Content = m_inkCanvas
            };
            m_toolBar.ShowMode(m_overlayMode);
            m_toolBar.Show();
            m_trackTimer.Tick += (sender, e) => TrackAttachedWindow();
            m_trackTimer.Start();
            TrackAttachedWindow();
        }

        /// <summary>
        /// Keeps the new mode and shows the ink window in the modes that ink on it. This host has
        /// one overlay and saves no mode, so the other arguments change nothing here.
        /// </summary>
        protected virtual void m_toolbar_SmartInkActivationChanged(OverlayMode newMode, bool bSaveValue = true, bool animate = true, bool bApplyToAllOverlays = false)
        {
            if (newMode >= OverlayMode.OverlayHide && m_overlayMode < OverlayMode.OverlayHide)
            {
                _preNoBoardsState = m_overlayMode;
            }
            m_overlayMode = newMode;
            if (newMode == OverlayMode.Office_NonWrite || newMode == OverlayMode.SmartInkPrintFriendlyMode || newMode == OverlayMode.OverlayShow)
            {
                ShowOverlayWindow();
            }
            else
            {
                HideOverlayWindow();
            }
            if (m_toolBar != null)
            {
                m_toolBar.ShowMode(newMode);
            }
        }

        public virtual void SetToolbarState(ToolbarState state)
        {
            m_toolbarState = state;
            if (m_toolBar != null)
            {
                m_toolBar.ApplyState(state);
            }
        }

        public virtual void SettingUpdated(string settingSubtype, object newValue)
        {
        }

        protected void ShowOverlayWindow()
        {
            m_bOverlayShown = true;
            UpdateOverlayWindow();
        }

        protected void HideOverlayWindow()
        {
            m_bOverlayShown = false;
            UpdateOverlayWindow();
        }

        /// <summary>
        /// Hides the ink window while hide is true, whatever the mode.
        /// </summary>
        protected void TemporarilyHide(bool hide)
        {
            m_bTemporarilyHidden = hide;
            UpdateOverlayWindow();
        }

        protected void ClearInk()
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.Strokes.Clear();
            }
        }

        public virtual void Close()
        {
            bIsClosing = true;
            m_trackTimer.Stop();
            if (m_overlayWindow != null)
            {
                m_overlayWindow.Close();
            }
            if (m_toolBar != null)
            {
                m_toolBar.Close();
            }
        }

        /// <summary>
        /// Called after each look at the attached window; bIsIconic tells that it is minimized.
        /// </summary>
        protected virtual void WindowPositionsUpdated(bool bIsIconic)
        {
        }

        protected virtual void HandleMenuActionRequest(string requestType, params object[] args)
        {
        }

        private void UpdateOverlayWindow()
        {
            if (m_overlayWindow == null)
            {
                return;
            }
            if (m_bOverlayShown && !m_bTemporarilyHidden && m_hWndAttached != IntPtr.Zero)
            {
                m_overlayWindow.Show();
            }
            else
            {
                m_overlayWindow.Hide();
            }
        }

        /// <summary>
        /// Lays the ink window over the attached window and docks the toolbar at its top.
        /// </summary>
        private void TrackAttachedWindow()
        {
            if (m_hWndAttached == IntPtr.Zero)
            {
                return;
            }
            Rect bounds = NativeInteropHelpers.GetWindowRectEx(m_hWndAttached);
            bool bIsIconic = bounds.IsEmpty || IsIconic(m_hWndAttached);
            if (!bIsIconic)
            {
                m_overlayWindow.Left = bounds.Left / DPIUtils.DPIX;
                m_overlayWindow.Top = bounds.Top / DPIUtils.DPIY;
                m_overlayWindow.Width = bounds.Width / DPIUtils.DPIX;
                m_overlayWindow.Height = bounds.Height / DPIUtils.DPIY;
                m_toolBar.Left = m_overlayWindow.Left + (m_overlayWindow.Width - m_toolBar.ActualWidth) / 2;
                m_toolBar.Top = m_overlayWindow.Top;
            }
            WindowPositionsUpdated(bIsIconic);
        }
    }
}
