using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using Common;

namespace ToolControlOperations
{
    /// <summary>
    /// Class used to extract major/sub/minor version and build number.
    /// </summary>
    public class SoftwareVersion
    {
        private readonly uint MajorVersion;
        private readonly uint SubVersion;
        private readonly uint MinorVersion;
        private readonly uint BuildNumber;

        /// <summary>
        /// Constructor that uses the full file version string to determine the sub-versions.
        /// If the file version is invalid (not supporting subs), throws exception.
        /// </summary>
        /// <param name="versionString"></param>
        public SoftwareVersion(string versionString)
        {
            string[] versionParts = versionString.Split(new char[] { '.' });

            if (versionParts.Length != 4)
            {
                throw new ArgumentException("versionString " + versionString + " is invalid");
            }
            else
            {
                // Throws on negative, non-numeric or too-large parts.
                MajorVersion = uint.Parse(versionParts[0]);
                SubVersion = uint.Parse(versionParts[1]);
                MinorVersion = uint.Parse(versionParts[2]);
                BuildNumber = uint.Parse(versionParts[3]);
            }
        }

        /// <summary>
        /// Determines if a particular version can update to this hardware
        /// </summary>
        /// <param name="newVersion"></param>
        /// <param name="hardware"></param>
        /// <returns></returns>
        private bool CanUpdateTo(SoftwareVersion newVersion, DeviceHardwareTypes hardware)
        {
            // The hardware argument does not affect the result.
            return CanUpdateTo(newVersion);
        }

        /// <summary>
        /// Determines if a version can update to the given version.
        /// </summary>
        /// <param name="newVersion"></param>
        /// <returns></returns>
        public bool CanUpdateTo(SoftwareVersion newVersion)
        {
            // Only the major number is compared; any equal or higher major version is allowed,
            // including lower minor or build numbers.
            if (MajorVersion > newVersion.MajorVersion)
            {
                Log.Write(Log.Type.Warning, "Cannot downgrade major software version");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Compares all four parts.
        /// </summary>
        public bool SameVersion(SoftwareVersion otherVersion)
        {
            return BuildNumber == otherVersion.BuildNumber &&
               MinorVersion == otherVersion.MinorVersion &&
               SubVersion == otherVersion.SubVersion &&
               MajorVersion == otherVersion.MajorVersion;
        }
   
        /// <summary>
        /// returnes list of unsupported hardware
        /// </summary>
        ///<param name="updateVersion"></param>
        /// <returns></returns>
        public List<DeviceHardwareTypes> UnsupportedHardware(SoftwareVersion updateVersion)
        {
            // With the current CanUpdateTo this returns either every hardware type or none.
            var allHardware = (DeviceHardwareTypes[])DeviceHardwareTypes.GetValues(typeof (DeviceHardwareTypes));
            var unsupported = new List<DeviceHardwareTypes>();
            foreach (DeviceHardwareTypes hardware in allHardware)
            {
                if (!CanUpdateTo(updateVersion, hardware))
                {
                    unsupported.Add(hardware);
                }
            }
            return unsupported;
        }

        public override string ToString()
        {

            return string.Format($"{MajorVersion}.{SubVersion}.{MinorVersion}.{BuildNumber}");
        }
    }
}
