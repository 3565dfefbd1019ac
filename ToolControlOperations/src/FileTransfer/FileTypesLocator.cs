/*
 * Maps each file type in a transfer request to a folder and a file name on disk. One of the Config
 * methods must run first. It sets static state (the service flag, the file server path, the
 * service subfolder, the app folder name and the program data root override), and the computed
 * ProgramDataDir, ProgramData_Service_Dir and TemporaryFileDir read that state on every access.
 * The constructor picks a file server root, builds the folder and name in one large switch, checks
 * that request-supplied parts stay inside their base folder, and can copy a default file into
 * place when the target is missing. Instances can then create the resolved folder or delete files
 * in it.
 */
using System;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlOperations.FileTransfer
{
    public class FileTypesLocator
    {
        /// <summary>
        /// Folder names that are joined under the file server or the program data root.
        /// SERVICE_DEFAULT_FILE_SERVER_DIRECTORY also names the service's own subfolder under
        /// ProgramDataDir.
        /// </summary>
        public class FileDirectoryConstants
        {
            public const string IMAGES_DIRECTORY = "Images";
            public const string EMPLOYEE_IMAGES = "Employee";
            public const string INVENTORY_IMAGES = "Inventory";
            public const string VERIFICATION_IMAGES = "Verifications";
            public const string ARCHIVE_IMAGES = "ArchiveImages";
            public const string DEVICE_FIRMWARE_DIRECTORY = "Firmware";
            public const string DEVICE_DATA_DIRECTORY = "DeviceData";
            public const string DATABASE = "Database";
            public const string TRAINING_IMAGES = "TrainingImages";
            public const string TRAINING_DIAGNOSTICS = "TrainingDiagnostics";
            public const string FOAM_FILES = "DrawerArchive";
            public const string NEW_FOAM_FILES = "NewFoamFiles";
            public const string SERVICE_JOIN_FILES = "ServiceJoin";
            public const string LICENSE_FILES = "LicenseFiles";
            public const string AUDIO_DIRECTORY = "Audio";
            public const string UPDATES_DIRECTORY = "Updates";
            public const string LOG_DIRECTORY = "Log";
            public const string ATTACHMENTS_DIRECTORY = "Attachments";
            public const string SERVICE_UPGRADE_FILES = "Update";
            public const string BIOMETRICS_DIRECTORY = "Biometrics";
            public const string FACE_TEMPLATES_DIRECTORY = "Faces";
            public const string WIRELESS_PROFILES_DIRECTORY = "WirelessProfiles";
            public const string POCKET_SIGNATURES_DIRECTORY = "PocketSignatures";
            public const string DRAWER_DATA_DIRECTORY = "DrawerData";
            public const string SERVICE_DEFAULT_FILE_SERVER_DIRECTORY = "DefaultFileServer";
            public const string EMPLOYEE_SIGNATURES = "EmployeeSignatures";
        }

        /// <summary>
        /// Shape of the XML override file read by CheckForProgramDataFolderOverride; its
        /// OverridePath replaces the default program data root.
        /// </summary>
        [Serializable]
        public class ProgramFolderOverrideFileSettings
        {
            public string OverridePath { get; set; }
        }

        /// <summary>
        /// When non-null, this replaces the CommonApplicationData\Tool Control System root in
        /// ProgramDataDir. Every Config method resets it through CheckForProgramDataFolderOverride.
        /// </summary>
        public static string ProgramDataFolderOverride { get; private set; }

        /// <summary>
        /// Static state shared by every locator in the process, where the last Config call wins.
        /// mIsService switches several cases to folders relative to the working directory.
        /// mFileServer is the preferred file server root and is set only for the service.
        /// mServicePath is the subfolder under ProgramDataDir for service data.
        /// mServiceNameOverride replaces the app-name folder.
        /// </summary>
        private static bool mIsService;
        private static string mFileServer;
        private static string mServicePath;
        private static string mServiceNameOverride;

        /// <summary>
        /// Configure for service or Service Config (TCS-S)
        /// </summary>
        public static void ConfigForServiceOrServiceConfig(ServicePreferences preferences, bool migrateLegacyDirectories = false, string serviceNameOverride = null)
        {
            mIsService = true;
            // A null FileServerPath makes GetTargetFileServerPath fall back to
            // ProgramData_Service_Dir.
            mFileServer = preferences.FileServerPath;
            mServicePath = FileDirectoryConstants.SERVICE_DEFAULT_FILE_SERVER_DIRECTORY;

            mServiceNameOverride = serviceNameOverride;

            // The override file, if present, replaces any earlier value.
            CheckForProgramDataFolderOverride();

            // Runs last, so the migration works in the ProgramDataDir that the name override and
            // the override file give.
            if (migrateLegacyDirectories) MigrateServiceLegacyDirectories(preferences);
        }

        /// <summary>
        /// Configure for the admin client.
        /// </summary>
        /// <param name="hostName">Name of host</param>
        /// <param name="port">Service port</param>
        public static void ConfigForAdminClient(string hostName, int port)
        {
            mIsService = false;
            mFileServer = null;
            // Keeps each server's data apart: host srv01 and port 8000 give the subfolder
            // srv01\8000 under ProgramDataDir.
            mServicePath = Path.Combine(hostName, port.ToString());

            CheckForProgramDataFolderOverride();
        }

        public static void ConfigForUtilityApps(string desiredFolderAppName)
        {
            mIsService = false;
            mFileServer = null;
            // Only the app folder name is set here; mServicePath keeps its current value.
            mServiceNameOverride = desiredFolderAppName;

            CheckForProgramDataFolderOverride();
        }

        /// <summary>
        /// Configure for the device.
        /// </summary>
        public static void ConfigForDevice()
        {
            mIsService = false;
            mFileServer = null;

            // Fixed drive path. When it exists it becomes the suggested root, which the override
            // file can still replace.
            string specialDeviceDir = "E:\\V9\\Tool Control System";
            bool specialDeviceDirExists = false;

            // Any exception from the existence check is swallowed and leaves the flag false, so
            // the default root is used.
            try
            {
                if (System.IO.Directory.Exists(specialDeviceDir))
                {
                    specialDeviceDirExists = true;
                }
            }
            catch (Exception)
            {
                /*no op*/
            }

            CheckForProgramDataFolderOverride(specialDeviceDirExists ? specialDeviceDir : null);
        }

        private static void CheckForProgramDataFolderOverride(string suggestedOverrideIfNoFilePresent = null)
        {
            // Resets the value first, so a root from an earlier Config call never carries over.
            // With no file present, the suggestion (often null) stands.
            ProgramDataFolderOverride = suggestedOverrideIfNoFilePresent;

            // Relative name, so the file is looked up in the process's current working directory.
            var programFolderOverrideFilePath = "ProgramFolderPathOverride.xml";
            if (File.Exists(programFolderOverrideFilePath))
            {
                try
                {
                    var fileSettings = Common.XmlReaderSafe.ReadFromXmlFile<ProgramFolderOverrideFileSettings>(programFolderOverrideFilePath);
                    // The file wins over the suggestion even when its OverridePath is null, which
                    // brings back the default root.
                    ProgramDataFolderOverride = fileSettings.OverridePath;
                }
                catch (Exception e)
                {
                    // A read or parse failure is rethrown as a ToolControlException that carries
                    // only the original message. The Config call that hits it ends there, and for
                    // the service that means migration does not run.
                    var tce = new ToolControlException(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.FileTypesLocator_ProgramFolderPathOverrideFileException, e.Message), null);
                    throw tce;
                }
            }
        }

        /// <summary>
        /// Ensures the expected service directory exists, moving the legacy port-named directory into place when present.
        /// </summary>
        private static void MigrateServiceLegacyDirectories(ServicePreferences preferences)
        {
            // Acts only when the expected folder is missing; an existing one is left alone even if
            // a legacy folder also exists. Example: with port 8080 it looks for
            // ProgramDataDir\8080 and moves it to ProgramDataDir\DefaultFileServer, or else
            // creates that folder empty.
            if (!System.IO.Directory.Exists(ProgramData_Service_Dir))
            {
                Common.Log.Write($"Expected directory missing: {ProgramData_Service_Dir}");
                var legacyDirectoryStr = GetProgramDataServiceDir(preferences.ServicePort.ToString());
                if (System.IO.Directory.Exists(legacyDirectoryStr))
                {
                    Common.Log.Write($"Moving {legacyDirectoryStr} to {ProgramData_Service_Dir}");
                    System.IO.Directory.Move(legacyDirectoryStr, ProgramData_Service_Dir);
                }
                else
                {
                    Common.Log.Write($"Legacy directory missing: {legacyDirectoryStr}");
                    Common.Log.Write($"Creating empty expected directory: {ProgramData_Service_Dir}");
                    System.IO.Directory.CreateDirectory(ProgramData_Service_Dir);
                }
            }
        }

        public string FileName { get; }

        public string Directory { get; }

        /// <summary>
        /// Example: Directory Updates and FileName Installer_Device.msi give the relative path
        /// Updates\Installer_Device.msi, which is resolved against the working directory when used.
        /// </summary>
        public string FullPath => Path.Combine(Directory, FileName);

        /// <summary>
        /// Folder for the program's data
        /// </summary>
        private static string ProgramDataDir =>
            Path.Combine(
                ProgramDataFolderOverride ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tool Control System"),
                mServiceNameOverride ?? Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName));

        /// <summary>
        /// Share folder for service/server data storage
        /// </summary>
        private static string ProgramData_Service_Dir => GetProgramDataServiceDir(mServicePath);

        /// <summary>
        /// Takes the subfolder as an argument so that migration can build the legacy port-named
        /// path on the same root. A null subfolder yields ProgramDataDir itself. Both this and
        /// ProgramDataDir are recomputed on each call, so they follow later Config calls.
        /// </summary>
        private static string GetProgramDataServiceDir(string servicePath)
        {
            return Path.Combine(ProgramDataDir, servicePath ?? String.Empty);
        }

        /// <summary>
        /// Staging folder for uploaded logs, archives and log packages. It sits under the service
        /// data folder, not under the file server.
        /// </summary>
        public static string TemporaryFileDir => Path.Combine(ProgramData_Service_Dir, "transfertemp");

        /// <summary>
        /// Folder (Path) to the file share location
        /// </summary>
        public static string GetTargetFileServerPath(string fileServerOverride)
        {
            // Precedence is an explicit override, then the service's configured file server, then
            // the local service data folder. For non-service configs without an override, only the
            // last choice applies.
            return fileServerOverride ?? mFileServer ?? ProgramData_Service_Dir;
        }

        /// <summary>
        /// fileServerOverride only affects cases built on fileServer. Cases that use
        /// ProgramDataDir, ProgramData_Service_Dir, TemporaryFileDir or a relative folder ignore
        /// it.
        /// </summary>
        public FileTypesLocator(WcfFileTransferRequest fileInfo, string fileServerOverride = null, bool restoreFromDefaultIfDoesNotExist = false)
        {
            var fileServer = GetTargetFileServerPath(fileServerOverride);

            string directory;
            string fileName;
            // Set only for types that have a default file, and used only when
            // restoreFromDefaultIfDoesNotExist is true.
            string defaultFile = null;

            switch (fileInfo.Type)
            {
                case FileTypes.EmployeeImage:
                    // Example: TypeIndex 12 and TimeStampTicks 500 give Employee12-500.jpg.
                    // GetEmployeeImageFileName builds the same form, so the two must stay in step.
                    fileName = string.Format("{0}{1}-{2}.jpg", FileDirectoryConstants.EMPLOYEE_IMAGES, fileInfo.TypeIndex, fileInfo.TimeStampTicks);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.IMAGES_DIRECTORY, FileDirectoryConstants.EMPLOYEE_IMAGES);
                    break;
                case FileTypes.InventoryImage:
                    fileName = string.Format("{0}{1}-{2}.jpg", FileDirectoryConstants.INVENTORY_IMAGES, fileInfo.TypeIndex, fileInfo.TimeStampTicks);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.IMAGES_DIRECTORY, FileDirectoryConstants.INVENTORY_IMAGES);
                    break;
                case FileTypes.VerificationImage:
                    fileName = string.Format("{0}{1}-{2}.jpg", FileDirectoryConstants.VERIFICATION_IMAGES, fileInfo.TypeIndex, fileInfo.TimeStampTicks);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.IMAGES_DIRECTORY, FileDirectoryConstants.VERIFICATION_IMAGES);
                    break;

                case FileTypes.ArchiveImage:
                case FileTypes.PortalImage:
                case FileTypes.VerificationImageCapture:
                    // The request's name also decides the subfolder, and the EnsureWithinBase
                    // check keeps that folder under ArchiveImages. A null name leaves the base
                    // folder and skips the file name check after the switch.
                    fileName = fileInfo.FileName;
                    var baseStr = Path.Combine(fileServer, FileDirectoryConstants.ARCHIVE_IMAGES);
                    directory = fileName != null ? ArchiveImageFileOps.GetDirectoryPathFromFileName(fileInfo.FileName, baseStr) : baseStr;
                    EnsureWithinBase(baseStr, directory);
                    break;

                case FileTypes.UploadedDeviceDb:
                    fileName = $"{fileInfo.SerialNumber}.zip";
                    // Example: serial SN1 gives <server>\DeviceData\SN1\Database\SN1.zip. A serial
                    // whose .. climbs out of DeviceData throws ArgumentException, and a null
                    // serial makes Path.Combine throw.
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.DATABASE);
                    break;

                case FileTypes.FoamFile:
                    // Same file name as FoamFileNew; only the folder, DrawerArchive or
                    // NewFoamFiles, tells the two apart.
                    fileName = $"Drawer{fileInfo.TypeIndex}.txt";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.FOAM_FILES);
                    break;
                case FileTypes.FoamFileAligned:
                    fileName = $"Drawer{fileInfo.TypeIndex}_Aligned.txt";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.FOAM_FILES);
                    break;
                case FileTypes.FoamFileNew:
                    fileName = $"Drawer{fileInfo.TypeIndex}.txt";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.NEW_FOAM_FILES);
                    break;
                case FileTypes.TrainedDrawerImage:
                    fileName = string.Format("Drawer{0}TrainingImage.jpg", fileInfo.TypeIndex);
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.TRAINING_IMAGES);
                    break;
                case FileTypes.WindowsEventsLog:
                    fileName = WindowsEventLogExport.GetBackedUpWindowsEventLogFileName(fileInfo);
                    // Kept in the local Log folder, so neither the file server nor its override
                    // plays any part.
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);                    
                    break;

                case FileTypes.FirmwareConfig:
                    fileName = "firmware.xml";
                    // Relative folder name, resolved against the working directory when used; the
                    // same holds for the other firmware cases.
                    directory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.DeviceConfigOverride:
                    fileName = "deviceConfigOverride.xml";
                    directory = Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    break;
                case FileTypes.DeviceRecoveryInfo:
                    fileName = "deviceRecoveryInfo.xml";
                    directory = Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                    break;
                case FileTypes.CameraFirmware:
                    fileName = "Camera.s28";
                    directory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.LockBoardFirmware:
                    fileName = "LockBoard.srec";
                    directory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.BatteryFirmware:
                    fileName = "BatteryControl.hex";
                    directory = FileDirectoryConstants.DEVICE_FIRMWARE_DIRECTORY;
                    break;
                case FileTypes.DrawerTrainingDiagnostics:
                    fileName = fileInfo.FileName;
                    // Example: TypeIndex 2 gives ProgramDataDir\TrainingDiagnostics\Drawer 2, with
                    // the file name taken from the request.
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.TRAINING_DIAGNOSTICS, $"Drawer {fileInfo.TypeIndex}");
                    break;
                case FileTypes.PortalEmulatorImage:
                    fileName = "CamEmulator.jpg";
                    directory = ProgramData_Service_Dir;
                    break;

                case FileTypes.LicenseFile:
                    fileName = "license.xml";
                    // The service keeps the license in a LicenseFiles folder relative to its
                    // working directory; every other config uses the per-app program data folder.
                    directory = mIsService ? FileDirectoryConstants.LICENSE_FILES : Path.Combine(ProgramDataDir, FileDirectoryConstants.LICENSE_FILES);
                    break;

                case FileTypes.Log:
                    // Request-supplied name; the check after the switch rejects a name that leaves
                    // the Log folder.
                    fileName = fileInfo.FileName;
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;

                case FileTypes.DeviceConfigLog:
                    fileName = "DeviceConfig.log";
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;

                case FileTypes.EulaAcceptance:
                    fileName = "eulaAcceptance.json";
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;

                case FileTypes.ServiceLog:
                case FileTypes.UploadedDeviceLog:
                case FileTypes.UploadedDeviceConfigLog:
                    fileName = fileInfo.FileName;
                    // Files are grouped per device serial under the temporary transfer folder, and
                    // the serial may not climb out of it.
                    directory = CombineWithinBase(TemporaryFileDir, fileInfo.SerialNumber);
                    break;

                case FileTypes.UploadedWindowsEventLog:
                    fileName = WindowsEventLogExport.GetBackedUpWindowsEventLogFileName(fileInfo);
                    directory = CombineWithinBase(TemporaryFileDir, fileInfo.SerialNumber);
                    break;

                case FileTypes.SoundFileCustom:
                    // Enum.GetName returns null for a TypeIndex with no SoundFiles member, which
                    // leaves the name as just .wav. Here the request's FileName is a subfolder
                    // under Audio, not the file name.
                    fileName = Enum.GetName(typeof(SoundFiles), fileInfo.TypeIndex) + ".wav";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.AUDIO_DIRECTORY), fileInfo.FileName);
                    break;
                case FileTypes.SoundFileStatusWarning:
                    // No extension is added for the status and verification sounds.
                    fileName = $"StatusType{fileInfo.TypeIndex}";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.AUDIO_DIRECTORY), fileInfo.FileName);
                    break;
                case FileTypes.SoundFileVerification:
                    fileName = $"Verification{fileInfo.TypeIndex}";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.AUDIO_DIRECTORY), fileInfo.FileName);
                    break;

                case FileTypes.UpdateAdminClient:
                    fileName = "Installer_AdminClient.msi";
                    // The service uses Updates relative to its working directory. Clients use
                    // Updates under their service data folder, for example
                    // ProgramDataDir\srv01\8000\Updates for the admin client. The same rule
                    // applies to every installer case below.
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateAdminClientLocalUser:
                    fileName = "Installer_AdminClientLocalUser.msi";
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateDevice:
                    fileName = "Installer_Device.msi";
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateKiosk:
                    fileName = "Installer_Kiosk.msi";
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdatePortal:
                    fileName = "Installer_Portal.msi";
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;
                case FileTypes.UpdateToolCrib:
                    fileName = "Installer_ToolCrib.msi";
                    directory = mIsService ? FileDirectoryConstants.UPDATES_DIRECTORY : Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.UPDATES_DIRECTORY);
                    break;

                case FileTypes.Archive:
                    fileName = fileInfo.FileName;
                    directory = TemporaryFileDir;
                    break;
                case FileTypes.EmployeeBiometrics:
                    // Example: TypeIndex 7 gives 7.bin; FaceTemplate uses the same scheme with
                    // .tmp.
                    fileName = String.Format("{0}.bin", fileInfo.TypeIndex);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.BIOMETRICS_DIRECTORY);
                    break;
                case FileTypes.FaceTemplate:
                    fileName = String.Format("{0}.tmp", fileInfo.TypeIndex);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.FACE_TEMPLATES_DIRECTORY);
                    break;

                case FileTypes.LogPackage:
                    fileName = fileInfo.FileName;
                    directory = TemporaryFileDir;
                    break;

                case FileTypes.ServicePreferences:
                    fileName = "servicePreferences.xml";
                    // With an empty folder the file sits in the working directory and FullPath is
                    // just the file name. The default file name is likewise looked for there.
                    directory = String.Empty;
                    defaultFile = "servicePreferences_Default.xml";
                    break;
                case FileTypes.AdminClientPreferences:
                    fileName = "adminClientPreferences.xml";
                    directory = ProgramDataDir;
                    defaultFile = "adminClientPreferences_Default.xml";
                    break;
                case FileTypes.WebCamUserPreferences:
                    fileName = "webCamUserPreferences.json";
                    directory = ProgramDataDir;
                    break;
                case FileTypes.ServiceID:
                    fileName = "srvc.txt";
                    directory = ProgramData_Service_Dir;
                    break;

                case FileTypes.DatabaseFile:
                    // Example: FileName Main gives Main.db in the service data folder. The default
                    // Main_Default.db has no folder part, so RestoreDefaultIfDoesNotExist looks
                    // for it in the working directory.
                    fileName = fileInfo.FileName + @".db";
                    directory = ProgramData_Service_Dir;
                    defaultFile = fileInfo.FileName + @"_Default.db";
                    break;

                case FileTypes.WirelessProfile:
                    fileName = fileInfo.FileName + @".xml";
                    directory = Path.Combine(ProgramData_Service_Dir, FileDirectoryConstants.WIRELESS_PROFILES_DIRECTORY);
                    break;

                case FileTypes.PocketSignature:
                    fileName = String.Format("{0}.json", fileInfo.TypeIndex);
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.POCKET_SIGNATURES_DIRECTORY);
                    break;
                case FileTypes.DrawerData:
                    fileName = String.Format("{0}.json", fileInfo.TypeIndex);
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber, FileDirectoryConstants.DRAWER_DATA_DIRECTORY);
                    break;
                case FileTypes.TransactionLog:
                    // Formats the enum value, which gives TransactionLog.json; the next case works
                    // the same way.
                    fileName = String.Format("{0}.json", FileTypes.TransactionLog);
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber);
                    break;
                case FileTypes.OutOfOrderTransactionLog:
                    fileName = String.Format("{0}.json", FileTypes.OutOfOrderTransactionLog);
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber);
                    break;

                // TCS-S.xml
                case FileTypes.ServiceKeyV9_0_5_X:
                    // The folder is empty, so this key file and tcs-s2.xml live in the working
                    // directory.
                    fileName = "tcs-s.xml";
                    directory = String.Empty;
                    break;

                // TCS-S2.xml
                case FileTypes.ServiceKey:
                    fileName = "tcs-s2.xml";
                    directory = String.Empty;
                    break;

                // TCS-D2.xml
                case FileTypes.DeviceKey:
                    fileName = "tcs-d2.xml";
                    // Outside the service, only the device key moves to ProgramDataDir.
                    directory = mIsService ? String.Empty : ProgramDataDir;
                    break;

                case FileTypes.EmployeeSignature:
                    // TypeIndex holds a session id, which EventLogInfo turns into the session's
                    // date. In the service, signatures are split into folders by year, two-digit
                    // month and serial, so month 3 becomes folder 03. Other configs use the flat
                    // EmployeeSignatures folder.
                    fileName = $"{fileInfo.TypeIndex}.enc";
                    var sessionDateTime = EventLogInfo.GetDateTimeFromSessionId(fileInfo.TypeIndex);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.EMPLOYEE_SIGNATURES);
                    if (mIsService)
                        directory = CombineWithinBase(directory, sessionDateTime.Year.ToString(), sessionDateTime.Month.ToString("d2"), fileInfo.SerialNumber);
                    break;
                case FileTypes.ShelfDataFile:
                    fileName = $"{FileTypes.ShelfDataFile}.json";
                    directory = CombineWithinBase(Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY), fileInfo.SerialNumber);
                    break;
                case FileTypes.InstallerLog:
                    fileName = @"InstallerLog.log";
                    directory = Path.Combine(ProgramDataDir, FileDirectoryConstants.LOG_DIRECTORY);
                    break;
                case FileTypes.ServiceJoinFiles:
                    fileName = fileInfo.FileName;
                    directory = Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY, FileDirectoryConstants.SERVICE_JOIN_FILES);
                    break;

                case FileTypes.Attachment:
                    // Attachment requests are expected to be the WcfAttachmentInfoTransferRequest
                    // subtype, since Validate, RecycleBin and ObjectType come from it.
                    var request = fileInfo as WcfAttachmentInfoTransferRequest;
                    request.Validate();

                    fileName = fileInfo.FileName;
                    var directorySuffix = Path.Combine(FileDirectoryConstants.ATTACHMENTS_DIRECTORY);
                    if (request.RecycleBin)
                    {
                        directorySuffix = Path.Combine(directorySuffix, "Recycle Bin");
                    }
                    // Example: an object type value and TypeIndex 4, taken from the recycle bin,
                    // give <server>\Attachments\Recycle Bin\<object type>\4.
                    directory = Path.Combine(fileServer, directorySuffix, request.ObjectType.ToString(), fileInfo.TypeIndex.ToString());
                    break;
                case FileTypes.BadgeScannerConfig:
                {
                    var fileNameFormat = "badgeConfig-{0}.hwg+";
                    // A null StartTime gives ticks 0 and the name badgeConfig-0.hwg+.
                    var startTimeTick = fileInfo.StartTime?.Ticks ?? 0;
                    fileName = string.Format(fileNameFormat, startTimeTick);
                    directory = Path.Combine(fileServer, FileDirectoryConstants.DEVICE_DATA_DIRECTORY);
                        break;
                }
                default:
                    // Every file type needs its own case; an unlisted one fails here rather than
                    // yielding a null path.
                    throw new NotSupportedException($"Unsupported file type: {fileInfo.Type}");
            }
            // Catches names such as ..\x.txt and absolute names, since Path.Combine returns an
            // absolute second part unchanged. Null or empty names skip the check.
            if (!string.IsNullOrEmpty(fileName))
            {
                EnsureWithinBase(directory, Path.Combine(directory, fileName));
            }
            // Assigned before restoring, because RestoreDefaultIfDoesNotExist reads FullPath,
            // which is built from these two values.
            FileName = fileName;
            Directory = directory;
            if (restoreFromDefaultIfDoesNotExist)
            {
                RestoreDefaultIfDoesNotExist(defaultFile);
            }
        }

        /// <summary>
        /// Joins the parts, then rejects the result if it lands outside baseDir; Path.Combine
        /// throws on a null part.
        /// </summary>
        private static string CombineWithinBase(string baseDir, params string[] parts)
        {
            var path = Path.Combine(baseDir, Path.Combine(parts));
            EnsureWithinBase(baseDir, path);
            return path;
        }

        /// <summary>
        /// Resolves both paths with GetFullPath, which collapses .. segments and uses the working
        /// directory for relative ones, then compares them case-insensitively. The trailing
        /// separator added to both stops a sibling prefix from passing: C:\Data\AB\ does not start
        /// with C:\Data\A\. An empty argument counts as the working directory. Example: base
        /// C:\Data\DeviceData with serial ..\Other resolves to C:\Data\Other\, which does not
        /// match, so the call throws.
        /// </summary>
        private static void EnsureWithinBase(string baseDir, string path)
        {
            var fullBase = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Improperly formed path");
            }
        }

        /// <summary>
        /// Same format as the EmployeeImage case, for callers that need the name without building a
        /// locator.
        /// </summary>
        public static string GetEmployeeImageFileName(int typeIndex, long timeStampTicks)
        {
            return $"{FileDirectoryConstants.EMPLOYEE_IMAGES}{typeIndex}-{timeStampTicks}.jpg";
        }

        /// <summary>
        /// Builds a request with only Type set and passes no file-server override. It fits the
        /// types whose path ignores the other request fields, such as ServicePreferences or
        /// DeviceKey.
        /// </summary>
        public FileTypesLocator(FileTypes type, bool restoreFromDefaultIfDoesNotExist = false)
            : this(new WcfFileTransferRequest { Type = type }, null, restoreFromDefaultIfDoesNotExist)
        {
        }

        /// <summary>
        /// Copies the default only when the target is missing and a named default exists on disk;
        /// File.Copy does not overwrite. Every failure, including a missing target folder, is
        /// logged and swallowed, which leaves the caller to handle the absent file.
        /// </summary>
        private void RestoreDefaultIfDoesNotExist(string defaultFilePath)
        {
            try
            {
                if (!File.Exists(FullPath))
                {
                    if (String.IsNullOrEmpty(defaultFilePath))
                    {
                        Common.Log.Write(Common.Log.Type.WARNING, $@"{FullPath} not found! Cannot restore default because no default file path found!");
                        return;
                    }
                    if (!File.Exists(defaultFilePath))
                    {
                        Common.Log.Write(Common.Log.Type.WARNING, $@"{FullPath} not found! Cannot restore default because default file ({defaultFilePath}) does not exist!");
                        return;
                    }
                    Common.Log.Write(Common.Log.Type.INFO, $@"{FullPath} not found! Restoring default: {defaultFilePath}");
                    File.Copy(defaultFilePath, FullPath);
                }
            }
            catch (Exception e)
            {
                Common.Log.Write(Common.Log.Type.WARNING, $"We are going to ignore this exception and let the system handle the expected file being missing somewhere else: {e}");
            }
        }

        /// <summary>
        /// Responsible for creating the file directory.
        /// </summary>
        public void CreateDirectoryIfDoesNotExist()
        {
            // CreateDirectory also creates any missing parent folders, and a relative Directory is
            // created under the working directory.
            if (!System.IO.Directory.Exists(Directory)) System.IO.Directory.CreateDirectory(Directory);
        }

        /// <summary>
        /// Deletes only the files directly in Directory that match the pattern, not subfolders. A
        /// failure on one file is logged and the remaining files are still tried. GetFiles throws
        /// if Directory does not exist.
        /// </summary>
        public void DeleteFilesInDirectory(string filter = @"*")
        {
            var files = System.IO.Directory.GetFiles(Directory, filter);
            foreach (var file in files)
            {
                try
                {
                    Common.Log.Write($"Deleting {file}");
                    System.IO.File.Delete(file);
                }
                catch (Exception e)
                {
                    Common.Log.Write(e);
                }
            }
        }
    }
}
