using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FileTransfer
{
    /// <summary>
    /// Names and folders of archived images. A name is the device serial number, an underscore,
    /// the 14-digit time stamp and what the image shows, e.g. "TB100_20240131235959_D2_Closed.jpg";
    /// the files are kept under serial number, year and month.
    /// </summary>
    public static class ArchiveImageFileOps
    {
        private const string TIME_STAMP_FORMAT = "yyyyMMddHHmmss";
        private static readonly Regex mNameRegex = new Regex(@"^(?<serial>.+)_(?<stamp>\d{14})(?=[_.])");

        /// <summary>
        /// The time stamp as written in names and in a session's EndTimeString.
        /// </summary>
        public static string GetTimeStampString(DateTime timeStamp)
        {
            return timeStamp.ToString(TIME_STAMP_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drawer image taken when the drawer was opened or closed.
        /// </summary>
        public static string GetFileName(DateTime timeStamp, string serialNumber, int drawer, bool isClosedImage)
        {
            return GetDrawerImageFileName(serialNumber, GetTimeStampString(timeStamp), drawer, isClosedImage);
        }

        /// <summary>
        /// The drawer image of a session, named from the session's serial number and end time.
        /// </summary>
        public static string GetFileName(WcfSession session, int drawer, bool isClosedImage)
        {
            return GetDrawerImageFileName(session.SerialNumber, session.EndTimeString, drawer, isClosedImage);
        }

        /// <summary>
        /// Portal (security) image.
        /// </summary>
        public static string GetFileName(DateTime timeStamp, string serialNumber)
        {
            return $"{serialNumber}_{GetTimeStampString(timeStamp)}.jpg";
        }

        /// <summary>
        /// Image captured while verifying a tool.
        /// </summary>
        public static string GetFileName(DateTime timeStamp, string serialNumber, int toolId, int verificationId)
        {
            return $"{serialNumber}_{GetTimeStampString(timeStamp)}_T{toolId}_V{verificationId}.jpg";
        }

        private static string GetDrawerImageFileName(string serialNumber, string timeStampString, int drawer, bool isClosedImage)
        {
            return $"{serialNumber}_{timeStampString}_D{drawer}_{(isClosedImage ? "Closed" : "Open")}.jpg";
        }

        /// <summary>
        /// The time stamp in an archive image name, or null when the name is not one.
        /// </summary>
        public static DateTime? GetDateFromArchiveImageFileName(string fileName)
        {
            var match = mNameRegex.Match(fileName ?? string.Empty);
            if (match.Success && DateTime.TryParseExact(match.Groups["stamp"].Value, TIME_STAMP_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                return date;
            }
            return null;
        }

        /// <summary>
        /// baseDirectory\serial number\year\month for an archive image name; names that are not
        /// archive image names stay in baseDirectory.
        /// </summary>
        public static string GetDirectoryPathFromFileName(string fileName, string baseDirectory)
        {
            var match = mNameRegex.Match(fileName);
            var date = GetDateFromArchiveImageFileName(fileName);
            if (!date.HasValue)
            {
                return baseDirectory;
            }
            return Path.Combine(baseDirectory, match.Groups["serial"].Value, date.Value.Year.ToString(), date.Value.Month.ToString("d2"));
        }

        /// <summary>
        /// Full paths of every file under the archive image folder.
        /// </summary>
        public static IEnumerable<string> GetAllArchiveImageNames()
        {
            var directory = new FileTypesLocator(FileTypes.ArchiveImage, false).Directory;
            return Directory.GetFiles(directory, "*", SearchOption.AllDirectories);
        }
    }
}
