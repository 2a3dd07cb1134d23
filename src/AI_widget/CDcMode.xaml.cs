/*
 * Four-button window for picking a scheme code kept in App.active_scheme: btn_one sets B, btn_two
 * S, btn_three H and btn_four Q. The constructor reads the current code and disables the matching
 * button. Each click disables the clicked button, enables the rest, stores the new code, then
 * stops the timer and hides the window. TimeToHide's tick and deactivation both hide w4.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;

namespace AI_widget
{
    public partial class cDcMode : Window
    {
        /// <summary>
        /// Ticks every five seconds once started. The tick handler stops it first, so each start
        /// hides w4 once.
        /// </summary>
        public DispatcherTimer TimeToHide = new DispatcherTimer();
            private string high = "H";
            private string saving = "S";
            private string balance = "B";
            private string quiet = "Q";

        /// <summary>
        /// Timer wiring comes before InitializeComponent, while the scheme checks come after it,
        /// because btn_one to btn_four are null until InitializeComponent has run.
        /// </summary>
        public cDcMode()
        {
            TimeToHide.Tick += TimeToHide_Tick;
            TimeToHide.Interval = new TimeSpan(0, 0, 5);

            InitializeComponent();
            // The comparisons are exact and case-sensitive. A null or unknown code matches no
            // branch and leaves every button as the XAML sets it.
            if (((App)Application.Current).active_scheme == "B")
            {
                btn_one.IsEnabled = false;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = true;
                btn_four.IsEnabled = true;
            }
            else if (((App)Application.Current).active_scheme == "S")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = false;
                btn_three.IsEnabled = true;
                btn_four.IsEnabled = true;
            }
            else if (((App)Application.Current).active_scheme == "H")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = false;
                btn_four.IsEnabled = true;
            }
            else if (((App)Application.Current).active_scheme == "Q")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = true;
                btn_four.IsEnabled = false;
            }
        }

        void BtnClick(object sender, RoutedEventArgs e)
        {
            // Casts sender to Button, so this handler must be wired only to Buttons. An unmatched
            // name skips the switch but still reaches the stop and hide below.
            switch (((Button)sender).Name)
            {
                case "btn_one":
                    btn_one.IsEnabled = false;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.balance;
                    break;
                case "btn_two":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = false;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.saving;
                    break;
                case "btn_three":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = false;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.high;
                    break;
                case "btn_four":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = false;
                    ((App)Application.Current).active_scheme = this.quiet;
                    break;
            }
            // Stopping the timer before hiding keeps a pending tick from firing later for a window
            // that is already hidden.
            TimeToHide.Stop();
            this.Hide();
        }

        void Window_Deactivated(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w4.Hide();
        }

        void TimeToHide_Tick(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w4.Hide();
        }
    }
}
