using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds a WCF client channel for the contract T at net.tcp://HOST:PORT/NAME, where NAME is
    /// the contract's interface name without its leading I.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string host, string port)
        {
            string name = typeof(T).Name.Substring(1);
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + host + ":" + port + "/" + name);
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }
    }
}
