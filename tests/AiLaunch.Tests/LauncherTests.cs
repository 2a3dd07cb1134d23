/*
 * Runs the built launcher as a separate mono process against a private scratch folder and checks
 * the files, registry folders and processes each command-line flag leaves behind. The constructor
 * lays out the scratch tree (the launcher copied into app, a home with a Desktop, a machine
 * description), and Launch points the registry, HOME, WMI answers, the regsvr32 log and PATH into
 * that tree. Tests arrange state with Put, Machine or ReadyForEx, call Launch, then read results
 * back from files or from values.xml through ServiceValues. Processes started through Start are
 * tracked so Dispose can kill those still running before the scratch folder is deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace AiLaunch.Tests
{
    /// <summary>
    /// Each test copies the built launcher into a scratch folder with its own registry folder,
    /// HOME and machine description, and starts it with mono and one flag, as a user does.
    /// </summary>
    public class LauncherTests : IDisposable
    {
        /// <summary>
        /// Both folders come from AssemblyMetadata attributes on the test assembly; Metadata throws
        /// at type initialisation if a key is missing or repeated.
        /// </summary>
        static readonly string LauncherDir = Metadata("LauncherDir");
        static readonly string StubsDir = Metadata("StubsDir");
        /// <summary>
        /// Service keys live as folders here because Launch sets MONO_REGISTRY_PATH to
        /// root/registry; creating such a folder is enough for the service controller to find the
        /// service.
        /// </summary>
        const string Services = "registry/LocalMachine/system/currentcontrolset/services/";
        /// <summary>
        /// Three logs are written beside the launcher by the SenseService installer, the fourth is
        /// put on the test Desktop; both -R and -u must remove all of them.
        /// </summary>
        static readonly string[] InstallLogs = { "app/InstallUtil.InstallLog", "app/SenseService.InstallLog", "app/SenseService.InstallState", "home/Desktop/InstallUtil.InstallLog" };

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temp folder and no
        /// files are shared.
        /// </summary>
        readonly string root = Directory.CreateTempSubdirectory("ailaunch").FullName;
        readonly List<Process> started = new List<Process>();

        public LauncherTests()
        {
            Directory.CreateDirectory(At("app"));
            // Files only, without subfolders, are copied flat into app.
            foreach (string file in Directory.GetFiles(LauncherDir))
                File.Copy(file, At("app/" + Path.GetFileName(file)));
            Directory.CreateDirectory(At("home/Desktop"));
            // Default machine; tests needing another model or CPU call Machine again, which
            // overwrites machine.xml.
            Machine("AERO 15-X9");
        }

        public void Dispose()
        {
            // Only processes still alive are killed, so none holds files while the folder is
            // deleted recursively.
            foreach (Process process in started.Where(p => !p.HasExited))
                process.Kill();
            Directory.Delete(root, true);
        }

        [Fact]
        public void NoFlag_DeletesCcXmlInLeafIdentityFolders()
        {
            // The layout is profile/<model>/<identity>; only cc.xml goes, other.xml in the same
            // folder must stay.
            Put("app/profile/P65V9/i72070/cc.xml");
            Put("app/profile/X5V9/i72060/cc.xml");
            Put("app/profile/X5V9/i72060/other.xml");

            Assert.Equal(0, Launch());

            Assert.False(File.Exists(At("app/profile/P65V9/i72070/cc.xml")));
            Assert.False(File.Exists(At("app/profile/X5V9/i72060/cc.xml")));
            Assert.True(File.Exists(At("app/profile/X5V9/i72060/other.xml")));
        }

        [Fact]
        public void NoFlag_KeepsCcXmlWhereTheIdentityFolderHasSubfolders()
        {
            Put("app/profile/P65V9/i72070/cc.xml");
            // A subfolder makes i72070 no longer a leaf, so its cc.xml must survive.
            Directory.CreateDirectory(At("app/profile/P65V9/i72070/deeper"));

            Assert.Equal(0, Launch());

            Assert.True(File.Exists(At("app/profile/P65V9/i72070/cc.xml")));
        }

        [Fact]
        public void NoFlag_WithoutTheProfileFolder_ExitsCleanly()
        {
            // As after -assign, which deletes profile\.
            Assert.Equal(0, Launch());
        }

        [Fact]
        public void R_RegistersNahimicInstallsSenseServiceAndDeletesTheInstallLogs()
        {
            // The Desktop log is planted by hand; the app logs appear only when the launcher runs
            // the installer.
            Put("home/Desktop/InstallUtil.InstallLog");

            Assert.Equal(0, Launch("-R"));

            // 4 is Running, the value the installer writes as a DWord.
            Assert.Equal(4, ServiceValue("senseservice", "Status"));
            foreach (string log in InstallLogs)
                Assert.False(File.Exists(At(log)), log);
            // regsvr32 is not waited for.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(At("regsvr32.log")), 10000));
            // The program named regsvr32 found first on PATH is expected to write its arguments to
            // REGSVR32_LOG; the check wants the silent /s flag and the DLL last.
            string call = File.ReadAllText(At("regsvr32.log")).Trim();
            Assert.StartsWith("/s ", call);
            Assert.EndsWith("NahimicAPI.dll", call);
        }

        [Fact]
        public void X_SetsDelayedAutostartToZeroOnTheXtuServiceKey()
        {
            // Only the key exists; -X must add DelayedAutostart with value 0.
            Directory.CreateDirectory(At(Services + "xtu3service"));

            Assert.Equal(0, Launch("-X"));

            Assert.Equal(0, ServiceValue("xtu3service", "DelayedAutostart"));
        }

        [Fact]
        public void X_WithoutTheServiceKey_WritesNothing()
        {
            Assert.Equal(0, Launch("-X"));

            Assert.False(Directory.Exists(At(Services + "xtu3service")));
        }

        [Fact]
        public void Assign_CopiesTheIdentityFilesIntoTheModelAndDeletesTheRest()
        {
            Put("app/profile/P65V9/i72070/AI.xml");
            Put("app/profile/P65V9/i72070/notes.txt");
            // On a case-sensitive file system these are two files differing only by case.
            Put("app/profile/P65V9/i72070/NOTES.TXT");
            Put("app/profile/P65V9/i72080/AI.xml");
            Put("app/profile/X5V9/i72070/AI.xml");

            Assert.Equal(0, Launch("-assign"));

            // Only a lower-case .txt is dropped.
            Assert.Equal(new[] { "AI.xml", "NOTES.TXT" }, Directory.GetFiles(At("app/AERO 15-X9/profile")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The whole source profile folder is removed once copied.
            Assert.False(Directory.Exists(At("app/profile")));
        }

        /// <summary>
        /// Each row gives the CPU name, the display DeviceID and the identity folder expected to
        /// win; for example i9-10880H with DEV_1F10 gives i72070.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) i9-10880H CPU", @"PCI\VEN_10DE&DEV_1F10&SUBSYS_1", "i72070")]
        [InlineData("Intel(R) Core(TM) i9-9980HK CPU", @"PCI\VEN_10DE&DEV_1E90&SUBSYS_1", "i92080")]
        [InlineData("Intel(R) Core(TM) i7-9750H CPU", @"PCI\VEN_8086&DEV_3E9B&SUBSYS_1", "i70630")]
        public void Assign_IdentityFollowsTheCpuAndGpuTables(string cpu, string deviceId, string identity)
        {
            Machine("AERO 15-X9", cpu, deviceId);
            foreach (string folder in new[] { "i72070", "i92080", "i70630" })
                Put("app/profile/P65V9/" + folder + "/" + folder + ".xml");

            Assert.Equal(0, Launch("-assign"));

            Assert.Equal(new[] { identity + ".xml" }, Directory.GetFiles(At("app/AERO 15-X9/profile")).Select(Path.GetFileName));
        }

        [Fact]
        public void Assign_ModelOutsideTheTable_DeletesEveryModelFolder()
        {
            Machine("Some Other Laptop");
            Put("app/profile/P65V9/i72070/AI.xml");
            Put("app/profile/X5V9/i72070/AI.xml");

            Assert.Equal(0, Launch("-assign"));

            // The folder named after the unknown model is still created, but receives no files.
            Assert.Empty(Directory.GetFiles(At("app/Some Other Laptop/profile")));
            Assert.False(Directory.Exists(At("app/profile")));
        }

        [Fact]
        public void P_DeletesTheDesktopShortcut()
        {
            Put("home/Desktop/AI Gaming NO.1.lnk");

            Assert.Equal(0, Launch("-p"));

            Assert.False(File.Exists(At("home/Desktop/AI Gaming NO.1.lnk")));
        }

        [Fact]
        public void K_KillsTheWidgetAndTheWebjobsConsole()
        {
            // Both are copies of sleep running 60 seconds; -k must end each within 5 seconds.
            Process widget = StartNamed("AI_widget");
            Process webjobs = StartNamed("azureWebjobsConsoleAsync");

            Assert.Equal(0, Launch("-k"));

            Assert.True(widget.WaitForExit(5000));
            Assert.True(webjobs.WaitForExit(5000));
        }

        [Fact]
        public void U_UninstallsSenseServiceAndDeletesTheInstallLogs()
        {
            // A key without a Status value; -u must remove it through the installer's /u run.
            Directory.CreateDirectory(At(Services + "senseservice"));
            Put("home/Desktop/InstallUtil.InstallLog");

            Assert.Equal(0, Launch("-u"));

            Assert.False(Directory.Exists(At(Services + "senseservice")));
            foreach (string log in InstallLogs)
                Assert.False(File.Exists(At(log)), log);
        }

        [Fact]
        public void N_DeletesNahimicApi()
        {
            Put("app/NahimicAPI.dll");

            Assert.Equal(0, Launch("-N"));

            Assert.False(File.Exists(At("app/NahimicAPI.dll")));
        }

        [Fact]
        public void F_DeletesTheRawModelFolderWithItsSubfoldersFiles()
        {
            Put("app/AERO 15-X9/profile/AI.xml");

            Assert.Equal(0, Launch("-f"));

            Assert.False(Directory.Exists(At("app/AERO 15-X9")));
        }

        [Fact]
        public void Ex_WithoutAnAiSenseWindow_StartsXtuAndSendsTheCommandOnce()
        {
            ReadyForEx();

            Assert.Equal(0, Launch("-ex"));

            // 4 means xtu3service was started; 225 is the custom command sent to senseservice.
            Assert.Equal(4, ServiceValue("xtu3service", "Status"));
            Assert.Equal(new[] { "225" }, Commands());
        }

        [Fact]
        public void Ex_WithAnAiSenseWindow_SendsTheCommandTwice()
        {
            ReadyForEx();
            // xmessage opens an X window titled AiSense; the wait lasts until xwininfo finds it,
            // so an X display is needed.
            Start(new ProcessStartInfo("xmessage", "-title AiSense ready"));
            Assert.True(SpinWait.SpinUntil(() => Run("xwininfo", "-name AiSense") == 0, 10000));

            Assert.Equal(0, Launch("-ex"));

            Assert.Equal(new[] { "225", "225" }, Commands());
        }

        /// <summary>
        /// Control Center runs and is installed, XTU3SERVICE is stopped and SenseService runs.
        /// </summary>
        void ReadyForEx()
        {
            // Started directly from app, so a process of that name is running when the launcher
            // looks.
            Start(new ProcessStartInfo(At("app/ControlCenter.exe")));
            // On Linux backslashes are not separators, so this makes one file in root whose name
            // is the whole Windows path; root is also the launcher's working directory.
            Put(@"C:\Program Files\ControlCenter\ControlCenter.exe");
            Directory.CreateDirectory(At(Services + "xtu3service"));
            Directory.CreateDirectory(At(Services + "senseservice"));
            // Written by hand in Mono's values.xml form with Status 4, so ExecuteCommand accepts
            // commands.
            File.WriteAllText(At(Services + "senseservice/values.xml"), "<values><value name=\"Status\" type=\"int\">4</value></values>");
        }

        string[] Commands()
        {
            // CustomCommands is a multi-string value; each entry is one string element, in the
            // order sent.
            return ServiceValues("senseservice").Single(v => (string)v.Attribute("name") == "CustomCommands").Elements("string").Select(s => s.Value).ToArray();
        }

        int ServiceValue(string service, string name)
        {
            // The explicit conversion parses the element text; Single throws when the value is
            // absent.
            return (int)ServiceValues(service).Single(v => (string)v.Attribute("name") == name);
        }

        /// <summary>
        /// Mono keeps a key as a folder and its values in values.xml there.
        /// </summary>
        IEnumerable<XElement> ServiceValues(string service)
        {
            return XDocument.Load(At(Services + service + "/values.xml")).Root.Elements("value");
        }

        void Machine(string model, string cpu = "Intel(R) Core(TM) i7-9750H CPU @ 2.60GHz", string deviceId = @"PCI\VEN_10DE&DEV_1F10&SUBSYS_12345678")
        {
            new XElement("machine",
                new XElement("Win32_ComputerSystem", new XAttribute("Model", model)),
                new XElement("Win32_Processor", new XAttribute("Name", cpu)),
                new XElement("Win32_PnPSignedDriver", new XAttribute("DeviceClass", "DISPLAY"), new XAttribute("DeviceID", deviceId))
            ).Save(At("machine.xml"));
        }

        int Launch(params string[] flag)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono") { WorkingDirectory = root };
            info.ArgumentList.Add(At("app/AiLaunch.exe"));
            foreach (string argument in flag)
                info.ArgumentList.Add(argument);
            // Lets Windows-style paths with backslashes and differing case resolve under Mono.
            info.Environment["MONO_IOMAP"] = "all";
            info.Environment["MONO_REGISTRY_PATH"] = At("registry");
            info.Environment["HOME"] = At("home");
            info.Environment["WMI_MACHINE_FILE"] = At("machine.xml");
            info.Environment["REGSVR32_LOG"] = At("regsvr32.log");
            // Programs in StubsDir are found before those of the same name elsewhere on PATH.
            info.Environment["PATH"] = StubsDir + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            using (Process launcher = Process.Start(info))
            {
                // After 60 seconds the launcher is killed and the test fails instead of hanging.
                if (!launcher.WaitForExit(60000))
                {
                    launcher.Kill();
                    Assert.Fail("AiLaunch " + string.Join(" ", flag) + " did not exit");
                }
                return launcher.ExitCode;
            }
        }

        /// <summary>
        /// Mono names a native process after its file, so a copy of sleep under another name is
        /// found by that name.
        /// </summary>
        Process StartNamed(string name)
        {
            // The copy keeps sleep's behaviour, so it runs for the 60 seconds given below unless
            // killed.
            File.Copy("/bin/sleep", At(name));
            return Start(new ProcessStartInfo(At(name), "60"));
        }

        Process Start(ProcessStartInfo info)
        {
            Process process = Process.Start(info);
            started.Add(process);
            return process;
        }

        static int Run(string file, string arguments)
        {
            // Output is redirected only to keep it out of the test log; just the exit code is
            // used, with no time limit.
            ProcessStartInfo info = new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        void Put(string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(At(path)));
            // Parent folders are created first; the file's content is its own relative path.
            File.WriteAllText(At(path), path);
        }

        string At(string path)
        {
            return Path.Combine(root, path);
        }

        static string Metadata(string key)
        {
            return typeof(LauncherTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == key).Value;
        }
    }
}
