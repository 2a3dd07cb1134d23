/*
 * Reads the current fan, audio and power-plan state from the registry, an audio controller and the
 * Windows power API, and records it per application in the XML list at selfpath. wKeyProcess is
 * the entry point. It pauses the checkin timer, creates the list if missing, and then either
 * updates a matching entry through existFromselflist or appends a new one. It records whatever the
 * get* fields hold at call time, so the Get* readers supply the values it stores. After some
 * writes it notifies a window titled FusionServer through WM_COPYDATA. rollback and on_default
 * load a named entry from edge_xml into the stage fields and apply them on a worker thread through
 * RollDefault, while GetToggleKey and the tray handlers set feature flags and switch between
 * window w1 and the tray icon.
 */
using Microsoft.Win32;
using System;
using System.Windows;
using System.Xml;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Net.Http;
using System.Management.Automation;
using NahimicAPILib;
using System.Windows.Forms;
using AppObject = NahimicAPILib.NahimicAppObject;
using System.Speech.Synthesis;


namespace AI_widget
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window, INahimicNotifierClient
    {
        #region 當前狀態偵測 獲取

        /// <summary>
        /// Turns the fan registry values under memory_key into getfan (a mode name) plus
        /// getfan_anf, getfan_tmp and getfan_speed, which wKeyProcess and existFromselflist later
        /// copy into the FAN node. Models in the first list keep the mode in SMARTFAN and models in
        /// the second list keep it in FANMAX. For any other model nothing is read and all four
        /// fields keep their previous values.
        /// </summary>
        private void GetFanStatus()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(memory_key, true);
            // SMARTFAN is a numeric code: 0, 1, 2, 7, 8 and 9 map to fixed names with all three
            // detail fields set to "0", 3 adds a fan setting and 4 unpacks a table. A code outside
            // these, such as "5", stays in getfan as the raw string and leaves the detail fields
            // untouched.
            if (modelTag == "P65V9" || modelTag == "P65VA" || modelTag == "P65SA" || modelTag == "P75VA" || modelTag == "P75SA" || modelTag == "P77VA" || modelTag == "P77SA" || modelTag == "P77NA" || modelTag == "P77GA" || modelTag == "P75NA" || modelTag == "P75GA" || modelTag == "X7VA" || modelTag == "X7YA" || modelTag == "P75MA" || modelTag == "X5GVA" || modelTag == "X5GSA" || modelTag == "X5GNA" || modelTag == "X5GGA" || modelTag == "P75VB" || modelTag == "P75SB" || modelTag == "P75SXB" || modelTag == "P77VB" || modelTag == "P77SB" || modelTag == "X7GVB" || modelTag == "X7GSB" || modelTag == "X5GVB" || modelTag == "X5GSB" || modelTag == "X7VB" || modelTag == "X7YB" || modelTag == "X5LVB" || modelTag == "X5LSB" || modelTag == "P75VC" || modelTag == "P75KC" || modelTag == "P75SXC" || modelTag == "P77VC" || modelTag == "P77KC" || modelTag == "X7GVC" || modelTag == "X7GKC" || modelTag == "X5GVC" || modelTag == "X5GKC" || modelTag == "X5LVC")
            {
                // A missing SMARTFAN value leaves every fan field as it was, so the previous
                // reading is what gets recorded.
                if(key.GetValue("SMARTFAN") == null)
                {
                    key.Close();
                    return;
                };
                getfan = key.GetValue("SMARTFAN").ToString();//當前smartfan紀錄
                if (getfan == "0")
                {
                    getfan = "QUIET";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if (getfan == "1")
                {
                    getfan = "NORMAL";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if (getfan == "2")
                {
                    getfan = "GAMING";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if(getfan =="3")
                {
                    getfan = "CUSTOM";
                    // IsFanCustom selects which value is recorded, and the prefix tells the two
                    // apart. With IsFanCustom 1 and FanFixed 60 the result is "F_60"; with
                    // IsFanCustom 0 and FanCustom 3 it is "A_3". Any other IsFanCustom value
                    // leaves getfan_anf unchanged.
                    if (key.GetValue("IsFanCustom").ToString() == "1")
                    {
                        getfan_anf = "F_" + key.GetValue("FanFixed").ToString();
                    }
                    else if(key.GetValue("IsFanCustom").ToString() == "0")
                    {
                        getfan_anf = "A_" + key.GetValue("FanCustom").ToString();
                    }
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if(getfan == "4")
                {
                    getfan = "DEEP";
                    // CustomFanTable is a binary value read as pairs: bytes at even indexes are
                    // appended to the emptied getfan_tmp and bytes at odd indexes are scaled into
                    // the emptied getfan_speed, each followed by a comma.
                    byte[] table = (byte[])key.GetValue("CustomFanTable");
                    getfan_anf = "0";
                    getfan_tmp = "";
                    getfan_speed = "";
                    for (int i = 0; i < table.Length; i++)
                    {
                        if (i % 2 == 0)
                        {
                            getfan_tmp += table[i] + ",";
                        }
                        else
                        {
                            
                            // Scales the raw byte against 229 and rounds with decimal Math.Round,
                            // which rounds halves to even. A byte of 229 gives 100; a byte of 115
                            // gives 115/229*100 = 50.22, which rounds to 50.
                            decimal speed = Math.Round(Convert.ToDecimal(table[i]) / 229 * 100);
                            getfan_speed += speed+",";
                        }

                    }
                    // Drops the trailing comma left by the loop. For a table 40,115,60,229,
                    // getfan_tmp ends as "40,60" and getfan_speed as "50,100".
                    getfan_tmp = getfan_tmp.Substring(0, getfan_tmp.Length - 1);
                    getfan_speed = getfan_speed.Substring(0, getfan_speed.Length - 1);
                }
                else if(getfan == "7")
                {
                    getfan = "WHISPER_BALANCED";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if (getfan == "8")
                {
                    getfan = "WHISPER_QUIET";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else if (getfan == "9")
                {
                    getfan = "WHISPER_QUIETER";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
            }
            else if(modelTag == "X5V9" || modelTag == "X15VA" || modelTag == "X15SA" || modelTag == "X5NA" || modelTag == "X5GA")
            {
                // For these models FANMAX "1" is recorded as GAMING and any other value as NORMAL.
                // A missing value returns without changing the fan fields.
                if (key.GetValue("FANMAX") == null)
                {
                    key.Close();
                    return;
                };
                getfan = key.GetValue("FANMAX").ToString();
                if (getfan =="1")
                {
                    getfan = "GAMING";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
                else
                {
                    getfan = "NORMAL";
                    getfan_anf = "0";
                    getfan_speed = "0";
                    getfan_tmp = "0";
                }
            }
            key.Close();
        }
        /// <summary>
        /// Sets getaudio, the profile name written to the AUDIO node. Only when apo is "N" is the
        /// current profile asked from _controller, and any exception from that call is ignored.
        /// Every other apo value records the fixed name "Music".
        /// </summary>
        private void GetAudioStatus()
        {
            if (apo == "N")
            {
                try
                {
                    _controller.GetCurrentProfile(out getaudio);
                }
                catch
                {

                }
            }
            else
            {
                getaudio = "Music";
            }
        }

        /// <summary>
        /// Reads the active Windows power scheme and stores a code in both getAc and getDc: a match
        /// with balanced_guid gives 0, with high_guid 2 and with saving_guid 1. A scheme matching
        /// none of the three leaves both codes at their previous values.
        /// </summary>
        private void GetPowerPlan()
        {
            IntPtr pActiveSchemeGuid;

            // PowerGetActiveScheme returns a pointer to the scheme GUID through its out parameter,
            // and the GUID is then copied out of that memory with Marshal.PtrToStructure before
            // LocalFree releases it.
            PowerGetActiveScheme(IntPtr.Zero, out pActiveSchemeGuid);

            Guid activeScheme = (Guid)Marshal.PtrToStructure(pActiveSchemeGuid, typeof(Guid));
            LocalFree(pActiveSchemeGuid);

            if (activeScheme == balanced_guid)
            {
                getAc = "0";
                getDc = "0";
            }
            else if(activeScheme == high_guid)
            {
                getAc = "2";
                getDc = "2";
            }
            else if (activeScheme == saving_guid)
            {
                getAc = "1";
                getDc = "1";
            }
        }



        #endregion




        #region List共用事件
        /// <summary>
        /// Records the settings of nameNow in the list at selfpath. The checkin timer is stopped
        /// first so it does not fire again until this pass finishes. Every path either restarts the
        /// timer here or, when the application is already listed, relies on existFromselflist to
        /// restart it.
        /// </summary>
        private void wKeyProcess()
        {
            checkin.Stop();//停止監聽
            // The list file must exist before anything reads it, because both existFromselflist
            // and the append branch call XmlDocument.Load on selfpath.
            if (!System.IO.File.Exists(selfpath))//如果list.xml不存在會先生成 
            {
                createFile(ref selfpath);
            }
            if (!OffChk)//狀態2
            {
                // When sQuietTag() is true and FanHotKeyMax() is false, nothing is recorded and
                // the timer is restarted before returning.
                if (sQuietTag() && !FanHotKeyMax())//自動風扇為最靜音 直接離開
                {
                    checkin.Start();
                    return;
                }
                else
                {
                    // existFromselflist updates a matching entry and returns true; only when no
                    // entry matches is a new ap element appended below.
                    if (!existFromselflist(ref nameNow))//確認是否存在
                    {
                        XmlDocument doc1 = new XmlDocument();
                        // ListIdle stays false while the file is being rebuilt and is set back to
                        // true only after one of the model branches saves it.
                        ListIdle = false;

                        doc1.Load(selfpath);//載入xml
                        // The new ap element goes under the applist root, the same root that
                        // existFromselflist searches.
                        XmlNode node1 = doc1.SelectSingleNode("applist");//取得document的根基父節點
                        XmlElement ele_ap = doc1.CreateElement("ap");//新增元素ap
                        ele_ap.SetAttribute("name", nameNow);//元素ap新增屬性
                        // A new entry starts with upload "0", the same value existFromselflist
                        // writes whenever it changes an entry.
                        ele_ap.SetAttribute("upload", "0");
                        node1.AppendChild(ele_ap);//建立節點 附屬於node_ap
                        XmlElement ele_cpu = doc1.CreateElement("CPU");
                        ele_cpu.InnerText = getcpu;
                        ele_ap.AppendChild(ele_cpu);
                        XmlElement ele_gpu = doc1.CreateElement("GPU");
                        ele_gpu.InnerText = getgpu;
                        ele_ap.AppendChild(ele_gpu);
                        XmlElement ele_fan = doc1.CreateElement("FAN");
                        ele_ap.AppendChild(ele_fan);
                        XmlElement ele_mode = doc1.CreateElement("mode");
                        ele_mode.InnerText = getfan;
                        ele_fan.AppendChild(ele_mode);
                        XmlElement ele_anf = doc1.CreateElement("anf");
                        ele_anf.InnerText = getfan_anf;
                        ele_fan.AppendChild(ele_anf);
                        XmlElement ele_tmp = doc1.CreateElement("tmp");
                        ele_tmp.InnerText = getfan_tmp;
                        ele_fan.AppendChild(ele_tmp);
                        XmlElement ele_speed = doc1.CreateElement("speed");
                        ele_speed.InnerText = getfan_speed;
                        ele_fan.AppendChild(ele_speed);
                        XmlElement ele_audio = doc1.CreateElement("AUDIO");
                        ele_audio.InnerText = getaudio;
                        ele_ap.AppendChild(ele_audio);
                        // Only the models in this list get a save followed by a FusionWrite; the
                        // second list saves without notifying. For any other model the built
                        // element is never saved, ListIdle stays false and the file on disk is
                        // unchanged.
                        if (modelTag == "P65V9" || modelTag == "P65VA" || modelTag == "P65SA" || modelTag == "P75VA" || modelTag == "P75SA" || modelTag == "P77VA" || modelTag == "P77SA" || modelTag == "P77NA" || modelTag == "P77GA" || modelTag == "P75NA" || modelTag == "P75GA" || modelTag == "P75MA" || modelTag == "P75VB" || modelTag == "P75SB" || modelTag == "P75SXB" || modelTag == "P77VB" || modelTag == "P77SB" || modelTag == "X7GVB" || modelTag == "X7GSB" || modelTag == "X5GVB" || modelTag == "X5GSB" || modelTag == "X7VA" || modelTag == "X7YA" || modelTag == "X7VB" || modelTag == "X7YB" || modelTag == "X5LVB" || modelTag == "X5LSB" || modelTag == "P75VC" || modelTag == "P75KC" || modelTag == "P75SXC" || modelTag == "P77VC" || modelTag == "P77KC" || modelTag == "X7GVC" || modelTag == "X7GKC" || modelTag == "X5GVC" || modelTag == "X5GKC" || modelTag == "X5LVC")
                        {
                            XmlElement ele_KB = doc1.CreateElement("KB");
                            ele_ap.AppendChild(ele_KB);
                            XmlElement ele_KB_ani = doc1.CreateElement("ANI");
                            ele_KB_ani.InnerText = null;
                            ele_KB.AppendChild(ele_KB_ani);
                            XmlElement ele_KB_byte = doc1.CreateElement("BYTE");
                            ele_KB_byte.InnerText = null;
                            ele_KB.AppendChild(ele_KB_byte);
                            // SCHEMED and SCHEMEA depend on PowerMode. When it is set, SCHEMED is
                            // "1" and SCHEMEA takes getAc; otherwise SCHEMED takes getDc and
                            // SCHEMEA is "2". For example, with PowerMode false and getDc "0" the
                            // entry holds SCHEMED 0 and SCHEMEA 2.
                            XmlElement ele_getDc = doc1.CreateElement("SCHEMED");
                            if (PowerMode)
                            {
                                ele_getDc.InnerText = "1";
                            }
                            else if (!PowerMode)
                            {
                                ele_getDc.InnerText = getDc;
                            }
                            ele_ap.AppendChild(ele_getDc);
                            XmlElement ele_getAc = doc1.CreateElement("SCHEMEA");

                            if (PowerMode)
                            {
                                ele_getAc.InnerText = getAc;
                            }
                            else if (!PowerMode)
                            {
                                ele_getAc.InnerText = "2";
                            }
                            ele_ap.AppendChild(ele_getAc);
                            doc1.Save(selfpath);
                            // Sent after Save, so the new entry is already on disk when the
                            // FusionServer window is told which file and application changed.
                            FusionWrite(ref selfpath, ref nameNow);
                            ListIdle = true;
                        }
                        else if(modelTag == "X5V9" || modelTag == "X15VA" || modelTag == "X15SA" || modelTag == "X5NA" || modelTag == "X5GA")
                        {
                            XmlElement ele_KB = doc1.CreateElement("KB");
                            ele_ap.AppendChild(ele_KB);
                            XmlElement ele_KB_ani = doc1.CreateElement("ANI");
                            // These models get a fixed KB entry, ANI "CUSTOM" plus a constant
                            // comma-separated byte string, instead of the empty KB nodes written
                            // for the first list.
                            ele_KB_ani.InnerText = "CUSTOM";
                            ele_KB.AppendChild(ele_KB_ani);
                            XmlElement ele_KB_byte = doc1.CreateElement("BYTE");
                            ele_KB_byte.InnerText = "00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00";
                            ele_KB.AppendChild(ele_KB_byte);
                            XmlElement ele_getDc = doc1.CreateElement("SCHEMED");
                            if (PowerMode)
                            {
                                ele_getDc.InnerText = "1";
                            }
                            else if (!PowerMode)
                            {
                                ele_getDc.InnerText = getDc;
                            }
                            ele_ap.AppendChild(ele_getDc);
                            XmlElement ele_getAc = doc1.CreateElement("SCHEMEA");

                            if (PowerMode)
                            {
                                ele_getAc.InnerText = getAc;
                            }
                            else if (!PowerMode)
                            {
                                ele_getAc.InnerText = "2";
                            }
                            ele_ap.AppendChild(ele_getAc);
                            doc1.Save(selfpath);
                            // No FusionWrite follows for these models, so the FusionServer window
                            // is not told about the new entry.
                            ListIdle = true;
                        }

                        // Restarts the timer after appending, whichever model branch ran.
                        checkin.Start();
                        return;
                    }//如果有appname則修改
                }
            }
            else if(OffChk)//狀態4
            {
                // When OffChk is set, this pass records nothing: the flag is cleared and the timer
                // restarted, so exactly one pass is skipped.
                OffChk = false;
                checkin.Start();
            }

        }
        /// <summary>
        /// Looks for an ap element whose name attribute equals appname, ignoring case, and
        /// overwrites its recorded settings with the current get* fields. It returns true and
        /// restarts checkin only when a match was found. A null appname returns false without
        /// loading the file, and only the first matching entry is changed.
        /// </summary>
        private bool existFromselflist(ref string appname)//用於偵測程式是否存在list.xml 
        {
            bool is_change = false;
            bool kb_change = false;

            if (appname != null)
            {
                XmlDocument doc1 = new XmlDocument();
                ListIdle = false;

                // ListIdle is cleared here and set back only when kb_change leads to a
                // FusionWrite. After no match, or a match for a model outside the first list, it
                // stays false until a later write resets it.
                doc1.Load(selfpath);
                foreach (XmlNode app in doc1.SelectSingleNode("applist").ChildNodes)
                {
                    // Elements without attributes are skipped by the Count check before their name
                    // attribute is read.
                    if (app.Name == "ap" && app.Attributes.Count != 0 && app.Attributes["name"].Value.ToLower() == appname.ToLower())
                    {
                        // Any update marks the entry as not uploaded again.
                        app.Attributes["upload"].Value = "0";//紀錄沒有上傳
                        foreach (XmlNode set in app.ChildNodes)
                        {
                            switch (set.Name)
                            {
                                case "CPU":
                                    set.InnerText = getcpu;
                                    break;
                                case "GPU":
                                    set.InnerText = getgpu;
                                    break;
                                case "FAN":

                                    foreach (XmlNode set2 in set.ChildNodes)
                                    {
                                        switch (set2.Name)
                                        {
                                            case "mode":
                                                set2.InnerText = getfan;
                                                break;
                                            case "anf":
                                                set2.InnerText = getfan_anf;
                                                break;
                                            case "tmp":
                                                set2.InnerText = getfan_tmp;
                                                break;
                                            case "speed":
                                                set2.InnerText = getfan_speed;
                                                break;

                                        }
                                    }
                                    break;
                                case "AUDIO":
                                    set.InnerText = getaudio;
                                    break;
                                case "KB":
                                    // For the first model list the KB node keeps its recorded
                                    // text, and reaching it marks the entry for a FusionWrite; the
                                    // continue moves straight on to the next child node. An entry
                                    // without a KB node therefore causes no FusionWrite.
                                    if (modelTag == "P65V9" || modelTag == "P65VA" || modelTag == "P65SA" || modelTag == "P75VA" || modelTag == "P75SA" || modelTag == "P77VA" || modelTag == "P77SA" || modelTag == "P77NA" || modelTag == "P77GA" || modelTag == "P75NA" || modelTag == "P75GA" || modelTag == "P75MA" || modelTag == "P75VB" || modelTag == "P75SB" || modelTag == "P75SXB" || modelTag == "P77VB" || modelTag == "P77SB" || modelTag == "X7GVB" || modelTag == "X7GSB" || modelTag == "X5GVB" || modelTag == "X5GSB" || modelTag == "X7VA" || modelTag == "X7YA" || modelTag == "X7VB" || modelTag == "X7YB" || modelTag == "X5LVB" || modelTag == "X5LSB" || modelTag == "P75VC" || modelTag == "P75KC" || modelTag == "P75SXC" || modelTag == "P77VC" || modelTag == "P77KC" || modelTag == "X7GVC" || modelTag == "X7GKC" || modelTag == "X5GVC" || modelTag == "X5GKC" || modelTag == "X5LVC")
                                    {
                                        kb_change = true;
                                        continue;
                                    }
                                    else if (modelTag == "X5V9" || modelTag == "X15VA" || modelTag == "X15SA" || modelTag == "X5NA" || modelTag == "X5GA")
                                    {
                                        // For the second list the ANI child is reset to "CUSTOM"
                                        // and a child named anf is given the fixed byte string;
                                        // other KB children keep their text.
                                        foreach (XmlNode set2 in set.ChildNodes)
                                        {
                                            switch (set2.Name)
                                            {
                                                case "ANI":
                                                    set2.InnerText = "CUSTOM";
                                                    break;
                                                case "anf":
                                                    set2.InnerText = "00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00,00";
                                                    break;
                                            }
                                        }
                                    }

                                    break;

                                case "SCHEMED":
                                    // Same PowerMode rule as for a new entry: "1" and getAc when
                                    // PowerMode is set, getDc and "2" when it is not.
                                    if (PowerMode)
                                    {
                                        set.InnerText = "1";
                                    }
                                    else if (!PowerMode)
                                    {
                                        set.InnerText = getDc;
                                    }
                                    break;
                                case "SCHEMEA":
                                    if (PowerMode)
                                    {
                                        set.InnerText = getAc;
                                    }
                                    else if (!PowerMode)
                                    {
                                        set.InnerText = "2";
                                    }
                                    break;


                            }
                        }
                        // Breaking here means a second entry with the same name, in any letter
                        // case, keeps its old values.
                        is_change = true;
                        break;//結束修改 跳出foreach
                    }
                }
                // The document is saved even when nothing matched. A failed save is not announced
                // through FusionWrite, and the return value still reports only whether a match
                // was found.
                try
                {
                    doc1.Save(selfpath);
                }
                catch
                {
                    kb_change = false;
                }
            }
            if (kb_change)//進行修改後
            {
                // Sent after the save, so the FusionServer window is told about a file that
                // already holds the new values.
                FusionWrite(ref selfpath, ref appname);//上傳path和程式名稱 向dll宣告FUSO改變
                ListIdle = true;
            }
            if (is_change)
            {
                checkin.Start();
            }
            return is_change;
        }

        /// <summary>
        /// Sends the window titled FusionServer a WM_COPYDATA (0x4A) message carrying the text
        /// "writepath;&lt;xml_path&gt;|appname;&lt;ApName&gt;"; for an application named game this
        /// is "writepath;&lt;path&gt;|appname;game". When no such window exists nothing is sent,
        /// and any exception is swallowed.
        /// </summary>
        private void FusionWrite(ref string xml_path, ref string ApName)
        {
            IntPtr ap_win = FindWindow(null, "FusionServer");

            try
            {
                if (ap_win != System.IntPtr.Zero)
                {
                    string data = "writepath;" + xml_path + "|" + "appname;" + ApName;
                    // The text is copied into unmanaged memory as ANSI bytes, because
                    // COPYDATASTRUCT carries only a raw pointer and a length.
                    IntPtr ptrCopyData = Marshal.StringToHGlobalAnsi(data);
                    COPYDATASTRUCT hsCopyData = new COPYDATASTRUCT();
                    hsCopyData.dwData = IntPtr.Zero;//must be IntPtr.Zero here
                    hsCopyData.cbData = System.Text.Encoding.Default.GetByteCount(data);
                    hsCopyData.lpData = ptrCopyData;

                    // SendMessage does not return until the receiving window has handled the
                    // message, which is why the buffer can be freed on the next line.
                    SendMessage(ap_win, 0x4A, 0, out hsCopyData);

                    Marshal.FreeHGlobal(ptrCopyData);
                }
            }
            catch { }
        }

        #endregion




        #region For NAU Widget (write/read)
        /// <summary>
        /// Loads the entry named "aioff" from edge_xml into the stage fields and applies them
        /// through RollDefault. The name match is case-sensitive, unlike existFromselflist. If no
        /// such entry exists, the stage fields keep their previous values and are applied anyway.
        /// nameNow is not changed, so FusionApply receives whatever application was last set.
        /// </summary>
        private async void rollback()
        {
            XmlDocument doc1 = new XmlDocument();
            doc1.Load(edge_xml);
            foreach (XmlNode app in doc1.SelectSingleNode("topapp").ChildNodes)
            {
                if (app.Name == "ap" && app.Attributes["name"].Value == "aioff")
                {
                    foreach (XmlNode set in app.ChildNodes)
                    {
                        switch (set.Name)
                        {
                            case "CPU":
                                cpuStage = set.InnerText;
                                break;
                            case "GPU":
                                // int.Parse throws on a GPU value that is not a whole number,
                                // which ends this method before anything is applied.
                                gpuStage = int.Parse(set.InnerText);
                                break;
                            case "FAN":

                                foreach (XmlNode set2 in set.ChildNodes)
                                {
                                    switch (set2.Name)
                                    {
                                        case "mode":
                                            fanStage = set2.InnerText;
                                            break;
                                    }
                                }
                                break;
                            case "AUDIO":
                                // The stored profile name is converted by audioString into
                                // audioStage, the form that audioSet later applies.
                                string audiotmp = set.InnerText;
                                audioStage = audioString(ref audiotmp);
                                break;
                            case "KB":
                                foreach (XmlNode set2 in set.ChildNodes)
                                {
                                    switch (set2.Name)
                                    {
                                        case "ANI":
                                            kb_ani = set2.InnerText;
                                            break;
                                        case "BYTE":
                                            kb_byte = set2.InnerText;
                                            break;

                                    }
                                }
                                break;
                        }
                    }
                    break;
                }
            }
            // Being async void, this method cannot be awaited by its callers. It returns at this
            // await while the settings are applied on a worker thread.
            await RollDefault();

        }
        /// <summary>
        /// Works like rollback but reads the entry named "explorer" and sets nameNow to "explorer"
        /// before applying, so FusionApply is given that name.
        /// </summary>
        private async void on_default()
        {
            XmlDocument doc1 = new XmlDocument();
            doc1.Load(edge_xml);
            foreach (XmlNode app in doc1.SelectSingleNode("topapp").ChildNodes)
            {
                if (app.Name == "ap" && app.Attributes["name"].Value == "explorer")
                {
                    foreach (XmlNode set in app.ChildNodes)
                    {
                        switch (set.Name)
                        {
                            case "CPU":
                                cpuStage = set.InnerText;
                                break;
                            case "GPU":
                                gpuStage = int.Parse(set.InnerText);
                                break;
                            case "FAN":

                                foreach (XmlNode set2 in set.ChildNodes)
                                {
                                    switch (set2.Name)
                                    {
                                        case "mode":
                                            fanStage = set2.InnerText;
                                            break;
                                    }
                                }
                                break;
                            case "AUDIO":
                                string audiotmp = set.InnerText;
                                audioStage = audioString(ref audiotmp);
                                break;
                            case "KB":
                                foreach (XmlNode set2 in set.ChildNodes)
                                {
                                    switch (set2.Name)
                                    {
                                        case "ANI":
                                            kb_ani = set2.InnerText;
                                            break;
                                        case "BYTE":
                                            kb_byte = set2.InnerText;
                                            break;

                                    }
                                }
                                break;
                        }
                    }
                    break;
                }
            }
            // Set before RollDefault starts, so the worker thread already sees "explorer" when it
            // calls FusionApply.
            nameNow = "explorer";
            await RollDefault();
        }
        /// <summary>
        /// Runs _rolldefault on a thread-pool task; the bool it returns is not observed by either
        /// caller.
        /// </summary>
        private Task RollDefault()
            => Task.Factory.StartNew(() => { return _rolldefault(); });
        /// <summary>
        /// Applies the stage fields in the order CPU, GPU, audio, fan, then calls FusionApply with
        /// edge_xml and nameNow. All of this is skipped while SuperModeTag() is true or
        /// vr_trigger() returns non-zero, but the fan switch for RotateTag "Black" still runs. It
        /// always returns true.
        /// </summary>
        private bool _rolldefault()
        {
            if (!SuperModeTag() && vr_trigger() == 0)//NVG IDLE
            {
                cpuprocess(ref cpuStage);
                SetGpuProcess(gpuStage);
                audioSet(ref audioStage);
                fanKey(ref fanStage);
                FusionApply(ref edge_xml, ref nameNow);//使用者按下的能力，讓Fusion套用edge.xml
            }
            if (RotateTag == "Black")
            {
                fanSwitchKey();
            }
            return true;
        }
        /// <summary>
        /// Sets CpuTag, GpuTag, AudioTag, FanTag and KbTag from a five-character string of 0s and
        /// 1s, one position each in that order. For example, "11010" turns CPU, GPU and fan on and
        /// audio and keyboard off.
        /// </summary>
        private void GetToggleKey()
        {
            string getToggle = null;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(memory_key, true);
            // These models always use "11100", and that value is written back to AICONTROL under
            // memory_key, replacing any stored setting.
            if (modelTag == "X15SA" || modelTag == "X15VA" || modelTag == "X5V9" || modelTag == "X5NA" || modelTag == "X5GA" || modelTag == "P47GA" || modelTag == "P47NA" || modelTag == "P47SA" || modelTag == "P47WA")
            {
               
                    key.SetValue("AICONTROL", "11100");
                    getToggle = "11100";     
            }
            else
            {
                if (key.GetValue("AICONTROL") != null)
                {
                    getToggle = key.GetValue("AICONTROL").ToString();
                }
                else
                {
                    // With no AICONTROL value the default "11010" is used, but it is not written
                    // to the registry.
                    getToggle = "11010";
                }              
            }
            key.Close();

            // When apo is "None" the audio position is forced to 0, so "11100" becomes "11" + "0"
            // + "00" = "11000". Here and below the string must have at least five characters, or
            // Substring throws.
            if (apo == "None")
            {
                getToggle = getToggle.Substring(0, 2) + "0" + getToggle.Substring(3, 2);
            }

            // A character other than 0 or 1 at a position leaves that tag at its previous value.
            if (getToggle.Substring(0, 1) == "1")
            {
                CpuTag = true;
            }
            else if (getToggle.Substring(0, 1) == "0")
            {
                CpuTag = false;
            }
            if (getToggle.Substring(1, 1) == "1")
            {
                GpuTag = true;
            }
            else if (getToggle.Substring(1, 1) == "0")
            {
                GpuTag = false;
            }
            if (getToggle.Substring(2, 1) == "1")
            {
                AudioTag = true;
            }
            else if (getToggle.Substring(2, 1) == "0")
            {
                AudioTag = false;
            }
            if (getToggle.Substring(3, 1) == "1")
            {
                FanTag = true;
            }
            else if (getToggle.Substring(3, 1) == "0")
            {
                FanTag = false;
            }
            if (getToggle.Substring(4, 1) == "1")
            {
                KbTag = true;
            }
            else if (getToggle.Substring(4, 1) == "0")
            {
                KbTag = false;
            }


        }
        #endregion

        #region widgets相關的按鈕
        /// <summary>
        /// Moves to the tray only when creator is true; otherwise the click does nothing. The
        /// choice is kept in tray, which rotate_trayicon reads to pick window or icon, and is also
        /// stored as Tray "1" under selfkeypath.
        /// </summary>
        private void AI_Btn_Click(object sender, RoutedEventArgs e)//最小化參數紀錄與轉換為tray icon
        {
            if (creator)
            {
                w1.Hide();
                tray = true;
                RegiRdWt.wKey(selfkeypath, "Tray", "1", RegistryValueKind.String);
                notifier.Visible = true;
            }
        }
        /// <summary>
        /// Chooses the tray icon, for creator only, and then shows either the window or the icon
        /// according to tray. With PowerMode set the icon follows RotateTag; otherwise it follows
        /// the App's active_scheme, with a separate set of choices when battery is true.
        /// </summary>
        private void rotate_trayicon()
        {
            if (creator)
            {
                System.Drawing.Icon old = notifier.Icon;
                if (PowerMode)
                {
                    if (RotateTag == "Black") //關閉狀態
                    {
                        // Each icon is built from an embedded pack resource stream. A RotateTag or
                        // active_scheme value that is not listed leaves the current icon in place.
                        notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/disable_icon.ico")).Stream);
                    }
                    else if (RotateTag == "Red" || RotateTag == "Orange")//azure scheme
                    {
                        notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/azure_icon.ico")).Stream);
                    }
                    else if (RotateTag == "Green")//edge scheme
                    {
                        notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/edge_icon.ico")).Stream);
                    }
                }
                else if (!PowerMode)
                {
                    if (!battery)
                    {
                        // With battery false, B, H, S and O each select their own icon. With
                        // battery true, O gives the disabled icon and every other scheme gives the
                        // same cDc0 icon.
                        if (((App)System.Windows.Application.Current).active_scheme == "B")
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/cB0.ico")).Stream);
                        }
                        else if (((App)System.Windows.Application.Current).active_scheme == "H")
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/cP0.ico")).Stream);
                        }
                        else if (((App)System.Windows.Application.Current).active_scheme == "S")
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/cS0.ico")).Stream);
                        }
                        else if (((App)System.Windows.Application.Current).active_scheme == "O")
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/disable_icon.ico")).Stream);
                        }
                    }
                    else if (battery)
                    {
                        if (((App)System.Windows.Application.Current).active_scheme == "O")
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/disable_icon.ico")).Stream);
                        }
                        else
                        {
                            notifier.Icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/AI_widget;component/Resources/Creator/cDc0.ico")).Stream);
                        }
                    }                  
                }
                // The icon that was replaced is released; one left in place is kept.
                if (notifier.Icon != old)
                    old?.Dispose();
            }
            #region widget
            // This part runs whether or not creator is set, so calling this method also re-applies
            // the window or tray state held in tray.
            if (tray)
            {
                w1.Hide();
                notifier.Visible = true;
            }
            else if (!tray)
            {
                notifier.Visible = false;
                w1.Show();
            }
            #endregion
        }
        /// <summary>
        /// Restores the window from the tray and stores Tray "0" under selfkeypath; unlike
        /// AI_Btn_Click, this does not check creator.
        /// </summary>
        private void notifier_DoubleClick(object sender, EventArgs e)
        {
            notifier.Visible = false;
            tray = false;
            RegiRdWt.wKey(selfkeypath, "Tray", "0", RegistryValueKind.String);
            w1.Show();
        }
        #endregion
    }
}
