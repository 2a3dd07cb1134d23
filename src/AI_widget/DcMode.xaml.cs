/*
 * Three-button scheme window. The constructor disables the button matching App.active_scheme. A
 * click on btn_one, btn_two or btn_three stores B, S or H there, leaves only the clicked button
 * disabled, stops the timer and hides the window. Unlike the four-button windows, it has no off
 * option and does not set App.IsClicked. UiAdjust swaps in alternate styles and the L_bg
 * background.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Navigation;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace AI_widget
{
    public partial class DcMode : Window
    {
        /// <summary>
        /// Ticks after five seconds once started. The handler stops it before hiding w3, as
        /// Window_Deactivated does.
        /// </summary>
        public DispatcherTimer TimeToHide = new DispatcherTimer();
        private string high = "H";
        private string saving = "S";
        private string balance = "B";

        public DcMode()
        {
            TimeToHide.Tick += TimeToHide_Tick;
            TimeToHide.Interval = new TimeSpan(0, 0, 5);

            InitializeComponent();
            // A code other than B, S or H, such as the O or Q set by the four-button windows,
            // leaves every button as the XAML sets it.
            if (((App)Application.Current).active_scheme == "B")
            {
                btn_one.IsEnabled = false;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = true;
            }
            else if (((App)Application.Current).active_scheme == "S")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = false;
                btn_three.IsEnabled = true;
            }
            else if (((App)Application.Current).active_scheme == "H")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = false;
            }
        }
        public void UiAdjust()
        {
            // Uses L_bg.png rather than the bg.png that DcCtrl loads from the same folder.
            w3.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/DcMode/O/L_bg.png")));
            btn_one.Style = FindResource("BtnBalanceO") as Style;
            btn_two.Style = FindResource("BtnSavingO") as Style;
            btn_three.Style = FindResource("BtnHighO") as Style;
        }
        void TimeToHide_Tick(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w3.Hide();
        }
        void Window_Deactivated(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w3.Hide();
        }

        void BtnClick(object sender, RoutedEventArgs e)
        {
            // An unmatched sender name still reaches the stop and hide below.
            switch (((Button)sender).Name)
            {
                case "btn_one":
                    btn_one.IsEnabled = false;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.balance;
                    break;
                case "btn_two":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = false;
                    btn_three.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.saving;
                    break;
                case "btn_three":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = false;
                    ((App)Application.Current).active_scheme = this.high;
                    break;
            }
            TimeToHide.Stop();
            this.Hide();
        }
    }
}
