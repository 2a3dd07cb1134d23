/*
 * Three-button window that chooses the mode string in App.AiMode: btn_one picks Green, btn_two Red
 * and btn_three Black. effect disables the button for a given mode, and the constructor applies it
 * to App.AiMode as read at creation. A click sets AiMode, updates the buttons, writes the value
 * under Mode in the registry and sets App.IsClicked, then stops the timer and hides. UiAdjust
 * swaps in the alternate background and button styles.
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
    public partial class CreatorMenu : Window
    {
        string ModeForNow;
        public DispatcherTimer TimeToHide = new DispatcherTimer();
        private string edge = "Green";
        private string azure = "Red";
        private string disable = "Black";
        private string mode = "Mode";

        public CreatorMenu()
        {
            TimeToHide.Tick += TimeToHide_Tick;
            TimeToHide.Interval = new TimeSpan(0, 0, 5);
            InitializeComponent();

            // ModeForNow is a copy taken once here, so later changes to AiMode do not update it.
            this.ModeForNow = ((App)Application.Current).AiMode;
            effect(ref ModeForNow);
        }
        public void UiAdjust()
        {
            // The relative image path is resolved against this window's base URI, so it depends on
            // where the XAML sits in the assembly.
            w2.Background = new ImageBrush(new BitmapImage(new Uri(BaseUriHelper.GetBaseUri(this), "Resources/Creator/O/bg.png")));
            btn_one.Style = FindResource("BtnEdgeO") as Style;
            btn_two.Style = FindResource("BtnAzureO") as Style;
            btn_three.Style = FindResource("BtnDisableO") as Style;
        }
        void TimeToHide_Tick(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w2.Hide();
        }

        void BtnClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btn_one":
                    ((App)Application.Current).AiMode = this.edge;
                    effect(ref edge);

                    // If the registry write throws, AiMode and the buttons are already changed,
                    // but IsClicked stays unset and the window stays open.
                    KeyRecord(ref mode, ref edge);
                    ((App)Application.Current).IsClicked = true;
                    break;
                case "btn_two":
                    ((App)Application.Current).AiMode = this.azure;
                    effect(ref azure);

                    KeyRecord(ref mode, ref azure);
                    ((App)Application.Current).IsClicked = true;
                    break;
                case "btn_three":
                    ((App)Application.Current).AiMode = this.disable;
                    effect(ref disable);

                    KeyRecord(ref mode, ref disable);
                    ((App)Application.Current).IsClicked = true;
                    break;
            }
            TimeToHide.Stop();
            this.Hide();
        }
        void Window_Deactivated(object sender, EventArgs e)
        {
            TimeToHide.Stop();
            w2.Hide();
        }

        void KeyRecord(ref string name, ref string value)
        {
            // Opens HKLM\SOFTWARE\WOW6432Node\AIGaming for writing. The key must already exist,
            // because OpenSubKey returns null for a missing key, and writing needs access to the
            // machine hive.
            Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
            rKey.SetValue(name, value);
            rKey.Close();
        }
        public void effect(ref string input)
        {
            // Any string other than Green, Red or Black leaves the buttons unchanged. The ref
            // parameter is only read.
            switch (input)
            {
                case "Green":
                    {
                        btn_one.IsEnabled = false;
                        btn_two.IsEnabled = true;
                        btn_three.IsEnabled = true;

                        break;
                    }
                case "Red":
                    {
                        btn_one.IsEnabled = true;
                        btn_two.IsEnabled = false;
                        btn_three.IsEnabled = true;

                        break;
                    }
                case "Black":
                    {
                        btn_one.IsEnabled = true;
                        btn_two.IsEnabled = true;
                        btn_three.IsEnabled = false;

                        break;
                    }
            }
            w2.UpdateLayout();
        }
    }
}
