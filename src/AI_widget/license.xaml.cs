/*
 * Shows a consent dialog in a WPF window and records the user's choices in the registry. At
 * construction the frame f1 is scaled to the primary screen's resolution. A hyperlink switches to
 * a second text view, and back_btn returns to the first. again_btn toggles a remember flag and
 * writes it to the "legal" value at once. Accept or reject stores "1" or "0" on the App instance
 * and in the "Data" value, then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AI_widget
{
    /// <summary>
    /// license.xaml 的交互逻辑
    /// </summary>
    public partial class license : Window
    {
        /// <summary>
        /// Starts false whatever the registry holds, so the first again_btn click always writes
        /// "1".
        /// </summary>
        bool remember = false;

        /// <summary>
        /// The two strings written to the registry: "1" for checked or accepted, "0" for unchecked
        /// or rejected.
        /// </summary>
        string check = "1";
        string un_check = "0";



        public license()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it scales the f1 size that the XAML sets.
            size_adjust();
        }
        /// <summary>
        /// 檢查是否有讀取gdpr視窗
        /// </summary>
        /// <param name="result">true:有讀取 false:沒有讀取</param>
        private void get_memory(out bool result)
        {
            string remember = null;
            bool flag = false;

            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
            remember = key.GetValue("legal").ToString();

            key.Close();
            // Only the exact string "0" gives false; "1" or any other stored text gives true.
            if (remember == "0")
            {
                flag = false;
            }
            else
            {
                flag = true;
            }

            result = flag;
        }

        /// <summary>
        /// 畫面尺寸根據讀取到的螢幕解析度進行調整
        /// </summary>
        private void size_adjust()
        {
            double d = 0;
            // The 1536 test must come before the below-1920 test, or 1536 would get 0.6. For
            // example, at 1536 an 800-wide frame becomes 360; 1366 gives 0.6; 1920x1080 gives 0.5;
            // any other size, such as 2560 or 1920x1200, keeps 1.
            if (SystemParameters.PrimaryScreenWidth == 1536)
            {
                d = 0.45;
            }
            else if (SystemParameters.PrimaryScreenWidth < 1920)
            {
                d = 0.6;
            }
            else if (SystemParameters.PrimaryScreenWidth == 1920 && SystemParameters.PrimaryScreenHeight == 1080)
            {
                d = 0.5;
            }
            else d = 1;

            f1.Width *= d;
            f1.Height *= d;
        }

        /// <summary>
        /// 按鈕點擊處理
        /// </summary>
        /// <param name="sender">按下的按鈕</param>
        /// <param name="e">事件參數</param>
        private void BtnClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "back_btn":
                    // Reverses hpl_Click: shows the decision buttons, textBlock1, the toggle and
                    // its label, and hides textBlock2 and the back button.
                    btn_y.Visibility = Visibility.Visible;
                    btn_n.Visibility = Visibility.Visible;
                    back_btn.Visibility = Visibility.Hidden;
                    textBlock1.Visibility = Visibility.Visible;
                    textBlock2.Visibility = Visibility.Hidden;
                    again_btn.Visibility = Visibility.Visible;
                    re_text.Visibility = Visibility.Visible;
                    break;
                case "again_btn":

                    // Flips the flag, swaps the button style to match, and saves the new state
                    // without waiting for accept or reject.
                    if (!remember)
                    {
                        remember = true;
                        again_btn.Style = FindResource("Again_on") as Style;

                        legal_write(check);
                    }
                    else if (remember)
                    {
                        remember = false;
                        again_btn.Style = FindResource("Again_off") as Style;

                        legal_write(un_check);
                    }

                    break;
                case "btn_y":

                    ((App)System.Windows.Application.Current).gdprKey = "1";
                    write_key(check);
                    this.Close();
                    break;
                case "btn_n":
                    ((App)System.Windows.Application.Current).gdprKey = "0";
                    write_key(un_check);
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// gdpr打鉤
        /// </summary>
        /// <param name="tem">判斷是否勾選記下來</param>
        private void legal_write(string tem)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);

            // Writes the same value that get_memory reads.
            key.SetValue("legal", tem);

            key.Close();
        }

        private void hpl_Click(object sender, RoutedEventArgs e)
        {
            // Hides the decision controls and shows textBlock2, leaving back_btn as the only way
            // back.
            btn_y.Visibility = Visibility.Hidden;
            btn_n.Visibility = Visibility.Hidden;
            back_btn.Visibility = Visibility.Visible;
            textBlock1.Visibility = Visibility.Hidden;
            textBlock2.Visibility = Visibility.Visible;
            again_btn.Visibility = Visibility.Hidden;
            re_text.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 拖曳視窗
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is down, which this handler's event
            // guarantees.
            this.DragMove();
        }

        /// <summary>
        /// 按下按鈕後寫入 0 or 1
        /// </summary>
        /// <param name="tem">tem : 1 = Accept , tem : 0 = Reject</param>
        private void write_key(string tem)
        {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);

            key.SetValue("Data", tem);

            key.Close();
        }
    }
}
