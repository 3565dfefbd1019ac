/*
 * Bit flags: both pending gives FileTransfer | NonFileTransfer = 3, none gives NoData.
 */
using System;

namespace ToolControlSystem.Enums
{
    [Flags]
    public enum DeviceDataToServicePendingValues
    {
        NoData = 0,
        FileTransfer = 1 << 0,
        NonFileTransfer = 1 << 1,
    }
}
