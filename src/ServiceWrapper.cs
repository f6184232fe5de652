using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of T to the gateway server: host is its name or address, port its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/GatewayService"));
            Channel = factory.CreateChannel();
        }
    }
}
