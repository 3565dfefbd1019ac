/*
 * Writes a signature string to disk in encrypted form. It builds an EmployeeSignature transfer
 * request keyed by session id and serial number, lets FileTypesLocator resolve and create the
 * target folder, then returns the request that describes where the file went.
 */
using System;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FileManagement
{
    public class EmployeeSignatureMaker
    {
        public static WcfFileTransferRequest Save(string sigString, string serialNumber, int sessionId)
        {
            var request = new WcfFileTransferRequest
            {
                Type = FileTypes.EmployeeSignature,
                TypeIndex = sessionId,
                SerialNumber = serialNumber
            };
            var fileLocator = new FileTypesLocator(request);
            fileLocator.CreateDirectoryIfDoesNotExist();
            KeyManager.SaveEncryptedFile(sigString, fileLocator.FullPath);
            return request;
        }
    }
}
