using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of T to the gateway server: valueA is its host, valueB its TCP port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/GatewayService"));
            Channel = factory.CreateChannel();
        }
    }
}
