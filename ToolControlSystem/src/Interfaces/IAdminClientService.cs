/*
 * Declares the duplex WCF contract an admin client uses to connect, log in, read single records,
 * make seat session requests and push edits to tools, employees, locations, parameters and other
 * reference data. Because CallbackContract names IAdminClientServiceCallback, the service can call
 * back to the client, so hosting it needs a binding that supports duplex channels. Every operation
 * carries a FaultContract for CustomFault, so a service that throws FaultException<CustomFault>
 * sends that detail to the client instead of a generic fault. No operation sets IsOneWay, so even
 * the void ones wait for the service's reply. The contract inherits IDropOffDeviceService and is
 * itself extended by IDeviceService.
 */
namespace ToolControlSystem.Interfaces
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    /// <summary>
    ///     Interface defining functions and callbacks for the admin client Wcf interface.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IAdminClientServiceCallback))]
    public interface IAdminClientService : IDropOffDeviceService
    {
        #region Functions

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfAdminConnectionInfo AdminConnect(string id, string softwareVersion);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceInfo GetServiceInfo();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        AuthenticationResult AdminLogIn(string userName, string password, string newPassword);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        int AdminLogInCheck();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void AdminLogOut();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfSession GetSessionInfo(int locationID, int sessionID);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfRoi GetRoiInfo(int roiID);

        /// <summary>
        /// Takes a whole WcfEmployeeToken and returns only a string. EmployeeTokenUpdate further
        /// down takes the same type but returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        string GetEmployeeToken(WcfEmployeeToken token);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPersonalTool GetPersonalTool(int id);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolInProcess GetToolInProcessByPersonalToolId(int id);

        /// <summary>
        /// The call is request-reply, so a CustomFault raised while the service handles the email
        /// reaches the caller instead of being lost.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SendEmail(string subject, string body, string[] emailAddresses);

        /// <summary>
        /// GetAttachmentInfo, AddAttachmentLink and DeleteAttachment all name an attachment's owner
        /// by the same pair: a WcfAttachmentInfoTransferRequest.ObjectTypes value and an objectId.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfAttachmentFileInfo> GetAttachmentInfo(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId);

        /// <summary>
        /// The four Seat requests return no data. Each call returns once the service has replied,
        /// and a CustomFault is the only result the caller receives from it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLoginRequest(int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatAttendantLogoutRequest();

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionStartRequest(int sessionEmpId, WcfLocation workLocation, int? workLocationParentId, WcfLocationGeneric locationGeneric, string workOrder);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void SeatSessionCompleteRequest(string sigString);

        #endregion

        #region Updates

        /// <summary>
        /// Most update operations take the changed object or list and return the same type, so the
        /// client gets an object back from the service rather than only a status. Many have a
        /// matching On...Updated callback in IAdminClientServiceCallback that uses the same type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfAuditTypeUpdate AuditTypeUpdate(WcfAuditTypeUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCertification CertificationUpdate(WcfCertification update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDefaultTool> DefaultToolsUpdate(List<WcfDefaultTool> update);

        /// <summary>
        /// Takes and returns a list, while the OnEmployeeUpdated callback carries one
        /// WcfEmployeeUpdate per call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfEmployeeUpdate> EmployeeUpdates(List<WcfEmployeeUpdate> updates);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void EmployeeTokenUpdate(WcfEmployeeToken update);

        /// <summary>
        /// WcfFileTransferRequest is also the type taken by the OnFileTransferComplete callback and
        /// by IDeviceService.FileTransferComplete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfFileTransferRequest DeviceFileTransferRequest(WcfFileTransferRequest request, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfGroupUpdate GroupUpdate(WcfGroupUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocalFileServer LocalFileServerUpdate(WcfLocalFileServer update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocationGeneric LocationGenericUpdate(WcfLocationGeneric update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfLocationUpdate LocationUpdate(WcfLocationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfMaintenanceType MaintenanceTypeUpdate(WcfMaintenanceType update);

        /// <summary>
        /// Works on lists, as does OnMasterToolsUpdated, unlike most updates here, which take one
        /// object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfMasterToolUpdate> MasterToolsUpdate(List<WcfMasterToolUpdate> update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfNotificationUpdate NotificationUpdate(WcfNotificationUpdate update);

        /// <summary>
        /// The default null for deviceLoggedInEmployeeIdOverride is a C# compile-time feature.
        /// Callers compiled against this interface get null when they leave it out, and the value
        /// crosses the wire as a nullable int. smtpPassword travels as a separate argument from the
        /// WcfServiceParameters object.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfServiceParameters ParametersUpdate(WcfServiceParameters update, string smtpPassword, int? deviceLoggedInEmployeeIdOverride=null);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfile ProfileUpdate(WcfProfile update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfProfilesGrantingUpdate ProfilesGrantingUpdate(WcfProfilesGrantingUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfReport ReportUpdate(WcfReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfScheduledReport ScheduledReportUpdate(WcfScheduledReport update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfShift ShiftUpdate(WcfShift update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfStatusType StatusTypeUpdate(WcfStatusType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfTemplateUpdate TemplateUpdate(WcfTemplateUpdate update);

        /// <summary>
        /// Like DeviceFileTransferRequest, ToolResponsibilityUpdate and PocketChangeUpdate, this
        /// takes a deviceLocationId next to the update to name the device's location.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolChangeUpdate> ToolChangeUpdate(List<WcfToolChangeUpdate> updates, int deviceLocationId);


        /// <summary>
        /// Updates the master tool for a tool instance. If the device checks for the current master tool being int he master
        /// tool drawer, it will return false, otherwise it will return true if the change is successful.
        /// </summary>
        /// <param name="toolId">The tool instance to change.</param>
        /// <param name="newMasterToolId">The new master tool id.</param>
        /// <param name="deviceLocationId">The location id for the Mtd containing the device making the change.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        bool ToolInstanceChangeMasterToolUpdate(int toolId, int newMasterToolId, int deviceLocationId);

        /// <summary>
        /// According to the callback contract, this change completes in stages. The service calls
        /// OnToolResponsibilityUpdateComplete with the tool id and deviceLocationId once the master
        /// tool drawer part is done. The device then finishes its pockets and calls
        /// IDeviceService.ToolResponsibilityUpdateComplete with that tool id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolResponsibilityUpdate ToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfUnit UnitUpdate(WcfUnit update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfVerificationUpdate VerificationUpdate(WcfVerificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPocket PocketChangeUpdate(WcfPocket update, int deviceLocationId);

        /// <summary>
        /// One operation serves both directions for the same bagTag, and isDeleting chooses between
        /// them. The trailing override works as it does on ParametersUpdate.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        int TrackingBagUpdate(string bagTag, bool isDeleting, int? deviceLoggedInEmployeeIdOverride = null);

        /// <summary>
        /// Same isDeleting and override pattern as TrackingBagUpdate, applied to a list of personal
        /// tools, and the result is a list of the same type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPersonalTool> PersonalToolUpdate(List<WcfPersonalTool> update, bool isDeleting, int? deviceLoggedInEmployeeIdOverride = null);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfCustomizationUpdate CustomizationUpdate(WcfCustomizationUpdate update);

        /// <summary>
        /// Unlike the other updates, this takes bare tool ids and returns WcfToolUpdate objects,
        /// the same type the OnToolUpdated callback carries.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolUpdate> ToolScrapAtOrgLoc(List<int> ids);
        #endregion

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void AddAttachmentLink(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, WcfAttachmentFileInfo attachmentInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void DeleteAttachment(WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId, WcfAttachmentFileInfo attachmentInfo);

        /// <summary>
        /// Takes and returns a list, while OnUserDefinedFieldUpdated in the callback contract
        /// receives one WcfUserDefinedField per call.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfUserDefinedField> UserDefinedFieldUpdates(List<WcfUserDefinedField> updates);
    }
}
