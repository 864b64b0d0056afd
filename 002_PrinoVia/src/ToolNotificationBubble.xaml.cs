/*
 * Popup window that points at a toolbar tool and explains the pen, highlighter or eraser. Its
 * constructor places the window at the tool's point, chooses the content for eraser or pen mode
 * and sets the arrow's side. Once the window is loaded and its real size is known, Bubble_Loaded
 * moves it so the arrow touches the point, clamps it horizontally inside the parent rectangle,
 * makes the window non-activating and starts a fade-out that closes it. A mouse press, the fade
 * ending, or the color button all close it; the color button also posts "ShowPensRibbon" to the
 * handler it was given.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SMARTInkBase;
using SMARTInkWindowTracker;

namespace PrinoVia
{
    /// <summary>
    /// Interaction logic for ToolNotificationBubble.xaml
    /// </summary>
    public partial class ToolNotificationBubble : Window
    {
        /// <summary>
        /// Window handle taken in Bubble_Loaded and reset to zero by every closing path.
        /// </summary>
        private IntPtr _hwnd = IntPtr.Zero;
        /// <summary>
        /// Added to Left for top and bottom docking, so that a bubble at pointer X 400 with
        /// ActualWidth 200 gets Left 400 - 100 + 1.01 = 301.01.
        /// </summary>
        private const double WindowLeftAdjustment = 1.01; // to prevent occluding tool button
        private const double WindowTopAdjustment = 0.50; // to prevent occluding tool button
        /// <summary>
        /// Bounds the bubble must stay within horizontally; an empty rect turns off clamping.
        /// </summary>
        private Rect m_parentRect;
        private Dock m_dock = Dock.Top;
        private bool m_bEraser = false;
        private Action<String> m_showOfficePenRibbonHandler;

        public ToolNotificationBubble(
            Point pointerPt,
            Rect rectParent,
            Dock dock,
            bool bEraser,
            bool bShowBubbleArrow,
            Action<String> showOfficePenRibbonHandler)
        {
            // The notification needs to be modified to keep it theme awareness. Reapply the skinning information here.
            this.AddSkinnedResource("SMARTInkAcetateLayer",
                    "Bubble", true);
            InitializeComponent();

            // set exact Point based on center position of pen or highlighter
            this.Left = pointerPt.X;
            // Provisional position: this is the tool's point, and Bubble_Loaded later moves it by
            // the measured size.
            this.Top = pointerPt.Y;
            m_parentRect = rectParent;
            m_dock = dock;

            DockPanel.SetDock(Arrow, m_dock);

            m_bEraser = bEraser;
            // Eraser mode shows the explanation text and no color button; pen mode does the
            // reverse. Zeroing the sizes as well keeps the hidden element from affecting the
            // layout.
            if (bEraser)
            {
                chooseColorButton.Visibility = Visibility.Collapsed;
                chooseColorButton.Height = 0;
            }
            else
            {
                textExplain.Visibility = Visibility.Collapsed;
                textExplain.Height = 0;
                textExplain.Width = 0;
            }

            // Without the arrow, a small margin on the docked side stands in for the gap the arrow
            // would have filled.
            if (!bShowBubbleArrow)
            {
                Arrow.Visibility = Visibility.Collapsed;
                switch (dock)
                {
                    case Dock.Top:
                        ToolBubbleWindow.Margin = new Thickness(0, 1, 0, 0);
                        break;

                    case Dock.Bottom:
                        ToolBubbleWindow.Margin = new Thickness(0, 0, 0, 3);
                        break;

                    case Dock.Left:
                        ToolBubbleWindow.Margin = new Thickness(1, 0, 0, 0);
                        break;

                    case Dock.Right:
                        ToolBubbleWindow.Margin = new Thickness(0, 0, 1, 0);
                        break;

                    default:
                        break;
                }
            }

            m_showOfficePenRibbonHandler = showOfficePenRibbonHandler;

            TranslateContents();
        }

        private void TranslateContents()
        {
            LocalizationUtils localizationUtils = LocalizationUtils.GetInstance();
            // Layout direction follows the locale, so right-to-left languages mirror the bubble.
            this.FlowDirection = localizationUtils.CheckLangRtoL() ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;

            if (m_bEraser)
            {
                textNoti.Text = StringConstants.STR_ERASER_NOTI;
                textExplain.Text = StringConstants.STR_ERASER_NOTI_EXPLAIN;
            }
            else
            {
                textNoti.Text = StringConstants.STR_PEN_NOTI;
            }
            // The button label is set in both modes even though the eraser hides the button.
            chooseColorBtnLabel.Text = StringConstants.STR_PEN_NOTI_BUTTON;
        }

        private void Bubble_Loaded(object sender, RoutedEventArgs e)
        {
            // We have to reset Left and Top, since by the time the window is loaded, the Width and Height of
            // this Window has been determined. The ToolNotificationBubble is there to be flexible in language
            // switching, thus we disallow declaring height.
            double rotation = 0;
            // Each case aligns the arrow tip with the stored point. Left and Right centre
            // vertically, Top and Bottom centre horizontally, and Right and Bottom also move back
            // by the whole window size so the bubble sits before the point.
            switch (m_dock)
            {
                case Dock.Left:
                    Top = Top - this.ActualHeight / 2.0 - WindowTopAdjustment;
                    rotation = 270;
                    break;

                case Dock.Right:
                    // Subtracting ActualWidth places the bubble to the left of the point; the
                    // negative arrow margin that follows makes the arrow overlap the border's
                    // margin.
                    Left = Left - this.ActualWidth + borderBubble.Margin.Right;
                    Top = Top - this.ActualHeight / 2.0 + WindowTopAdjustment;
                    Arrow.Margin = new Thickness(0 - borderBubble.Margin.Right, 0, 0, 0);
                    rotation = 90;
                    break;

                case Dock.Top:
                    // the window is centering by default. Arrow is in the middle anyway.
                    Left = Left - this.ActualWidth / 2.0 + WindowLeftAdjustment;
                    break;

                case Dock.Bottom:
                    Left = Left - this.ActualWidth / 2.0 + WindowLeftAdjustment;
                    Top = Top - this.ActualHeight + borderBubble.Margin.Bottom + 1;
                    Arrow.Margin = new Thickness(0, 0 - borderBubble.Margin.Bottom - 0.6, 0, 0);
                    rotation = 180;
                    break;

                default:
                    break;
            }
            // Rotating about the arrow's centre turns it in place: 0 for Top, 90 for Right, 180
            // for Bottom and 270 for Left.
            Arrow.RenderTransform = new RotateTransform(rotation, Arrow.ActualWidth / 2, Arrow.ActualHeight / 2);

            // Ensure that the window fits within Office and keep the arrow pointing at the tool.
            Rect rcWindow = new Rect(Left, Top, this.Width, this.Height);
            // Only horizontal overflow is corrected. With parent Right 1000 and window Right 1050,
            // Left becomes 1000 - Width, and the arrow's left margin grows by 50 so that it still
            // points at the same screen spot.
            if (!m_parentRect.IsEmpty &&
                !m_parentRect.Contains(rcWindow))
            {
                double difference = 0;
                if (rcWindow.Right > m_parentRect.Right)
                {
                    Left = m_parentRect.Right - this.Width;
                    difference = rcWindow.Right - m_parentRect.Right;
                    Arrow.Margin = new Thickness(
                        Arrow.Margin.Left + difference,
                        Arrow.Margin.Top,
                        Arrow.Margin.Right - difference,
                        Arrow.Margin.Bottom);
                }

                // This test uses the unclamped rectangle, so if the window spills over both edges,
                // the left-edge correction runs last and wins.
                if (rcWindow.Left < m_parentRect.Left)
                {
                    Left = m_parentRect.Left;
                    difference = m_parentRect.Left - rcWindow.Left;
                    Arrow.Margin = new Thickness(
                        Arrow.Margin.Left - difference,
                        Arrow.Margin.Top,
                        Arrow.Margin.Right + difference,
                        Arrow.Margin.Bottom);
                }
            }

            // The handle exists only once the window has been shown, which is why this step is
            // done here and not in the constructor.
            _hwnd = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            // The current extended style is read and OR'ed with the new flag so that the bits
            // already set stay in place.
            NativeInteropMethods.SetWindowLong(_hwnd, NativeInteropMethods.GWL_EXSTYLE,
                NativeInteropMethods.GetWindowLong(_hwnd, NativeInteropMethods.GWL_EXSTYLE) |
                0x08000000); // WS_EX_NOACTIVATE

            // Animation
            System.Windows.Media.Animation.DoubleAnimation fadeAnimation =
                new System.Windows.Media.Animation.DoubleAnimation(0, new Duration(TimeSpan.FromSeconds(1)));
            // Opacity goes from its current value to 0 over one second, after a delay of 5 seconds
            // for the eraser or 10 seconds otherwise; when the fade completes, the window closes.
            fadeAnimation.BeginTime = TimeSpan.FromSeconds(m_bEraser ? 5 : 10);
            fadeAnimation.Completed += new EventHandler(opacityAnimation_Completed);
            this.BeginAnimation(OpacityProperty, fadeAnimation);
        }

        // Main path to dismiss Bubble
        private void Bubble_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            _hwnd = IntPtr.Zero;
            this.Close();
        }

        private void ChooseColorButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed first, and the handler is queued on the dispatcher so that it
            // runs after this click has finished being handled.
            this.Close();
            this.Dispatcher.BeginInvoke(new Action(showOfficePenRibbon));
        }

        private void showOfficePenRibbon()
        {
            try
            {
                // A null handler makes the button only close the bubble.
                if (m_showOfficePenRibbonHandler != null)
                    m_showOfficePenRibbonHandler("ShowPensRibbon");
            }
            catch (Exception ex)
            {
                Logger.LogException("ToolNotificationBubble:showOfficePenRibbon", ex);
                // Exceptions are logged under this method's name and then thrown again to the
                // dispatcher.
                throw ex;
            }
        }

        private void opacityAnimation_Completed(object sender, EventArgs e)
        {
            _hwnd = IntPtr.Zero;
            this.Close();
        }
    }
}
