/*
 * Turns sync-test failure flags into a text list of the SyncTestCamFlags names whose bits are set,
 * each prefixed by two spaces.
 */
using System;
using System.Linq;
using System.Text;

namespace ToolControlDevice.Hardware.CameraBoard
{
    public static class SyncTestFailure
    {
        public static string LogInfo(this SyncTestFailureFlags flags)
        {
            StringBuilder sb = new StringBuilder();

            // Folds bits 16–31 onto bits 0–15 while keeping both: 0x00010002 becomes 0x00010003.
            var allFlagsSet = (int)flags | (int)flags >> 16;

            foreach (var v in Enum.GetValues(typeof(SyncTestCamFlags)))
            {
                if ((allFlagsSet & (int)v) != 0)
                {
                    sb.Append(String.Format("  {0}", (SyncTestCamFlags)v));
                }
            }

            return sb.ToString();
        }
    }
}
