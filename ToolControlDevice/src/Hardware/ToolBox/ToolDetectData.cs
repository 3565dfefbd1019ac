/*
 * Holds the per-pocket state for a tool check screen: the pocket's signature, the tool assigned to
 * it, the latest detection result, and confirmation and verification flags that other code reads
 * and sets directly. Pocket identity comes from the signature's cache. SwapPockets moves tools
 * between two instances and leaves their signatures where they are.
 */
using System.Text;
using ToolControlDatabase.DisplayClasses;
using ToolControlSystem.Interfaces;
using Common;
using System;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolDetectData : NotifyPropertyChangedBase, IScreenObject
    {
        public PocketSignature PocketData;
        public ToolDisplay ToolData;
        public PocketStateDetection.PocketDetectionData DetectionResult;

        public bool Issued;
        public bool Wrong;

        public string DisplayName
        {
            get
            {
                StringBuilder displayName = new StringBuilder();
                // ToolData must be set. Its status text goes on a second line only when it is
                // non-empty.
                displayName.Append(ToolData.IssuedToolDescriptionString);
                if (!string.IsNullOrEmpty(ToolData.StatusDescriptionString))
                {
                    displayName.Append(Environment.NewLine);
                    displayName.Append(ToolData.StatusDescriptionString);
                }

                return displayName.ToString();
            }
        }


        private bool mIsSelected = false;
        public bool IsSelected
        {
            get => mIsSelected;
            set
            {
                // The notification is raised on every set, even when the value is unchanged.
                mIsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Gives -1 when the signature or its cache is missing.
        /// </summary>
        public int Id => PocketData?.Cache?.PocketID ?? -1;

        /// <summary>
        /// Exchanges the tools between two pockets and records each tool's new pocket ID; WrongTool and
        /// RepairRequested statuses are swapped with them. Both pockets need loaded signatures and
        /// tools.
        /// </summary>
        public void SwapPockets(ToolDetectData otherPocket)
        {
            ToolDisplay temp = otherPocket.ToolData;
            otherPocket.ToolData = ToolData;
            ToolData = temp;

            // The tools moved but the signatures did not, so each tool takes the pocket ID of the
            // instance that now holds it.
            ToolData.NewPocketId = PocketData.Cache.PocketID;
            otherPocket.ToolData.NewPocketId = otherPocket.PocketData.Cache.PocketID;

            ToolData.SwapStatus(otherPocket.ToolData, ToolControlSystem.Enums.ToolStatuses.WrongTool);
            ToolData.SwapStatus(otherPocket.ToolData, ToolControlSystem.Enums.ToolStatuses.RepairRequested);
        }

        public bool Confirmed = true;
        public bool ManuallyConfirmed = false;

        public bool OtherUserToolReConfirm = false;
        public int PalletParentId = -1;
        public bool IsPallet = false;

        public bool RequiresVerifyToReturn = false;
        public bool ReturnVerified = false;

        public bool RequiresVerifyToIssue = false;
        public bool IssueVerified = false;
    }
}
