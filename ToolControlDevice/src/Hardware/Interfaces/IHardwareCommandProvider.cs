using System;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Interfaces
{
    public interface IHardwareCommandProvider
    {
        HardwareCommands GetHardwareCommand();
        byte[] GetCommandPayload();
        bool ProcessResponse(byte[] responsePayload);
        void Finished();

        HardwareResponseCodes Response { get; }
        Action<CommandResults> ResultsCallback { get; set; }
        string DeviceID { get; set; }
        int TimeoutMillisecs { get; set; }
    }
}
