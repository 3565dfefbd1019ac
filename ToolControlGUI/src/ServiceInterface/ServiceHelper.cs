/*
 * Checks that the current user has an admin login on the service. Without a service interface, it
 * either shows an error overlay that is given an action passing NoServiceConnection to
 * exceptionCallback, or calls exceptionCallback directly. Otherwise it runs AdminLogInCheck
 * through ServiceOperationWrapper behind a please-wait overlay, which receives both callbacks.
 */
using System;
using Common;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ServiceInterface
{
    public static class ServiceHelper
    {
        public static void AdminLoginCheck(IDisplayManagerInfo info, ConditionLocations location, Action successCallback, bool displayErrorIfNoConnection, Action<ConditionCodes> exceptionCallback = null)
        {
            if (info.ServiceInterface == null)
            {
                if (displayErrorIfNoConnection)
                {
                    new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.NoServiceConnection, location), info, ()=> exceptionCallback?.Invoke(ConditionCodes.NoServiceConnection), GUIStrings.ServiceConnectionRequired).Launch();
                }
                else
                {
                    exceptionCallback?.Invoke(ConditionCodes.NoServiceConnection);
                }
            }
            else
            {
                // Through TryServiceOp_Exception, a NotLoggedIn result can prompt for a login and
                // retry once, where the GUI type supports that.
                new PleaseWaitVM(() => ServiceOperationWrapper.TryServiceOp_Exception(info, location, () => info.ServiceInterface.AdminLogInCheck(), throwIfNoInterface: true), GUIStrings.PleaseWait, info, location, successCallback, exceptionCallback).Launch();
            }
        }
    }
}
