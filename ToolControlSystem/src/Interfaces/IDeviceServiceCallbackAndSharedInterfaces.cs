/*
 * Declares WCF contracts and helper interfaces: a callback contract of notifications about
 * pockets, tools, seats and sessions; the drop-off device service; streamed file and update
 * transfer; and small interfaces for e-mail, hot-link lists, logging, ids and event-log reporting.
 * Every operation on these WCF contracts is marked FaultContract(CustomFault), so errors are
 * declared as typed faults. Device calls pass regular tool ids and personal tool ids as separate
 * lists, and most callback notifications carry a respEmpId alongside the payload.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.ServiceModel;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Extends the admin callback contract with the device-specific notifications below; only its
    /// operations carry attributes, the interface itself has no ServiceContract attribute.
    /// </summary>
    public interface IDeviceServiceCallback : IAdminClientServiceCallback
    {
        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnPocketChangeUpdate(WcfPocket update, int respEmpId);

        /// <summary>
        /// Tool changes arrive as a list together with an EventLogInfo, unlike
        /// OnPocketChangeUpdate, which carries a single pocket.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnToolChangeUpdate(List<WcfToolChangeUpdate> updates, int respEmpId, EventLogInfo eventLogInfo);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int respEmpId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnFileTransferRequest(WcfFileTransferRequest fileInfo);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnSeatAttendantLoginRequest(int respEmpId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnSeatAttendantLogoutRequest(int respEmpId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnSeatSessionStartRequest(EventLogInfo eventInfo, int sessionEmpId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnSeatSessionCompleteRequest(EventLogInfo eventInfo, int sessionEmpId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnToolQuantityMonitorUpdated(WcfToolQuantityMonitor update);

        /// <summary>
        /// Employee, location, location to clear and issue time are all nullable, so one call can
        /// carry only the parts of an issued-tool change that apply.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnIssuedToolChangeUpdate(int toolId, int? employeeId, int? locationId, int? locationIdToClear, DateTime? issuedTime, int respEmpId);

        /// <summary>
        /// Carries only ids: the tool, its new master tool and the responsible employee.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        void OnToolInstanceMasterUpdate(int toolId, int newMasterToolId, int respEmpId);
    }

    /// <summary>
    /// Declares login and logout plus the operations a drop-off device uses to list, drop off, pick
    /// up, confirm, deliver, receive and complete tools in process, and to check and release bag
    /// tags.
    /// </summary>
    [ServiceContract]
    public interface IDropOffDeviceService
    {
        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfDropOffDeviceLogInInfo LogIn(int credentialType, string credential1, string credential2);
        
        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfKioskInfo GetKioskInfo();

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfPersonalTool[] GetPersonalToolDropOffCandidatesList(int employeeId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfTrackingBag[] TrackingBagPickupListGet();

        /// <summary>
        /// Each element pairs an in-process record with its tool and personal tool; the tuple
        /// element names exist only at compile time, so serialized data sees Item1, Item2 and
        /// Item3.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        List<(WcfToolInProcess inprocess, WcfToolDisplay tool, WcfPersonalTool personalTool)> ToolsInProcessWithToolFilterByLocationId(int locationId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfToolDisplay[] GetToolsByTrackingId(int id);

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfPersonalTool[] PersonalToolsGetByTrackingId(int trackingId);

        /// <summary>
        /// Regular tools and personal tools come as two id lists, together with the compartment,
        /// status updates and a bag tag, and the call returns a list of in-process records.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> DropOffTools(List<int> toolIds, List<int> personalToolIds, int compartment, List<WcfToolStatusUpdate> statusUpdates, string bagTag);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void PickUpTools(List<int> processIds, List<WcfToolStatusUpdate> statusUpdates);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void ConfirmTools(List<int> confirmedProcessIds, List<int> notInBagProcessIds, List<WcfToolStatusUpdate> statusUpdates);

        // added isFromDevice for Tool Exchange to determine difference due to destination is
        // EmployeeId if from Admin
        [OperationContract, FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> DeliveringTools(List<int> toolIds, List<int> personalToolIds, int courierId, int destinationEmpId,
            int destinationLocationId, bool isFromDevice);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void ToolsWaitingToBeReceived(int compartment, int destinationEmployeeId, List<int> processIds);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void ReceiveTools(List<int> toolIds, List<int> personalToolIds);

        //6.2J ToolProcess complete, generic for Drop Off/Pick Up/Exchanges/etc.
        [OperationContract, FaultContract(typeof(CustomFault))]
        void CompleteToolProcesses(List<int> toolIds, List<int> personalToolIds, bool isFromDevice);

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfEmployee[] GetEmployeesWithIssuedTools();

        [OperationContract, FaultContract(typeof(CustomFault))]
        WcfTrackingBag TrackingBagGet(string tag);

        [OperationContract, FaultContract(typeof(CustomFault))]
        List<WcfToolInProcess> ToolsInProcessFilterByLocationIdOrDestLocationId(int locationId);

        /// <summary>
        /// Same tuple shape as ToolsInProcessWithToolFilterByLocationId but filtered on destination
        /// location only, whereas ToolsInProcessFilterByLocationIdOrDestLocationId returns just the
        /// in-process records.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        List<(WcfToolInProcess inprocess, WcfToolDisplay tool, WcfPersonalTool personalTool)> ToolsInProcessFilterByDestLocationId(int locationId);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void LogOut();

        /// <summary>
        /// Takes a bag tag string and answers with a bool whether it is available;
        /// ReleaseTrackingTag is the call that frees a tag again.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        bool ValidateAvailableTag(string tag);

        /// <summary>
        /// Frees a bag tag once the bag's contents have been confirmed, so the tag can be assigned
        /// again.
        /// </summary>
        [OperationContract, FaultContract(typeof(CustomFault))]
        void ReleaseTrackingTag(string tag);
    }

    /// <summary>
    /// Dispose is an ordinary member here rather than coming from IDisposable, so a variable of
    /// this interface type cannot go in a using statement and must be disposed by calling Dispose
    /// directly.
    /// </summary>
    public interface IEmailSupport
    {
        void SendEmail(string subject, string body, string[] addresses);

        /// <summary>
        /// Overload for sending with an attachment, with flags for deleting the attachment file and
        /// for placing it inline.
        /// </summary>
        void SendEmail(string subject, string body, string[] emailAddresses, string attachmentFileName, bool deleteAttachment, bool inline);

        void Dispose();
    }

    /// <summary>
    /// Each operation moves data as a Stream: PushFile takes one as its only parameter, and the
    /// rest return one.
    /// </summary>
    [ServiceContract]
    public interface IFileStreamService
    {
        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream PullFile(WcfFileTransferRequest info);

        [OperationContract, FaultContract(typeof(CustomFault))]
        void PushFile(System.IO.Stream data);

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DbStream(WcfDbStreamRequest request);

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream PullSectionReportData(WcfReportRequestData request);
        
        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadAdminUpdate();

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadAdminUpdateLocalUser();

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadDeviceUpdate();

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadToolCribUpdate();

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadKioskUpdate();

        [OperationContract, FaultContract(typeof(CustomFault))]
        System.IO.Stream DownloadPortalUpdate();
    }

    public interface IHotLinkListProvider
    {
        /// <summary>
        /// The isSingleSelection flag lets the same provider return options for single- or
        /// multi-selection use.
        /// </summary>
        List<DisplayClasses.HotLinkOption> GetHotLinkOptions(bool isSingleSelection);
    }

    public interface IHotLinkListProviderPlusNavigation : IHotLinkListProvider
    {
        DisplayClasses.HotLinkOption GetPrimaryNavigationOption();
    }

    /// <summary>
    /// Supplies the transfer request for an image, the same request type that PullFile and
    /// OnFileTransferRequest take.
    /// </summary>
    public interface IImagePusherInfo
    {
        WcfFileTransferRequest GetImageFileTransferInfo();
    }

    public interface ILoggable
    {   //When passing log-related info to remote systems, we want to abstract out the log-related
        //string processing. This interface serves that purpose. Implement LogInfo() in your child
        //class or struct as appropriate. It will be called inside a try-catch block as simple "death by
        //logging" type behavior is not really appropriate on remote systems.
        string LogInfo();
    }

    public interface I_IdObject
    {   //This provides a hook for GenericDiff to properly create the popup that shows what objects have been added, changed, removed.
        int Id { get; }
    }
}

namespace ToolControlSystem.Interfaces
{
    /// <summary>
    /// Reports event logs as a batch list rather than one at a time.
    /// </summary>
    public interface IReportEventLog
    {
        void ReportEventLogs(List<WcfEventLog> eventLogs);
    }
}
