/*
 * Stores one preferred camera index as JSON at the path that FileTypesLocator resolves for the
 * WebCamUserPreferences file type. Writing and loading both go through GetLocator, so they always
 * use the same path. WriteToFile creates the directory if needed and serializes the whole object.
 * LoadFromFile returns null when no file exists, and wraps any read or parse failure in a
 * ToolControlException with FileTransferError after logging it.
 */
using System;
using System.IO;
using System.Text;
using Common;
using Newtonsoft.Json;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.HardwareInterfaces.WebCam
{
    /// <summary>
    /// Acts as personal user preferences for the web camera, currently used to store primary camera on machines with multiple cameras
    /// </summary>
    [Serializable]
    public class CamPreferences
    {
        public int PreferredCamIndex { get; set; }

        public CamPreferences(int preferredCamIndex)
        {
            PreferredCamIndex = preferredCamIndex;
        }

        private CamPreferences() { }

        /// <summary>
        /// Produces a one-line summary for the log, for example "CamPreferences: PreferredCamIndex:
        /// 1; " when the index is 1.
        /// </summary>
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append("CamPreferences: ");
            sb.Append($"{nameof(PreferredCamIndex)}: {PreferredCamIndex}; ");
            return sb.ToString();
        }
        public void WriteToFile()
        {
            Log.Write("Writing to file: " + LogInfo());
            var locator = GetLocator();
            locator.CreateDirectoryIfDoesNotExist();
            // Overwrites any earlier file; PreferredCamIndex is the only public property, so it is
            // what ends up in the JSON.
            File.WriteAllText(locator.FullPath, JsonConvert.SerializeObject(this));
        }
        /// <summary>
        /// Loads user preferences. Null if the file doesn't exist.
        /// </summary>
        public static CamPreferences LoadFromFile()
        {
            var locator = GetLocator();
            if (File.Exists(locator.FullPath))
            {
                try
                {
                    return JsonConvert.DeserializeObject<CamPreferences>(File.ReadAllText(locator.FullPath));
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    throw new ToolControlException(
                       new ConditionInfo(
                          ConditionCodes.FileTransferError,
                          ConditionLocations.CamPreferences_LoadFromFile));
                }
            }
            // Callers must treat null as "no saved preference" rather than as an error.
            return null;
        }

        /// <summary>
        /// Only Type is set on the request; FileTypesLocator derives the directory and full path
        /// from that file type alone.
        /// </summary>
        private static FileTypesLocator GetLocator()
        {
            var wcfFileTransferRequest = new WcfFileTransferRequest { Type = FileTypes.WebCamUserPreferences };
            return new FileTypesLocator(wcfFileTransferRequest);
        }
    }
}
