using System;
using System.ServiceModel;
using ToolControlSystem.Interfaces;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// Builds the WCF channel factories through which the device reaches the central service, from
    /// the address the device's parameters hold: the duplex device service on the service port,
    /// with the device's callback handler, and the file stream service on the streaming port the
    /// service hands out when the device connects. useHttps turns on transport security.
    /// </summary>
    public static class ServiceConnector
    {
        private const string DEVICE_SERVICE_PATH = "DeviceService";
        private const string STREAM_SERVICE_PATH = "FileStreamService";

        public static DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(string serviceUrl, int servicePort, bool useHttps, IDeviceServiceCallback callbackHandler)
        {
            var binding = new NetTcpBinding(useHttps ? SecurityMode.Transport : SecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                ReceiveTimeout = TimeSpan.MaxValue
            };
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            return new DuplexChannelFactory<IDeviceService>(new InstanceContext(callbackHandler), binding,
                new EndpointAddress($"net.tcp://{serviceUrl}:{servicePort}/{DEVICE_SERVICE_PATH}"));
        }

        /// <summary>
        /// The stream service of the service listening on servicePort, reached on its streaming
        /// port; files go through it as streams, so the binding streams both ways.
        /// </summary>
        public static ChannelFactory<IFileStreamService> MakeStreamChannelFactory(string serviceUrl, int streamingPort, int servicePort, bool useHttps)
        {
            var binding = new NetTcpBinding(useHttps ? SecurityMode.Transport : SecurityMode.None)
            {
                TransferMode = TransferMode.Streamed,
                MaxReceivedMessageSize = long.MaxValue,
                SendTimeout = TimeSpan.FromMinutes(30),
                ReceiveTimeout = TimeSpan.FromMinutes(30)
            };

            return new ChannelFactory<IFileStreamService>(binding,
                new EndpointAddress($"net.tcp://{serviceUrl}:{streamingPort}/{STREAM_SERVICE_PATH}/{servicePort}"));
        }

        public static IFileStreamService MakeStreamProxyConnection(string serviceUrl, int streamingPort, int servicePort, bool useHttps)
        {
            return MakeStreamChannelFactory(serviceUrl, streamingPort, servicePort, useHttps).CreateChannel();
        }
    }
}
