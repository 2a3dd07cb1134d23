/*
 * Runs one hidden maintenance task picked by a command-line switch, then ends the process. The
 * parameterless constructor only clears cc.xml files from the profile tree. The string constructor
 * hands the switch to suicide, which can register or delete a DLL, run the service executable with
 * or without /u, write a service registry value, prune per-model profile folders, remove a
 * shortcut, kill named processes, or start and signal Windows services. ModelProcess and cpugpu
 * read hardware through WMI and also fill the name and path fields that the -assign and -f
 * branches read, so they must run before those fields are used.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Management;
using Microsoft.Win32;
using System.ServiceProcess;

namespace AiLaunch
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set only by processor, inside FolderAdjust, and compared there against "i7" and "i9".
        /// </summary>
        private string processorTag;

        /// <summary>
        /// model holds the raw WMI Model string and FolderName its mapped short code; ModelProcess
        /// fills both, and they stay null until it runs.
        /// </summary>
        private string model;
        private string FolderName;
        /// <summary>
        /// MainPath is the base directory plus the raw model name, and ProfilePath is its profile
        /// subfolder; ModelProcess sets both as a side effect, which is why -assign calls it before
        /// testing MainPath.
        /// </summary>
        private string MainPath;
        private string ProfilePath;
        /// <summary>
        /// cpugpu fills cpu and gpu, and -assign joins them into identity, e.g. "i7" + "2070" gives
        /// "i72070", which must equal a profile subfolder name for that folder's files to be kept.
        /// </summary>
        private string cpu;
        private string gpu;
        private string identity;
        /// <summary>
        /// InitializeComponent creates this controller and sets its service name, so callservice
        /// can use it only after InitializeComponent has run.
        /// </summary>
        public ServiceController sc;

        #region Window Style
        /// <summary>
        /// FindWindow returns IntPtr.Zero when no top-level window matches; a null class name makes
        /// it match on the window title alone.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        #endregion

        /// <summary>
        /// root is the cpuoc folder read by FolderAdjust; ProfileFolder is the tree that
        /// pre_packing clears and -assign consumes and then deletes.
        /// </summary>
        private string root = Application.StartupPath + "\\cpuoc";
        private string ProfileFolder = (Application.StartupPath + "\\profile\\");

        //Constructor
        public Form1()
        {
            // pre_packing touches only files, so it can run before InitializeComponent;
            // Environment.Exit then ends the process inside the constructor, so Application.Run in
            // Main never shows the form.
            pre_packing();
            InitializeComponent();

            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Deletes cc.xml only from second-level folders (profile\{model}\{identity}) that have no
        /// subfolders of their own; files at other depths are left alone.
        /// </summary>
        private void pre_packing()
        {
            // -assign deletes ProfileFolder, and GetDirectories would throw
            // DirectoryNotFoundException then, so there is nothing to clear without it.
            if (Directory.Exists(ProfileFolder) == false)
                return;
            foreach (string path in Directory.GetDirectories(ProfileFolder))
            {
                string[] chk = Directory.GetDirectories(path);
                if (chk.Length != 0)
                {
                    foreach (string path1 in chk)
                    {
                        // Example: profile\abc\i72070 with no child folders and a cc.xml loses
                        // only that file, while profile\abc\i72070 with a child folder x keeps its
                        // cc.xml.
                        if (Directory.GetDirectories(path1).Length == 0 && File.Exists(path1 + "\\cc.xml") == true)
                            File.Delete(path1 + "\\cc.xml");
                    }
                }
            }
        }

        /// <summary>
        /// Shows a message and exits when the ControlCenter process is not running or its
        /// executable is missing from the fixed path; Exit does not return, so the file check runs
        /// only if the process check passed.
        /// </summary>
        private void executeCHK()
        {
            if (Process.GetProcessesByName("ControlCenter").Length == 0)
            {
                MessageBox.Show("Please make sure Control Center is installed and executed.", "AI Gaming");
                Environment.Exit(Environment.ExitCode);
            }
            if (System.IO.File.Exists(@"C:\Program Files\ControlCenter\ControlCenter.exe") == false)
            {
                MessageBox.Show("Please make sure Control Center is installed and executed.", "AI Gaming");
                Environment.Exit(Environment.ExitCode);
            }
        }

        private void callservice()
        {
            // Reads the status through a separate controller; when the service is stopped or
            // stopping, the method shows a message and sends no command.
            ServiceController serControl = new ServiceController("SenseService");
            if (serControl.Status == ServiceControllerStatus.Stopped || serControl.Status == ServiceControllerStatus.StopPending)
            {
                MessageBox.Show("Service had been stopped", "AI Gaming");
                return;
            }
            //Restart
            this.sc.MachineName = Environment.MachineName;
            // Sends custom control code 225 through the designer-created controller; Windows only
            // accepts custom service control codes from 128 to 255.
            sc.ExecuteCommand(225);
        }

        public Form1(string parameter)
        {
            // InitializeComponent must come before suicide because the -ex branch uses sc, which
            // it creates.
            InitializeComponent();
            suicide(parameter);
        }

        /// <summary>
        /// Branches on an exact, case-sensitive match of the first argument; an unknown switch
        /// matches no branch and goes straight to the final Environment.Exit.
        /// </summary>
        void suicide(string _parameter)
        {
            if (_parameter == "-R")
            {
                string path = Application.StartupPath + @"\NahimicAPI.dll";
                // Every space in path becomes a quoted space, so C:\Program Files\a.dll is passed
                // as C:\Program" "Files\a.dll and regsvr32 still sees one argument. The runas verb
                // asks for elevation, and any exception from Start, such as a declined prompt, is
                // ignored so the steps below still run.
                try
                {
                    //UAC（ユーザーアカウント制御
                    new Process { StartInfo = { FileName = "regsvr32", Arguments = @"/s " + path.Replace(" ", @""" """), UseShellExecute = true, Verb = "runas" } }.Start();
                }
                catch { }

                ///Restart 
                Process.Start(Application.StartupPath + "\\SenseService.exe").WaitForExit();
                // After the executable exits, removes the named log and state files beside the
                // application and on the desktop, each only when it exists.
                string Log1 = Application.StartupPath + @"\InstallUtil.InstallLog";
                if (File.Exists(Log1))
                    File.Delete(Log1);
                string Log2 = Application.StartupPath + @"\SenseService.InstallLog";
                if (File.Exists(Log2))
                    File.Delete(Log2);
                string Log3 = Application.StartupPath + @"\SenseService.InstallState";
                if (File.Exists(Log3))
                    File.Delete(Log3);
                string Log4 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\InstallUtil.InstallLog";
                if (File.Exists(Log4))
                    File.Delete(Log4);
            }
            else if (_parameter == "-X")
            {
                // Only writes the registry value described at w_xtu_key.
                w_xtu_key();
            }
            else if (_parameter == "-assign")
            {
                // The whole profile reshuffle runs only when MainPath does not exist yet, so a
                // second -assign changes nothing.
                ModelProcess(out model, out FolderName);
                if (!Directory.Exists(MainPath))
                {
                    Directory.CreateDirectory(MainPath);
                    Directory.CreateDirectory(ProfilePath);
                    cpugpu(out cpu, out gpu);
                    identity = cpu + gpu;

                #region profile/Find
                    // If the model is missing from ModelProcess's table, FolderName is null, no
                    // folder name equals it, and every model folder is deleted. Example: for
                    // C:\app\profile\abc, i points just past the last separator and folder_name
                    // becomes abc.
                    foreach (string folder_path in Directory.GetDirectories(ProfileFolder))
                    {
                        int i = folder_path.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                        string folder_name = folder_path.Substring(i, folder_path.Length - i);

                        //deleteless data
                        if (folder_name != FolderName)
                        {
                            // Deletes the files first and then each folder, because
                            // Directory.Delete without recursion needs an empty folder; a third
                            // level of subfolders would make it throw.
                            foreach (string path1 in Directory.GetDirectories(folder_path))
                            {
                                foreach (string path2 in Directory.GetFiles(path1))
                                    File.Delete(path2);
                                Directory.Delete(path1);
                            }
                            Directory.Delete(folder_path);
                        }
                        //find our model
                        else if (folder_name == FolderName)
                        {
                            foreach (string path1 in Directory.GetDirectories(folder_path))
                            {
                                int j = path1.LastIndexOf(Path.DirectorySeparatorChar) + 1;
                                string folder_name1 = path1.Substring(j, path1.Length - j);
                                // Only the subfolder named exactly identity reaches the copy step;
                                // every sibling is emptied and removed.
                                if (folder_name1 != identity)
                                {
                                    foreach (string path2 in Directory.GetFiles(path1))
                                        File.Delete(path2);
                                    Directory.Delete(path1);
                                }
                                else if (folder_name1 == identity)
                                {
                                    //move ./profile/{model}/{gpu+cpu}xtu(s) to main model dir
                                    string[] path3 = Directory.GetFiles(path1);
                                    foreach (string path4 in path3)
                                    {
                                        string file_name = Path.GetFileName(path4);
                                        // File.Copy does not overwrite, which is fine here because
                                        // ProfilePath was just created and is empty; the originals
                                        // are deleted only after every copy has succeeded, and
                                        // del_txt then drops any .txt files that were carried
                                        // over.
                                        File.Copy(path4, ProfilePath + "\\" + file_name);
                                    }
                                    //delete 
                                    foreach (string path4 in path3)
                                        File.Delete(path4);
                                    //del txt
                                    del_txt(ref ProfilePath);
                                    // The folder's files were all deleted just above, so this
                                    // non-recursive delete finds it empty.
                                    Directory.Delete(path1);
                                }
                            }
                            // Each subfolder has been removed by now, so the model folder is
                            // empty.
                            Directory.Delete(folder_path);
                        }
                    }

                    // Removing the profile root means later runs find no ProfileFolder, which is
                    // why pre_packing checks for it first.
                    Directory.Delete(ProfileFolder);

                    #endregion 
                }
            }
            else if (_parameter == "-p")
            {
                //remove desktop shortcut
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\AI Gaming NO.1.lnk";
                if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
            else if (_parameter == "-k")
            {

                //Force Close AI widget
                Process[] ps = Process.GetProcessesByName("AI_widget");
                // Kills every process with each name; Kill does not wait for the process to exit.
                foreach (Process p in ps)
                {
                    p.Kill();
                }

                //Force Close webjobs console
                ps = Process.GetProcessesByName("azureWebjobsConsoleAsync");
                foreach (Process p in ps)
                {
                    p.Kill();
                }
            }
            else if (_parameter == "-u")
            {
                string sense = Application.StartupPath + "\\SenseService.exe";
                //移除 installUtil安装失败的文件
                string args = "/u";
                // Runs the executable with /u and waits, then removes the same log and state files
                // as the -R branch.
                Process.Start(sense, args).WaitForExit();
                string Log1 = Application.StartupPath + @"\InstallUtil.InstallLog";
                if (File.Exists(Log1))
                    File.Delete(Log1);
                string Log2 = Application.StartupPath + @"\SenseService.InstallLog";
                if (File.Exists(Log2))
                    File.Delete(Log2);
                string Log3 = Application.StartupPath + @"\SenseService.InstallState";
                if (File.Exists(Log3))
                    File.Delete(Log3);
                string Log4 = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + @"\InstallUtil.InstallLog";
                if (File.Exists(Log4))
                    File.Delete(Log4);
            }
            else if (_parameter == "-N")
            {
                string path = Application.StartupPath + "\\NahimicAPI.dll";
                if (File.Exists(path))
                    File.Delete(path);
            }
            else if (_parameter == "-f")
            {
                // The model folder path is the base directory joined directly to the raw model
                // name; its subfolders are emptied and removed, then the folder itself.
                string currentDir = AppDomain.CurrentDomain.BaseDirectory;
                ModelProcess(out model, out FolderName);

                if (Directory.Exists(currentDir + model))
                {
                    string[] dirs = Directory.GetDirectories(currentDir + model);
                    if (dirs.Length != 0)
                    {
                        foreach (string p in dirs)
                        {
                            foreach (string pp in Directory.GetFiles(p))
                                File.Delete(pp);
                            // A subfolder is removed only when no files remain in it, and the
                            // non-recursive delete of the model folder after the loop needs every
                            // subfolder gone.
                            if (Directory.GetFiles(p).Length == 0) Directory.Delete(p);
                        }
                        Directory.Delete(currentDir + model);
                    }
                    else
                        Directory.Delete(currentDir + model);
                }
            }
            else if (_parameter == "-ex")
            {
                // executeCHK may end the process here. Otherwise the other service is started and
                // the command is sent once. After 300 ms, the window titled AiSense is polled up
                // to 20 times at 300 ms intervals, about 6 seconds, and the command is sent a
                // second time as soon as the window appears.
                executeCHK();
                XTUService();
                callservice();
                Thread.Sleep(300);
                for (int i = 0; i < 20; i++)
                {
                    IntPtr temp = FindWindow(null, "AiSense");
                    if (temp != IntPtr.Zero)
                    {
                        callservice();
                        break;
                    }
                    Thread.Sleep(300);
                }
            }

            // Ends the process with the current Environment.ExitCode; branches that return
            // normally all arrive here.
            Environment.Exit(Environment.ExitCode);
        }

        /// <summary>
        /// Starts the service if it is not running and blocks, with no timeout, until it reports
        /// Running; any exception, such as a missing service or lack of rights, is ignored.
        /// </summary>
        private void XTUService()
        {

            try
            {
                ServiceController serviceController = new ServiceController("XTU3SERVICE");
                {
                    if (serviceController.Status != ServiceControllerStatus.Running)
                    {
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Opens the service's key for writing and sets DelayedAutostart to DWORD 0; when the key
        /// is absent, OpenSubKey returns null and nothing is written.
        /// </summary>
        private void w_xtu_key()
        {
            //set the weight of XTU startup is zero.
            RegistryKey sk = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\XTU3SERVICE", true);
            if (sk != null)
            {
                sk.SetValue("DelayedAutostart", 0, RegistryValueKind.DWord);
                sk.Close();
            }
        }

        /// <summary>
        /// Produces the two halves of identity: the last Win32_Processor name shortened to i7 or
        /// i9, and a GPU type string chosen from display driver device IDs.
        /// </summary>
        private void cpugpu(out string cpu, out string gpu)
        {
            /*cpu*/
            string cpu_type = null;
            // These EnumerationOptions set an unlimited timeout and a block size of 1, and make
            // Get wait for results instead of returning immediately.
            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2",
                       "SELECT * FROM Win32_Processor", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

            // When there are several processors, the last one wins. The i9-10880H test sits in the
            // i7 branch, so that chip maps to i7; a name containing neither pattern is passed
            // through unchanged.
            foreach (ManagementObject mo in mos.Get()) cpu_type = mo["Name"].ToString();
            if (cpu_type.Contains("i7") || cpu_type.Contains("i9-10880H"))
            {
                cpu_type = "i7";
            }
            else if (cpu_type.Contains("i9"))
            {
                cpu_type = "i9";
            }

            /*gpu*/
            string gpu_type = null;
            ManagementObjectSearcher mosAdapter = new ManagementObjectSearcher(@"root\CIMV2",
                       "SELECT * FROM Win32_PnPSignedDriver", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

            foreach (ManagementObject sAdapter in mosAdapter.Get())
            {
                // For an ID such as PCI\VEN_xxxx&DEV_yyyy&..., Substring(4, 8) is the VEN_ part
                // and Substring(17, 4) the four device digits after &DEV_; the vendor must match
                // exactly, the device digits pick the type string, and a later matching adapter
                // overwrites an earlier one.
                if (sAdapter["DeviceClass"] != null && sAdapter["DeviceClass"].ToString().Trim() == "DISPLAY" &&
                    sAdapter["DeviceID"].ToString().Substring(4, 8) == "VEN_10DE"
                    )
                {
                    /*19旧モデル*/
                    if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F10") gpu_type = "2070";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F50") gpu_type = "2070";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1E90") gpu_type = "2080";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1ED0") gpu_type = "2080";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F11") gpu_type = "2060";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "2191") gpu_type = "1660";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F91") gpu_type = "1650";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1C91") gpu_type = "1050";
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1E93") gpu_type = "2080S"; //Super
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1E91") gpu_type = "2070S"; //Super

                    /*20新モデル*/
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F14") gpu_type = "2070"; //EA
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "1F15") gpu_type = "2060"; //EA
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "249C") gpu_type = "3080";  //EA
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "249D" || sAdapter["DeviceID"].ToString().Substring(17, 4) == "24DD") gpu_type = "3070";  //EA
                    else if (sAdapter["DeviceID"].ToString().Substring(17, 4) == "2520") gpu_type = "3060";  //EA
                }
            }

            /*GPU_TYPE = 0630 other gram*/
            if (gpu_type == null) gpu_type = "0630";

            // When no adapter matched, gpu is the fallback "0630" set just above.
            cpu = cpu_type;
            gpu = gpu_type;
        }

        /// <summary>
        /// Reads the Model of the last Win32_ComputerSystem instance and maps it, by exact
        /// case-sensitive comparison, to a short folder code; an unlisted model gives null for
        /// adjname.
        /// </summary>
        private void ModelProcess(out string original, out string adjname)
        {
            string _ModelValue = null;
            string adj = null;
            ManagementObjectSearcher mos_ms = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM win32_computersystem", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
            foreach (ManagementObject mo in mos_ms.Get()) _ModelValue = mo["Model"].ToString();

            // Some families list the same name both with a space and with a hyphen; any spelling
            // not listed falls through and leaves adj null.
            if (_ModelValue == "AERO 15-X9" || _ModelValue == "AERO 15-W9" || _ModelValue == "AERO 15-Y9") adj = "P65V9";
            else if (_ModelValue == "AORUS 15-W9" || _ModelValue == "AORUS 15-X9") adj = "X5V9";

            else if (_ModelValue == "AORUS 15-XA" || _ModelValue == "AORUS 15-WA" || _ModelValue == "AORUS 15-SA") adj = "X15VA";
            else if (_ModelValue == "AERO 15 Classic-YA" || _ModelValue == "AERO 15 Classic-XA" || _ModelValue == "AERO 15 Classic-WA" || _ModelValue == "AERO 15 Classic-SA") adj = "P65VA";
            else if (_ModelValue == "AORUS 5-NA" || _ModelValue == "AORUS 5-GA") adj = "X5VA";
            else if (_ModelValue == "AORUS 7-WA" || _ModelValue == "AORUS 7-SA" || _ModelValue == "AORUS 7-NA" || _ModelValue == "AORUS 7-GA") adj = "P47VA";
            else if (_ModelValue == "AERO 15-YA" || _ModelValue == "AERO 15-XA" || _ModelValue == "AERO 15-WA" || _ModelValue == "AERO 15-SA" || _ModelValue == "AERO 15-GA" || _ModelValue == "AERO 15-NA" || _ModelValue == "AERO 15-MA") adj = "P75VA";
            else if (_ModelValue == "AERO 17-GA" || _ModelValue == "AERO 17-NA" || _ModelValue == "AERO 17-SA" || _ModelValue == "AERO 17-WA" || _ModelValue == "AERO 17-XA" || _ModelValue == "AERO 17-YA") adj = "P77VA";
            else if (_ModelValue == "AORUS 17 XA" || _ModelValue == "AORUS 17-XA" || _ModelValue == "AORUS 17 YA" || _ModelValue == "AORUS 17-YA" || _ModelValue == "AORUS 17 WA" || _ModelValue == "AORUS 17-WA" || _ModelValue == "AORUS 17 SA" || _ModelValue == "AORUS 17-SA") adj = "X7VA";
            else if (_ModelValue == "AORUS 15G WA" || _ModelValue == "AORUS 15G XA" || _ModelValue == "AORUS 15G YA" || _ModelValue == "AORUS 15G SA" || _ModelValue == "AORUS 15G NA" || _ModelValue == "AORUS 15G GA") adj = "X5GVA";

            else if (_ModelValue == "AERO 15 SB" || _ModelValue == "AERO 15 KB" || _ModelValue == "AERO 15 WB" || _ModelValue == "AERO 15 XB" || _ModelValue == "AERO 15 YB" || _ModelValue == "AERO 15 Studio XB") adj = "P75VB";
            else if (_ModelValue == "AERO 17 SB" || _ModelValue == "AERO 17 KB" || _ModelValue == "AERO 17 WB" || _ModelValue == "AERO 17 XB" || _ModelValue == "AERO 17 YB") adj = "P77VB";
            else if (_ModelValue == "AORUS 17 SB" || _ModelValue == "AORUS 17 KB" || _ModelValue == "AORUS 17 WB" || _ModelValue == "AORUS 17 XB" || _ModelValue == "AORUS 17 YB" || _ModelValue == "AORUS 17X SB" || _ModelValue == "AORUS 17X KB" || _ModelValue == "AORUS 17X WB" || _ModelValue == "AORUS 17X XB" || _ModelValue == "AORUS 17X YB") adj = "X7VB";
            else if (_ModelValue == "AORUS 17G SB" || _ModelValue == "AORUS 17G KB" || _ModelValue == "AORUS 17G WB" || _ModelValue == "AORUS 17G XB" || _ModelValue == "AORUS 17G YB") adj = "X7GVB";
            else if (_ModelValue == "AORUS 15G SB" || _ModelValue == "AORUS 15G KB" || _ModelValue == "AORUS 15G WB" || _ModelValue == "AORUS 15G XB" || _ModelValue == "AORUS 15G YB") adj = "X5GVB";
            else if (_ModelValue == "AORUS 5P WB" || _ModelValue == "AORUS 5P XB" || _ModelValue == "AORUS 5P KB" || _ModelValue == "AORUS 5P SB" || _ModelValue == "AORUS 15P WB" || _ModelValue == "AORUS 15P XB" || _ModelValue == "AORUS 15P KB" || _ModelValue == "AORUS 15P SB") adj = "X5LVB";

            else if (_ModelValue == "AERO 15 YC" || _ModelValue == "AERO 15 XC" || _ModelValue == "AERO 15 KC" || _ModelValue == "AERO 15 Studio XC") adj = "P75VC";
            else if (_ModelValue == "AERO 17 YC" || _ModelValue == "AERO 17 XC" || _ModelValue == "AERO 17 KC" || _ModelValue == "AERO 17 HDR YC" || _ModelValue == "AERO 17 HDR XC" || _ModelValue == "AERO 17 HDR KC") adj = "P77VC";
            else if (_ModelValue == "AORUS 17G YC" || _ModelValue == "AORUS 17G XC" || _ModelValue == "AORUS 17G KC") adj = "X7GVC";
            else if (_ModelValue == "AORUS 15G YC" || _ModelValue == "AORUS 15G XC" || _ModelValue == "AORUS 15G KC") adj = "X5GVC";
            else if (_ModelValue == "AORUS 15P XC" || _ModelValue == "AORUS 15P KC") adj = "X5LVC";


            // The paths use the raw model name, not the short code, so they depend on the exact
            // WMI string.
            this.MainPath = AppDomain.CurrentDomain.BaseDirectory + @"\" + _ModelValue;
            this.ProfilePath = AppDomain.CurrentDomain.BaseDirectory + @"\" + _ModelValue + @"\profile";
            original = _ModelValue;
            adjname = adj;
        }

        /// <summary>
        /// Deletes files in path whose text after the last dot is exactly txt. The match is
        /// case-sensitive, so .TXT files survive, and a name with no dot is compared as a whole
        /// path. path is only read, never reassigned.
        /// </summary>
        private void del_txt(ref string path)
        {
            foreach (string txt in (Directory.GetFiles(path)))
            {
                if (txt.Substring(txt.LastIndexOf('.') + 1, txt.Length - txt.LastIndexOf('.') - 1) == "txt")
                    File.Delete(txt);
            }
        }

        /// <summary>
        /// Needs model and FolderName from ModelProcess first. Under root, the folder named by the
        /// short code is renamed to the raw model name, and every other folder is emptied and
        /// removed. Files are then pruned according to the processor type.
        /// </summary>
        private void FolderAdjust()
        {
            //move folder and remove profile data.
            foreach (string files_path in Directory.GetDirectories(root))
            {
                int i = files_path.LastIndexOf("\\") + 1;
                string folder_name = files_path.Substring(i, files_path.Length - i);

                if (folder_name != FolderName)
                {
                    foreach (string path1 in Directory.GetFiles(files_path))
                        File.Delete(path1);
                    Directory.Delete(files_path);
                }
                else if (folder_name == FolderName)
                {
                    // Directory.Move throws when the destination folder already exists.
                    Directory.Move(files_path, root + "\\" + model);
                }
            }

            processor(out processorTag);
            if (processorTag == "i7")
            {
                File.Delete(root + "\\" + model + @"\1799.xtu");
                File.Delete(root + "\\" + model + @"\MAX.xtu");
            }
            else if (processorTag == "i9")
            {
                File.Delete(root + "\\" + model + @"\5.xtu");
                Thread.Sleep(500);
                File.Delete(root + "\\" + model + @"\1799.xtu");
                // 5.xtu is deleted first because File.Move throws when the destination exists;
                // File.Delete does not throw for a missing file. A processor that is neither i7
                // nor i9 leaves every file in place.
                File.Move(root + "\\" + model + @"\MAX.xtu", root + "\\" + model + @"\5.xtu");
            }
        }

        /// <summary>
        /// Runs the same WMI query as cpugpu but without the i9-10880H special case, so that chip
        /// yields i9 here.
        /// </summary>
        private void processor(out string Processor)
        {
            string cpu_type = null;
            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2",
                       "SELECT * FROM Win32_Processor", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

            foreach (ManagementObject mo in mos.Get()) cpu_type = mo["Name"].ToString();
            if (cpu_type.Contains("i7"))
            {
                cpu_type = "i7";
            }
            else if (cpu_type.Contains("i9"))
            {
                cpu_type = "i9";
            }
            Processor = cpu_type;
        }
    }
}
