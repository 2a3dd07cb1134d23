/*
 * Starts the launcher. With no arguments, a named mutex stops a second argument-less instance.
 * With arguments, only the first goes to Form1, and no mutex is taken.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading;

namespace AiLaunch
{
    static class Program
    {
        /// <summary>
        /// このアプリケーションのメインエントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew = false;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 0)
            {
                //For multiple boot check.
                using (Mutex mutex = new Mutex(true, "AiLaunch.exe", out createdNew))
                {
                    // WaitOne(0) returns at once and fails while another process holds the mutex;
                    // this instance then exits without building the form.
                    if (!mutex.WaitOne(0, false))
                    {
                        return;
                    }
                    Application.Run(new Form1());
                }
            }
            else
            {
                Application.Run(new Form1(args[0]));
            }
        }
    }
}
