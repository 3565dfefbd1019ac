using System.Threading;
using System.Threading.Tasks;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware
{
    /// <summary>
    /// A board of the HAL mocks: every command sent to it is answered with success after 10 ms.
    /// </summary>
    public class HardwareCommandProviderMock : IHardwareCommandExecuter
    {
        public void SendCommandToDevice(IHardwareCommandProvider provider)
        {
            Task.Run(() =>
            {
                Thread.Sleep(10);
                provider.ProcessResponse(new byte[2]);
                provider.Finished();
            });
        }

        public void Dispose()
        {
        }
    }
}
