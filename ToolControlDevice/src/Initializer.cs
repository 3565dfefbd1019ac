/*
 * Runs device startup and hands the result to a new Mediator. It fixes the working directory and
 * file locations, starts or continues the log, then takes a named mutex. Only while that mutex is
 * held does it check the SQLite database file, run DbUpdater, and load device parameters and the
 * applied config. Any piece that could not be loaded is replaced by hard-coded defaults, so the
 * mediator always receives non-null Parameters and Config. Last, the GUI culture is set from the
 * config language, and the hardware type comes from the serial number, or from isToolCrib when
 * there is none.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using ToolControlDatabase;
using ToolControlGUI;
using ToolControlOperations.FileTransfer;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDatabase.Update;

using Common;

namespace ToolControlDevice
{
    public class Initializer
    {
        enum DbInitResults
        {
            Success,
            SqlServerNotRunning,
            CouldNotReadDbPassword,
            CouldNotConnectToDb,
            DbCorrupted,
            DbNotExists
        }
        /// <summary>
        /// isReinit skips starting a new log, and a mutex passed in is reused instead of acquiring
        /// one. A mediator is returned even when the mutex or database step fails, built on the
        /// defaults.
        /// </summary>
        public Mediator Initialize(bool isToolCrib, bool isReinit, Mutex mutex = null)
        {
            InitializeResults initResults = new InitializeResults();

            // Relative paths then resolve against the program folder, not the folder the process
            // was started from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // The device's file locations (program data, database, log) are set before anything
            // looks one up; an override file in that folder may move them.
            FileTypesLocator.ConfigForDevice();
            // The mutex name is the entry executable's file name. A program run as X.exe locks
            // "Local\X.exe", so only copies of the same executable exclude each other.
            string mutexName = Path.GetFileName(Assembly.GetEntryAssembly().Location);

            // -- Startup Log 
            if (isReinit)
            {
                // On reinit the log is already running, so only a marker line is written.
                Log.Write("--- Reinitialize requested ---");
            }
            else
            {
                InitializeLog();
            }


            // When the mutex is null, another instance holds the name or creation failed. All
            // database work is then skipped, and the defaults below fill in everything.
            mutex = mutex ?? AcquireMutex(mutexName);
            if (mutex == null)
            {
                Log.Write("Failed to acquire mutex, shutting down");
            }
            else
            {
                string serviceAccessBackupFromFile;
                bool allSucessful;
                DbInitResults dbInitRes;
                System.Data.Common.DbConnectionStringBuilder dbConnectionString;

                serviceAccessBackupFromFile = ServiceAccessBackupFromFile();

                allSucessful = true;
                dbConnectionString = null;

                // This also switches the data layer to SQLite. The connection string comes back
                // even on failure, but it is stored in the results only on Success.
                dbInitRes = DbInitSQLITE(out dbConnectionString);
                if (dbInitRes != DbInitResults.Success)
                {
                    allSucessful = false;
                    Log.Write(Log.Type.ERROR, $"Could not initialize db, aborting init: {dbInitRes}");
                    initResults.UserMessage = GUIStrings.Database + ": " + GUIStrings.ConnectionError;
                }
                else
                {
                    initResults.DbConnectionString = dbConnectionString;
                }


                if (allSucessful)
                {
                    try
                    {
                        // Only ToolControlException is caught here; any other exception leaves
                        // Initialize. The caught exception's condition text replaces the user
                        // message.
                        SqlErrorCatcher.SqlToToolControlWrapper(() =>
                       {
                           // DbUpdate runs first, on its own from the connection string, before
                           // this method opens its connection for the reads below.
                           new DbUpdater(dbConnectionString,false).DbUpdate();

                           using (var conn = DalFactory.GetDbConnection(dbConnectionString))
                           {
                               conn.Open();

                               DeviceParametersDb parametersDb = new DeviceParametersDb(conn);

                               Log.Write("Validating device parameters");
                               // Parameters are validated before they are loaded, on the same open
                               // connection.
                               parametersDb.ValidateDeviceParameters();

                               Log.Write("Loading device parameters");
                               initResults.Parameters = parametersDb.GetDeviceParameters();
                               Log.Write("Loading device config");
                               // The config is found through a chain: serial number, then device
                               // record, then its inventory location id, then the applied config.
                               // A null parameter set or serial becomes "", and a missing device
                               // gives location -1.
                               initResults.Config = new LocationTreeDb(conn)
                                   .GetAppliedConfigForLocationId
                                   (new DeviceDb(conn).GetById
                                   (initResults.Parameters?.SerialNumber ?? "")?.InventoryLocationId ?? -1);
                           }
                       }, ConditionLocations.ToolControlDevice_Initialize);

                    }
                    catch (ToolControlException e)
                    {
                        allSucessful = false;
                        initResults.UserMessage = e.Condition.DevInfo();
                    }
                }
            }


            // This is reached when the mutex was not acquired, the database file was missing, or
            // loading failed. The defaults leave the device Locked. HardwareConfig is overwritten
            // below, because SerialNumber is null.
            if (initResults.Parameters == null)
            {
                Log.Write(Log.Type.INFORMATION, "using DEFAULT device parameters");
                initResults.Parameters = new WcfDeviceParameters
                {
                    SerialNumber = null,
                    ServicePort = 0,
                    ServiceUrl = null,
                    ServiceUseHttps = false,
                    FileSyncTimeStamp = null,

                    HardwareConfig = DeviceHardwareTypes.Unrecognized,

                    LockDelayCount = 5000,
                    Locked = true,
                    ProperShutdown = true,
                    RechargeableHardwareConfig = BatteryControlConfig.NoBatteriesOrUPS,
                    RfidDiagnosticTag = null,
                    ServiceLockoutFailedAttempts = 0,
                    UnlockDelayCount = 5000,
                    ServiceParameters = new WcfServiceParameters()
                };

            }

            // The default config has LocationId -1 and English, so the culture call below always
            // has a language.
            if (initResults.Config == null)
            {
                Log.Write(Log.Type.INFORMATION, "using DEFAULT device config");
                initResults.Config = new WcfConfig
                {
                    LocationId = -1,
                    ArchiveImageCloseSaved = true,
                    ArchiveImageOpenSaved = true,
                    ArchiveImageQuality = 75,
                    AudioAlertLevel = AudioAlertLevel.LoggedIn,
                    CompleteDrawerOpenForce = false,
                    DrawerOpenTimeoutSeconds = 0,
                    InactivityTimeoutSeconds = 0,
                    Language = Languages.English,
                    LocalFileServerId = null,
                    LockAtDrawerOpenTimeout = false,
                    LogOutAlertWarning = 0,
                    ReturnOthersToolPrompt = false,
                    VerifyRequires2ndBadge = false,
                    WorkOrderEntryEnabled = false,
                    RequireEmployeeSignature = false
                };
            }

            // Config is non-null on every path here, so the GUI culture is always set before the
            // mediator exists.
            CultureManager.SetGuiCulture(initResults.Config.Language);

            //Now setting ToolBoard values
            if (initResults.Parameters.SerialNumber == null)
            {
                //Default to factory values
                if (isToolCrib)
                {
                    // With no serial number, which is always the case with default parameters, the
                    // caller's isToolCrib flag alone picks ToolCrib or Toolbox.
                    initResults.Parameters.HardwareConfig = DeviceHardwareTypes.ToolCrib;
                }
                else
                {
                    initResults.Parameters.HardwareConfig = DeviceHardwareTypes.Toolbox;
                }
            }
            else
            {
                // The serial number decides both the battery config and the hardware type,
                // overriding what was loaded. For example, an OpticalToolBox serial flagged as
                // emulator gives EmulatorToolbox, and any type other than the three checked gives
                // Unrecognized.
                DeviceInfo deviceInfo = SerialNumberValidator.GetDeviceInfoFromSerialNumber(initResults.Parameters.SerialNumber);

                LocationTypes typeFromDeviceSerialNumber = deviceInfo.Type;

                initResults.Parameters.RechargeableHardwareConfig = deviceInfo.BatteryConfig;

                if (typeFromDeviceSerialNumber == LocationTypes.ToolCrib)
                {
                    initResults.Parameters.HardwareConfig = DeviceHardwareTypes.ToolCrib;
                }
                else if (typeFromDeviceSerialNumber == LocationTypes.OpticalToolBox)
                {
                    if (deviceInfo.IsEmulator)
                    {
                        initResults.Parameters.HardwareConfig = DeviceHardwareTypes.EmulatorToolbox;
                    }
                    else
                    {
                        initResults.Parameters.HardwareConfig = DeviceHardwareTypes.Toolbox;
                    }
                }
                else if (typeFromDeviceSerialNumber == LocationTypes.RfidCabinet)
                {
                    if (deviceInfo.IsEmulator)
                    {
                        initResults.Parameters.HardwareConfig = DeviceHardwareTypes.EmulatorLocker;
                    }
                    else
                    {
                        initResults.Parameters.HardwareConfig = DeviceHardwareTypes.Locker;
                    }
                }
                else
                {
                    initResults.Parameters.HardwareConfig = DeviceHardwareTypes.Unrecognized;
                }
            }

            {
                // The mutex goes to the mediator together with the results; it may be null when
                // acquiring failed.
                Mediator mediator = new Mediator(initResults, mutex); 
                return mediator;
            }
        }

        /// <summary>
        /// Points the log at the device log folder and writes a banner. The {0} argument repeats
        /// the star line above and below the common id info.
        /// </summary>
        void InitializeLog()
        {

            Log.SelfHost(new FileTypesLocator(FileTypes.Log).Directory);
            Log.Write("{0}\n{1}\n{0}\n", "***********************************************************************", LogExtensions.CommonIdInfoString);
            Log.Flush(); // flush if log was already initalized by some other code
        }

        /// <summary>
        /// Creates the named mutex without taking ownership, and never waits on it, so whether the
        /// name already exists is the whole check. "Local\" limits the name to the current Windows
        /// session. Null means the name already existed or creation threw; the exception is logged.
        /// </summary>
        Mutex AcquireMutex(string mutexName)
        {
            try
            {
                Log.Write("Acquiring mutex");
                Mutex mutex = new Mutex(false, "Local\\" + mutexName, out bool createdNew);
                if (createdNew == false) return null;
                return mutex;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }

        /// <summary>
        /// Returns the first line of the device service access code file. It returns null when the
        /// file is empty, when its first line is empty (ReadLine gives null at end of file), or
        /// when reading throws, which is logged.
        /// </summary>
        string ServiceAccessBackupFromFile()
        {
            try
            {
                using (StreamReader file = new StreamReader(new FileTypesLocator(FileTypes.DeviceServiceAccessCode).FullPath))
                {
                    string result = file.ReadLine();
                    if (string.IsNullOrEmpty(result))
                    {
                        Log.Write(Log.Type.INFORMATION, "Backup service access file is empty");
                        return null;
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                return null;
            }
        }


        /// <summary>
        /// Selects SQLite as the engine and builds the connection string before the file check, so
        /// the out value is always set. Only a missing file is reported; every other DbInitResults
        /// value is never returned here.
        /// </summary>
        private DbInitResults DbInitSQLITE(out System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            // The engine is set on DalFactory first, before the connection string is created.
            DalFactory.SQLEngine = DalFactory.SQLEngineType.SQLite;
            dbConnectionString = DalFactory.CreateSqlDatabaseConnectionString("IGNORE-ME", "Device", null, null);

            // The file is looked up by the database file type and the name "Device", the same name
            // passed to the connection string above.
            string dbPath =
                     new FileTypesLocator(
                         new WcfFileTransferRequest()
                         {
                             Type = FileTypes.DatabaseFile,
                             FileName = "Device"
                         }, null, true).FullPath;

            // A new device gets its database from the empty Device_Default.db shipped beside
            // the program, copied into place above; DbUpdate then creates the tables.
            //first we want to see if the db already exists
            if (!File.Exists(dbPath))
            {
                Log.Write(Log.Type.ERROR,
                    "Database file does not exist: " + dbPath);
                return DbInitResults.DbNotExists;
            }


            return DbInitResults.Success;
        }
    }
}
