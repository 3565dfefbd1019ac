/*
 * Decides at startup whether disk write caching is turned off by combining a WMI listing of disk
 * drives with the per-device settings Windows keeps under the SCSI enumeration key in the
 * registry. GetActiveDiskDriveInfo supplies caption and media-type pairs. The main check narrows
 * these to fixed disks, then walks each bus and device key and matches the device's FriendlyName
 * against those captions. For each matching device it reads UserWriteCacheSetting and
 * CacheIsPowerProtected from Device Parameters\Disk and expects both to be 0. Three flags gathered
 * during the walk decide the boolean result, and unreadable or unmatched entries are logged and
 * skipped rather than failing the check.
 */
using Common;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace ToolControlOperations
{
    /// <summary>
    /// Class used to verify hard disk write caching has been disabled on all hard drives in the system.
    /// </summary>
    public static class HardDiskCacheChecker
    {
        /// <summary>
        /// Use this to check as part of application startup for hard disk write caching. 
        /// </summary>
        /// <returns></returns>
        public static bool CheckForCorrectHardDiskWriteCacheSettings()
        {
            // cacheFound and powerSettingFound record that at least one checked device had the
            // respective value 0; caches_non_zero records that any checked device had a value
            // other than 0, or none at all. All three feed the final decision.
            bool cacheFound = false;
            bool powerSettingFound = false;
            bool caches_non_zero = false;

            List<string> skippedEntries = new List<string>();

            // Relative to HKEY_LOCAL_MACHINE; the code treats each subkey under it as a bus, and
            // each subkey of a bus as a device instance.
            const string scsi_name = "SYSTEM\\CurrentControlSet\\Enum\\SCSI";
            const string devpar_name = @"Device Parameters";
            const string disk_name = "Disk";
            const string fname_name = "FriendlyName";
            const string user_writecache_setting_name = "UserWriteCacheSetting";
            const string cache_is_power_protected_name = "CacheIsPowerProtected";

            // Check for active drives we want to check for
            bool only_active_drives = true;
            // WMI failures are logged inside GetActiveDiskDriveInfo and show up here as an empty
            // list, which leads to the fallbacks below.
            var activeDrives = GetActiveDiskDriveInfo();
            Log.Write("Active drives detected:\n" + string.Join("\n", activeDrives.Select(ad => ad.Item1 + " (" + ad.Item2 + ")")));
            // The match is an exact string comparison against the MediaType text; only the
            // captions of matching drives are kept.
            var mediaTypeMatches = activeDrives.Where(ad => ad.Item2 == "Fixed hard disk media").Select(ad => ad.Item1).ToList();
            if (mediaTypeMatches.Count == 0)
            {
                Log.Write(Log.Type.Warning, "Did not find any active drives with MediaType = 'Fixed hard disk media'.  Using all detected drives.");
                mediaTypeMatches = activeDrives.Select(ad => ad.Item1).ToList();
            }
            // Reached only when WMI reported no drives at all; clearing only_active_drives makes
            // every registry device with a FriendlyName get checked.
            if (mediaTypeMatches.Count == 0)
            {
                only_active_drives = false;
                Log.Write(Log.Type.Warning, "Did not find any active drives at all.  Will check all existing registry entries for cache settings.");
            }
            
            try
            {
                // Registry64 selects the 64-bit registry view whatever the process bitness. Every
                // key below is opened read-only and disposed by its using block. There is no
                // catch, so registry exceptions reach the caller after the finally block has
                // logged the skipped entries.
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey scsi = key.OpenSubKey(scsi_name, RegistryKeyPermissionCheck.ReadSubTree))
                {
                    // A missing SCSI key is the only registry condition that fails the check
                    // outright.
                    if (scsi == null)
                    {
                        Log.Write(Log.Type.Error, "Expected registry key " + scsi_name + " not found");
                        return false; // just return false here - this is treated as a failure
                    }
                    string[] scsi_bus_names = scsi.GetSubKeyNames();
                    foreach (string scsi_bus_name in scsi_bus_names ) {
                        using (RegistryKey bus = scsi.OpenSubKey(scsi_bus_name, RegistryKeyPermissionCheck.ReadSubTree)) {
                            if (bus == null)
                            {
                                Log.Write(Log.Type.Warning, "Could not open registry sub key " + scsi_bus_name);
                                continue; // move on - this isn't a failure
                            }
                            string[] bus_device_names = bus.GetSubKeyNames();
                            foreach (var bus_device_name in bus_device_names)
                            {
                                using (RegistryKey dev = bus.OpenSubKey(bus_device_name, RegistryKeyPermissionCheck.ReadSubTree)) {
                                    // Devices skipped at this and the following continue
                                    // statements leave all three flags untouched, so on their own
                                    // they never turn the result false.
                                    if (dev == null)
                                    {
                                        Log.Write(Log.Type.Warning, "Could not open " + bus_device_name + " key in " + scsi_bus_name + "\nAssuming permissions issue or unexpected/malformed entry and skipping check");
                                        continue; // move on - this isn't a failure
                                    }

                                    // GetValue returns null for an absent value, and the
                                    // null-conditional keeps friendlyName null instead of
                                    // throwing.
                                    string friendlyName = dev.GetValue(fname_name)?.ToString();
                                    if (friendlyName == null)
                                    {
                                        Log.Write(Log.Type.Warning, "Expected " + fname_name + " key not found in " + scsi_bus_name + "/" + bus_device_name + "\nAssuming stale registry entry or external device and skipping check");
                                        continue; // move on - this isn't a failure
                                    }

                                    // Only check registry entries whose FriendlyName matches an active drive
                                    if (only_active_drives && mediaTypeMatches.FirstOrDefault(td => td == friendlyName) == null)
                                    {
                                        // The filter compares FriendlyName with the WMI captions
                                        // using exact, case-sensitive equality; names that don't
                                        // match are collected and logged once in the finally
                                        // block.
                                        skippedEntries.Add(friendlyName);
                                        continue;
                                    }

                                    using (RegistryKey params_root = dev.OpenSubKey(devpar_name, RegistryKeyPermissionCheck.ReadSubTree)) {
                                        if (params_root == null)
                                        {
                                            Log.Write(Log.Type.Warning, "Expected " + devpar_name + " key not found in " + scsi_bus_name + "/" + bus_device_name);
                                            continue; // move on - this isn't a failure
                                        }
                                        using (RegistryKey params_disk = params_root.OpenSubKey(disk_name, RegistryKeyPermissionCheck.ReadSubTree)) {
                                            if (params_disk == null)
                                            {
                                                // A device without the Disk subkey is logged as
                                                // presumably cached but, unlike a non-zero value,
                                                // does not set caches_non_zero.
                                                Log.Write(Log.Type.Warning, "Assuming hard drive disk caching has not been disabled.\nMissing '" + disk_name + "' sub key under " + scsi_name + "/" + scsi_bus_name + "/" + bus_device_name + "/" + devpar_name);
                                                continue; // move on - this isn't a failure
                                            }
                                            // The cast gives null when the value is absent, and
                                            // null does not equal 0, so a missing value takes the
                                            // else branch and counts as enabled. A value of 1
                                            // likewise sets caches_non_zero.
                                            int? user_writecache_setting = (int?)params_disk.GetValue(user_writecache_setting_name);
                                            // setting will be 0 if caching has been disabled
                                            if (user_writecache_setting == 0)
                                            {
                                                cacheFound = true;
                                                Log.Write("Confirmed hard drive disk caching is DISABLED for " + scsi_bus_name + "/" + bus_device_name);
                                            }
                                            else
                                            {
                                                caches_non_zero = true;
                                                Log.Write(Log.Type.Warning, "Hard drive disk caching is unexpectedly ENABLED for " + scsi_bus_name + "/" + bus_device_name + ".  Expected " + user_writecache_setting_name + " key value setting of 0");
                                            }

                                            // setting will be 0 if PLP has been disabled
                                            int? power_setting = (int?)params_disk.GetValue(cache_is_power_protected_name);

                                            // Same rule as the cache setting: only an explicit 0
                                            // passes, and an absent or other value sets
                                            // caches_non_zero.
                                            if (power_setting == 0)
                                            {
                                                powerSettingFound = true;
                                                Log.Write("Confirmed hard drive disk caching power option for " + scsi_bus_name + "/" + bus_device_name);
                                            }
                                            else
                                            {
                                                caches_non_zero = true;
                                                Log.Write(Log.Type.Warning, "Hard drive disk caching power option is unexpected value for " + scsi_bus_name + "/" + bus_device_name + ".  Expected " + cache_is_power_protected_name + " key value setting of 0");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally {
                // Runs even after the early return or an exception, so any collected skipped names
                // are logged.
                if (skippedEntries.Count > 0)
                {
                    Log.Write("Assuming stale registry entry or external drive and skipping check for entries with no active drive match:\n"+string.Join(",",skippedEntries));
                }
            }

            // Example: drive A has both values 0 and drive B has UserWriteCacheSetting 1. Both
            // found flags are true but caches_non_zero is also true, so the result is false. If
            // every device was skipped, neither found flag is set and the result is false as well.
            if (cacheFound && powerSettingFound)
            {
                return !caches_non_zero;
            } else
            {
                return false;
            }
        }

        /// <summary>
        /// Uses a WMI query to get the caption and media type of each disk drive.
        /// </summary>
        /// <returns></returns>
        private static List<(string, string)> GetActiveDiskDriveInfo()
        {
            // Each tuple holds Caption as Item1 and MediaType as Item2; the main check compares
            // Item1 against registry FriendlyName values.
            var resultList = new List<(string,string)>();
            try
            {
                // Only the two properties used by the caller are requested from Win32_DiskDrive.
                var instance = new ManagementObjectSearcher("Select Caption, MediaType from Win32_DiskDrive");
                var drives = instance.Get();

                foreach (var drive in drives)
                {
                    resultList.Add((drive["Caption"].ToString(), drive["MediaType"].ToString()));
                }
            }
            catch (Exception ex)
            {
                // An exception, including one from calling ToString on a missing property, stops
                // collection. Drives added before it are still returned, and an empty list tells
                // the caller nothing was found.
                Log.Write(ex);
            }
            return resultList;
        }
    }
}
