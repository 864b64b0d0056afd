/*
 * Toolbar panel whose buttons choose the select, pen, highlighter and eraser tools and open the
 * color chooser. Each click handler turns its button into a fixed command string and passes it to
 * the callback given to the constructor. The panel also gives the toolbar an activation config,
 * with a localized label and a visible check box, and fills its labels from localized strings,
 * changing the font or margins for some locales.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SMARTInkToolbar;
using SMARTInkBase;

namespace PrinoVia
{
    /// <summary>
    /// Interaction logic for OfficeToolbarToolPanel.xaml
    /// </summary>
    public partial class OfficeToolbarToolPanel : UserControl, IToolbarPanel, IToolbarInfoPanel
    {
        /// <summary>
        /// buttonClickedEvent may be null, in which case the button clicks are silently ignored.
        /// </summary>
        public OfficeToolbarToolPanel(Action<string> buttonClickedEvent)
        {
            ResourceDictionary toolbarResDictionary = XAMLHelpers.GetDictionary("SMARTInkToolbar", "ToolbarMenu", true);

            if (toolbarResDictionary != null)
                Resources.MergedDictionaries.Add(toolbarResDictionary);

            // create activation label and check box config
            _activationConfig = new ActivationConfig();
            // The config is built before InitializeComponent, so it already exists by the time the
            // toolbar asks for it.
            _activationConfig.activationLabel = StringConstants.STR_ACTIVATESMARTINK;
            _activationConfig.bShowActivationCheckBox = true;

            _buttonClickedEvent = buttonClickedEvent;

            InitializeComponent();

            TranslateContents();
        }

        void TranslateContents()
        {
            LocalizationUtils localizationUtils = LocalizationUtils.GetInstance();
            string locale = localizationUtils.GetLocale();

            switch (locale)
            {
                case "zh_TW":
                    FontFamily = new FontFamily("MingLiu");
                    break;
                case "zh_CN":
                    FontFamily = new FontFamily("SimSun");
                    break;
                case "ja":
                    FontFamily = new FontFamily("MS Gothic");
                    break;
                case "ko":
                    FontFamily = new FontFamily("Gulim");
                    break;
                // French only shifts two margins, presumably for longer text; its font stays
                // unchanged.
                case "fr":
                    {
                        microsoftInkToolsPanel.Margin = new Thickness(0, 5, 0, 0);
                        OfficePensText.Margin = new Thickness(22, 5, 22, 0);
                    }
                    break;
                default:
                    break;
            }

            SelectText.Text = StringConstants.STR_CURSOR_TOOL;
            PenText.Text = StringConstants.STR_PEN;
            HighlighterText.Text = StringConstants.STR_HIGHLIGHTER;
            EraserText.Text = StringConstants.STR_ERASER;
            ColorSelectText.Text = StringConstants.STR_COLOR_SELECT;
            OfficePensText.Text = StringConstants.STR_OFFICE_PENS_MESSAGE;
        }

        #region IToolbarPanel
        public FrameworkElement GetUIComponent()
        {
            return this;
        }

        public IMenuRequestHandler MenuRequestHandler
        {
            set
            {
                // Stored but not read here.
                _requestHandler = value;
            }
        }

        /// <summary>
        /// Returns the same instance on every call, so a caller that changes it also changes what
        /// later callers receive.
        /// </summary>
        public ActivationConfig GetDesiredActivationConfig()
        {
            return _activationConfig;
        }

        public void SetSizingInformation(double windowWidth, double toolsPanelLeft, double toolsPanelWidth, double labelWidth) { }
        #endregion

        #region Private Methods
        /// <summary>
        /// Single path from every button to the owner; the null check covers a panel built without
        /// a callback.
        /// </summary>
        private void UpdateToolbar(string eventStr)
        {
            if (_buttonClickedEvent != null)
            {
                _buttonClickedEvent(eventStr);
            }
        }
        #endregion

        #region Button Clicked Events
        private void SelectionToolButton_Click(object sender, RoutedEventArgs e)
        {
            // The receiver matches on these exact strings, so renaming one here breaks that tool's
            // switch.
            UpdateToolbar("ChangeToolToSelect");
        }

        private void PenToolButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateToolbar("ChangeToolToPen");
        }

        private void HighlighterToolButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateToolbar("ChangeToolToHighlighter");
        }

        private void EraserToolButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateToolbar("ChangeToolToEraser");
        }

        private void ChooseColorButton_Click(object sender, RoutedEventArgs e)
        {
            UpdateToolbar("ChangeToolChooseColor");
        }
        #endregion

        #region Data Members
        /// <summary>
        /// Created once in the constructor and never replaced.
        /// </summary>
        ActivationConfig _activationConfig;
        private Action<String> _buttonClickedEvent;
        private IMenuRequestHandler _requestHandler;
        #endregion
    }
}
