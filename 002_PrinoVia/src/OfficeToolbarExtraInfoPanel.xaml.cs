/*
 * Small info panel for the ink toolbar that shows one localized help link, whose text depends on
 * which ink mode is active. It merges the shared toolbar resource dictionary before the XAML
 * loads, builds its text in the constructor and again on Loaded, and rebuilds it whenever
 * SetSMARTInkActive changes the flag after the control is loaded. Clicking the link opens the help
 * page for the "MSInk" topic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using SMARTInkToolbar;
using SMARTInkBase;
using System.Diagnostics;

namespace PrinoVia
{
    /// <summary>
    /// Interaction logic for OfficeToolbarExtraInfoPanel.xaml
    /// </summary>
    public partial class OfficeToolbarExtraInfoPanel : UserControl, IToolbarInfoPanel
    {
        /// <summary>
        /// Picks which of the two link texts TranslateContents shows; false until SetSMARTInkActive
        /// is called.
        /// </summary>
        private bool _bSMARTInkActive = false;

        public OfficeToolbarExtraInfoPanel()
        {
            // The dictionary is merged before InitializeComponent so that the XAML's resource
            // lookups can find the toolbar styles; a null result is skipped and the panel falls
            // back to default styling.
            ResourceDictionary toolbarResDictionary = XAMLHelpers.GetDictionary("SMARTInkToolbar", "ToolbarMenu", true);

            if (toolbarResDictionary != null)
                Resources.MergedDictionaries.Add(toolbarResDictionary);

            InitializeComponent();

            TranslateContents();
        }

        /// <summary>
        /// Runs TranslateContents again so that a flag set while the panel was not yet loaded still
        /// shows up in its text.
        /// </summary>
        private void OfficeToolbarExtraInfoPanel_Loaded(object sender, RoutedEventArgs e)
        {
            TranslateContents();
        }

        void TranslateContents()
        {
            LocalizationUtils localizationUtils = LocalizationUtils.GetInstance();
            string locale = localizationUtils.GetLocale();

            // Only these four locales get their own font; any other locale keeps the inherited
            // font.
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
                default:
                    break;
            }

            // Clearing first stops repeated calls from stacking several links; each call builds a
            // new Hyperlink with its own Click subscription.
            extraInfoText2.Inlines.Clear();
            Hyperlink link = new Hyperlink();
            link.Click += HyperlinkClick;

            if (_bSMARTInkActive)
            {
                link.Inlines.Add(StringConstants.STR_OFFICE_WHY_SMART_INK);
            }
            else
            {
                link.Inlines.Add(StringConstants.STR_OFFICE_WHY_MICROSOFT_INK);
            }
            extraInfoText2.Inlines.Add(link);
        }

        // provide the URI of the preferred help page
        private Uri GetHelpURI()
        {
            // new Uri throws UriFormatException if the returned string is not a well-formed
            // absolute URI.
            string helpPage = SMARTAppLauncher.GetHelpURL("MSInk");
            Uri uri = new Uri(helpPage);

            return uri;
        }

        private void HyperlinkClick(object sender, RoutedEventArgs e)
        {
            // this will go off to the defined help page in the default web browser
            Process.Start(GetHelpURI().ToString());
        }

        #region IToolbarInfoPanel Members

        public FrameworkElement GetUIComponent()
        {
            return this;
        }

        public IMenuRequestHandler MenuRequestHandler
        {
            // The handler is accepted and dropped, because this panel raises no menu requests.
            set { }
        }

        public void SetSizingInformation(double windowWidth, double toolsPanelLeft, double toolsPanelWidth, double labelWidth)
        {
            // set position of info control in respect to tool panel + specific configuration results
            Margin = new Thickness(
                toolsPanelLeft + toolsPanelWidth, // specific
                -35,                                // anchor back below tools panel
                0, 0);
            // A z-index of 20 draws the panel above sibling elements that have a lower z-index.
            Panel.SetZIndex(this, 20);
        }

        public void SetSMARTInkActive(bool bSMARTInkActive)
        {
            _bSMARTInkActive = bSMARTInkActive;
            // Before load, only the flag is stored and the Loaded handler applies it; after load,
            // the rebuild is queued on the dispatcher rather than run inline.
            if (IsLoaded)
            {
                Dispatcher.BeginInvoke(new Action(TranslateContents));
            }
        }

        #endregion
    }
}
