/*
 * Bundles a profile with its list of grant relations; LogInfo writes the profile, then one line
 * for each grant.
 */
using System.Collections.Generic;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    public class WcfProfileWithGrantables : ILoggable
    {
        public WcfProfile Profile { get; set; }
        public List<WcfProfileGranting> GrantableProfiles { get; set; }
        
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();

            // Profile and GrantableProfiles must both be set, or this throws.
            info.AppendLine("Profile = " + Profile.LogInfo() +"; ");
            info.AppendLine("GrantableProfiles = ");
            GrantableProfiles.ForEach(gp => { info.AppendLine(gp.LogInfo()); });

            return info.ToString();
        }
    }
}
