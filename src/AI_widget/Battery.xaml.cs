/*
 * Window code-behind whose one handler serves two named buttons. Closing ends the whole process,
 * and zooming toggles the window between normal and maximized while swapping the zoom button's
 * style to match.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;


namespace AI_widget
{
    /// <summary>
    /// Battery.xaml 的互動邏輯
    /// </summary>
    public partial class Battery : Window
    {
        public Battery()
        {
            InitializeComponent();
        }

        void BtnClick(object sender, RoutedEventArgs e)
        {
            switch (((Button)sender).Name)
            {
                case "btn_close":
                    // Environment.Exit ends the entire process with the current exit code, so it
                    // closes more than this one window.
                    Environment.Exit(Environment.ExitCode);
                    break;
                case "btn_zoom":
                    if (WindowState == WindowState.Normal)
                    {
                        btn_zoom.Style = FindResource("ZoomInBtn") as Style;
                        WindowState = WindowState.Maximized;
                    }
                    else
                    {
                        btn_zoom.Style = FindResource("ZoomOutBtn") as Style;
                        WindowState = WindowState.Normal;
                    }
                    break;
            }
        }
    }
}
