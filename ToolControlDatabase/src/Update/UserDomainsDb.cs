using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// The Windows domains whose users may log in when authentication is domain based.
    /// </summary>
    public class UserDomainsDb
    {
        private readonly DbConnection mDbConnection;

        public UserDomainsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public List<string> GetListOfAll()
        {
            using (var command = DalFactory.GetDbCommand("SELECT Domain FROM UserDomains", mDbConnection))
            {
                var domains = new List<string>();
                using (var dr = command.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        domains.Add(Convert.ToString(dr[0]));
                    }
                }
                return domains;
            }
        }

        public void ReplaceAll(IEnumerable<string> domains)
        {
            using (var command = DalFactory.GetDbCommand("DELETE FROM UserDomains", mDbConnection))
            {
                command.ExecuteNonQuery();
            }
            foreach (string domain in new HashSet<string>(domains, StringComparer.OrdinalIgnoreCase))
            {
                using (var command = DalFactory.GetDbCommand("INSERT INTO UserDomains (Domain) VALUES (@domain)", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@domain", SqlDbType.NVarChar, domain));
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
