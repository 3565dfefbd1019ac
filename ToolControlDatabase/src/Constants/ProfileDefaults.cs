using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Constants
{
    /// <summary>
    /// The built-in (protected) profiles. Their names are reserved and their permissions may only
    /// hold the values their generator makes.
    /// </summary>
    public static class ProfileDefaults
    {
        public const string SUPER_USER = "SuperUser";

        /// <summary>
        /// A protected profile: its name, how to make it, and the protected profiles it may grant.
        /// </summary>
        public class ProtectedProfileInfo
        {
            public string Name { get; }
            public Func<WcfProfile> Generator { get; }
            public List<string> GrantableProtectedProfileNames { get; }

            public ProtectedProfileInfo(string name, bool allowed, List<string> grantableProtectedProfileNames)
            {
                Name = name;
                Generator = () => CreateProfile(name, allowed);
                GrantableProtectedProfileNames = grantableProtectedProfileNames;
            }
        }

        /// <summary>
        /// Every permission allowed.
        /// </summary>
        public static readonly ProtectedProfileInfo SuperUserProfile =
            new ProtectedProfileInfo(SUPER_USER, true, new List<string> { SUPER_USER });

        /// <summary>
        /// No permission allowed; it is not stored, only offered as a starting point.
        /// </summary>
        public static readonly ProtectedProfileInfo NoAccessProfile =
            new ProtectedProfileInfo(string.Empty, false, new List<string>());

        public static readonly List<ProtectedProfileInfo> ProtectedNameCreators = new List<ProtectedProfileInfo> { SuperUserProfile };

        public static IEnumerable<string> ProtectedNames => ProtectedNameCreators.Select(p => p.Name);

        /// <summary>
        /// The order in which the protected profiles are shown.
        /// </summary>
        public static readonly List<string> DefaultProfilesPriorityOrder = new List<string> { SUPER_USER };

        private static WcfProfile CreateProfile(string name, bool allowed)
        {
            return new WcfProfile
            {
                Name = name,
                Protected = name.Length > 0,
                Permissions = Enum.GetValues(typeof(Permissions)).Cast<Permissions>().Select(p => new WcfPermission(p, allowed)).ToArray()
            };
        }
    }
}
