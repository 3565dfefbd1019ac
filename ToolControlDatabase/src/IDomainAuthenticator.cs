using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace ToolControlDatabase
{
    /// <summary>
    /// Checks credentials against a set of domains; true if any one domain accepts them.
    /// </summary>
    public interface IDomainAuthenticator
    {
        /// <summary>
        /// Authenticates the users credentials from any one of the given domain names
        /// </summary>
        bool Authenticate(IEnumerable<string> domainNames, string userName, string password);
    }
}
