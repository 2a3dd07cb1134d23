/*
 * Startup for a WPF widget: it records whether the UI culture reads right to left, the screen
 * scale factor and machine details from Helpers.BasicInfo into public properties. It then allows a
 * single running instance and blocks for up to 180 seconds while chk_controlcenter reports that
 * ControlCenter is not ready. When the registry Data value is "1" and AzureAllow agrees, it runs
 * azure.exe from the executable's folder. It moves any applist.xml that run leaves into the
 * model's profile folder and stamps the time. Only after all of this does base.OnStartup run.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Xml;

namespace AI_widget
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        #region properties
        /// <summary>
        /// Seconds waited so far in the ControlCenter loop in OnStartup; the process exits when it
        /// reaches 180.
        /// </summary>
        int count = 0;

        public string active_scheme { get; set; }
        double _dpi = 0;
        /// <summary>
        /// Scale factor relative to 96 DPI, filled from _dpi in OnStartup before any other startup
        /// step.
        /// </summary>
        public double DPI { get; set; }
        [DllImport("User32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Winapi, SetLastError = true)]
        public static extern IntPtr FindWindow([MarshalAs(UnmanagedType.LPWStr)] String lpClassName, [MarshalAs(UnmanagedType.LPWStr)] String lpWindowName);
        public const int LOGPIXELSX = 0x58; // LOGPIXELSX
        public const int LOGPIXELSY = 0x5A; // LOGPIXELSY
        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern int GetDeviceCaps(IntPtr hDc, int nIndex);
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDc);
        public string AiMode { get; set; }
        public bool _film { get; set; }
        public string _mode { get; set; }
        public bool IsBlack { get; set; }
        public string gdprKey { get; set; }
        /// <summary>
        /// Full path of azure.exe in the same folder as the running executable, started by
        /// AzureDownload.
        /// </summary>
        string _path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\azure.exe";
        /// <summary>
        /// Kept in a static field so the named mutex handle stays referenced for the life of the
        /// process.
        /// </summary>
        static Mutex _instanceMutex;

        public string brand { get; set; }
        public string model { get; set; }
        public string modelTag { get; set; }
        public string factory { get; set; }
        public string memory_key { get; set; }
        public bool i9allow { get; set; }
        public bool uwp_chk { get; set; }
        public bool creator { get; set; }
        public string apo { get; set; }
        public bool battery { get; set; }
        public bool VrMode { get; set; }
        public bool Whisper { get; set; }
        public bool IsClicked { get; set; }
        public string aName { get; set; }
        public string aPath { get; set; }
        public bool UiOpposite { get; set; }

        /// <summary>
        /// Backing fields that receive Helpers.BasicInfo's out arguments, since properties cannot
        /// be passed as out parameters; OnStartup then copies them to the public properties.
        /// </summary>
        string _brand = "";
        string _model = "";
        string _modelTag = "";
        string _factory = "";
        string _memory_key = "";
        string _apo = "";
        bool _i9allow = false;
        bool _uwp_chk = false;
        bool _creator = false;
        bool _battery = false;
        bool _vrmode = false;
        bool _whisper = false;
        #endregion
        /// <summary>
        /// Reads the horizontal logical DPI of the screen device context and divides it by 96, so
        /// 144 DPI gives 1.5 and 96 DPI gives 1.0.
        /// </summary>
        private void GetDpiSetting(out double Dpi)
        {
            double dpiX = 0;

            IntPtr desktopWnd = GetDC(IntPtr.Zero);
            dpiX = GetDeviceCaps(desktopWnd, LOGPIXELSX);
            int dpiY = GetDeviceCaps(desktopWnd, LOGPIXELSY);
            // The DC came from GetDC with a null window, so it is released against the same null
            // window.
            ReleaseDC(IntPtr.Zero, desktopWnd);
            Dpi = dpiX / 96.0;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            UiOpposite = UiCulture();
            GetDpiSetting(out this._dpi);
            this.DPI = this._dpi;

            Helpers.BasicInfo(out _brand, out _model, out _modelTag, out _factory, out _memory_key, out _i9allow, out _uwp_chk, out _creator, out _apo, out _battery, out _vrmode, out _whisper);

            brand = _brand;
            model = _model;
            modelTag = _modelTag;
            factory = _factory;
            memory_key = _memory_key;
            i9allow = _i9allow;
            uwp_chk = _uwp_chk;
            creator = _creator;
            apo = _apo;
            battery = _battery;
            VrMode = _vrmode;
            Whisper = _whisper;

            bool createNew;
            // Takes ownership of a mutex named "AI_widget"; createNew is false when another
            // process already created it, meaning a copy is running.
            _instanceMutex = new Mutex(true, "AI_widget", out createNew);
            if (!createNew)
            {
                Application.Current.Shutdown();
                // Shutdown alone would let the rest of OnStartup keep running, so the process is
                // ended at once.
                Environment.Exit(Environment.ExitCode); //強制關閉程式進程
            }

            // chk_controlcenter returns true while ControlCenter is absent or has not written
            // NotifyChange, so this blocks the UI thread, polling once a second.
            while (chk_controlcenter())
            {
                count++;
                Thread.Sleep(1000);
                // After 180 one-second polls, about three minutes, startup gives up and the
                // process exits.
                if (count == 180)
                {
                    Application.Current.Shutdown();
                    Environment.Exit(Environment.ExitCode); //強制關閉程式進程
                }
            }

            GetGDPRKey();
            // The download runs only when the Data value is exactly "1" and AzureAllow passes both
            // its time and Mode checks.
            if (gdprKey == "1" && AzureAllow())
            {
                AzureDownload();
                // The time stamp is refreshed only when the downloader left an applist.xml, so a
                // run that produced nothing leaves the old stamp and the next start can try again.
                if (File.Exists(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\applist.xml"))
                {
                    RegistryKey _store = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
                    _store.SetValue("Azure", DateTime.Now.ToString("yyyy;MM;dd;HH;mm;ss"), RegistryValueKind.String);
                    _store.Close();

                    // Overwrites any existing list at <exe folder>\<model>\profile\applist.xml,
                    // then removes the downloaded copy.
                    File.Copy(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\applist.xml",
                        Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\" + model + @"\profile\applist.xml", true);
                    File.Delete(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\applist.xml");
                }
            }

            base.OnStartup(e);
        }

        /// <summary>
        /// Returns true for he-IL and for any culture name starting with "ar-"; a bare neutral name
        /// such as "ar" does not match.
        /// </summary>
        private bool UiCulture()
        {
            bool UiOpp = false;
            string select_culture = CultureInfo.CurrentUICulture.Name;
            if (select_culture == "ar-SA" || select_culture == "he-IL" || select_culture.StartsWith("ar-"))
            {
                UiOpp = true;
            }

            return UiOpp;
        }

        /// <summary>
        /// gdprKey ends up as "0" when either the AIGaming key or its Data value is absent;
        /// otherwise it holds the value's text.
        /// </summary>
        private void GetGDPRKey()
        {
            RegistryKey _store = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
            if (_store != null)
            {
                if (_store.GetValue("Data") != null)
                {
                    gdprKey = _store.GetValue("Data").ToString();
                }
                else
                {
                    gdprKey = "0";
                }
            }
            else
            {
                gdprKey = "0";
            }
        }

        /// <summary>
        /// Passes only when at least one full day has gone by since the stored Azure stamp and Mode
        /// is orange or red, ignoring case.
        /// </summary>
        private bool AzureAllow()
        {
            bool TimeAllow = false;
            bool fun = false;
            bool iVal = false;
            DateTime calcDate = System.DateTime.Now;
            RegistryKey _store = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\AIGaming", true);
            // A missing or empty Azure value is set to the current time and counts as allowed, so
            // the first run is permitted.
            if (_store.GetValue("Azure") != null)
            {
                if (_store.GetValue("Azure").ToString() == "" || _store.GetValue("Azure").ToString() == null)
                {
                    _store.SetValue("Azure", calcDate.ToString("yyyy;MM;dd;HH;mm;ss"));
                    TimeAllow = true;
                }
                else
                {
                    // The stamp is parsed back from the same semicolon format it is written in:
                    // year, month, day, hour, minute, second.
                    string[] split = _store.GetValue("Azure").ToString().Split(';');
                    System.DateTime dt_start = new DateTime(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]), Convert.ToInt32(split[3]), Convert.ToInt32(split[4]), Convert.ToInt32(split[5]));
                    System.TimeSpan elapsed = new System.TimeSpan(calcDate.Ticks - dt_start.Ticks);
                    // Days counts whole days only: a stamp 23 hours old gives 0 and is refused,
                    // one 25 hours old gives 1 and is allowed.
                    if (elapsed.Days > 0)
                    {
                        TimeAllow = true;
                    }
                }
            }
            else
            {
                _store.SetValue("Azure", calcDate.ToString("yyyy;MM;dd;HH;mm;ss"));
                TimeAllow = true;
            }

            if (_store.GetValue("Mode") != null)
            {

                if (_store.GetValue("Mode").ToString().ToLower() == "orange" || _store.GetValue("Mode").ToString().ToLower() == "red")
                {
                    iVal = true;
                }
                else
                {
                    iVal = false;
                }
            }
            else
            {
                // A missing Mode is written as "Black", which does not allow the download.
                _store.SetValue("Mode", "Black");
                iVal = false;
            }
            _store.Close();

            if (TimeAllow == true && iVal != false)
            {
                fun = true;
            }
            else
            {
                fun = false;
            }

            return fun;
        }

        private void AzureDownload()
        {
            ProcessStartInfo procStartInfo = new ProcessStartInfo();
            procStartInfo.FileName = _path;
            procStartInfo.RedirectStandardOutput = true;
            procStartInfo.RedirectStandardError = true;
            procStartInfo.UseShellExecute = false;
            procStartInfo.CreateNoWindow = true;
            procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            Process process = new Process() { StartInfo = procStartInfo, EnableRaisingEvents = true };
            process.Start();
            // Both redirected streams are read, so a downloader that writes more than a pipe holds
            // is not blocked. Waits for it to finish so the applist.xml check below sees its
            // result.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
        }

        /// <summary>
        /// Loads a remote XML document and takes the text of each "download" child under its
        /// "Azure" root; the last such child decides, and "1" means true.
        /// </summary>
        private bool WebTrig()
        {
            bool down = true;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(@"https://files.example/azure/download.xml");
                foreach (XmlNode node in xmlDoc.SelectSingleNode("Azure").ChildNodes)
                {
                    if (node.Name == "download")
                    {
                        if (node.InnerText == "1")
                        {
                            down = true;
                        }
                        else
                        {
                            down = false;
                        }
                    }
                }
            }
            catch
            {
                // Any load or parse error, including a missing Azure root, gives false; a document
                // with no download element leaves the default true.
                down = false;
            }

            return down;
        }

        private bool chk_controlcenter()
        {
            bool chk = false;
            // Factory "C" skips the check entirely and never waits. It reads the _factory field,
            // which already holds the same value as the factory property at this point.
            if (_factory != "C")
            {
                Process[] instance = Process.GetProcessesByName(@"ControlCenter");
                if (instance.Length != 0)
                {
                    // memory_key is used as the subkey path under HKEY_LOCAL_MACHINE; while its
                    // NotifyChange value is absent, ControlCenter counts as not ready.
                    RegistryKey _store = Registry.LocalMachine.OpenSubKey(memory_key, true);
                    if (_store != null)
                    {
                        if (_store.GetValue(@"NotifyChange") == null)
                        {
                            chk = true;
                        }
                        else
                        {
                            chk = false;
                        }
                        _store.Close();
                    }
                    else
                    {
                        chk = true;
                    }

                }
                else
                {
                    chk = true;
                }
                // Each Process object returned by GetProcessesByName is disposed, whichever branch
                // was taken.
                foreach (Process process in instance)
                    process.Dispose();
            }
            else
            {
                chk = false;
            }

            return chk;
        }
    }
}
