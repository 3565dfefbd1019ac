/*
 * Holds the connection target and credentials for a service join. It is built either from device
 * parameters saved for resuming after an update or restart, or from a badge or user-name login.
 * CredentialType 0 means badge and 1 means user name with hashed password. LogInfo renders the
 * state for the log while showing only whether the badge or hash is present.
 */
using System.Linq;
using System.Text;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.ServiceInterface
{
    public class JoinServiceInfo
    {
        public int CredentialType { get; set; }
        public string BadgeCredential { get; set; }
        public string UserNameCredential { get; set; }
        public string HashedUserLogin { get; set; }
        
        public string ServiceURL { get; set; }
        public int ServicePort { get; set; }
        public bool UseHttps { get; set; }
        public bool IsResumedAfterUpdate { get; set; }

        public JoinServiceInfo(WcfDeviceParameters deviceParameters)
        {
            // Requires the stored credential type to have a value, because Value on an empty
            // nullable throws. A type other than 0 or 1 leaves all credentials null.
            CredentialType = deviceParameters.ResumeJoinServiceCredentialType.Value;
            
            if (CredentialType == 0) // Badge type
            {
                BadgeCredential = deviceParameters.ResumeJoinServiceToken;
            }
            else if (CredentialType == 1) // Username/Password type
            {
                UserNameCredential = deviceParameters.ResumeJoinServiceToken;
                HashedUserLogin = deviceParameters.ResumeJoinServiceToken2;
            }
            
            ServiceURL = deviceParameters.ServiceUrl;
            ServicePort = deviceParameters.ServicePort;
            UseHttps = deviceParameters.ServiceUseHttps;
            // Marks the info as resumed, unlike the two login constructors, which set it to false.
            IsResumedAfterUpdate = true;
        }

        public JoinServiceInfo(string url, int port, bool useHttps, string badgeNumber)
        {
            CredentialType = 0;
            BadgeCredential = badgeNumber;
            
            ServiceURL = url;
            ServicePort = port;
            UseHttps = useHttps;
            IsResumedAfterUpdate = false;
        }

        public JoinServiceInfo(string url, int port, bool useHttps, string userName, string hashedPw)
        {
            CredentialType = 1;
            UserNameCredential = userName;
            HashedUserLogin = hashedPw;

            ServiceURL = url;
            ServicePort = port;
            UseHttps = useHttps;
            IsResumedAfterUpdate = false;
        }

        //  Logging description of this 'property-esque' object's state.
        public string LogInfo()
        {
            var info = new StringBuilder();
           
            // Any type other than 0 is logged as Username/password.
            var badgeCredential = CredentialType == 0;   
            
            info.Append("CredentialType: " + (badgeCredential ? "Badge" : "Username/password") + "; ");
            
            if (badgeCredential) // Badge type
            {
                // Only the presence of the badge is logged here, and the same applies to the
                // hashed login below, while the user name appears in full. For example, a badge
                // join yields "CredentialType: Badge; BadgeCredential is not null; ServiceURL:
                // ..." followed by the port and flags.
                info.Append("BadgeCredential is " + (BadgeCredential == null ? "null" : "not null") + "; ");
            }
            else
            {
                info.Append("UserNameCredential: " + UserNameCredential + "; ");
                info.Append("HashedUserLogin is " + (HashedUserLogin == null ? "null" : "not null") + "; ");
            }
            
            info.Append("ServiceURL: " + ServiceURL + "; ");
            info.Append($"ServicePort: {ServicePort}; ");
            info.Append($"UseHttps: {UseHttps}; ");
            info.Append($"IsResumedAfterUpdate: {IsResumedAfterUpdate}; ");

            return info.ToString();
        }
    }
}
