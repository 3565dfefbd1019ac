namespace ToolControlDevice.Hardware.Toolbox
{
    using Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using ToolControlDatabase;
    using ToolControlDatabase.Update;
    using ToolControlDevice;
    using ToolControlDevice.Hardware.DrawerState;
    using ToolControlDevice.OverlayControls;
    using ToolControlGUI;
    using ToolControlGUI.Shared;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    /// <summary>
    /// Tool Issue only to give the user a chance to know that other people's tools
    /// are in the tool chest being issued,
    /// </summary>
    public class ReturnOtherUsersToolPrompter
    {
        /// <summary>
        /// How to return the results of the dialog
        /// </summary>
        private Action<bool> mCallback;

        private ToolLocatorDeviceVM mLocatorVM;

        /// <summary>
        /// Startup.
        /// </summary>
        /// <param name="info">Info about the tool chest</param>
        /// <param name="drawerNumber">Open Drawer</param>
        /// <param name="serialNumber">Toolbx serial number</param>
        /// <param name="drawerChangeEventProvider">Drawer activity source</param>
        /// <param name="callback">Where to send user response</param>
        public ReturnOtherUsersToolPrompter(IDeviceInfo info, int drawerNumber, string serialNumber,
            IDrawerStateChangeEventProvider drawerChangeEventProvider,
            List<ToolDetectData> toolCache,
            Action<bool> callback)
        {
            // Holds the caller's handler; it is invoked once per dialog result, including when the
            // locator closes without a Yes or No.
            mCallback = callback;

            List<IGenericUserFunction> functions = new List<IGenericUserFunction>
            {
                new GenericUserCommandVM("✓", GUIStrings.Yes, (Brush)Application.Current.FindResource("StdOkayBrush"), () => OnDialogResult(true), info, ToolControlSystem.Enums.ConditionLocations.AUTHENTICATE_VC_SET_RETURNING_OTHER_USERS_ITEM_OKAY_CAPTION),
                new GenericUserCommandVM("X", GUIStrings.No, (Brush)Application.Current.FindResource("StdAlertBrush"), () => OnDialogResult(false), info, ToolControlSystem.Enums.ConditionLocations.AUTHENTICATE_VC_SET_RETURNING_OTHER_USERS_ITEM_FAIL_CAPTION),
            };
            string userName;
            // First() throws on an empty cache, so the caller must pass at least one tool. A tool
            // with no issue record starts the name as empty.
            if (toolCache.First<ToolDetectData>().ToolData.IssuedTool?.Employee.DisplayName != null)
            {
                userName = toolCache.First<ToolDetectData>().ToolData.IssuedTool?.Employee.DisplayName;
            }
            else
            {
                userName = "";
            }
           
            List<WcfRoi> theRois = new List<WcfRoi>(toolCache.Count);

            String instructions;
            using (var connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                RoiDb roiDb = new RoiDb(connection);

                foreach (ToolDetectData toolCheck in toolCache)
                {
                    // One ROI is added per cached tool, in cache order, so the locator highlights
                    // every pocket involved.
                    theRois.Add(roiDb.GetByPocketId(toolCheck.PocketData.Cache.PocketID));

                    // When any tool's issued employee differs from the first one's, the prompt
                    // names other users in general instead of one person. For example, two tools
                    // issued to different people show the generic text.
                    if (!String.Equals(userName, toolCheck.ToolData.IssuedTool?.Employee.DisplayName))
                    {
                        userName = GUIStrings.OtherUsers;
                    }
                }

                instructions = string.Format(GUIStrings.AreYouReturningOtherUsersTool, userName);
            }

            // The close action passes null so that OnDialogResult reports false without calling
            // HardCancel, because the locator is already closing.
            // The instructions are the locator's user message.
            mLocatorVM = new ToolLocatorDeviceVM(drawerChangeEventProvider, theRois, drawerNumber, serialNumber, instructions, info, false, functions, () => OnDialogResult(null));
            
            //Push our overlay
            info.EventManager.GetEvent<OverlayRequestEvent>().Publish(mLocatorVM);
        }

        /// <summary>
        /// "Yes" or "No" button hit.
        /// </summary>
        /// <param name="accepted">true is yes, false is no</param>
        private void OnDialogResult(bool? accepted)
        {
            // The overlay is cancelled only on an explicit Yes or No. A null result means the
            // locator itself closed, so it is not cancelled again.
            if (mLocatorVM != null && accepted.HasValue)
            {
                mLocatorVM.HardCancel();
                mLocatorVM = null;
            }

            if (mCallback != null)
            {
                // A null result reaches the callback as false, so closing the locator counts as
                // No.
                mCallback(accepted.GetValueOrDefault());
            }
        }

    }
}
