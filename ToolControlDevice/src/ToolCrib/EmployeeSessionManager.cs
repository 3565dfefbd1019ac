using System;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI;
using ToolControlGUI.ToolCrib;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ToolCrib
{
    public class EmployeeSessionManager : BaseEmployeeSessionManager, IToolCribScreenManager
    {

        #region Public Properties
        public bool IsSelected { get; set; }

        public string Instructions
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion
        #region constructors
        /// <summary>
        /// Constructor for the employee session View Model
        /// </summary>
        /// <param name="info"></param>
        /// <param name="exitCallback"></param>
        public EmployeeSessionManager(IDeviceInfo info, Action exitCallback)
            : base(info,
                  sigString => OnExit(sigString, info, exitCallback),
                  info.SessionEmployee,
                  info.DeviceLocation.Id,
                  info.DeviceConfig)
        {
        }
        #endregion
        #region public methods
        /// <summary>
        /// Always reports unsaved changes while a session is open.
        /// </summary>
        public bool AreThereUnsavedChanges()
        {
            return true;
        }
        #endregion
        #region private methods
        private static void OnExit(string sigString, IDeviceInfo info, Action exitCallback)
        {
            // A signature is saved only when both a signature string and a session id exist; the
            // resulting transfer request is queued in the database.
            if (sigString != null && info.EventInfo.SessionID != null)
            {
                WcfFileTransferRequest request = ToolControlOperations.FileManagement.EmployeeSignatureMaker.Save(sigString, info.Device.SerialNumber, info.EventInfo.SessionID.Value);
                using (var conn = ToolControlDatabase.DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    new FileTransferRequestDb(conn).Add(request);
                }
            }
            // The exit callback is optional; the signature is still saved without it.
            if (exitCallback == null) return;
            exitCallback();
        }

        #endregion
    }
}
