/*
 * Decides whether the running GUI type may start under the current license, and whether to warn
 * the user first. Check reads the license through LicenseGetter. If that license fails IsAllGood
 * and the getter's DownloadedFromService flag is false, it retries once through
 * ForceGetFromService on a new getter and keeps that result when it is not null. It then picks at
 * most one message. With no message the callback runs at once; otherwise an overlay shows the
 * message and passes on either the callback or, for an unlicensed or expired-demo GUI, the
 * shutdown callback.
 */
using System;
using Common;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Licensing
{
    public static class LicenseCheck
    {
        /// <summary>
        /// Serves both as the window for the expiry warning and as the bar IsAllGood uses to decide
        /// whether a service retry is worth trying.
        /// </summary>
        private const int DAYS_OF_WARNING = 30;

        public static void Check(IDisplayManagerInfo info, Action callback, Action shutdownCallback = null)
        {
            LicenseInfo license = null;
            var licenseGetter = new LicenseGetter(info.StreamInterface, info.GuiType);
            try
            {
                license = licenseGetter.LicenseInfo;
            }
            catch (Exception e)
            {
                Log.Write(Common.Log.Type.Error, $"First License Get {e}");
            }

            try
            {
                // IsAllGood needs strictly more than 30 days left, so a license with exactly 30
                // days also triggers the retry, matching the warning branch below.
                if (!IsAllGood(license, info.GuiType) && !licenseGetter.DownloadedFromService)
                {
                    //If the local license is not good enough, use the one downloaded from the service instead when there is one.
                    var update = new LicenseGetter(info.StreamInterface, info.GuiType).ForceGetFromService();
                    if (update != null)
                    {
                        license = update;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(Common.Log.Type.Error, $"Force Service License Get {e}");
            }

            var message = null as string;
            var overwrittenByDemo = false;
            int? daysUntilExpiration = (license == null) ? (int?)null : LicensingHelper.DaysUntilExpiration(license, DateTime.Now);

            // A missing license gives no day count and lands here; IsGuiTypeExpiredDemo returns
            // false for null, so that case reports Unlicensed.
            if (!daysUntilExpiration.HasValue || !IsGuiTypeLicensed(license, info.GuiType))
            {
                if (IsGuiTypeExpiredDemo(license, info.GuiType))
                {
                    message = GUIStrings.DemoExpired;
                }
                else
                {
                    message = GUIStrings.Unlicensed;
                }
                overwrittenByDemo = true;
            }
            else if (daysUntilExpiration < 0)
            {
                // An expired license still continues through the normal callback, since
                // overwrittenByDemo stays false.
                message = GUIStrings.LicenseExpired;
            }
            else if (daysUntilExpiration <= DAYS_OF_WARNING)
            {
                // E.g. 12 days left: not negative and 12 <= 30, so the warning is formatted with
                // 12; 31 days leaves message null.
                message = string.Format(GUIStrings.LicenseExpirationWarning, daysUntilExpiration) ?? "";
            }

            if (message == null)
            {
                callback?.Invoke();
            }
            else
            {
                new MessageOverlayVM(message + " " + GUIStrings.ContactSystemAdministrator
                    , info
                    , overwrittenByDemo ? shutdownCallback : callback)
                        .Launch();
            }
        }

        private static bool IsAllGood(LicenseInfo licenseInfo, GuiTypes guiType)
        {
            return licenseInfo != null
                && IsGuiTypeLicensed(licenseInfo, guiType)
                    && LicensingHelper.DaysUntilExpiration(licenseInfo, DateTime.Now) > DAYS_OF_WARNING;
        }

        /// <summary>
        /// Device, ToolKiosk and Portal need no license flag; any GuiTypes value not listed throws
        /// NotImplementedException rather than returning false.
        /// </summary>
        public static bool IsGuiTypeLicensed(LicenseInfo licenseInfo, GuiTypes guiType)
        {
            if (licenseInfo == null)
            {
                return false;
            }

            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return licenseInfo.AllowServiceInstallation;
                case GuiTypes.ToolCrib:
                    return licenseInfo.AllowToolCribInstance;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return true;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }

        public static bool IsGuiTypeExpiredDemo(LicenseInfo licenseInfo, GuiTypes guiType)
        {
            if (licenseInfo == null)
            {
                return false;
            }

            switch (guiType)
            {
                case GuiTypes.AdminClient:
                    return licenseInfo.IsServiceDemoExpired;
                case GuiTypes.ToolCrib:
                    return licenseInfo.IsToolCribInstanceDemoExpired;
                case GuiTypes.Device:
                case GuiTypes.ToolKiosk:
                case GuiTypes.Portal:
                    return false;
                default:
                    throw new NotImplementedException(guiType.ToString());
            }
        }
    }
}
