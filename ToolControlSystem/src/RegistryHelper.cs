/*
 * Reads a string value from the registry, trying the 64-bit view first and then the 32-bit view.
 */
using Microsoft.Win32;

namespace ToolControlSystem
{
  public static class RegistryHelper
  {
    public static string GetRegistryValue( RegistryHive hive,
                                           string path,
                                           string keyName )
    {
      string? returnValue;
      using( RegistryKey baseKey = RegistryKey.OpenBaseKey( hive, RegistryView.Registry64 ) )
      {
        using( RegistryKey? ikey = baseKey.OpenSubKey( path, RegistryKeyPermissionCheck.ReadSubTree ) )
        {
          returnValue = (string?)ikey?.GetValue( keyName, "default" );
        }
      }

      // A missing key gives null and a missing value gives the "default" sentinel. Either one
      // triggers the 32-bit lookup, as does a stored value that is literally "default".
      if( returnValue == null || returnValue.Equals( "default" ) )
      {
        using( RegistryKey baseKey = RegistryKey.OpenBaseKey( hive, RegistryView.Registry32 ) )
        {
          using( RegistryKey? ikey = baseKey.OpenSubKey( path, RegistryKeyPermissionCheck.ReadSubTree ) )
          {
            returnValue = (string?)ikey?.GetValue( keyName, "default" );
          }
        }
      }

      // If the 32-bit lookup also finds nothing, the result is null for a missing key or "default"
      // for a missing value.
      return returnValue!;
    }
  }
}
