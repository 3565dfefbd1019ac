using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.ServiceInterface
{
    /// <summary>
    /// Makes the channel factories of the central service from its connection info: the device's or
    /// the admin client's service endpoint (with the callbacks) on the service port, over TCP, or over HTTPS when the service is
    /// reached that way; the file stream endpoint on the streaming port over TCP, or on the service's
    /// HTTPS port. Messages and streams may be as large as the service sends.
    /// </summary>
    public static class ServiceConnector
    {
        public const string DEVICE_SERVICE_PATH = "DeviceService";
        public const string ADMIN_CLIENT_SERVICE_PATH = "AdminClientService";
        public const string FILE_STREAM_SERVICE_PATH = "FileStreamService";

        public static DuplexChannelFactory<IDeviceService> MakeDeviceChannelFactory(string serviceUrl, int servicePort, bool useHttps, IDeviceServiceCallback callbackHandler)
        {
            return MakeDuplexChannelFactory<IDeviceService>(serviceUrl, servicePort, useHttps, callbackHandler, DEVICE_SERVICE_PATH);
        }

        public static DuplexChannelFactory<IAdminClientService> MakeAdminChannelFactory(string serviceUrl, int servicePort, bool useHttps, IAdminClientServiceCallback callbackHandler)
        {
            return MakeDuplexChannelFactory<IAdminClientService>(serviceUrl, servicePort, useHttps, callbackHandler, ADMIN_CLIENT_SERVICE_PATH);
        }

        private static DuplexChannelFactory<T> MakeDuplexChannelFactory<T>(string serviceUrl, int servicePort, bool useHttps, object callbackHandler, string path)
        {
            Binding binding = useHttps ? (Binding)ConfigureLimits(new NetHttpsBinding()) : ConfigureLimits(new NetTcpBinding(SecurityMode.None));
            var factory = new DuplexChannelFactory<T>(new InstanceContext(callbackHandler), binding,
                new EndpointAddress(MakeUri(serviceUrl, servicePort, useHttps, path)));
            RaiseObjectGraphLimit(factory.Endpoint);
            return factory;
        }

        /// <summary>
        /// Over HTTPS the streams go through the service port; over TCP through the streaming port.
        /// </summary>
        public static ChannelFactory<IFileStreamService> MakeStreamChannelFactory(string serviceUrl, int streamingPort, int servicePort, bool useHttps)
        {
            Binding binding;
            if (useHttps)
            {
                binding = ConfigureLimits(new BasicHttpsBinding { TransferMode = TransferMode.Streamed });
            }
            else
            {
                binding = ConfigureLimits(new NetTcpBinding(SecurityMode.None) { TransferMode = TransferMode.Streamed });
            }
            var factory = new ChannelFactory<IFileStreamService>(binding,
                new EndpointAddress(MakeUri(serviceUrl, useHttps ? servicePort : streamingPort, useHttps, FILE_STREAM_SERVICE_PATH)));
            RaiseObjectGraphLimit(factory.Endpoint);
            return factory;
        }

        public static IFileStreamService MakeStreamProxyConnection(string serviceUrl, int streamingPort, int servicePort, bool useHttps)
        {
            return MakeStreamChannelFactory(serviceUrl, streamingPort, servicePort, useHttps).CreateChannel();
        }

        private static Uri MakeUri(string serviceUrl, int port, bool useHttps, string path)
        {
            return new UriBuilder(useHttps ? Uri.UriSchemeHttps : Uri.UriSchemeNetTcp, serviceUrl, port, path).Uri;
        }

        private static T ConfigureLimits<T>(T binding) where T : Binding
        {
            switch (binding)
            {
                case NetTcpBinding tcp:
                    tcp.MaxReceivedMessageSize = int.MaxValue;
                    tcp.MaxBufferSize = int.MaxValue;
                    tcp.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                    break;
                case NetHttpsBinding netHttps:
                    netHttps.MaxReceivedMessageSize = int.MaxValue;
                    netHttps.MaxBufferSize = int.MaxValue;
                    netHttps.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                    break;
                case BasicHttpsBinding basicHttps:
                    basicHttps.MaxReceivedMessageSize = int.MaxValue;
                    basicHttps.MaxBufferSize = int.MaxValue;
                    basicHttps.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                    break;
            }
            return binding;
        }

        private static void RaiseObjectGraphLimit(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                var serializer = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (serializer != null)
                {
                    serializer.MaxItemsInObjectGraph = int.MaxValue;
                }
            }
        }
    }
}
