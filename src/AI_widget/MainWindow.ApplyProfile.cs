/*
 * Looks up a per-application profile by name and pushes its settings to the hardware. The four
 * lookup methods each read an XML list: one decrypted from disk, one at hit_xml, one at selfpath
 * and one at cloud_xml. On a case-insensitive name match they copy CPU, GPU, fan, audio, keyboard
 * and power-scheme values into shared fields of the window and return true. The apply methods
 * (cpuprocess, SetGpuProcess, fanKey, audioSet, FusionApply) read those values. They check
 * per-feature flags, vr_trigger() and modelTag, then record results as registry values under
 * memory_key, which GetCpuStatus and GetGpuStatus read back. A lookup never clears fields, so any
 * setting a matched entry omits keeps the value left by an earlier lookup.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management.Automation;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Xml;
using CPUOC;
using Microsoft.Win32;
using NahimicAPILib;
using BitmapDecoder = System.Windows.Media.Imaging.BitmapDecoder;
using BitmapFrame = System.Windows.Media.Imaging.BitmapFrame;
using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
using BitmapSource = System.Windows.Media.Imaging.BitmapSource;
using Cursors = System.Windows.Forms.Cursors;
using DataFormats = System.Windows.Forms.DataFormats;
using DataObject = System.Windows.Forms.DataObject;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using DragEventArgs = System.Windows.Forms.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;

namespace AI_widget
{
    public partial class MainWindow : Window, INahimicNotifierClient
    {
        /// <summary>
        /// Runs only when the creator flag is set and the file at creator_xml exists. The file is
        /// decrypted by CreatorData and parsed from memory with LoadXml, not loaded from the path.
        /// The search takes the first matching "ap" entry and stops; appname is passed by ref but
        /// is never changed.
        /// </summary>
        private bool creator_chk(ref string appname)
        {
            bool found = false;
            if (appname != null && creator && File.Exists(creator_xml))
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.LoadXml(CreatorData());
                // The document must have a root element named "create". Otherwise SelectSingleNode
                // returns null and the foreach throws NullReferenceException. Enumerating the
                // returned node walks its direct children.
                foreach (XmlNode Xnode in XmlDoc.SelectSingleNode("create"))
                {
                    // Every "ap" element must carry a name attribute, or Attributes["name"] is
                    // null and reading Value throws. Both sides are lower-cased, so "Game.EXE" in
                    // the file matches "game.exe".
                    if (Xnode.Name == "ap" && Xnode.Attributes["name"].Value.ToLower() == appname.ToLower())
                    {
                        foreach (XmlNode Node in Xnode)
                        {
                            // Dispatches on the child element name, which is case-sensitive here.
                            // A child with an unknown name is ignored, and a child that is missing
                            // leaves its field as it was.
                            switch (Node.Name)
                            {
                                //CPU
                                case "CPU":
                                    cpuStage = Node.InnerText;
                                    break;
                                //GPU
                                case "GPU":
                                    // int.Parse throws FormatException on non-numeric text. The
                                    // exception leaves the fields set by earlier children of the
                                    // same entry already overwritten.
                                    gpuStage = int.Parse(Node.InnerText);
                                    break;
                                //FAN
                                case "FAN":
                                    // The FAN element holds sub-elements, not text; each one is
                                    // stored raw as a string. fanKey later reads getfan_anf by its
                                    // first character and by the digits from index 2.
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "mode":
                                                fanStage = node.InnerText;
                                                break;
                                            case "anf":
                                                getfan_anf = node.InnerText;
                                                break;
                                            case "tmp":
                                                getfan_tmp = node.InnerText;
                                                break;
                                            case "speed":
                                                getfan_speed = node.InnerText;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                //AUDIO
                                case "AUDIO":
                                    String tempString = Node.InnerText;
                                    // Normalises the audio name to the casing the profile
                                    // controller uses. A name audioString does not know sets
                                    // audioStage to null.
                                    audioStage = audioString(ref tempString);
                                    break;
                                //KB
                                case "KB":
                                    // Keyboard values are stored as raw strings; nothing in this
                                    // file parses them.
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "ANI":
                                                kb_ani = node.InnerText;
                                                break;
                                            case "BYTE":
                                                kb_byte = node.InnerText;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    break;
                                //DC
                                case "SCHEMED":
                                    // SCHEMED fills DcStage and SCHEMEA fills AcStage; both are
                                    // kept as unparsed text.
                                    DcStage = Node.InnerText;
                                    break;
                                //AC
                                case "SCHEMEA":
                                    AcStage = Node.InnerText;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Marks success only after all children of the matched entry are copied.
                        // The break then skips any later entry with the same name.
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }
        
        /// <summary>
        /// Same lookup as creator_chk, but it reads the plain XML file at hit_xml from disk under a
        /// root named "hitlist". It runs without the creator flag or a file-exists check, so a
        /// missing file makes Load throw.
        /// </summary>
        private bool hit_chk(ref string appname)
        {
            bool found = false;
            if (appname != null)
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.Load(hit_xml);
                foreach (XmlNode Xnode in XmlDoc.SelectSingleNode("hitlist"))
                {
                    // Unlike self_chk and cloud_chk, there is no attribute-count check. An "ap"
                    // element without a name attribute throws here.
                    if (Xnode.Name == "ap" && Xnode.Attributes["name"].Value.ToLower() == appname.ToLower())
                    {
                        foreach (XmlNode Node in Xnode)
                        {
                            switch (Node.Name)
                            {
                                case "CPU":
                                    cpuStage = Node.InnerText;
                                    break;

                                case "GPU":
                                    // A non-numeric GPU value throws and aborts the lookup with
                                    // the earlier fields already changed.
                                    gpuStage = int.Parse(Node.InnerText);
                                    break;

                                case "FAN":
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "mode":
                                                fanStage = node.InnerText;
                                                break;
                                            case "anf":
                                                getfan_anf = node.InnerText;
                                                break;
                                            case "tmp":
                                                getfan_tmp = node.InnerText;
                                                break;
                                            case "speed":
                                                getfan_speed = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "AUDIO":
                                    String tempString = Node.InnerText;
                                    // Audio names pass through audioString, as in creator_chk, so
                                    // the stored value uses the controller's casing or is null.
                                    audioStage = audioString(ref tempString);
                                    break;

                                case "KB":
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "ANI":
                                                kb_ani = node.InnerText;
                                                break;
                                            case "BYTE":
                                                kb_byte = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "SCHEMED":
                                    DcStage = Node.InnerText;
                                    break;

                                case "SCHEMEA":
                                    AcStage = Node.InnerText;
                                    break;

                            }

                        }

                        // The first matching entry wins; the break ends the scan.
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Reads the list at selfpath under a root named "applist". Unlike the other lookups, it
        /// has no break after a match. The scan runs to the end, so the last matching entry's
        /// values win, mixed with any fields that only earlier duplicates set.
        /// </summary>
        private bool self_chk(ref string appname)
        {
            bool found = false;
            if (appname != null)
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.Load(selfpath);
                foreach (XmlNode Xnode in XmlDoc.SelectSingleNode("applist"))
                {
                    // Attributes.Count > 0 skips "ap" elements that have no attributes at all. An
                    // element with other attributes but no name still throws on the name lookup.
                    if (Xnode.Name == "ap" && Xnode.Attributes.Count > 0 && Xnode.Attributes["name"].Value.ToLower() == appname.ToLower())
                    {
                        foreach (XmlNode Node in Xnode)
                        {
                            switch (Node.Name)
                            {
                                case "CPU":
                                    cpuStage = Node.InnerText;
                                    break;

                                case "GPU":
                                    gpuStage = int.Parse(Node.InnerText);
                                    break;

                                case "FAN":
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "mode":
                                                fanStage = node.InnerText;
                                                break;
                                            case "anf":
                                                getfan_anf = node.InnerText;
                                                break;
                                            case "tmp":
                                                getfan_tmp = node.InnerText;
                                                break;
                                            case "speed":
                                                getfan_speed = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "AUDIO":
                                    // The audio text is stored as written, without audioString. It
                                    // reaches audioSet in whatever casing the file uses, and
                                    // unknown names are not turned into null.
                                    audioStage = Node.InnerText;
                                    break;

                                case "KB":
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "ANI":
                                                kb_ani = node.InnerText;
                                                break;
                                            case "BYTE":
                                                kb_byte = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "SCHEMED":
                                    DcStage = Node.InnerText;
                                    break;

                                case "SCHEMEA":
                                    AcStage = Node.InnerText;
                                    break;

                            }

                        }

                        // Sets the result but keeps scanning, so a repeated name is applied again
                        // over the same fields.
                        found = true;
                    }

                }
            }
            return found;
        }

        /// <summary>
        /// Same shape as hit_chk, reading cloud_xml under a root named "applist". A missing file or
        /// a missing root throws before any entry is read.
        /// </summary>
        private bool cloud_chk(ref string appname)
        {
            bool found = false;
            if (appname != null)
            {
                XmlDocument XmlDoc = new XmlDocument();
                XmlDoc.Load(cloud_xml);
                foreach (XmlNode Xnode in XmlDoc.SelectSingleNode("applist"))
                {
                    if (Xnode.Name == "ap" && Xnode.Attributes.Count > 0 && Xnode.Attributes["name"].Value.ToLower() == appname.ToLower())
                    {
                        foreach (XmlNode Node in Xnode)
                        {
                            // Only the top-level element names are upper-cased, so "cpu" or "Fan"
                            // match here. The FAN and KB sub-elements below are still compared
                            // case-sensitively.
                            switch (Node.Name.ToUpper())
                            {
                                case "CPU":
                                    cpuStage = Node.InnerText;
                                    break;

                                case "GPU":
                                    // As in the other lookups, GPU must be an integer string or
                                    // int.Parse throws.
                                    gpuStage = int.Parse(Node.InnerText);
                                    break;

                                case "FAN":
                                    foreach (XmlNode node in Node)
                                    {
                                        switch (node.Name)
                                        {
                                            case "mode":
                                                fanStage = node.InnerText;
                                                break;
                                            case "anf":
                                                getfan_anf = node.InnerText;
                                                break;
                                            case "tmp":
                                                getfan_tmp = node.InnerText;
                                                break;
                                            case "speed":
                                                getfan_speed = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "AUDIO":
                                    String tempString = Node.InnerText;
                                    audioStage = audioString(ref tempString);
                                    break;

                                case "KB":
                                    foreach (XmlNode node in Node)
                                    {

                                        switch (node.Name)
                                        {
                                            case "ANI":
                                                kb_ani = node.InnerText;
                                                break;
                                            case "BYTE":
                                                kb_byte = node.InnerText;
                                                break;
                                        }
                                    }
                                    break;

                                case "SCHEMED":
                                    DcStage = Node.InnerText;
                                    break;

                                case "SCHEMEA":
                                    AcStage = Node.InnerText;
                                    break;
                            }

                        }

                        // Returns on the first match, so duplicates later in the cloud list are
                        // ignored.
                        found = true;
                        break;
                    }

                }
            }
            return found;
        }

        /// <summary>
        /// Decrypts the whole file at creator_xml into a string for creator_chk. It uses DES with
        /// the provider's default CBC mode and PKCS7 padding.
        /// </summary>
        private string CreatorData()
        {
            string skey = "KEY_HERE";
            string sIV = "IV_HERE_";
            using (FileStream fStream = new FileStream(creator_xml, FileMode.Open, FileAccess.Read))
            {
                DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
                // DES needs an 8-byte key and an 8-byte IV. Each string must therefore be exactly
                // 8 ASCII characters, or the setters throw CryptographicException.
                DES.Key = Encoding.ASCII.GetBytes(skey);
                DES.IV = Encoding.ASCII.GetBytes(sIV);
                // The StreamReader decodes the decrypted bytes as text, reading a byte-order mark
                // if present and UTF-8 otherwise. A wrong key or corrupt file surfaces as an
                // exception during ReadToEnd, and the using block still closes the file.
                StreamReader reader = new StreamReader(new CryptoStream(fStream, DES.CreateDecryptor(), CryptoStreamMode.Read));
                string tempstring = reader.ReadToEnd();
                // Closing the reader also closes the CryptoStream and the FileStream beneath it;
                // the second Close does no further work.
                reader.Close();
                fStream.Close();

                return tempstring;
            }
        }

        //return the string map to nahimic
        private string audioString(ref string input)
        {
            string str = null;
            // Upper-cases the input before matching, so the match ignores case: "gaming" or
            // "GAMING" both give "Gaming". Any other name returns null, and a null input throws on
            // ToUpper.
            switch (input.ToUpper())
            {
                case "MUSIC":
                    str = "Music";
                    break;
                case "GAMING":
                    str = "Gaming";
                    break;
                case "MOVIE":
                    str = "Movie";
                    break;
                case "COMMUNICATION":
                    str = "Communication";
                    break;
            }

            return str;
        }

        // Define CPU operation
        private void cpuprocess(ref string stage)
        {
            // Does nothing unless CpuTag is set. Because stage is passed by ref, the downgrade
            // below also changes the caller's variable.
            if (CpuTag == true)
            {
                if (!i9allow)
                {
                    // When i9allow is false, stage "7" is replaced by "1" before mapping. It then
                    // sends "five" and records 1 instead of 7.
                    if (stage == "7")
                    {
                        stage = "1";
                    }
                }

                string stat = null;
                // Maps stage numbers to the names CPU.OC expects, in descending order: "1" gives
                // "five" and "5" gives "one". "6" and "7" map to "dc" and "six". Any other stage
                // leaves stat null.
                switch (stage)
                {
                    case "0":
                        stat = "zero";
                        break;
                    case "1":
                        stat = "five";
                        break;
                    case "2":
                        stat = "four";
                        break;
                    case "3":
                        stat = "three";
                        break;
                    case "4":
                        stat = "two";
                        break;
                    case "5":
                        stat = "one";
                        break;
                    case "6":
                        stat = "dc";
                        break;
                    case "7":
                        stat = "six";
                        break;
                }
                // Parsed before the vr_trigger check, so a non-numeric stage throws even when
                // nothing would be applied. A number outside 0 to 7 parses but passes a null stat
                // to OC.
                int i = Int32.Parse(stage);

                // The CPU change and its registry record both happen only when vr_trigger()
                // returns 0.
                if (vr_trigger() == 0)
                {
                    CPU c = new CPU();
                    c.OC(ref stat);

                    if (PowerMode)
                    {
                        // Records the numeric stage, not the stat name, and only when PowerMode is
                        // set. GetCpuStatus reads this AICPU value back. For example, stage "2"
                        // sends "four" and stores 2.
                        RegiRdWt.wKey(memory_key, "AICPU", i, RegistryValueKind.DWord);
                    }
                }
            }
        }
        
        public void SetGpuProcess(int level)
        {
            // Needs both GpuTag and vr_trigger() == 0. Each model group below then calls a
            // different set of helpers with the same level.
            if (GpuTag && vr_trigger() == 0)
            {
                if (modelTag == "P65V9" || modelTag == "P65VA" || modelTag == "P75SXB" || modelTag == "X5LVB")
                {
                    // The first two groups share SetNvPowerCfg; the second group also calls
                    // SetGpuBoost.
                    Helpers.SetNvPowerCfg(level);
                }
                else if (modelTag == "P75VA" || modelTag == "P77VA" || modelTag == "X5GVA" || modelTag == "P75VB" || modelTag == "P77VB" || modelTag == "X5GVB" || modelTag == "X7GVB")
                {
                    Helpers.SetNvPowerCfg(level);
                    Helpers.SetGpuBoost(level);
                }
                else if (modelTag == "P75SA" || modelTag == "P75NA" || modelTag == "P75GA" || modelTag == "P77SA" || modelTag == "P77NA" || modelTag == "P77GA" || modelTag == "P75MA" || modelTag == "X5GSA" || modelTag == "X5GNA" || modelTag == "X5GGA")
                {
                    // This group and the next make the same call, Set_SNG_GpuBoost.
                    Helpers.Set_SNG_GpuBoost(level);

                }
                else if (modelTag == "P75SB" || modelTag == "P77SB" || modelTag == "X5GSB" || modelTag == "X7GSB")
                {
                    Helpers.Set_SNG_GpuBoost(level);
                }
                else if (modelTag == "X5V9" || modelTag == "X15VA" || modelTag == "X15SA" || modelTag == "X5NA" || modelTag == "X5GA" || modelTag == "P47WA" || modelTag == "P47SA" || modelTag == "P47NA" || modelTag == "P47GA" || modelTag == "X5LSB")
                {
                    // Passes the level and the model by ref, so SetGpuOC can branch on the
                    // model tag.
                    Helpers.SetGpuOC(ref level, ref modelTag);
                }
                else if (modelTag == "X7VA" || modelTag == "X7VB")
                {
                    // X7VA and X7VB call two model-specific helpers in this fixed order, with the
                    // 209 helper first; X7YA and X7YB below do the same.
                    Helpers.SetX7VAGpuOc209(level);
                    Helpers.SetX7VAGpuOc208(level);
                }
                else if (modelTag == "X7YA" || modelTag == "X7YB")
                {
                    Helpers.SetX7YAGpuOc209(level);
                    Helpers.SetX7YAGpuOc(level);
                }
                else if (modelTag == "P75VC" || modelTag == "P75SXC" || modelTag == "P77VC" || modelTag == "X7GVC" || modelTag == "X5GVC")
                {
                    Helpers.SetNvPowerCfg(level);
                    // After the power setting, overclocking runs only when Oc3Percent is set, or
                    // when the level is 0. Level 0 therefore always reaches SetGpuOC whatever the
                    // flag.
                    if (Oc3Percent || (level == 0))
                    {
                        Helpers.SetGpuOC(ref level, ref modelTag);
                    }
                }
                // AIGPU is written for any model once the outer checks pass, even a model in no
                // list where no helper ran. GetGpuStatus reads it back.
                RegiRdWt.wKey(memory_key, "AIGPU", level, RegistryValueKind.DWord);
            }
        }
        
        private void audioSet(ref string mode)
        {
            // Changes the audio profile only when apo equals "N" and AudioTag is set; otherwise
            // the call does nothing.
            if (apo == "N")
            {
                if (AudioTag)
                {
                    try
                    {
                        // Any exception from the controller is swallowed, so a rejected or null
                        // profile name still lets the profile list refresh below run.
                        _controller.SetCurrentProfile(mode);
                    }
                    catch
                    {
                    }
                    // Called with null sender and arguments, as if from an event, to reread the
                    // controller's profiles after the change.
                    GetAllNahimicProfiles(null, null);
                }
            }

        }

        private void FusionApply(ref string xml_path, ref string ApName)
        {
            // Only models in the list below forward the lighting profile; every other model, or a
            // cleared KbTag, skips the whole step.
            if (KbTag)
            {
                if (
                    modelTag == "P65V9" ||
                    modelTag == "P65VA" ||
                    modelTag == "P65SA" ||
                    modelTag == "P75VA" ||
                    modelTag == "P75SA" ||
                    modelTag == "P77VA" ||
                    modelTag == "P77SA" ||
                    modelTag == "P77NA" ||
                    modelTag == "P77GA" ||
                    modelTag == "P75NA" ||
                    modelTag == "P75GA" ||
                    modelTag == "P75MA" ||
                    modelTag == "P75VB" ||
                    modelTag == "P75SB" ||
                    modelTag == "P75SXB" ||
                    modelTag == "P77VB" ||
                    modelTag == "P77SB" ||
                    modelTag == "X7GVB" ||
                    modelTag == "X7GSB" ||
                    modelTag == "X5GVB" ||
                    modelTag == "X5GSB" ||
                    modelTag == "X7VA" ||
                    modelTag == "X7YA" ||
                    modelTag == "X7VB" ||
                    modelTag == "X7YB" ||
                    modelTag == "X5LVB" ||
                    modelTag == "X5LSB" ||
                    modelTag == "P75VC" ||
                    modelTag == "P75KC" ||
                    modelTag == "P75SXC" ||
                    modelTag == "P77VC" ||
                    modelTag == "P77KC" ||
                    modelTag == "X7GVC" ||
                    modelTag == "X7GKC" ||
                    modelTag == "X5GVC" ||
                    modelTag == "X5GKC" ||
                    modelTag == "X5LVC"
                    )
                {
                    // Set before the server window is looked up, so it is true even when no
                    // message is sent.
                    executeCHK = true;
                    // Finds the receiving window by its exact title "FusionServer". If it is not
                    // running, wnd is IntPtr.Zero and nothing is sent.
                    IntPtr wnd = FindWindow(null, "FusionServer");
                    try // Send the message to FusionServer 
                    {
                        if (wnd != IntPtr.Zero)
                        {
                            // Message format is "readpath;<xml path>|appname;<app name>". For
                            // example, path C:\a.xml and app game.exe give
                            // "readpath;C:\a.xml|appname;game.exe".
                            String text = "readpath;" + xml_path + "|appname;" + ApName;
                            IntPtr ptrCopyData = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(text);
                            COPYDATASTRUCT cds;
                            cds.dwData = IntPtr.Zero;
                            // cbData is the byte count of the ANSI text without the terminating
                            // null. The receiver must use the length rather than look for a
                            // terminator.
                            cds.cbData = System.Text.Encoding.Default.GetByteCount(text);
                            cds.lpData = ptrCopyData;
                            // 0x4A is WM_COPYDATA. SendMessage blocks until the receiver has
                            // handled the message, and the copied data is only valid during that
                            // call. That is why the buffer can be freed right after.
                            SendMessage(wnd, 0x4A, 0, out cds);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptrCopyData);
                            Console.WriteLine("=====Apply msg Send=====");
                        }
                    }
                    catch
                    {
                        Console.WriteLine("keyboard apply error");
                    }
                }
            }
        }

        private void fanKey(ref string input)
        {
            // Acts only when FanTag is set and vr_trigger() returns 0. The subkey at memory_key
            // must exist, or OpenSubKey returns null and GetValue throws.
            if (FanTag && vr_trigger() == 0)
            {
                // define AIFan key
                RegistryKey registrykey = Registry.LocalMachine.OpenSubKey(memory_key, true);
                // Models in this list take the full set of named fan modes, compared in upper case
                // exactly as written.
                if (
                    modelTag == "P65V9" || modelTag == "P65VA" || modelTag == "P65SA" ||
                    modelTag == "P75VA" || modelTag == "P75SA" || modelTag == "P77VA" || modelTag == "P77SA" || modelTag == "P77NA" ||
                    modelTag == "P77GA" || modelTag == "P75NA" || modelTag == "P75GA" || modelTag == "X7VA" || modelTag == "X7YA"
                    || modelTag == "P75MA" || modelTag == "X5GVA" || modelTag == "X5GSA" || modelTag == "X5GNA" || modelTag == "X5GGA"
                    || modelTag == "P75VB" || modelTag == "P75SB" || modelTag == "P75SXB" || modelTag == "P77VB" || modelTag == "P77SB" || modelTag == "X7GVB" || modelTag == "X7GSB" || modelTag == "X5GVB" || modelTag == "X5GSB" || modelTag == "X7VB" || modelTag == "X7YB"
                    || modelTag == "X5LVB" || modelTag == "X5LSB"
                    || modelTag == "P75VC" || modelTag == "P75KC" || modelTag == "P75SXC" || modelTag == "P77VC" || modelTag == "P77KC" || modelTag == "X7GVC" || modelTag == "X7GKC" || modelTag == "X5GVC" || modelTag == "X5GKC"
                    || modelTag == "X5LVC"
                )
                {
                    // Input names outside this set change nothing for these models.
                    if (input == "GAMING" || input == "NORMAL" || input == "PROFESSIONAL" || input == "QUIET" || input == "CUSTOM" 
                        || input == "DEEP" || input == "SUPERFAN" || input == "WHISPER_BALANCED" || input == "WHISPER_QUIET" || input == "WHISPER_QUIETER")
                    {
                        // Only updates AIFan when the value already exists; it is never created
                        // here. Modes map to AIFan as follows: NORMAL or PROFESSIONAL 0, GAMING 1,
                        // CUSTOM 2, QUIET 3, DEEP 4, and the three WHISPER modes 5, 6 and 7.
                        if (registrykey.GetValue("AIFan") != null)
                        {
                            if (input == "GAMING")
                            {
                                registrykey.SetValue("AIFan", 1, RegistryValueKind.DWord);
                            }
                            else if (input == "NORMAL" || input == "PROFESSIONAL")
                            {
                                registrykey.SetValue("AIFan", 0, RegistryValueKind.DWord);
                            }
                            else if (input == "QUIET")
                            {
                                registrykey.SetValue("AIFan", 3, RegistryValueKind.DWord);
                            }
                            else if (input == "CUSTOM")
                            {
                                registrykey.SetValue("AIFan", 2, RegistryValueKind.DWord);

                                // Allow A#% and F#% 
                                if (getfan_anf?.StartsWith("A") == true) {
                                    registrykey.SetValue("IsFanCustom", 0, RegistryValueKind.DWord);
                                    int AIfan_Percent = Int32.Parse(getfan_anf.Substring(2, getfan_anf.Length - 2));
                                    registrykey.SetValue("FanCustom", AIfan_Percent, RegistryValueKind.DWord);
                                }
                                else if (getfan_anf?.StartsWith("F") == true) {
                                    registrykey.SetValue("IsFanCustom", 1, RegistryValueKind.DWord);
                                    int FixFan_Percent = Int32.Parse(getfan_anf.Substring(2, getfan_anf.Length - 2));
                                    registrykey.SetValue("FanFixed", FixFan_Percent, RegistryValueKind.DWord);
                                }
                            }
                            // Fan deep and quiter start
                            else if (input == "DEEP")
                            {
                                registrykey.SetValue("AIFan", 4, RegistryValueKind.DWord);
                            }
                            else if (input == "WHISPER_BALANCED")
                            {
                                registrykey.SetValue("AIFan", 5, RegistryValueKind.DWord);
                            }
                            else if (input == "WHISPER_QUIET")
                            {
                                registrykey.SetValue("AIFan", 6, RegistryValueKind.DWord);
                            }
                            else if (input == "WHISPER_QUIETER")
                            {
                                registrykey.SetValue("AIFan", 7, RegistryValueKind.DWord);
                            }
                            // Fan deep and quiter end
                        }
                        registrykey.Close();
                        return;
                    }
                }
                else if (modelTag == "X5V9" || modelTag == "X15VA" || modelTag == "X15SA" || modelTag == "X5NA" || modelTag == "X5GA")
                {
                    if (registrykey.GetValue("AIFan") != null)
                    {
                        if (input == "GAMING")
                        {
                            registrykey.SetValue("AIFan", 5, RegistryValueKind.DWord);
                        }
                        else
                        {
                            registrykey.SetValue("AIFan", 6, RegistryValueKind.DWord);
                        }
                    }
                    registrykey.Close();
                    return;
                }
                registrykey.Close();
            }
        }
        
        private void GetCpuStatus()
        {
            // Reads the stored CPU stage. The key must exist, because OpenSubKey returns null
            // otherwise and GetValue would throw.
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(memory_key, true);
            if (rkey.GetValue("AICPU") != null)
            {
                getcpu = rkey.GetValue("AICPU").ToString();
            }
            else
            {
                // Without a stored AICPU value, getcpu defaults to "3".
                getcpu = "3";
            }
            if (getcpu == "0")
            {
                // Stage "0" sets OffChk. Nothing here clears it, so a later non-zero read leaves
                // it true.
                OffChk = true;
            }
            rkey.Close();
        }
        
        private void GetGpuStatus()
        {
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(memory_key, true);
            if (rkey.GetValue("AIGPU") != null)
            {
                getgpu = rkey.GetValue("AIGPU").ToString();
            }
            else
            {
                // Without a stored AIGPU value, getgpu defaults to "0". As with the CPU read, the
                // key at memory_key must already exist.
                getgpu = "0";
            }
            rkey.Close();
        }
    }
}
