/*
 * Holds the settings for the Windows service, its database connection, its network endpoints and
 * the file server path as a data-contract object that raises property-change notifications. Each
 * [DataMember] property writes its private backing field and calls OnPropertyChanged with its own
 * name only when the new value differs, so redundant assignments do not refresh bindings. Two
 * password properties are plain auto-properties with no [DataMember] and no notification. LogInfo
 * reads the properties back into a multi-line text summary.
 */
using Common;
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem
{
    [Serializable, DataContract(Namespace = ToolControlDataModel.ToolControlSystemNamespace)]
    public class ServicePreferences : NotifyPropertyChangedBase, ILoggable
    {
        /// <summary>
        /// Backing fields for the notifying string properties. Writing a field directly instead of
        /// through its setter would skip OnPropertyChanged.
        /// </summary>
        private string mWindowsServiceName, mDatabaseServer, mDatabaseName, mDatabaseUser, mDatabasePassword_V9_0_6_X,
                       mServiceName, mAdminDatabaseUser, mAdminDatabasePassword, mFileServerPath, mServiceHttpsHostName;

        /// <summary>
        /// mIsTcpServiceEnabled is the only flag initialised to true, so a newly constructed
        /// instance has TCP enabled and every other flag off.
        /// </summary>
        private bool mIsServiceModelOverriddenByConfigFiles, mIsTcpServiceEnabled = true, mIsHttpsServiceEnabled, mIsApiHttpEnabled, mIsApiHttpsEnabled,
                     mUseServiceForDbCalls, mDisableAttachments, mDatabaseUseWindowsAuthentication;

        /// <summary>
        /// Ports start at zero, and the setters apply no range check, so any int is stored as
        /// given.
        /// </summary>
        private int mServicePort, mServiceStreamingPort, mServiceHttpsPort, mApiHttpPort, mApiHttpsPort;

        /// <summary>
        /// String setters use ==, which compares text by value, so assigning an equal string from a
        /// different instance raises no notification.
        /// </summary>
        [DataMember]
        public string WindowsServiceName
        {
            get { return mWindowsServiceName; }
            set { if (value != mWindowsServiceName) { mWindowsServiceName = value; OnPropertyChanged("WindowsServiceName"); } }
        }

        [DataMember]
        public string DatabaseServer
        {
            get { return mDatabaseServer; }
            set { if (value != mDatabaseServer) { mDatabaseServer = value; OnPropertyChanged("DatabaseServer"); } }
        }

        [DataMember]
        public string DatabaseName
        {
            get { return mDatabaseName; }
            set { if (value != mDatabaseName) { mDatabaseName = value; OnPropertyChanged("DatabaseName"); } }
        }

        [DataMember]
        public bool DatabaseUseWindowsAuthentication
        {
            get { return mDatabaseUseWindowsAuthentication; }
            set { if (value != mDatabaseUseWindowsAuthentication) { mDatabaseUseWindowsAuthentication = value; OnPropertyChanged("DatabaseUseWindowsAuthentication"); } }
        }

        [DataMember]
        public string DatabaseUser
        {
            get { return mDatabaseUser; }
            set { if (value != mDatabaseUser) { mDatabaseUser = value; OnPropertyChanged("DatabaseUser"); } }
        }

        /// <summary>
        /// No [DataMember], so DataContractSerializer neither writes nor reads this value, and
        /// setting it raises no change notification.
        /// </summary>
        public string DatabasePassword { get; set; }
        /// <summary>
        /// Like DatabasePassword, this is outside the data contract and is not reported through
        /// OnPropertyChanged.
        /// </summary>
        public string DatabasePassword_V9_0_5_X { get; set; }

        /// <summary>
        /// Unlike the two properties above, this password is a data member and notifies on change.
        /// </summary>
        [DataMember]
        public string DatabasePassword_V9_0_6_X
        {
            get { return mDatabasePassword_V9_0_6_X; }
            set { if (value != mDatabasePassword_V9_0_6_X) { mDatabasePassword_V9_0_6_X = value; OnPropertyChanged("DatabasePassword_V9_0_6_X"); } }
        }

        [DataMember]
        public string ServiceName
        {
            get { return mServiceName; }
            set { if (value != mServiceName) { mServiceName = value; OnPropertyChanged("ServiceName"); } }
        }

        [DataMember]
        public string AdminDatabaseUser
        {
            get { return mAdminDatabaseUser; }
            set { if (value != mAdminDatabaseUser) { mAdminDatabaseUser = value; OnPropertyChanged("AdminDatabaseUser"); } }
        }

        [DataMember]
        public string AdminDatabasePassword
        {
            get { return mAdminDatabasePassword; }
            set { if (value != mAdminDatabasePassword) { mAdminDatabasePassword = value; OnPropertyChanged("AdminDatabasePassword"); } }
        }

        [DataMember]
        public string FileServerPath
        {
            get { return mFileServerPath; }
            set
            {
                if (mFileServerPath != value)
                {
                    // Empty or whitespace-only input is stored as null, so a blank path is held as
                    // null rather than as empty or blank text; e.g. "  " becomes null.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        mFileServerPath = null;
                    }
                    else
                    {
                        mFileServerPath = value;
                    }

                    // Raised in both branches, including when the stored result is null.
                    OnPropertyChanged("FileServerPath");
                }
            }
        }

        [DataMember]
        public bool IsServiceModelOverriddenByConfigFiles
        {
            get { return mIsServiceModelOverriddenByConfigFiles; }
            set { if (value != mIsServiceModelOverriddenByConfigFiles) { mIsServiceModelOverriddenByConfigFiles = value; OnPropertyChanged("IsServiceModelOverriddenByConfigFiles"); } }
        }

        /// <summary>
        /// The default of true comes from the field initialiser, so the first assignment of false
        /// on a new instance raises a notification.
        /// </summary>
        [DataMember]
        public bool IsTcpServiceEnabled
        {
            get { return mIsTcpServiceEnabled; }
            set { if (value != mIsTcpServiceEnabled) { mIsTcpServiceEnabled = value; OnPropertyChanged("IsTcpServiceEnabled"); } }
        }

        /// <summary>
        /// ServicePort and ServiceStreamingPort are separate values; LogInfo reports both on the
        /// same line as IsTcpServiceEnabled.
        /// </summary>
        [DataMember]
        public int ServicePort
        {
            get { return mServicePort; }
            set { if (mServicePort != value) { mServicePort = value; OnPropertyChanged("ServicePort"); } }
        }

        [DataMember]
        public int ServiceStreamingPort
        {
            get { return mServiceStreamingPort; }
            set { if (mServiceStreamingPort != value) { mServiceStreamingPort = value; OnPropertyChanged("ServiceStreamingPort"); } }
        }

        [DataMember]
        public bool IsHttpsServiceEnabled
        {
            get { return mIsHttpsServiceEnabled; }
            set { if (value != mIsHttpsServiceEnabled) { mIsHttpsServiceEnabled = value; OnPropertyChanged("IsHttpsServiceEnabled"); } }
        }

        [DataMember]
        public string ServiceHttpsHostName
        {
            get { return mServiceHttpsHostName; }
            set { if (mServiceHttpsHostName != value) { mServiceHttpsHostName = value; OnPropertyChanged("ServiceHttpsHostName"); } }
        }

        [DataMember]
        public int ServiceHttpsPort
        {
            get { return mServiceHttpsPort; }
            set { if (mServiceHttpsPort != value) { mServiceHttpsPort = value; OnPropertyChanged("ServiceHttpsPort"); } }
        }

        [DataMember]
        public bool IsApiHttpEnabled
        {
            get { return mIsApiHttpEnabled; }
            set { if (value != mIsApiHttpEnabled) { mIsApiHttpEnabled = value; OnPropertyChanged("IsApiHttpEnabled"); } }
        }

        [DataMember]
        public int ApiHttpPort
        {
            get { return mApiHttpPort; }
            set { if (value != mApiHttpPort) { mApiHttpPort = value; OnPropertyChanged("ApiHttpPort"); } }
        }

        [DataMember]
        public bool IsApiHttpsEnabled
        {
            get { return mIsApiHttpsEnabled; }
            set { if (value != mIsApiHttpsEnabled) { mIsApiHttpsEnabled = value; OnPropertyChanged("IsApiHttpsEnabled"); } }
        }

        [DataMember]
        public int ApiHttpsPort
        {
            get { return mApiHttpsPort; }
            set { if (value != mApiHttpsPort) { mApiHttpsPort = value; OnPropertyChanged("ApiHttpsPort"); } }
        }

        [DataMember]
        public bool UseServiceForDbCalls
        {
            get { return mUseServiceForDbCalls; }
            set { if (value != mUseServiceForDbCalls) { mUseServiceForDbCalls = value; OnPropertyChanged("UseServiceForDbCalls"); } }
        }

        [DataMember]
        public bool DisableAttachments
        {
            get { return mDisableAttachments; }
            set { if (value != mDisableAttachments) { mDisableAttachments = value; OnPropertyChanged("DisableAttachments"); } }
        }

        /// <summary>
        /// Writes one line for each group of related settings, with each entry formatted as "Name =
        /// value; ". Bools print as True or False, and null strings print as nothing.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(nameof(ServicePreferences));
            // These labels are literal text rather than nameof, so renaming ServiceName or
            // WindowsServiceName will not update them.
            sb.AppendLine("ServiceName = " + ServiceName + "; " + "WindowsServiceName = " + WindowsServiceName + "; ");
            sb.AppendLine(string.Format("{0} = {1}; ", nameof(IsServiceModelOverriddenByConfigFiles), IsServiceModelOverriddenByConfigFiles));
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; {4} = {5}; ", nameof(IsTcpServiceEnabled), IsTcpServiceEnabled, nameof(ServicePort), ServicePort, nameof(ServiceStreamingPort), ServiceStreamingPort));
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; {4} = {5}; ", nameof(IsHttpsServiceEnabled), IsHttpsServiceEnabled, nameof(ServiceHttpsHostName), ServiceHttpsHostName, nameof(ServiceHttpsPort), ServiceHttpsPort));
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; {4} = {5}; {6} = {7}; ", nameof(DatabaseServer), DatabaseServer, nameof(DatabaseName), DatabaseName, nameof(DatabaseUser), DatabaseUser, nameof(DatabaseUseWindowsAuthentication), DatabaseUseWindowsAuthentication));
            // Only user names are logged; no password property appears anywhere in this summary.
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; ", nameof(UseServiceForDbCalls), UseServiceForDbCalls, nameof(AdminDatabaseUser), AdminDatabaseUser));
            // This label is also literal text; a path normalised to null prints as an empty value.
            sb.AppendLine("FileServerPath = " + FileServerPath + "; ");
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; ", nameof(IsApiHttpEnabled), IsApiHttpEnabled, nameof(ApiHttpPort), ApiHttpPort));
            sb.AppendLine(string.Format("{0} = {1}; {2} = {3}; ", nameof(IsApiHttpsEnabled), IsApiHttpsEnabled, nameof(ApiHttpsPort), ApiHttpsPort));
            sb.AppendLine(string.Format("{0} = {1}; ", nameof(DisableAttachments), DisableAttachments));

            return sb.ToString();
        }
    }
}
