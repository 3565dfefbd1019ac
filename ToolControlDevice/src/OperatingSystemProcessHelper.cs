/*
 * Starts an external program by file name with optional arguments and window style, optionally
 * blocking until it exits.
 */
using System.Diagnostics;

namespace ToolControlDevice
{
    public static class OperatingSystemProcessHelper
    {
        public static void LaunchElevatedProcess(string processName, string arguments = null, bool waitForExit = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            // Shell execute with the "runas" verb asks Windows to run the program elevated.
            var process = new Process { StartInfo = new ProcessStartInfo{ UseShellExecute = true, Verb = "runas", FileName = processName, Arguments = arguments, WindowStyle = windowStyle} };
            process.Start();
            if (waitForExit)
            {
                // Blocks the calling thread with no timeout.
                process.WaitForExit();
            }
        }

        public static void LaunchNormalProcess(string processName, string arguments = null, bool waitForExit = false, ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal)
        {
            // No verb is set, so the program runs with the caller's rights.
            var process = new Process { StartInfo = new ProcessStartInfo { FileName = processName, Arguments = arguments, WindowStyle = windowStyle } };
            process.Start();
            if (waitForExit)
            {
                process.WaitForExit();
            }
        }
    }
}
