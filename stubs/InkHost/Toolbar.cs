// Stand-in for the ink host application's toolbar: a plain window with the overlay's title, its
// activation check box and the panels that the overlay hands it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using SMARTInkBase;
using SMARTInkOverlayBase;

namespace SMARTInkToolbar
{
    public class ToolBarLocation
    {
        public ToolBarLocation(Dock dock)
        {
            Dock = dock;
        }

        /// <summary>
        /// The side of the attached window that the toolbar is docked to.
        /// </summary>
        public Dock Dock { get; private set; }
    }

    public interface IToolBarTitleSource
    {
        string GetToolBarTitle(OverlayMode currentMode);
    }

    public interface IMenuRequestHandler
    {
    }

    public class ActivationConfig
    {
        public string activationLabel;
        public bool bShowActivationCheckBox;
    }

    public interface IToolbarInfoPanel
    {
        FrameworkElement GetUIComponent();
        IMenuRequestHandler MenuRequestHandler { set; }
        void SetSizingInformation(double windowWidth, double toolsPanelLeft, double toolsPanelWidth, double labelWidth);
    }

    public interface IToolbarPanel
    {
        FrameworkElement GetUIComponent();
        IMenuRequestHandler MenuRequestHandler { set; }
        ActivationConfig GetDesiredActivationConfig();
        void SetSizingInformation(double windowWidth, double toolsPanelLeft, double toolsPanelWidth, double labelWidth);
    }
}

namespace SMARTInkToolbar.View
{
    public class ToolbarMain : Window
    {
        public enum ToolbarDisplayState
        {
            OpenWithMenu,
            OpenWithMenuDockedButExpanded,
            OpenWithMenuOnlyDocked
        }

        private readonly CheckBox m_activation = new CheckBox();
        private readonly ContentControl m_menu = new ContentControl();
        private readonly ContentControl m_info = new ContentControl();
        private IToolbarPanel m_menuPanelActive;
        private IToolbarPanel m_menuPanelInactive;
        private IToolbarInfoPanel m_menuPanelInfo;
        private bool m_bMenuSMARTInkActive;

        public ToolbarMain()
        {
            WindowStyle = WindowStyle.ToolWindow;
            ResizeMode = ResizeMode.NoResize;
            // A set size, as the overlay places its popup from Width and Height: wide enough for
            // the check box, the tool panel and the info panel in one row, and tall enough for the
            // title bar and two lines of text.
            Width = 1080;
            Height = 90;
            ShowInTaskbar = false;
            Topmost = true;
            ContextMenu = new ContextMenu();
            StackPanel content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(m_activation);
            content.Children.Add(m_menu);
            content.Children.Add(m_info);
            Content = content;
            Location = new ToolBarLocation(Dock.Top);
            m_activation.Click += (sender, e) =>
            {
                if (SmartInkActivationChanged != null)
                {
                    SmartInkActivationChanged(m_activation.IsChecked == true ? OverlayMode.Office_NonWrite : OverlayMode.DisabledMode);
                }
            };
        }

        /// <summary>
        /// Raised when the user turns the activation check box on or off.
        /// </summary>
        internal event Action<OverlayMode> SmartInkActivationChanged;

        public IToolBarTitleSource TitleSource { get; set; }

        public bool SetOfficeOverlay { get; set; }

        public ToolbarDisplayState ToolbarRenderState { get; set; }

        public ToolBarLocation Location { get; private set; }

        public IntPtr HWND
        {
            get { return new WindowInteropHelper(this).Handle; }
        }

        public bool ToolbarControlSMARTInkActive
        {
            get { return m_activation.IsChecked == true; }
            set { m_activation.IsChecked = value; }
        }

        /// <summary>
        /// Chooses the menu panel: the active one while on, the inactive one while off.
        /// </summary>
        public bool ToolbarMenuSMARTInkActive
        {
            get { return m_bMenuSMARTInkActive; }
            set { m_bMenuSMARTInkActive = value; ShowPanels(); }
        }

        public IToolbarPanel MenuPanelActive
        {
            set { m_menuPanelActive = value; ShowPanels(); }
        }

        public IToolbarPanel MenuPanelInactive
        {
            set { m_menuPanelInactive = value; ShowPanels(); }
        }

        public IToolbarInfoPanel MenuPanelInfo
        {
            set { m_menuPanelInfo = value; ShowPanels(); }
        }

        public bool IsContextMenuShown()
        {
            return ContextMenu.IsOpen;
        }

        public void HideContextMenu()
        {
            ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// The middle of the menu panel's lower edge, where a bubble's arrow points, in
        /// device-independent units.
        /// </summary>
        public Point GetArrowLocation()
        {
            return DPIUtils.DivideByDPI(m_menu.PointToScreen(new Point(m_menu.ActualWidth / 2, m_menu.ActualHeight)));
        }

        /// <summary>
        /// Titles the toolbar for a mode, through the title source when there is one.
        /// </summary>
        internal void ShowMode(OverlayMode mode)
        {
            Title = TitleSource != null ? TitleSource.GetToolBarTitle(mode) : mode.ToString();
        }

        /// <summary>
        /// A minimized toolbar keeps its title bar only.
        /// </summary>
        internal void ApplyState(ToolbarState state)
        {
            ((UIElement)Content).Visibility = state == ToolbarState.Minimized ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ShowPanels()
        {
            IToolbarPanel menuPanel = m_bMenuSMARTInkActive ? m_menuPanelActive : m_menuPanelInactive;
            m_menu.Content = menuPanel != null ? menuPanel.GetUIComponent() : null;
            m_info.Content = m_menuPanelInfo != null ? m_menuPanelInfo.GetUIComponent() : null;
            ActivationConfig config = menuPanel != null ? menuPanel.GetDesiredActivationConfig() : null;
            if (config != null)
            {
                m_activation.Content = config.activationLabel;
                m_activation.Visibility = config.bShowActivationCheckBox ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
