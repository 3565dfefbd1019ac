/*
 * Declares the operations the service calls on a connected admin client to report changes, most of
 * them one per kind of record that IAdminClientService or IDeviceService can change. The interface
 * has no ServiceContract attribute of its own: WCF uses it as a callback contract because
 * IAdminClientService names it in CallbackContract. Each operation is request-reply, so the
 * service's call waits for the client to answer. A client handler that throws
 * FaultException<CustomFault> sends that fault back to the service. Most take the type their
 * matching update returns, for example GroupUpdate and OnGroupUpdated both use WcfGroupUpdate.
 */
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    ///     Interface defining callback functions for the admin client Wcf interface.
    /// </summary>
    public interface IAdminClientServiceCallback
    {
        #region Callbacks

        /// <summary>
        /// Receives one WcfEmployeeUpdate, while the service's EmployeeUpdates operation takes and
        /// returns a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnEmployeeUpdated(WcfEmployeeUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnGroupUpdated(WcfGroupUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnNotificationsUpdated(WcfNotificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationUpdated(WcfLocationUpdate update);

        /// <summary>
        /// OnMasterToolsUpdated and OnDefaultToolsUpdated receive whole lists, matching
        /// MasterToolsUpdate and DefaultToolsUpdate, which also work on lists.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnMasterToolsUpdated(List<WcfMasterToolUpdate> updateList);

        /// <summary>
        /// No admin update returns WcfToolUpdate singly. The type comes from
        /// IDeviceService.UpdateTools and GetToolUpdate and from ToolScrapAtOrgLoc.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolUpdated(WcfToolUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnVerificationUpdated(WcfVerificationUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationGenericUpdate(WcfLocationGeneric update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationTemplateUpdated(WcfTemplateUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnStatusTypeUpdated(WcfStatusType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnUnitUpdated(WcfUnit update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnMaintenanceTypeUpdated(WcfMaintenanceType update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCertificationUpdated(WcfCertification update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocalFileServerUpdated(WcfLocalFileServer update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnShiftUpdated(WcfShift update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnProfileUpdated(WcfProfile update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnProfilesGrantingUpdated(WcfProfilesGrantingUpdate update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnParametersUpdated(WcfServiceParameters update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnScheduledReportsUpdated(WcfScheduledReport update);

        /// <summary>
        /// Carries the type that IDeviceService.DeviceUpdate takes and returns.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDeviceUpdated(WcfDeviceUpdate update);

        /// <summary>
        /// Takes an array, while IDeviceService.ReportEventLog receives the same WcfEventLog type
        /// as a list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnEventLogsUpdated(WcfEventLog[] updateArray);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationContactUpdated(WcfIdRelation update);

        /// <summary>
        /// Uses the same WcfFileTransferRequest type as DeviceFileTransferRequest and
        /// IDeviceService.FileTransferComplete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnFileTransferComplete(WcfFileTransferRequest fileInfo);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnReportUpdated(WcfReport update);


        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDefaultToolsUpdated(List<WcfDefaultTool> updateList);


        /// <summary>
        /// WcfDeviceDrawerSyncInfo is the type that IDeviceService.SyncDeviceDrawer and
        /// UpdateDrawerRois receive from a device.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnDeviceDrawerSyncUpdated(WcfDeviceDrawerSyncInfo update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnLocationTreeUpdated(WcfLocationClosure[] update);

        /// <summary>
        /// Called when the audit type is updated.
        /// </summary>
        /// <param name="update">The audit type updated.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnAuditTypeUpdated(WcfAuditTypeUpdate update);

        /// <summary>
        /// Called when the Wcf server has completed the master tool drawer portion of a tool responsibility change request and
        /// is now waiting for the device to complete the pocket change.
        /// </summary>
        /// <param name="toolId">The tool being changed.</param>
        /// <param name="deviceLocationId">The location id for the Mtd of the device making the change.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnToolResponsibilityUpdateComplete(int toolId, int deviceLocationId);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnPocketUpdated(WcfPocket update);

        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCustomizationUpdated(WcfCustomizationUpdate update);


        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnUserDefinedFieldUpdated(WcfUserDefinedField update);

        /// <summary>
        /// Receives a list, matching IDeviceService.UpdateCompartment, which takes and returns a
        /// list of the same type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void OnCompartmentUpdated(List<WcfCompartmentUpdate> update);

        #endregion
    }
}
