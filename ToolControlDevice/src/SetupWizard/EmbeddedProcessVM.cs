/*
 * Starts the intl.cpl Control Panel item when constructed, waits until it is idle for input, and
 * keeps the process and its main window handle. It also declares user32 functions for window
 * styles, parenting, positioning and messages, and FryMeNow logs how many Rundll32 processes are
 * running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ToolControlDevice.SetupWizard
{
    public class EmbeddedProcessVM
    {
        private Process mProcess = null;
        private IntPtr mHandle = IntPtr.Zero;

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        //http://pinvoke.net/default.aspx/user32.SendMessage
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        public EmbeddedProcessVM()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("intl.cpl");
            mProcess = Process.Start(startInfo);
            // WaitForInputIdle blocks until the started process's message loop is idle, so the
            // MainWindowHandle read next is taken after the window has had a chance to be created.
            mProcess.WaitForInputIdle();
            mHandle = mProcess.MainWindowHandle;
        }

        /// <summary>
        /// Looks up running processes by the name Rundll32 and writes the number found to the log.
        /// </summary>
        public void FryMeNow()
        {
            // Grab one version or another depending
            Process[] regions = Process.GetProcessesByName("Rundll32");

            if(regions.Length == 1)
            {
                 
            }

            Common.Log.Write(regions.Length);
        }



    }


}
