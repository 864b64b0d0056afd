using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PrinoVia
{
    /// <summary>
    /// Interaction logic for AddinAvailablePopup.xaml: tells the user that the Office add-in is
    /// missing, with the same text and help link as the toolbar's no-add-in panel, and points at
    /// Target.
    /// </summary>
    public partial class AddinAvailablePopup : Window
    {
        private readonly DispatcherTimer _closeTimer = new DispatcherTimer();

        public AddinAvailablePopup()
        {
            InitializeComponent();
            _closeTimer.Interval = TimeSpan.FromSeconds(10);
            _closeTimer.Tick += (sender, e) => Close();
        }

        /// <summary>
        /// The point the arrow aims at, in the same units as Left and Top.
        /// </summary>
        public Point Target { get; set; }

        /// <summary>
        /// Shows the popup, which closes itself after 10 seconds or when clicked.
        /// </summary>
        public void StartTimer()
        {
            Show();
            _closeTimer.Start();
        }

        private void Popup_Loaded(object sender, RoutedEventArgs e)
        {
            // The arrow runs from the middle of the popup toward Target, ending at the popup's
            // edge; the bubble covers all of it but the part in the margin.
            double tipX = Math.Max(0, Math.Min(Width, Target.X - Left));
            double tipY = Math.Max(0, Math.Min(Height, Target.Y - Top));
            bool bVertical = Math.Abs(tipY - Height / 2) > Math.Abs(tipX - Width / 2);
            Arrow.Points = new PointCollection
            {
                new Point(Width / 2 - (bVertical ? 10 : 0), Height / 2 - (bVertical ? 0 : 10)),
                new Point(Width / 2 + (bVertical ? 10 : 0), Height / 2 + (bVertical ? 0 : 10)),
                new Point(tipX, tipY)
            };
        }

        private void Popup_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            _closeTimer.Stop();
            base.OnClosed(e);
        }
    }
}
