namespace KactusDiscovery
{
    using System.ServiceModel;

    // Opens a WCF channel to a service of the Kactus application server:
    // net.tcp://<host:port>/<service name>, over net.tcp with no security.
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            Channel = factory.CreateChannel();
        }
    }
}
