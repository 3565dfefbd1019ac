/*
 * Keeps a newest-first log of progress messages, with a changing progress suffix on the top line,
 * exposed as one newline-joined string. UpdateProgress pushes a message and clears the suffix;
 * RefreshProgressBar replaces the suffix, and a preserved suffix is folded into its line when the
 * next message arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Shared
{
    public class AbstractProgressLogVM : AbstractStandardDeviceOverlayVM
    {
        private string mProgressBar;
        private bool mPreserveProgressBar;
        private readonly List<string> mProgressLog = new List<string>();
        public AbstractProgressLogVM(string userInstructions, IDisplayManagerInfo info)
            : base(userInstructions, info)
        {
        }

        public string ProgressLog
        {
            get
            {
                // Works on a copy so the stored top line never keeps the display suffix. A space
                // joins message and suffix, so "Copying" with " (3/10)" shows as "Copying
                // (3/10)".
                List<string> progessLogCopy = mProgressLog.ToList();
                if (progessLogCopy.Any())
                {
                    progessLogCopy[0] = progessLogCopy[0] + @" " + mProgressBar;
                }
                return String.Join(Environment.NewLine, progessLogCopy);
            }
        }

        protected virtual void UpdateProgress(string update)
        {
            Log.Write(update);

            // A preserved suffix is appended permanently to the old top line before the new
            // message goes above it; otherwise the suffix is dropped.
            if (mPreserveProgressBar)
            {
                mProgressLog[0] = mProgressLog[0] + mProgressBar;
            }
            mProgressLog.Insert(0, update);
            mProgressBar = String.Empty;
            mPreserveProgressBar = false;

            OnPropertyChanged("ProgressLog");
        }

        protected virtual void RefreshProgressBar(int progressCount, int totalCount, bool stickyProgressBar = false)
        {
            RefreshProgressBar($@" ({progressCount}/{totalCount})", stickyProgressBar);
        }

        /// <summary>
        /// Reads mProgressLog[0], so at least one UpdateProgress call must come first.
        /// </summary>
        protected void RefreshProgressBar(string progressBar, bool preserveProgressBar = false)
        {
            mProgressBar = progressBar;
            mPreserveProgressBar = preserveProgressBar;

            Log.Write(mProgressLog[0] + mProgressBar);

            OnPropertyChanged("ProgressLog");
        }
    }
}
