/*
 * Sets up logging in a given directory and writes a startup header: the entry program's file name
 * with the local time, the current culture's date and time formats, and the OS version.
 */
using Common;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;


namespace ToolControlSystem
{
  public static class LogExtensions
  {
    public static void InitializeLog( string logDirectory )
    {
      // SelfHost is given the directory before any of the writes below, and Flush follows the
      // header writes.
      Log.SelfHost( logDirectory );
      Log.Write( "{0}\n{1}\n{0}\n", "*****************************************************************************", CommonIdInfoString );
      Log.Write( CultureInfoString );
      Log.Write( OsVersionInfo );
      Log.Flush();
    }


    public static string CommonIdInfoString
    {
      get
      {
        Assembly? assembly = System.Reflection.Assembly.GetEntryAssembly();
        // GetEntryAssembly can return null, for example when the code is called from unmanaged
        // code, so the name falls back to fixed text.
        string assemblyName = assembly?.Location != null ? Path.GetFileName( assembly.Location ) : "no program entry";
        return $"{assemblyName}, Version 9.8.4.1116, Local Time = {DateTime.Now}";
      }
    }


    public static string CultureInfoString
    {
      get
      {
        CultureInfo? culture = CultureInfo.CurrentCulture;
        if( culture != null )
        {
          return $"Culture settings\n" +
                 $"Name = {culture.EnglishName}, " +
                 $"ShortDatePattern = {culture.DateTimeFormat.ShortDatePattern}, " +
                 $"DateSeparator = {culture.DateTimeFormat.DateSeparator}, " +
                 $"ShortTimePattern = {culture.DateTimeFormat.ShortTimePattern}, " +
                 $"TimeSeparator = {culture.DateTimeFormat.TimeSeparator}, " +
                 $"KeyboardLayoutId = {culture.KeyboardLayoutId}";
        }

        return "Current culture null";
      }
    }


    public static string OsVersionInfo
    {
      get
      {
        try
        {
          return Environment.OSVersion.ToString();
        }
        catch( Exception e )
        {
          // Any failure while reading the OS version is returned as its message, so InitializeLog
          // still gets a line to write.
          return e.Message;
        }
      }
    }
  }
}
