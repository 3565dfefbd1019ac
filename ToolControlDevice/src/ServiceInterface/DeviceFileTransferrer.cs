/*
 * Moves files between the device and the file stream service, in the direction chosen by the
 * request, for a validated WcfFileTransferRequest. PerformFileTransferRequest picks the direction
 * from DownloadFromService. A switch on the request Type then picks either a destination path
 * (download) or a way to package and send the file (upload). Types listed as unsupported throw
 * NotSupportedException, and unlisted types throw NotImplementedException. Downloads go through
 * PullFromService, which writes the pulled stream to disk. Uploads end either in
 * SendToStreamService, which sends the request as call context alongside the stream, or, for
 * dynamic CSV event logs when a local file server path is given, in a plain file copy.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.ServiceModel;
using Common;
using Microsoft.Practices.Composite.Events;
using ToolControlDatabase;
using ToolControlDatabase.Update;
using ToolControlGUI.ServiceInterface;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Action = System.Action;

namespace ToolControlDevice.ServiceInterface
{
    public static class DeviceFileTransferrer
    {
        /// <summary>
        /// Hands the work to the chosen direction's method and returns its result.
        /// localFileServerPath is used only on the send path, and only for DynamicCsvEventLog.
        /// </summary>
        public static Action<IEventAggregator> PerformFileTransferRequest(WcfFileTransferRequest request, IFileStreamService proxy,
                                                                          string localFileServerPath)
        {
            // Validation runs before any directory or file work in this class.
            request.Validate();

            if (request.DownloadFromService)
            {
                return DownloadFromService(request, proxy);
            }

            return SendToService(request, proxy, localFileServerPath);
        }

        private static Action<IEventAggregator> DownloadFromService(WcfFileTransferRequest request, IFileStreamService proxy)
        {
            // The path is relative to the process's current directory. PullFromService takes its
            // folder part, "..", which normally already exists, and FileMode.Create replaces any
            // earlier tempzip file on each download.
            const string tempZipPath = "..\\tempzip";
            string destinationPath;
            switch (request.Type)
            {
                case FileTypes.EventLogZip:
                    destinationPath = tempZipPath;
                    PullFromService(request, proxy, destinationPath);
                    break;

                case FileTypes.EventLogCsv:
                case FileTypes.DynamicCsvEventLogTemp:
                    // EventLogCsv and the temporary dynamic CSV log are saved where
                    // FileTypesLocator places the request's own type, the same way as the group
                    // below.
                    destinationPath = new FileTypesLocator(request).FullPath;
                    PullFromService(request, proxy, destinationPath);
                    break;

                case FileTypes.Tuning:
                case FileTypes.Setup:
                case FileTypes.ShiftDowntimeStats:
                case FileTypes.ShiftToolingStats:
                case FileTypes.ShiftToolingStatsV2:
                case FileTypes.DeviceDowntime:
                case FileTypes.Maintenance:
                case FileTypes.MaintenanceLogo:
                case FileTypes.Printer:
                case FileTypes.GeneralSettings:
                case FileTypes.DeviceSetup:
                case FileTypes.SmtpSettings:
                case FileTypes.IesLog:
                case FileTypes.DataMatrix:
                case FileTypes.DeviceKey:
                    // Settings, stats and logo files land at the locator's path for the request
                    // and replace any existing file of that name.
                    destinationPath = new FileTypesLocator(request).FullPath;
                    PullFromService(request, proxy, destinationPath);
                    break;

                case FileTypes.FoamFile:
                    // A foam file from the service is a new foam for its drawer: it waits where the
                    // drawer's foam change looks for one.
                    destinationPath = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.FoamFileNew, TypeIndex = request.TypeIndex, SerialNumber = request.SerialNumber }).FullPath;
                    PullFromService(request, proxy, destinationPath);
                    break;

                case FileTypes.OperatorStatus:
                case FileTypes.OperatorStatusZip:
                case FileTypes.DynamicCsvEventLog:
                case FileTypes.CrashCounting:
                case FileTypes.VibrationMonitoring:
                case FileTypes.OrientationMonitoring:
                case FileTypes.MotorLoadMonitoring:
                case FileTypes.PneumaticLoadMonitoring:
                case FileTypes.HpvLoadMonitoring:
                case FileTypes.SpindleTimeStudyMatrix:
                case FileTypes.SpindleComparisonData:
                    // Download requests for these types throw before any directory is created or
                    // any call to the service is made.
                    throw new NotSupportedException(string.Format("Type {0} not supported for download from service to device", request.Type));

                default:
                    // Any FileTypes value not listed above lands here, so a new type fails with
                    // NotImplementedException until it gets a case.
                    throw new NotImplementedException(string.Format("Type {0} not implemented", request.Type));
            }
            return null;
        }

        private static Action<IEventAggregator> SendToService(WcfFileTransferRequest request, IFileStreamService proxy, string localFileServerPath)
        {
            switch (request.Type)
            {
                // These files are streamed as they are, from the path the locator gives for the
                // request, and the local file is kept.
                case FileTypes.Tuning:
                case FileTypes.Setup:
                case FileTypes.Printer:
                case FileTypes.SpindleComparisonData:
                    SendUnzippedToStreamService(request, proxy);
                    break;

                case FileTypes.DynamicCsvEventLog:
                    var localPath = new FileTypesLocator(request);

                    // With no local file server path, the log goes to the service. Otherwise it is
                    // copied to the path that a second locator builds under the server root, and
                    // the service is not called.
                    if (string.IsNullOrEmpty(localFileServerPath))
                    {
                        SendUnzippedToStreamService(request, localPath.FullPath, proxy);
                    }
                    else
                    {
                        var serverPath = new FileTypesLocator(request, localFileServerPath);
                        SendFileToLocalFileServer(localPath.FullPath, serverPath.FullPath, serverPath.Directory);
                    }
                    
                    // The local log is deleted after either route completes. If the send or the
                    // copy throws, this line is not reached and the file stays.
                    File.Delete(localPath.FullPath);

                    break;

                case FileTypes.EventLogZip:
                case FileTypes.CrashCounting:
                    // These types are accepted, but nothing is sent; the method just returns.
                    break;

                case FileTypes.OperatorStatus:
                    // The source file is found from the original OperatorStatus request. The
                    // request sent with the data is a copy re-typed as OperatorStatusZip to match
                    // the zipped content, with the other fields carried over unchanged.
                    var localLocator = new FileTypesLocator(request);

                    var zipRequest = new WcfFileTransferRequest
                                     {
                                         Type = FileTypes.OperatorStatusZip,
                                         TypeIndex = request.TypeIndex,
                                         SerialNumber = request.SerialNumber,
                                         StartTime = request.StartTime,
                                         EndTime = request.EndTime,
                                         FileName = request.FileName
                                     };


                    SendZippedToStreamService(zipRequest, localLocator.FullPath, proxy);
                    break;

                case FileTypes.SpindleTimeStudyMatrix:
                    var matrixLocator = new FileTypesLocator(request);
                    SendUnzippedToStreamService(request, matrixLocator.FullPath, proxy);
                    // The file is deleted only after the push returns without throwing.
                    File.Delete(matrixLocator.FullPath);
                    break;

                case FileTypes.ShiftDowntimeStats:
                case FileTypes.VibrationMonitoring:
                case FileTypes.EventLogCsv:
                case FileTypes.ShiftToolingStats:
                case FileTypes.ShiftToolingStatsV2:
                case FileTypes.DeviceDowntime:
                case FileTypes.Maintenance:
                case FileTypes.MaintenanceLogo:
                case FileTypes.GeneralSettings:
                case FileTypes.DeviceSetup:
                case FileTypes.SmtpSettings:
                case FileTypes.IesLog:
                case FileTypes.OrientationMonitoring:
                case FileTypes.DynamicCsvEventLogTemp:
                case FileTypes.OperatorStatusZip:
                case FileTypes.MotorLoadMonitoring:
                case FileTypes.PneumaticLoadMonitoring:
                case FileTypes.DataMatrix:
                case FileTypes.HpvLoadMonitoring:
                    // Types in this list throw NotSupportedException before any file is read.
                    // OperatorStatusZip reaches the service only through the OperatorStatus case
                    // above.
                    throw new NotSupportedException(string.Format("Type {0} not supported for sending to service from device", request.Type));

                default:
                    throw new NotImplementedException(string.Format("Type {0} not implemented", request.Type));
            }
            return null;
        }

        private static void PullFromService(WcfFileTransferRequest request, IFileStreamService proxy, string destinationPath)
        {
            // Makes sure the destination folder exists before the file is created, since
            // FileStream does not create folders.
            string directory = Path.GetDirectoryName(destinationPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The destination file is opened only when the service returns a stream, so a failed
            // pull leaves any existing file there untouched.
            Stream stream = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => proxy.PullFile(request));
            
            if (stream != null)
            {
                using (var fileStream = new FileStream(destinationPath, FileMode.Create))
                {
                    stream.CopyTo(fileStream);
                }
            }
            else
            {
                // A null stream is logged and the method returns normally; no file is written.
                Log.Write(Log.Type.Error, "Failed to download stream from service");
            }

        }

        /// <summary>
        /// Copies the file with plain file I/O, creating or overwriting the destination. The source
        /// opens with FileShare.Read, so the open fails if another handle has the source open for
        /// writing.
        /// </summary>
        private static void SendFileToLocalFileServer(string sourceFullPath, string destFullPath, string destDirectory)
        {
            if (!Directory.Exists(destDirectory))
            {
                Directory.CreateDirectory(destDirectory);
            }

            using (var destinationFile = new FileStream(destFullPath, FileMode.Create))
            {
                using (var sourceFile = File.Open(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    sourceFile.CopyTo(destinationFile);
                }
            }
        }

        private static void SendUnzippedToStreamService(WcfFileTransferRequest request, IFileStreamService proxy)
        {
            var locator = new FileTypesLocator(request);
            SendUnzippedToStreamService(request, locator.FullPath, proxy);
        }

        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another handle still has it open for
        /// writing. The stream is opened only when SendToStreamService asks for it.
        /// </summary>
        private static void SendUnzippedToStreamService(WcfFileTransferRequest request, string sourceFullPath, IFileStreamService proxy)
        {
            SendToStreamService(request, proxy, () => File.Open(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        private static void SendZippedToStreamService(WcfFileTransferRequest request, IFileStreamService proxy)
        {
            var locator = new FileTypesLocator(request);
            SendZippedToStreamService(request, locator.FullPath, proxy);
        }

        /// <summary>
        /// Wraps the single source file into a zip stream built by StreamSaving.ZipFilesIntoStream,
        /// which is built only when SendToStreamService asks for the stream.
        /// </summary>
        private static void SendZippedToStreamService(WcfFileTransferRequest request, string sourceFullPath, IFileStreamService proxy)
        {
            SendToStreamService(request, proxy, () => StreamSaving.ZipFilesIntoStream(new[]{sourceFullPath}));
        }

        /// <summary>
        /// PushFile takes only the stream, so the request travels as context on the outgoing call.
        /// The OperationContextScope over the proxy's channel must be open both when
        /// GenericContext.Current is set and when PushFile runs. The proxy must also be an
        /// IContextChannel, or the cast throws.
        /// </summary>
        private static void SendToStreamService(WcfFileTransferRequest request, IFileStreamService proxy, Func<Stream> getStream)
        {
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                                     {
                                                         using (new OperationContextScope((IContextChannel) proxy))
                                                         {
                                                             GenericContext<WcfFileTransferRequest>.Current = new GenericContext<WcfFileTransferRequest>(request);
                                                             
                                                             // The stream is opened only after the context is
                                                             // set. It is disposed once PushFile returns or
                                                             // throws, which releases the file handle or zip
                                                             // stream.
                                                             using (Stream stream = getStream())
                                                             {
                                                                 proxy.PushFile(stream);
                                                             }
                                                         }
                                                     });
        }
    }
}
