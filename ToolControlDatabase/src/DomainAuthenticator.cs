using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace ToolControlDatabase
{
    /// <summary>
    /// Checks credentials against the Windows domains through the domain controllers.
    /// </summary>
    public class DomainAuthenticator : IDomainAuthenticator
    {
        public bool Authenticate(IEnumerable<string> domainNames, string userName, string password)
        {
            return (domainNames ?? Enumerable.Empty<string>()).Any(domainName =>
            {
                try
                {
                    using (var context = new PrincipalContext(ContextType.Domain, domainName))
                    {
                        return context.ValidateCredentials(userName, password);
                    }
                }
                catch (PrincipalException)
                {
                    return false;
                }
            });
        }
    }
}
