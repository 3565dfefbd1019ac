/*
 * Client-side helpers for attachment service calls. Get, Add and Delete each run their service
 * operation through ServiceOperationWrapper inside ExceptionWrapper. As a result, every failure
 * leaves as a ToolControlException tagged with that operation's location. Download pulls a file
 * stream from the stream interface, writes it to disk, then shows AttachmentGetSuccessVM; a null
 * stream is reported as bad data.
 */
namespace ToolControlGUI.Shared.FileManagement.Attachments
{
    using System;
    using System.Collections.Generic;
    using ToolControlGUI.ServiceInterface;
    using ToolControlSystem;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Wcf;

    public static class WcfAttachmentFileInfoHelper
    {
        public static List<WcfAttachmentFileInfo> Get(IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            // Assigned inside the wrapper lambda because the wrapped Action cannot return a value.
            List<WcfAttachmentFileInfo> result = null;
            ExceptionWrapper(ConditionLocations.DisplayManagement_FileManagement_Attachments_GetAttachmentInfo_Get, () =>
            {
                result = ServiceOperationWrapper.TryServiceOp_Exception(
                    info,
                    ConditionLocations.DisplayManagement_FileManagement_Attachments_GetAttachmentInfo_Get,
                    () => info.ServiceInterface.GetAttachmentInfo(objectType, objectId),
                    false);
            });
            return result;
        }

        public static void Add(this WcfAttachmentFileInfo attachmentInfo, IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            ExceptionWrapper(ConditionLocations.DisplayManagement_FileManagement_Attachments_AddAttachmentLink_Add, () =>
            {
                ServiceOperationWrapper.TryServiceOp_Exception(
                    info,
                    ConditionLocations.DisplayManagement_FileManagement_Attachments_AddAttachmentLink_Add,
                    () => info.ServiceInterface.AddAttachmentLink(objectType, objectId, attachmentInfo));
            });
        }

        public static void Delete(this WcfAttachmentFileInfo attachmentInfo, IDisplayManagerInfo info, WcfAttachmentInfoTransferRequest.ObjectTypes objectType, int objectId)
        {
            ExceptionWrapper(ConditionLocations.DisplayManagement_FileManagement_Attachments_DeleteAttachment_Delete, () =>
            {
                ServiceOperationWrapper.TryServiceOp_Exception(
                    info,
                    ConditionLocations.DisplayManagement_FileManagement_Attachments_DeleteAttachment_Delete,
                    () => info.ServiceInterface.DeleteAttachment(objectType, objectId, attachmentInfo));
            });
        }

        /// <summary>
        /// ToolControlExceptions pass through unchanged, keeping their own condition. Anything else
        /// is wrapped as UnhandledException at the given location, with the original as the inner
        /// exception.
        /// </summary>
        private static void ExceptionWrapper(ConditionLocations location, Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (ToolControlException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, location), e);
            }
        }
    }

    public static class WcfAttachmentPullRequestExtensions
    {
        public static void Download(this WcfAttachmentPullRequest request, IDisplayManagerInfo info, string destFilePath)
        {      
            var stream = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => info.StreamInterface.PullFile(request));
            if (stream != null)
            {
                // FileMode.Create replaces any existing file at the path. The using block closes
                // the file before the success overlay is built on it.
                using (var fileStream = new System.IO.FileStream(destFilePath, System.IO.FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                }

                new AttachmentGetSuccessVM(info, new System.IO.FileInfo(destFilePath)).Launch();
                return;
            }

            // Reached only when the pull returned no stream.
            throw new ToolControlException(new ConditionInfo(ConditionCodes.BadData, ConditionLocations.DisplayManagement_FileManagement_Attachments_PullAttachment_PullFile));
        }
    }
}
