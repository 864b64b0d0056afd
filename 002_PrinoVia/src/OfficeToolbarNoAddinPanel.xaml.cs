/*
 * Info panel that warns about the overlay and offers a localized help link for the "OfficePlugIn"
 * topic. It merges the toolbar resource dictionary, builds its text once in the constructor, and
 * opens the help URL when the link is clicked. The toolbar interface members do nothing here, so
 * the panel keeps whatever position its XAML gives it.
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
    /// Interaction logic for OfficeToolbarNoAddinPanel.xaml
    /// </summary>
    public partial class OfficeToolbarNoAddinPanel : UserControl, IToolbarInfoPanel
    {
        public OfficeToolbarNoAddinPanel()
        {
            // Merged before InitializeComponent so that the XAML's style lookups resolve; if the
            // dictionary is missing, it is left out.
            ResourceDictionary toolbarResDictionary = XAMLHelpers.GetDictionary("SMARTInkToolbar", "ToolbarMenu", true);

            if (toolbarResDictionary != null)
                Resources.MergedDictionaries.Add(toolbarResDictionary);

            InitializeComponent();

            TranslateContents();
        }

        void TranslateContents()
        {
            LocalizationUtils localizationUtils = LocalizationUtils.GetInstance();
            string locale = localizationUtils.GetLocale();

            // Only zh_TW, zh_CN, ja and ko change the font; other locales keep the inherited one.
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

            extraInfoText1.Text = StringConstants.STR_OFFICE_OVERLAY_WARN;

            // Cleared before the link is added so that a second call does not leave two links.
            extraInfoText2.Inlines.Clear();
            Hyperlink link = new Hyperlink();
            link.Click += HyperlinkClick;

            link.Inlines.Add(StringConstants.STR_OFFICE_OVERLAY_TOUCH);
            extraInfoText2.Inlines.Add(link);
        }

        // provide the URI of the preferred help page
        private Uri GetHelpURI()
        {
            // Throws UriFormatException when the configured help string is not an absolute URI, so
            // the click handler would fail as well.
            string helpPage = SMARTAppLauncher.GetHelpURL("OfficePlugIn");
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

        public SMARTInkToolbar.IMenuRequestHandler MenuRequestHandler
        {
            // The handler is ignored; this panel sends no menu requests.
            set { }
        }

        /// <summary>
        /// Left empty, so the panel is never repositioned from toolbar sizing data.
        /// </summary>
        public void SetSizingInformation(double windowWidth, double toolsPanelLeft, double toolsPanelWidth, double labelWidth)
        {
        }
        #endregion
    }
}
