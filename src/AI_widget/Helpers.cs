/*
 * Reads hardware identity through WMI, turns the reported laptop model into a tag, feature flags
 * and a registry path, and pushes hardware settings through WMI ACPI methods, a native clock
 * library and a raw 32-byte WMI buffer. BasicInfo gets the CPU name from getCPU and the model from
 * a computer-system query, then walks an if/else chain keyed on exact model strings. SetGpuOC
 * switches on the same tag strings that chain produces. Each tweak method opens its own privileged
 * root\WMI connection, fills one Data input from a small integer mode, invokes the first instance
 * and swallows any failure. qFan marshals QWMI_ARGS into unmanaged memory, which WriteGMWMI copies
 * back into bytes and stores in the first RW_GMWMI object, while RegiRdWt wraps reads and writes
 * of HKLM subkeys with one writable handle per call.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows;
using AI_widget.Properties;

namespace AI_widget
{
  /// <summary>
  /// Holds no state between calls; the only shared value is the buffer size that both qFan and
  /// WriteGMWMI rely on.
  /// </summary>
  public static class Helpers
  {
    /// <summary>
    /// Byte length of a marshalled QWMI_ARGS and of the WMI BufferBytes array: 2+2 for Arg0 and
    /// Arg1, 5×4 for Arg2 to Arg6 and 8 for Rev give 32.
    /// </summary>
    const int BUFFER_BYTES_SIZE = 32;

    /// <summary>
    /// Sequential layout makes StructureToPtr place the property backing fields in declaration
    /// order, so Arg0 sits at offset 0, Arg2 at 4 and Rev at 24, matching the word boundaries
    /// byte_swap works on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public class QWMI_ARGS
    {
      public ushort Arg0 { get; set; }
      public ushort Arg1 { get; set; }
      public uint Arg2 { get; set; }
      public uint Arg3 { get; set; }
      public uint Arg4 { get; set; }
      public uint Arg5 { get; set; }
      public uint Arg6 { get; set; }
      public ulong Rev { get; set; }
    }

    #region NvFunc
    //GPU Clock
    [DllImport("NvFunc.dll", EntryPoint = "ModifyNvGPUClock", CharSet = CharSet.Ansi)]
    private static extern bool ModifyNvGPUClock(ulong delta);

    //Mem Clock
    [DllImport("NvFunc.dll", EntryPoint = "SetGPUMemOC", CharSet = CharSet.Ansi)]
    private static extern bool SetGPUMemOC(int delta);
    #endregion

    #region GetBasicSystemInfo
    //GetUUID
    public static string getUUID()
    {
      // Each row with a non-null UUID overwrites uuid, so with several rows the last such row
      // wins, and null comes back when none has one.
      string uuid = null;
      // TimeSpan.MaxValue means no timeout and returnImmediately is false, so Get blocks until the
      // query completes, and a block size of 1 pulls objects one at a time. Every searcher below
      // uses the same options.
      ManagementObjectSearcher moSy = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_ComputerSystemProduct", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
      foreach (ManagementObject moSy_obj in moSy.Get())
      {
        if (moSy_obj["UUID"] != null)
          uuid = moSy_obj["UUID"].ToString().Trim();
      }
      return uuid;
    }

    //GetCPU
    public static string getCPU()
    {
      // As in getUUID, the last processor row with a non-null Name wins, so a machine reporting
      // several processors yields only one name, trimmed of padding spaces.
      string modelcpu = null;
      ManagementObjectSearcher moSy = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_Processor", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
      foreach (ManagementObject moSy_obj in moSy.Get())
      {
        if (moSy_obj["Name"] != null)
          modelcpu = moSy_obj["Name"].ToString().Trim();
      }
      return modelcpu;
    }

    //GetGPU
    public static string getGPU()
    {

      // Scans signed-driver rows twice: first for display devices whose DeviceID carries the first
      // vendor tag, then, only if none matched, for the second tag. Within a pass the last match
      // wins, and null comes back when neither pass finds one.
      string modelgpu = null;
      ManagementObjectSearcher moSy = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
      foreach (ManagementObject moSy_obj in moSy.Get())
      {
        // Substring(4, 8) takes characters 4 to 11 of the device ID, so an ID such as
        // PCI\VEN_1234&DEV_5678 yields VEN_1234, which is then compared exactly with the vendor
        // tag.
        if (moSy_obj["DeviceClass"] != null && moSy_obj["DeviceClass"].ToString().Trim() == "DISPLAY" && moSy_obj["DeviceID"].ToString().Substring(4, 8) == "VEN_10DE")
          modelgpu = moSy_obj["DeviceName"].ToString().Trim();
      }

      // The fallback runs a fresh query because the first pass keeps only matches for the first
      // vendor tag.
      if (modelgpu == null)
      {
        ManagementObjectSearcher moSy2 = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPSignedDriver", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
        foreach (ManagementObject moSy_obj2 in moSy2.Get())
        {
          if (moSy_obj2["DeviceClass"] != null && moSy_obj2["DeviceClass"].ToString().Trim() == "DISPLAY" && moSy_obj2["DeviceID"].ToString().Substring(4, 8) == "VEN_8086")
            modelgpu = moSy_obj2["DeviceName"].ToString().Trim();
        }
      }

      return modelgpu;
    }
    #endregion

    #region Detect
    /// <summary>
    /// Every out value is assigned once at the end from locals. An unrecognised model therefore
    /// still returns: null for the tag, factory, registry path and APO, and false for every flag
    /// except vr, which depends only on the chassis SKU.
    /// </summary>
    public static void BasicInfo(out string brand, out string model, out string modelTag, out string factory, out string memory, out bool i9allow, out bool uwp_chk, out bool creator, out string APO, out bool battery, out bool vr, out bool whisper)
    {
      string brand_temp = null;
      string model_temp = null;
      string modelTag_temp = null;
      string factory_temp = null;
      string memory_temp = null;
      bool i9allow_temp = false;
      bool uwp_chk_temp = false;
      bool creator_temp = false;
      string APO_temp = null;
      // Read before the chain because many branches test the CPU name for the i9- substring.
      string cpu_temp = Helpers.getCPU();
      bool battery_temp = false;
      string vr_temp = null;
      bool whisper_temp = false;

      //Get Brand & Model
      ManagementObjectSearcher moSy = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM win32_computersystem", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

      // The last computer-system row wins. ChassisSKUNumber goes through a null-conditional, so a
      // machine without it gets a null vr_temp and vr comes back false.
      foreach (ManagementObject moSy_obj in moSy.Get())
      {
        brand_temp = moSy_obj["SystemFamily"].ToString();
        model_temp = moSy_obj["Model"].ToString();
        vr_temp = moSy_obj["ChassisSKUNumber"]?.ToString().Trim(); //VIVE check
      }

      // Comparisons are exact and case-sensitive, and only the first matching branch runs. Most
      // branches set the tag, factory, uwp_chk and APO; some also set creator, battery, whisper or
      // an i9 check, and a few leave some of these at their defaults.
      if (model_temp == "AERO 15-X9" || model_temp == "AERO 15-W9" || model_temp == "AERO 15-Y9")
      {
        modelTag_temp = "P65V9";
        factory_temp = "G";
        uwp_chk_temp = true;
        APO_temp = "N";
        #region Pro 6.2.3111204
      }
      else if (model_temp == "AORUS 15-W9" || model_temp == "AORUS 15-X9")
      {
        modelTag_temp = "X5V9";
        factory_temp = "Q";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15 Classic-YA" || model_temp == "AERO 15 Classic-XA" || model_temp == "AERO 15 Classic-WA")
      {
        modelTag_temp = "P65VA";
        factory_temp = "G";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15 Classic-SA")
      {
        modelTag_temp = "P65SA";
        factory_temp = "G";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 15-XA" || model_temp == "AORUS 15-WA")
      {
        modelTag_temp = "X15VA";
        factory_temp = "Q";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 15-SA")
      {
        modelTag_temp = "X15SA";
        factory_temp = "Q";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 5-NA")
      {
        modelTag_temp = "X5NA";
        factory_temp = "Q";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 5-GA")
      {
        // Unlike its neighbours, this branch leaves uwp_chk false.
        modelTag_temp = "X5GA";
        factory_temp = "Q";
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 7-WA")
      {
        modelTag_temp = "P47WA";
        factory_temp = "C";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 7-SA")
      {
        modelTag_temp = "P47SA";
        factory_temp = "C";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 7-NA")
      {
        modelTag_temp = "P47NA";
        factory_temp = "C";
        uwp_chk_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AORUS 7-GA")
      {
        modelTag_temp = "P47GA";
        factory_temp = "C";
        uwp_chk_temp = true;
        APO_temp = "N";
        #endregion
      }
      else if (model_temp == "AERO 15-YA" || model_temp == "AERO 15-XA" || model_temp == "AERO 15-WA")
      {
        modelTag_temp = "P75VA";
        factory_temp = "G";
        uwp_chk_temp = true;
        // i9allow follows the CPU name rather than the model: any name containing i9- enables it,
        // and anything else leaves it false.
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15-SA")
      {
        modelTag_temp = "P75SA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15-NA")
      {
        modelTag_temp = "P75NA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15-GA")
      {
        modelTag_temp = "P75GA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15-MA")
      {
        modelTag_temp = "P75MA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 17-WA" || model_temp == "AERO 17-XA" || model_temp == "AERO 17-YA")
      {
        modelTag_temp = "P77VA";
        factory_temp = "G";
        uwp_chk_temp = true;
        // Among the branches up to here, only this one sets creator.
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 17-GA")
      {
        modelTag_temp = "P77GA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 17-NA")
      {
        modelTag_temp = "P77NA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 17-SA")
      {
        modelTag_temp = "P77SA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 17 XA" || model_temp == "AORUS 17 WA" || model_temp == "AORUS 17 SA")
      {
        modelTag_temp = "X7VA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 17 YA")
      {
        modelTag_temp = "X7YA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 15G WA" || model_temp == "AORUS 15G XA" || model_temp == "AORUS 15G YA")
      {
        modelTag_temp = "X5GVA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 15G SA")
      {
        modelTag_temp = "X5GSA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 15G NA")
      {
        modelTag_temp = "X5GNA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }

      else if (model_temp == "AORUS 15G GA")
      {
        modelTag_temp = "X5GGA";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        APO_temp = "N";
      }
      else if (model_temp == "AERO 15 YB" || model_temp == "AERO 15 XB" || model_temp == "AERO 15 WB" || model_temp == "AERO 15 KB")
      {
        modelTag_temp = "P75VB";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        // The second test overrides the first. A CPU name containing i9-10880H sets i9allow true
        // and then back to false, other i9- names stay true, and non-i9 names stay false.
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AERO 15 SB")
      {
        modelTag_temp = "P75SB";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AERO 15 Studio XB")
      {
        // There is no CPU test here, so i9allow stays false whatever the processor.
        modelTag_temp = "P75SXB";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AERO 17 YB" || model_temp == "AERO 17 XB" || model_temp == "AERO 17 WB" || model_temp == "AERO 17 KB")
      {
        modelTag_temp = "P77VB";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AERO 17 SB")
      {
        modelTag_temp = "P77SB";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 17 XB" || model_temp == "AORUS 17 WB" || model_temp == "AORUS 17 KB" || model_temp == "AORUS 17 SB" ||
          model_temp == "AORUS 17X XB" || model_temp == "AORUS 17X WB" || model_temp == "AORUS 17X KB" || model_temp == "AORUS 17X SB")
      {
        modelTag_temp = "X7VB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 17 YB" || model_temp == "AORUS 17X YB")
      {
        modelTag_temp = "X7YB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 17G YB" || model_temp == "AORUS 17G WB" || model_temp == "AORUS 17G XB" || model_temp == "AORUS 17G KB")
      {
        modelTag_temp = "X7GVB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 17G SB")
      {
        modelTag_temp = "X7GSB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 15G YB" || model_temp == "AORUS 15G WB" || model_temp == "AORUS 15G XB" || model_temp == "AORUS 15G KB")
      {
        modelTag_temp = "X5GVB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 15G SB")
      {
        modelTag_temp = "X5GSB";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 5P WB" || model_temp == "AORUS 5P XB" || model_temp == "AORUS 5P KB" ||
          model_temp == "AORUS 15P WB" || model_temp == "AORUS 15P XB" || model_temp == "AORUS 15P KB")
      {
        // These two branches set neither APO nor i9allow, so APO returns null and i9allow false
        // for these models.
        modelTag_temp = "X5LVB";
        factory_temp = "G";
        uwp_chk_temp = true;
        battery_temp = true;
      }
      else if (model_temp == "AORUS 5P SB" || model_temp == "AORUS 15P SB")
      {
        modelTag_temp = "X5LSB";
        factory_temp = "G";
        uwp_chk_temp = true;
        battery_temp = true;
      }
      else if (model_temp == "AERO 15 YC" || model_temp == "AERO 15 XC" || model_temp == "AERO 15 KC")
      {
        // The outer condition guarantees that one inner test matches, so the tag is never left
        // null here; the suffix picks between the two tags.
        if (model_temp == "AERO 15 YC" || model_temp == "AERO 15 XC") modelTag_temp = "P75VC";
        else if (model_temp == "AERO 15 KC") modelTag_temp = "P75KC";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AERO 15 Studio XC")
      {
        modelTag_temp = "P75SXC";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        APO_temp = "N";
        battery_temp = true;
        // The only branch that sets whisper.
        whisper_temp = true;
      }
      else if (model_temp == "AERO 17 YC" || model_temp == "AERO 17 XC" || model_temp == "AERO 17 KC" ||
          model_temp == "AERO 17 HDR YC" || model_temp == "AERO 17 HDR XC" || model_temp == "AERO 17 HDR KC")
      {
        if (model_temp == "AERO 17 YC" || model_temp == "AERO 17 XC" || model_temp == "AERO 17 HDR YC" || model_temp == "AERO 17 HDR XC") modelTag_temp = "P77VC";
        else if (model_temp == "AERO 17 KC" || model_temp == "AERO 17 HDR KC") modelTag_temp = "P77KC";
        factory_temp = "G";
        uwp_chk_temp = true;
        creator_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 17G YC" || model_temp == "AORUS 17G XC" || model_temp == "AORUS 17G KC")
      {
        if (model_temp == "AORUS 17G YC" || model_temp == "AORUS 17G XC") modelTag_temp = "X7GVC";
        else if (model_temp == "AORUS 17G KC") modelTag_temp = "X7GKC";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 15G YC" || model_temp == "AORUS 15G XC" || model_temp == "AORUS 15G KC")
      {
        if (model_temp == "AORUS 15G YC" || model_temp == "AORUS 15G XC") modelTag_temp = "X5GVC";
        else if (model_temp == "AORUS 15G KC") modelTag_temp = "X5GKC";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }
      else if (model_temp == "AORUS 15P XC" || model_temp == "AORUS 15P KC")
      {
        modelTag_temp = "X5LVC";
        factory_temp = "G";
        uwp_chk_temp = true;
        if (cpu_temp.Contains("i9-")) i9allow_temp = true;
        if (cpu_temp.Contains("i9-10880H")) i9allow_temp = false;
        APO_temp = "N";
        battery_temp = true;
      }

      // The registry path follows the factory code: G and Q pick a path by brand, C picks a fixed
      // path, and the null factory of an unmatched model leaves the path null.
      if (factory_temp == "G" || factory_temp == "Q")
      {
        // brand comes from SystemFamily and must match exactly; any other family takes the second
        // path.
        if (brand_temp == "AORUS")
          memory_temp = @"SOFTWARE\Aorus\SmartManager";
        else
          memory_temp = @"SOFTWARE\Gigabyte\SmartManager";
      }
      else if (factory_temp == "C")
        memory_temp = @"SOFTWARE\WOW6432Node\AIGaming";

      brand = brand_temp;
      model = model_temp;
      modelTag = modelTag_temp;
      factory = factory_temp;
      memory = memory_temp;
      i9allow = i9allow_temp;
      uwp_chk = uwp_chk_temp;
      creator = creator_temp;
      APO = APO_temp;
      battery = battery_temp;
      // vr is true only when the trimmed chassis SKU matches exactly.
      if (vr_temp == "VIVE") vr = true;
      else vr = false;
      whisper = whisper_temp;
    }
    #endregion

    #region Vendor Tweak
    /// <summary>
    /// Maps the mode's low bit to Data: 0 and 2 send 0, while 1 and 3 send 1. Any other value
    /// leaves Data unassigned on the parameter object before the call.
    /// </summary>
    public static void SetNvPowerCfg(int input)
    {
      // Privileges are enabled and the caller impersonated on the root\WMI connection used to
      // reach the GB_WMIACPI_Set class.
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);

      try
      {
        // A missing method, a bad parameter or a failed invoke is swallowed by the empty catch, so
        // the caller sees no result either way.
        ManagementBaseObject inParams = wmiObj.Methods["SetNvPowerConfig"].InParameters;
        if (input == 0 || input == 2)
        {
          inParams["Data"] = 0;
        }
        else if (input == 1 || input == 3)
        {
          inParams["Data"] = 1;
        }

        // The break limits the call to the first instance; with no instances nothing is sent and
        // no error is raised.
        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetNvPowerConfig", inParams, null);
          break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Uses the mode's high bit: 0 and 1 send 0, while 2 and 3 send 1. With the same mode
    /// SetNvPowerCfg reads the low bit, so mode 2 gives 0 there and 1 here.
    /// </summary>
    public static void SetGpuBoost(int input)
    {
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);

      try
      {
        ManagementBaseObject inParams = wmiObj.Methods["SetAIBoostStatus"].InParameters;
        if (input == 0 || input == 1)
        {
          inParams["Data"] = 0;
        }
        else if (input == 2 || input == 3)
        {
          inParams["Data"] = 1;
        }

        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetAIBoostStatus", inParams, null);
          break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Calls the same WMI method as SetGpuBoost but with a two-state mode: 0 sends 0, 1 sends 1,
    /// and any other value leaves Data unassigned.
    /// </summary>
    public static void Set_SNG_GpuBoost(int input)
    {
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);

      try
      {
        ManagementBaseObject inParams = wmiObj.Methods["SetAIBoostStatus"].InParameters;
        if (input == 0)
        {
          inParams["Data"] = 0;
        }
        else if (input == 1)
        {
          inParams["Data"] = 1;
        }

        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetAIBoostStatus", inParams, null);
          break;
        }
      }
      catch { }
    }

    #region GpuOc
    /// <summary>
    /// Sends 1 to SetAIBoostStatus only for mode 3; modes 0 to 2 send 0.
    /// </summary>
    public static void SetX7VAGpuOc208(int input)
    {
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);

      try
      {
        ManagementBaseObject inParams = wmiObj.Methods["SetAIBoostStatus"].InParameters;
        if (input == 0 || input == 1 || input == 2)
        {
          inParams["Data"] = 0;
        }
        else if (input == 3)
        {
          inParams["Data"] = 1;
        }

        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetAIBoostStatus", inParams, null);
          break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Drives SetEcValueBoostStatus instead. Modes 1 and 2 send 1 and modes 0 and 3 send 0, so for
    /// mode 3 this sends 0 while SetX7VAGpuOc208 sends 1.
    /// </summary>
    public static void SetX7VAGpuOc209(int input)
    {
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);
      
      try
      {
        ManagementBaseObject inParams = wmiObj.Methods["SetEcValueBoostStatus"].InParameters;
        if (input == 0 || input == 3)
        {
          inParams["Data"] = 0;
        }
        else if (input == 1 || input == 2)
        {
          inParams["Data"] = 1;
        }

        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetEcValueBoostStatus", inParams, null);
          break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Calls the same method as SetX7VAGpuOc209 but keys on the low bit: modes 1 and 3 send 1,
    /// while modes 0 and 2 send 0.
    /// </summary>
    public static void SetX7YAGpuOc209(int input)
    {
      ConnectionOptions con = new ConnectionOptions();
      con.EnablePrivileges = true;
      con.Impersonation = ImpersonationLevel.Impersonate;
      ManagementScope scope = new ManagementScope(@"root\WMI", con);
      ManagementPath path = new ManagementPath("GB_WMIACPI_Set");
      ManagementClass wmiObj = new ManagementClass(scope, path, null);

      try
      {
        ManagementBaseObject inParams = wmiObj.Methods["SetEcValueBoostStatus"].InParameters;
        if (input == 0 || input == 2)
        {
          inParams["Data"] = 0;
        }
        else if (input == 1 || input == 3)
        {
          inParams["Data"] = 1;
        }

        foreach (ManagementObject instance in wmiObj.GetInstances())
        {
          instance.InvokeMethod("SetEcValueBoostStatus", inParams, null);
          break;
        }
      }
      catch { }
    }

    /// <summary>
    /// Modes 2 and 3 apply the same 100000 value to both native clock calls, modes 0 and 1 reset
    /// both to 0, and other values call nothing. The native return values are discarded.
    /// </summary>
    public static void SetX7YAGpuOc(int input)
    {
      if (input == 2 || input == 3)
      {
        ModifyNvGPUClock(100000);
        SetGPUMemOC(100000);
      }
      else if (input == 0 || input == 1)
      {
        ModifyNvGPUClock(0);
        SetGPUMemOC(0);
      }
    }

    /// <summary>
    /// Both parameters are passed by ref but only read. A zero mode writes 0 to both clocks. A
    /// non-zero mode picks the pair by tag: for example, X5NA gives core 80000 and memory 40000,
    /// and an unlisted tag keeps both at 0, so it also resets.
    /// </summary>
    public static void SetGpuOC(ref int input, ref string model)
    {
      // core is ulong and mem is int to match the two native signatures declared above.
      ulong core = 0;
      int mem = 0;

      if (input != 0)
      {
        switch (model)
        {
          case "X5V9":
            core = 100000;
            mem = 160000;
            break;
          case "X15VA":
          case "X15SA":
          case "P47WA":
          case "P47SA":
          case "P47NA":
          case "P47GA":
            core = 140000;
            mem = 70000;
            break;
          case "X5NA":
          case "X5GA":
            core = 80000;
            mem = 40000;
            break;
          case "X5LSB":
            core = 100000;
            mem = 100000;
            break;
          case "P75VC":
          case "P75SXC":
          case "P77VC":
          case "X7GVC":
          case "X5GVC":
            core = 23400;
            mem = 180000;
            break;
        }
      }
      else
      {
        core = 0;
        mem = 0;
      }

      // Both native calls run on every path, including resets, and their bool results are ignored.
      ModifyNvGPUClock(core);
      SetGPUMemOC(mem);
    }

    /// <summary>
    /// Fills a fixed argument block in which only Arg6 varies: true writes 0 and false writes 1.
    /// The block is marshalled to unmanaged memory, handed to WriteGMWMI and freed, and the write
    /// result is not passed back.
    /// </summary>
    public static void qFan(ref bool trigger)
    {
      QWMI_ARGS xByteRet_block = new QWMI_ARGS();

      //reset args
      xByteRet_block.Arg0 = 0xFB00;
      xByteRet_block.Arg1 = 0x200;
      xByteRet_block.Arg2 = 1;
      xByteRet_block.Arg3 = 0;
      xByteRet_block.Arg4 = 0;
      xByteRet_block.Arg5 = 0;

      if (trigger)
      {
        xByteRet_block.Arg6 = 0;
      }
      else if (!trigger)
      {
        xByteRet_block.Arg6 = 1;
      }
      xByteRet_block.Rev = 0;

      // StructureToPtr with fDeleteOld false suits freshly allocated memory that holds no earlier
      // structure. WriteGMWMI catches its own exceptions, so FreeHGlobal is reached after it.
      IntPtr ptrBufferBytes = Marshal.AllocHGlobal(BUFFER_BYTES_SIZE);
      Marshal.StructureToPtr(xByteRet_block, ptrBufferBytes, false);
      WriteGMWMI(ptrBufferBytes);
      Marshal.FreeHGlobal(ptrBufferBytes);
    }

    /// <summary>
    /// Copies the 32 unmanaged bytes into an array, looks up RW_GMWMI instances in root\WMI, writes
    /// the bytes into the first instance's BufferBytes and commits with Put. Returns true after
    /// that first write, and false when no instance exists or any exception occurs.
    /// </summary>
    private static bool WriteGMWMI(IntPtr ptrBufferBytes)
    {
      try
      {
        byte[] bufferBytes = new byte[BUFFER_BYTES_SIZE];
        Marshal.Copy(ptrBufferBytes, bufferBytes, 0, BUFFER_BYTES_SIZE);

        if (bufferBytes.GetLength(0) != BUFFER_BYTES_SIZE)
          return false;

        ConnectionOptions con = new ConnectionOptions();
        con.EnablePrivileges = true;
        con.Impersonation = ImpersonationLevel.Impersonate;
        ManagementScope scope = new ManagementScope(@"root\WMI", con);

        SelectQuery query = new SelectQuery("RW_GMWMI");
        ManagementObjectSearcher searcher =
          new ManagementObjectSearcher(
            scope,
            query,
            new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

        // Returning inside the loop means only the first instance is written.
        foreach (ManagementObject m in searcher.Get())
        {
          byte[] bufferBytes_ = new byte[BUFFER_BYTES_SIZE];
          // swap defaults to false, so byte_swap copies the bytes in order and the buffer written
          // matches what StructureToPtr produced.
          byte_swap(bufferBytes, ref bufferBytes_);
          m.SetPropertyValue("BufferBytes", bufferBytes_);

          // SetPropertyValue changes only the local copy of the object; Put sends it back to WMI.
          m.Put();
          return true;
        }
      }
      catch (ManagementException) { }
      catch (Exception) { }

      return false;
    }

    /// <summary>
    /// Both arrays must hold at least 32 bytes, since indexes run to 31. With swap set, the two
    /// 16-bit words at offsets 0 and 2 each have their bytes exchanged, and the seven 4-byte groups
    /// from offset 4 are each reversed, so 01 02 03 04 at offset 4 becomes 04 03 02 01. Without
    /// swap, every byte is copied to the same index.
    /// </summary>
    static void byte_swap(byte[] data, ref byte[] data2, bool swap = false)
    {
      if (swap)
      {
        data2[0] = data[1];
        data2[1] = data[0];
        data2[2] = data[3];
        data2[3] = data[2];

        // i running from 0 to 6 gives group starts 4, 8 and so on up to 28, covering the last 28
        // bytes, so Rev is handled as two 4-byte words.
        for (int i = 0; i < 7; i++)
        {
          int i4 = i * 4;
          data2[i4 + 4] = data[i4 + 7];
          data2[i4 + 5] = data[i4 + 6];
          data2[i4 + 6] = data[i4 + 5];
          data2[i4 + 7] = data[i4 + 4];
        }
      }
      else
      {
        data2[0] = data[0];
        data2[1] = data[1];
        data2[2] = data[2];
        data2[3] = data[3];

        for (int i = 0; i < 7; i++)
        {
          int i4 = i * 4;
          data2[i4 + 4] = data[i4 + 4];
          data2[i4 + 5] = data[i4 + 5];
          data2[i4 + 6] = data[i4 + 6];
          data2[i4 + 7] = data[i4 + 7];
        }
      }
    }
    #endregion
    #endregion
  }
  #region Registry Rd/Wt
  /// <summary>
  /// Every method works under HKEY_LOCAL_MACHINE and opens the subkey writable, even for reads, so
  /// the process needs write access to the key.
  /// </summary>
  public static class RegiRdWt
  {
    /// <summary>
    /// Expects the subkey to exist. Returns the value's ToString form, or null when the named value
    /// is absent.
    /// </summary>
    public static string KeyValue(string KeyPath, string KeyName)
    {
      string Value = null;
      using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(KeyPath, true))
      {
        if (rkey.GetValue(KeyName) != null)
          Value = rkey.GetValue(KeyName).ToString();
      }
      return Value;
    }

    /// <summary>
    /// Reads or initialises a value. An absent value is written as the given string and returned;
    /// otherwise the stored value's string form is returned. SetValue without a kind stores a
    /// string argument as REG_SZ.
    /// </summary>
    public static void gKeyStringNull(string KeyPath, string KeyName, string NullValue, out string rValue)
    {
      using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(KeyPath, true))
        if (rkey.GetValue(KeyName) == null)
        {
          rkey.SetValue(KeyName, NullValue);
          rValue = NullValue;
        }
        else
          rValue = rkey.GetValue(KeyName).ToString();
    }

    /// <summary>
    /// Writes the default with the given kind only when the value is absent; an existing value of
    /// any type is left as it is.
    /// </summary>
    public static void gKeyStringCheck(string KeyPath, string KeyName, object NullValue, RegistryValueKind Kind)
    {
      using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(KeyPath, true))
        if (rkey.GetValue(KeyName) == null)
          rkey.SetValue(KeyName, NullValue, Kind);
    }

    /// <summary>
    /// Convert.ToInt32 turns a missing value into 0, converts a DWORD directly and parses a numeric
    /// string, so an absent setting reads as 0.
    /// </summary>
    public static int gKeyI(string KeyPath, string KeyName)
    {
      int Value = 0;
      using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(KeyPath, true))
        Value = Convert.ToInt32(rkey.GetValue(KeyName));
      return Value;
    }

    /// <summary>
    /// Overwrites the value unconditionally with the given kind; the subkey must already exist.
    /// </summary>
    public static void wKey(string KeyPath, string KeyName, object KeyValue, RegistryValueKind KeyKind)
    {
      using (RegistryKey rkey = Registry.LocalMachine.OpenSubKey(KeyPath, true))
        rkey.SetValue(KeyName, KeyValue, KeyKind);
    }

    /// <summary>
    /// CreateSubKey opens the key if it exists or creates it along with any missing parents; the
    /// empty block only disposes the handle.
    /// </summary>
    public static void cKey(string KeyPath)
    {
      using (RegistryKey rkey = Registry.LocalMachine.CreateSubKey(KeyPath, true))
      { }
    }

    //Keyboard
    public static void KbKeyCheck(string KeyPath, string KeyName, object NullValue, RegistryValueKind KeyKind)
    {
      // When the key is missing, it is created and the value written with KeyKind. When the key
      // exists, the value is filled in with KeyKind only if absent.
      using (RegistryKey KbMap = Registry.LocalMachine.OpenSubKey(KeyPath, true))
        if (KbMap == null)
        {
          // The subkey is created first so that wKey can open it. Each of these helpers opens and
          // releases its own handle.
          cKey(KeyPath);
          wKey(KeyPath, KeyName, NullValue, KeyKind);
        }
        else
        {
          if (KbMap != null)
            gKeyStringCheck(KeyPath, KeyName, NullValue, KeyKind);
        }
    }
  }
  #endregion
}
