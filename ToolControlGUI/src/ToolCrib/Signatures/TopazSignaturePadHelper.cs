/*
 * Two pieces support employee signatures. TopazSignaturePadHelper.CheckConnection passes at once
 * when the configuration does not require a signature. Otherwise it probes the Topaz pad on the UI
 * thread, logs the result and shows an overlay message when no pad answers.
 * EmployeeSignatureGetter builds a file transfer request for an employee signature. The request is
 * keyed by session id and by the serial number of the device found at the given inventory
 * location. It then reads the returned stream into a string only once, on first access.
 */
using Common;
using System;
using System.Data.Common;
using System.IO;
using System.Windows;
using ToolControlSystem;
using ToolControlDatabase;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlGUI.Reports;
using Topaz;
using ToolControlGUI.Employees;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ToolCrib.Signatures
{
    public static class TopazSignaturePadHelper
    {
        /// <summary>
        /// Returns true either when signatures are not required or when the pad reports the enabled
        /// state. Only the not-detected path shows a message to the user.
        /// </summary>
        public static bool CheckConnection(IDisplayManagerInfo info, WcfConfig config)
        {
            if (!config.RequireEmployeeSignature)
            {
                Log.Write("Topaz Signature Pad: Not required");
                return true;
            }

            var padDetected = false;

            // padDetected is captured by the lambda and read after the helper call returns.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                using (SigPlusNET pad = new SigPlusNET())
                {
                    // The tablet state is set to 1 and then read back. The pad counts as detected
                    // only when the read-back value is also 1.
                    pad.SetTabletState(1);
                    padDetected = (pad.GetTabletState() == 1);
                }
            });            

            if (padDetected)
            {
                Log.Write("Topaz Signature Pad: Detected");
            }
            else
            {
                Log.Write("Topaz Signature Pad: Not Detected");
                new MessageOverlayVM(GUIStrings.SignaturePad + ": " + GUIStrings.NotConnected, info).Launch();
            }

            return padDetected;
        }
    }

    public class EmployeeSignatureGetter : ServiceStreamGetter
    {
        private string mSignatureString;

        public EmployeeSignatureGetter(IFileStreamService streamInterface, int deviceLocationId, int sessionId, DbConnectionStringBuilder dbConnectionString) : base(streamInterface, GetFileTransferRequest(deviceLocationId, sessionId, dbConnectionString))
        {

        }

        /// <summary>
        /// This is static because it runs inside the base constructor argument, before the instance
        /// exists. It opens its own database connection just to turn the inventory location id into
        /// the device's serial number. sessionId becomes the request's TypeIndex.
        /// </summary>
        private static WcfFileTransferRequest GetFileTransferRequest(int deviceLocationId, int sessionId, DbConnectionStringBuilder dbConnectionString)
        {
            var deviceSerialNumber = "";
            using (var conn = DalFactory.GetDbConnection(dbConnectionString))
            {
                conn.Open();
                var deviceGetter = new ToolControlDatabase.Getters.WcfDeviceGetter(conn);
                deviceSerialNumber = deviceGetter.GetByInventoryLocationId(deviceLocationId).SerialNumber;
            }

            return new WcfFileTransferRequest { Type = FileTypes.EmployeeSignature, TypeIndex = sessionId, SerialNumber = deviceSerialNumber };
        }

        public string SignatureString
        {
            get
            {
                // The stream is read on first access and the result is cached. Disposing the
                // StreamReader also disposes TheStream, so later reads must come from
                // mSignatureString.
                if (mSignatureString == null)
                {
                    using (StreamReader sr = new StreamReader(TheStream))
                    {
                        mSignatureString = sr.ReadToEnd();
                        sr.Close();
                    }
                }

                return mSignatureString;
            }
        }
    }    
}
