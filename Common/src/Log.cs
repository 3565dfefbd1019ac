using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Common
{
    /// <summary>
    /// The program's log. Lines written before <see cref="SelfHost"/> names the log folder are kept
    /// in memory and go to the first file once the folder is known. Each file is named after the
    /// program and the UTC time it was started, e.g. "ToolControlDevice_20240131_235959_123.log".
    /// A new file is started when the local day changes or the current file passes
    /// <see cref="MaxFileBytes"/>; <see cref="LogRolloverEvent"/> is raised after every such start,
    /// so listeners can write their header lines into the new file. Lines are buffered and reach the
    /// disk on <see cref="Flush"/>, or within a second by the flush timer.
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// The kind of a line; its name is written in front of the message.
        /// </summary>
        public enum Type
        {
            LOG,
            Normal,
            NORMAL,
            General,
            Info,
            INFO,
            INFORMATION,
            Verbose,
            DEBUG,
            Diagnostic,
            Operation,
            USER_ACTION,
            Contact,
            EventLog,
            Important,
            MINOR,
            MAJOR,
            Caution,
            Warn,
            WARN,
            Warning,
            WARNING,
            CLIENT_WARNING,
            Error,
            ERROR,
            Errors,
            ErrorDetailed,
            CLIENT_ERROR,
            MajorError,
            EXCEPTION,
            CaughtException,
            Critical,
            CRITICAL,
            CriticalError,
            ALERT,
        }

        /// <summary>
        /// Raised (outside the log's lock) after the log has started a new file.
        /// </summary>
        public static event Action LogRolloverEvent;

        private const long MaxFileBytes = 10 * 1024 * 1024;
        private const int MaxPendingLines = 10000;
        private const string FileExtension = ".log";
        private const string FileTimeFormat = "yyyyMMdd_HHmmss_fff";
        private static readonly Regex mFileTimePattern = new Regex(@"(\d{8}_\d{6}_\d{3})\.log$", RegexOptions.IgnoreCase);

        private static readonly object mLock = new object();
        private static readonly List<string> mPending = new List<string>();
        private static string mFolder;
        private static StreamWriter mWriter;
        private static FileInfo mCurrentFile;
        private static DateTime mCurrentFileDay;
        private static Timer mFlushTimer;

        /// <summary>
        /// Starts writing the log into files in <paramref name="folder"/> (created if missing).
        /// Lines written so far go into the first file. Calling it again with the same folder
        /// keeps the current file.
        /// </summary>
        public static void SelfHost(string folder)
        {
            bool rolledOver;
            lock (mLock)
            {
                string fullPath = Path.GetFullPath(folder);
                if (mWriter != null && string.Equals(mFolder, fullPath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }

                CloseWriter();
                Directory.CreateDirectory(fullPath);
                mFolder = fullPath;
                rolledOver = StartNewFile();
                if (mFlushTimer == null)
                {
                    mFlushTimer = new Timer(state => Flush(), null, 1000, 1000);
                }
            }

            if (rolledOver)
            {
                LogRolloverEvent?.Invoke();
            }
        }

        public static void Write(string message)
        {
            Write(Type.LOG, message);
        }

        public static void Write(string format, params object[] args)
        {
            Write(Type.LOG, Format(format, args));
        }

        /// <summary>
        /// Writes the value's text (e.g. a result code or a condition).
        /// </summary>
        public static void Write(object value)
        {
            Write(Type.LOG, value?.ToString() ?? "(null)");
        }

        public static void Write(Exception e)
        {
            Write(Type.EXCEPTION, e);
        }

        public static void Write(Type type, Exception e)
        {
            Write(type, e?.ToString() ?? "(null exception)");
        }

        public static void Write(Type type, string format, params object[] args)
        {
            Write(type, Format(format, args));
        }

        public static void Write(Type type, string message)
        {
            DateTime now = DateTime.Now;
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}: {3}",
                now, Thread.CurrentThread.ManagedThreadId, type, message);

            bool rolledOver = false;
            lock (mLock)
            {
                if (mWriter == null)
                {
                    if (mPending.Count >= MaxPendingLines)
                    {
                        mPending.RemoveAt(0);
                    }
                    mPending.Add(line);
                }
                else
                {
                    if (now.Date != mCurrentFileDay || mWriter.BaseStream.Length >= MaxFileBytes)
                    {
                        CloseWriter();
                        rolledOver = StartNewFile();
                    }
                    mWriter?.WriteLine(line);
                }
            }

            if (rolledOver)
            {
                LogRolloverEvent?.Invoke();
            }
        }

        /// <summary>
        /// Writes the buffered lines to the current file.
        /// </summary>
        public static void Flush()
        {
            lock (mLock)
            {
                try
                {
                    mWriter?.Flush();
                }
                catch (IOException)
                {
                    // The disk may be full or gone; the lines stay buffered for the next try.
                }
            }
        }

        /// <summary>
        /// The file being written now, or null before <see cref="SelfHost"/>.
        /// </summary>
        public static FileInfo GetCurrentLog()
        {
            Flush();
            lock (mLock)
            {
                return mCurrentFile == null ? null : new FileInfo(mCurrentFile.FullName);
            }
        }

        /// <summary>
        /// The log files of the log folder that hold lines of the time range (UTC; a null end is
        /// open), oldest first. A file covers the time from its start to the start of the next
        /// file (the current file: to now).
        /// </summary>
        public static List<FileInfo> GetRangeOfLogs(DateTime? startUtc, DateTime? endUtc)
        {
            Flush();
            string folder;
            lock (mLock)
            {
                folder = mFolder;
            }

            var result = new List<FileInfo>();
            if (folder == null || !Directory.Exists(folder))
            {
                return result;
            }

            var files = new List<KeyValuePair<DateTime, FileInfo>>();
            foreach (FileInfo file in new DirectoryInfo(folder).GetFiles("*" + FileExtension))
            {
                Match match = mFileTimePattern.Match(file.Name);
                DateTime fileStart;
                if (match.Success && DateTime.TryParseExact(match.Groups[1].Value, FileTimeFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out fileStart))
                {
                    files.Add(new KeyValuePair<DateTime, FileInfo>(fileStart, file));
                }
            }

            files = files.OrderBy(f => f.Key).ToList();
            for (int i = 0; i < files.Count; i++)
            {
                DateTime fileStart = files[i].Key;
                DateTime fileEnd = i + 1 < files.Count ? files[i + 1].Key : DateTime.UtcNow;
                if ((!endUtc.HasValue || fileStart <= ToUtc(endUtc.Value)) && (!startUtc.HasValue || fileEnd >= ToUtc(startUtc.Value)))
                {
                    result.Add(files[i].Value);
                }
            }

            return result;
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }

        /// <summary>
        /// Opens a new file in the log folder and writes the lines kept so far into it. Called
        /// under the lock; returns true when a file was opened.
        /// </summary>
        private static bool StartNewFile()
        {
            try
            {
                string program = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly()?.Location ?? "");
                if (string.IsNullOrEmpty(program))
                {
                    program = "Log";
                }

                string path = Path.Combine(mFolder, program + "_" + DateTime.UtcNow.ToString(FileTimeFormat, CultureInfo.InvariantCulture) + FileExtension);
                var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                mWriter = new StreamWriter(stream, new UTF8Encoding(false));
                mCurrentFile = new FileInfo(path);
                mCurrentFileDay = DateTime.Now.Date;
                foreach (string line in mPending)
                {
                    mWriter.WriteLine(line);
                }
                mPending.Clear();
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                mWriter = null;
                mCurrentFile = null;
                mPending.Add("Log file could not be opened: " + e.Message);
                return false;
            }
        }

        private static void CloseWriter()
        {
            if (mWriter != null)
            {
                try
                {
                    mWriter.Dispose();
                }
                catch (IOException)
                {
                }
                mWriter = null;
            }
        }
    }
}
