/*
 * Wraps a ToolDisplay for the simulator's tool list, exposing its tag, a multi-line label and an
 * editable IsAbsent flag that decides whether the tag goes into a simulated read.
 */
using Common;
using System.Text;
using ToolControlDatabase.DisplayClasses;

namespace ToolControlDevice.Hardware.Locker
{
    public class LockerDetectDataDisplay : NotifyPropertyChangedBase
    {
        public readonly ToolDisplay mToolData;

        private bool mIsAbsent;

        public bool IsAbsent
        {
            get => mIsAbsent;
            set
            {
                mIsAbsent = value;
                OnPropertyChanged(nameof(IsAbsent));
            }
        }

        public string Tag
        {
            get
            {
                // Null when the tool or its info is missing; the view model filters such entries
                // out before it injects tags.
                return mToolData?.ToolInfo?.Tag;
            }
        }

        /// <summary>
        /// The lines are the display name, then the issued description only for issued tools, then
        /// the status description when it is not empty, and last the tag. For example, an issued
        /// tool with no status gives three lines.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (mToolData != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(mToolData.DisplayName);
                    if (mToolData.IsIssued)
                    {
                        sb.Append(System.Environment.NewLine);
                        sb.Append(mToolData.IssuedToolDescriptionString);
                    }
                    if (!string.IsNullOrEmpty(mToolData.StatusDescriptionString))
                    {
                        sb.Append(System.Environment.NewLine);
                        sb.Append(mToolData.StatusDescriptionString);
                    }
                    sb.Append(System.Environment.NewLine);
                    sb.Append(Tag);
                    return sb.ToString();
                }
                else
                {
                    return "no tool data";
                }
            }
        }

        #region Constructor
        public LockerDetectDataDisplay(ToolDisplay toolData)
        {
            mToolData = toolData;
            if (toolData != null)
            {
                // An issued tool starts absent; a null toolData leaves IsAbsent false.
                mIsAbsent = toolData.IsIssued;
            }
        }
        #endregion
    }
}
