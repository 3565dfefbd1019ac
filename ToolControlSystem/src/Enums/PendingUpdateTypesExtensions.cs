namespace ToolControlSystem.Enums
{
    public static class PendingUpdateTypesExtensions
    {
        /// <summary>
        /// Numeric bounds for remote request types; IsRemoteRequestType tests named members, not
        /// this range.
        /// </summary>
        public const int MIN_REMOTE_TYPE = 0x4000;
        public const int MAX_REMOTE_TYPE = 0x4040;

        /// <summary>
        /// Anything not listed, including values not defined in the enum, returns false rather than
        /// throwing.
        /// </summary>
        public static bool IsRemoteRequestType(this PendingUpdateTypes type)
        {
            switch (type)
            {
                case PendingUpdateTypes.IssuedToolLocationRemote:
                case PendingUpdateTypes.IssuedToolEmployeeRemote:
                case PendingUpdateTypes.ToolStatusSetRemote:
                case PendingUpdateTypes.ToolStatusClearRemote:
                case PendingUpdateTypes.IssuedToolLocationClearRemote:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Is this a remotedownload the should be marked as sent as soon as it is requested.  There is no acknowledge to these requests as results are not needed except on error
        /// </summary>
        public static bool SendToDeviceWithoutLocalDb(this PendingUpdateTypes type)
        {
            // Only Parameters updates are sent this way.
            if (type == PendingUpdateTypes.Parameters) return true;

            return false;
        }
    }
}
