/*
 * Reads a remote machine's clock in one of two ways, through WMI or by running "net time", and
 * sets the local clock through kernel32 SetSystemTime. The read methods catch every exception,
 * optionally log it, and return null. They do not throw.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Common;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace ToolControlOperations
{
	public static class SystemTimeHelper
	{
		public static DateTime? GetRemoteMachineDateTime_Wmi(string remoteMachineName, bool logError = true)
		{
			try
			{
				//WMI apparently only does remote queries with the Win32 table names and all the methods don't take parameters, so we must use a full query.
				var itemsFound = WmiHelper.RunRemoteQuery(remoteMachineName, "UTCTime").First();
				// First() throws when the query returns nothing; like a parse failure, this ends
				// in the catch and a null result.
				return new DateTime(int.Parse(itemsFound["Year"].ToString()), int.Parse(itemsFound["Month"].ToString()), int.Parse(itemsFound["Day"].ToString()), int.Parse(itemsFound["Hour"].ToString()), int.Parse(itemsFound["Minute"].ToString()), int.Parse(itemsFound["Second"].ToString()), DateTimeKind.Utc);
			}
			catch (Exception ex)
			{
				if (logError)
					Log.Write(ex);
			}

			return null;
		}

		public static bool SetSystemTimeUtc_Kernel(DateTime desiredTime)
		{
			// The fields are copied without any time zone conversion, so desiredTime must already
			// be UTC. Milliseconds are left at zero, so the clock is set to whole seconds.
			var st = new SYSTEMTIME
			{
				Year = (short) desiredTime.Year,
				Month = (short) desiredTime.Month,
				Day = (short) desiredTime.Day,
				Hour = (short) desiredTime.Hour,
				Minute = (short) desiredTime.Minute,
				Second = (short) desiredTime.Second,
			};

			// A false result means the call failed; because SetLastError is set, the reason is
			// available from Marshal.GetLastWin32Error.
			if (SetSystemTime(ref st))
			{
				return true;
			}

			return false;
		}

		/// <returns>NULL if there was an error</returns>
		public static string RemoteMachineDateTime_NetTime(string remoteMachineName, bool logError = true, bool setTime = false)
		{
			try
			{
				// A name containing any other character returns null without starting a process; a
				// null name is passed on as a bare "\\".
				if (remoteMachineName != null && !Regex.IsMatch(remoteMachineName, @"^[A-Za-z0-9._-]*$"))
					return null;

				var process = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = "net",
						Arguments = "time " + @"\\" + remoteMachineName + (setTime ? " /set /y" : string.Empty),
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = true
					}
				};
				process.Start();
				// The method waits for the process to exit before reading the redirected output in
				// one read.
				process.WaitForExit();
				return process.StandardOutput.ReadToEnd();
			}
			catch (Exception ex)
			{
				if (logError)
					Log.Write(ex);
			}

			return null;
		}

		#region P/Invoke

		/// <summary>
		/// The field order and 16-bit sizes must match the Win32 SYSTEMTIME layout for the
		/// marshalled call to be read correctly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct SYSTEMTIME
		{
			public short Year;
			public short Month;
			public short DayOfWeek;
			public short Day;
			public short Hour;
			public short Minute;
			public short Second;
			public short Milliseconds;
		}

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern bool SetSystemTime(ref SYSTEMTIME st);

		#endregion //P/Invoke
	}
}
