/*
 * Stand-in for SenseService.exe, the service's self-installer. Without arguments it installs the
 * service: it creates HKLM\SYSTEM\CurrentControlSet\Services\SenseService with Status Running.
 * With /u it removes that key. Either way it leaves the files InstallUtil writes beside the
 * program: InstallUtil.InstallLog, SenseService.InstallLog and SenseService.InstallState.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace SenseService
{
    static class Program
    {
        const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\SenseService";

        static void Main(string[] args)
        {
            bool uninstall = args.Length > 0 && args[0] == "/u";
            if (uninstall)
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            }
            else
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
                    key.SetValue("Status", 4, RegistryValueKind.DWord);
            }

            string phase = uninstall ? "uninstall" : "install";
            // Started as "<folder>\SenseService.exe", Mono keeps the backslash in the path it
            // was given, so the folder is taken from that path with the separator mended.
            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar));
            File.WriteAllText(Path.Combine(folder, "InstallUtil.InstallLog"), "SenseService " + phase + " finished." + Environment.NewLine);
            File.WriteAllText(Path.Combine(folder, "SenseService.InstallLog"), "SenseService " + phase + " finished." + Environment.NewLine);
            File.WriteAllText(Path.Combine(folder, "SenseService.InstallState"), phase + Environment.NewLine);
        }
    }
}
