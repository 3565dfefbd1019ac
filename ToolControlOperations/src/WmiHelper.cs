/*
 * Builds WQL queries against Win32_ classes. Local queries return the first readable value of one
 * property as a string. Remote queries connect to the remote root\CIMV2 namespace and return all
 * matching objects.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace ToolControlOperations
{
	public static class WmiHelper
	{
		public static string RunQuery(string tableName, string methodName, string filter = null, string selects = "*", bool logProblems = true)
		{
			var moSearcher = new ManagementObjectSearcher("Select " + selects + " from Win32_" + tableName + " " + filter);
			var moCollection = moSearcher.Get();
			foreach (ManagementObject machine in moCollection)
			{
				try
				{
					// If a property cannot be read, the problem is logged and the next object is
					// tried; if no object works, the result is null.
					return machine[methodName].ToString();
				}
				catch (Exception ex)
				{
					if (logProblems)
						Common.Log.Write(ex);
				}
			}

			return null;
		}

		public static List<ManagementObject> RunRemoteQuery(string remoteMachineName, string tableName, string filter = null, string selects = "*")
		{
			// Connect throws on failure and nothing here catches it, so callers must handle it.
			var managementScope = new ManagementScope(@"\\" + remoteMachineName + @"\root\CIMV2");
			managementScope.Connect();

			//VERY ODD that you can do a remote query on the standard table names but not Win32_ in the WMI path.
			var queryObject = new ObjectQuery("SELECT " + selects + " FROM Win32_" + tableName + " " + filter);
			var searcher = new ManagementObjectSearcher(managementScope, queryObject);
			var collection = new List<ManagementObject>();
			foreach (ManagementObject queryObj in searcher.Get())
			{
				collection.Add(queryObj);
			}

			return collection;
		}
	}
}
