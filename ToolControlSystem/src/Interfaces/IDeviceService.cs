namespace ToolControlSystem.Interfaces
{
    using System.Collections.Generic;
    using System.ServiceModel;

    using ToolControlSystem.Wcf;

    /// <summary>
    /// This interface defines service methods/callbacks for each device to comminicate with the service.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IDeviceServiceCallback))]
    public interface IDeviceService : IAdminClientService
    {
        /// <summary>
        /// When a device is restarted and wants to get information from the service it would call this method.  This method
        /// returns all the relevant information such as a list of tools, statuses, locations. As well as all the ROI information
        /// needed by the device.
        /// </summary>
        /// <param name="serialNumber">The serial number of the calling instance.</param>
        /// <param name="softwareVersion"></param>
        /// <returns>
        /// If the instance is already connected, it sends back a Wcf_errorCode.InstanceAlreadyConnected.  If everything goes 
        /// properly a reply of Wcf_errorCode.Ok won't return any errors.
        /// </returns>
        /// <remarks><b>Callbacks </b>
        /// This method doesn't have callback but basic the purpose of this method is to return current information 
        /// for a device.</remarks> 
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfBasicConnectionInfo Connect(string serialNumber, string softwareVersion);

        /// <summary>
        /// Sends a list of event logs to the service.  The service then stores them, sorts them, and sends an email to administrators.  If the log type
        /// is kit and its for a certain location that has an email configured it sends a separate email specifically to that locations contacts.
        /// </summary>
        /// <param name="eventLog">An eventLog. They are created in the DataClasses project.  Typically a device will send lists with a maximum count
        /// of 100 per instance of this call.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportEventLog(List<WcfEventLog> eventLog);

        /// <summary>
        /// Syncs the device parts list.  This method updates the part numbers at the device based on info provided by the Wcf server.
        /// </summary>
        /// <param name="devicePartInfo">List of wcf new tool master info objects representing the tool master information contained at the drop off device.</param>
        /// <returns>Returns a list of new device part number sync info objects for actions to take (updates or deletes) on the device.</returns>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfDevicePartNumberSyncInfo> SyncDevicePartNumbers(List<WcfNewToolMasterInfo> devicePartInfo);


        /// <summary>
        /// This is a way of communicating batched pocket Wcf objects that contain pocket signatures.
        /// </summary>
        /// <param name="pocketSignatures">The list of pocket signature wcf transfer objects.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdatePocketSignatures(List<WcfPocketSignature> pocketSignatures);

        /// <summary>
        /// Syncs the device drawer.  This function is called when a device has just unlocked a drawer or has finished a script and is now returning
        /// to the idle state.  It tells the computer the drawer id that just got unlocked and a set of tools and their associated rois (with pocket id
        /// and tool information included).  The service can then update the datebase with information about these tools and their rois.
        /// </summary>
        /// <param name="deviceToolInfo">Sync info WCF object that contains the drawer id the device just sent information about as well as the tools and rois at that drawer.</param>
        /// <param name="responsibleEmployeeId"></param>
        /// <returns>A list of pocket sync data objects.</returns>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfPocketSyncData> SyncDeviceDrawer(WcfDeviceDrawerSyncInfo deviceToolInfo, int responsibleEmployeeId);

        
        /// <summary>
        /// This method syncs the *Sub-Locs at a given location's LTD.  This is typically called when a device is unassigned and instance that owns
        /// the LTD is attempting to add or remove Sub-Locs.
        /// </summary>
        /// <param name="deviceSubLocationInfo">Wcf objects that contains the location id for the *LTD being sync'd, along with a list of addition/removal commands.</param>
        /// <returns>Returns the device sub location sync info object for the updated sub-location list.</returns>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceSubLocationSyncInfo SyncSubLocations(WcfDeviceSubLocationSyncInfo deviceSubLocationInfo);

        /// <summary>
        /// The credential type tells how credential1 and credential2 should be read.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceJoinServiceInfo JoinServiceStart(string serialNumber, string versionNumber, int credentialType, string credential1, string credential2);

        /// <summary>
        /// Sends the device's parameter list to the service to be kept as a backup.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void BackupDeviceParameters(List<WcfParameter> parameters);


        /// <summary>
        /// Updates a list of tools being a ROI exit count event. This cause the ROI count to decrement, and also
        /// can change the status of the tool, and alert an admin (if the decrement to 0).
        /// </summary>
        /// <param name="updates">The tool informaiton to update.</param>
        /// <returns>Returns a list of all tools that were updated.</returns>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfToolUpdate> UpdateTools(List<WcfToolUpdate> updates);

        /// <summary>
        /// The flag decides whether tools are deactivated during the merge.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void JoinServiceMerge(bool deactivateTools);

        /// <summary>
        /// Lets go of the tools the service still holds for the joining device before the device's
        /// own inventory is pushed; the flag decides whether those tools are deactivated.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void AbandonTools(bool deactivateTools, int responsibleEmployeeId);

        /// <summary>
        /// Battery readings are reported as a batch list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportBatteryStatus(List<WcfBattery> statuses);

        /// <summary>
        /// Returns the default tool as stored, not the object that was sent.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDefaultTool AddDefaultTool(WcfDefaultTool defaultTool);

        /// <summary>
        /// The device reports that a transfer has finished; admin clients are told through
        /// OnFileTransferComplete.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void FileTransferComplete(WcfFileTransferRequest request);

        /// <summary>
        /// Reports a new session or an update to an existing session.
        /// </summary>
        /// <param name="session">The session wcf object.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ReportSession(WcfSession session);

        /// <summary>
        /// Fetches the current update object for a single tool id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfToolUpdate GetToolUpdate(int toolId);

        /// <summary>
        /// This is a device request cleanup operation.  It is called by the device after it has finished updating its tool drawers after having
        /// received an OnToolResponsibilityUpdateComplete message.
        /// </summary>
        /// <param name="toolId">The tool the device just finished dealing with.</param>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void ToolResponsibilityUpdateComplete(int toolId);

        /// <summary>
        /// Returns the pocket as the service stored it.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfPocket UpdatePocket(WcfPocket update);

        /// <summary>
        /// Takes a batch of compartment updates and returns a list of compartment updates.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        List<WcfCompartmentUpdate> UpdateCompartment(List<WcfCompartmentUpdate> update);

        /// <summary>
        /// Sends drawer data as one object, with no return value.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerData(WcfDrawerData drawerData);

        /// <summary>
        /// Uses the same sync info type as SyncDeviceDrawer, but this call returns nothing.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        void UpdateDrawerRois(WcfDeviceDrawerSyncInfo update);

        /// <summary>
        /// Returns the device update as stored, which pairs with the OnDeviceUpdated callback.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(CustomFault))]
        WcfDeviceUpdate DeviceUpdate(WcfDeviceUpdate update);
    }
}
