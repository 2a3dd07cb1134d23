/*
 * Four-button scheme window with a header showing an app name and icon. The constructor disables
 * the button matching App.active_scheme (B, S, H or O) and fills the header through UiIcon from
 * App.aName and App.aPath. btn_one to btn_three store B, S or H in active_scheme. btn_four sets
 * AiMode to Black, writes that to the registry and stores O. Every matched click also sets
 * App.IsClicked, after which the timer stops and the window hides. UiAdjust restyles the buttons
 * and reorders the header.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Navigation;
using AI_widget;

namespace AI_widget
{
    public partial class DcCtrl : Window
    {
        /// <summary>
        /// Acts as a one-shot five-second timer: its tick handler stops it before hiding w5, as
        /// deactivation does.
        /// </summary>
        public DispatcherTimer TimeToHide = new DispatcherTimer();
        private string high = "H";
        private string saving = "S";
        private string balance = "B";
        private string mode = "Mode";
        /// <summary>
        /// This is the same Black value that CreatorMenu's third button uses, so turning off here
        /// leaves App.AiMode and the registry Mode entry in that window's Black state.
        /// </summary>
        private string disable = "Black";

        public DcCtrl()
        {
            TimeToHide.Tick += TimeToHide_Tick;
            TimeToHide.Interval = new TimeSpan(0, 0, 5);

            InitializeComponent();

            // Only B, S, H and O are matched, exactly and case-sensitively. Any other value leaves
            // the buttons as the XAML sets them.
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
            else if (((App)Application.Current).active_scheme == "O")
            {
                btn_one.IsEnabled = true;
                btn_two.IsEnabled = true;
                btn_three.IsEnabled = true;
                btn_four.IsEnabled = false;
            }
            // Runs after InitializeComponent because it writes to DcName and DcIcon.
            UiIcon();
        }

        void UiIcon()
        {
            string name = null;
            string path = null;
            bool default_Icon = false;

            // The name AI_widget, null and empty all fall back to the default label and the packed
            // icon. For example, an aName of AI_widget shows AI Gaming, while any other name is
            // shown as is, with its icon taken from aPath.
            if (((App)Application.Current).aName == "AI_widget" || ((App)Application.Current).aName == null || ((App)Application.Current).aName == "")
            {
                name = "AI Gaming";
                default_Icon = true;
            }
            else
            {
                name = ((App)Application.Current).aName;
                path = ((App)Application.Current).aPath;
            }

            DcName.Content = name;

            if (default_Icon)
            {
                DcIcon.Source = new BitmapImage(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/ai_icon.ico"));
            }
            else
            {
                if (path != null)
                {
                    // Any exception from icon extraction, such as a missing file, is swallowed and
                    // leaves the image empty instead of failing the window.
                    try
                    {
                        DcIcon.Source = AssociatedIcon(path);
                    }
                    catch
                    {
                        DcIcon.Source = null;
                    }
                }
                else if(path == null)
                {
                    DcIcon.Source = null;
                }
            }
        }

        public void UiAdjust()
        {
            w5.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/DcMode/O/bg.png")));
            btn_one.Style = FindResource("BtnBalanceO") as Style;
            btn_two.Style = FindResource("BtnSavingO") as Style;
            btn_three.Style = FindResource("BtnHighO") as Style;
            btn_four.Style = FindResource("BtnDisableO") as Style;

            // Clearing first detaches the four elements, because adding one that is already a
            // child of the panel would throw. Re-adding then puts DcName first and DcIcon third.
            dp1.Children.Clear();
            dp1.Children.Add(DcName);
            dp1.Children.Add(null2);
            dp1.Children.Add(DcIcon);
            dp1.Children.Add(null1);
            DcName.HorizontalContentAlignment = HorizontalAlignment.Right;
        }
        void Window_Deactivated(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w5.Hide();
        }

        void TimeToHide_Tick(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w5.Hide();
        }

        void BtnClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btn_one":
                    btn_one.IsEnabled = false;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.balance;
                    ((App)Application.Current).IsClicked = true;
                    break;
                case "btn_two":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = false;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.saving;
                    ((App)Application.Current).IsClicked = true;
                    break;
                case "btn_three":
                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = false;
                    btn_four.IsEnabled = true;
                    ((App)Application.Current).active_scheme = this.high;
                    ((App)Application.Current).IsClicked = true;
                    break;
                case "btn_four":
                    ((App)Application.Current).AiMode = this.disable;

                    btn_one.IsEnabled = true;
                    btn_two.IsEnabled = true;
                    btn_three.IsEnabled = true;
                    btn_four.IsEnabled = false;
                    // Writes the Black value under Mode before marking the scheme O. If the write
                    // throws, AiMode and the buttons are already changed, but active_scheme and
                    // IsClicked are not.
                    KeyRecord(ref mode, ref disable);
                    ((App)Application.Current).active_scheme = "O";
                    ((App)Application.Current).IsClicked = true;
                    break;
            }
            TimeToHide.Stop();
            this.Hide();
        }

        void KeyRecord(ref string name, ref string value)
        {
            // Same registry write as in CreatorMenu: the AIGaming key must exist and be writable,
            // because OpenSubKey returns null for a missing key.
            Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
            rKey.SetValue(name, value);
            rKey.Close();
        }

        BitmapSource AssociatedIcon(string input)
        {
            System.Drawing.Icon icon = System.Drawing.Icon.ExtractAssociatedIcon(input);
            // Int32Rect.Empty takes the whole icon. The bitmap is built from the handle before the
            // icon is disposed, and the handle must not be used after Dispose.
            BitmapSource imageSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                          icon.Handle,
                          System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            icon.Dispose();
            return imageSource;
        }
    }
}
