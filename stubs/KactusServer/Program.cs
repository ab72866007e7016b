// Stand-in for the Kactus application server, which can't be had here: hosts the
// library's own contract IKNmMnoatWCF over net.tcp until its standard input ends.
namespace KactusServer
{
    using System;
    using System.ServiceModel;
    using KNmMnoatBD.ServiceReference;

    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = Open(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("Kactus application server stand-in at " + host.Description.Endpoints[0].Address.Uri + "; end standard input to stop");
            Console.In.ReadToEnd();
            host.Close();
        }

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KactusService));
            host.AddServiceEndpoint(typeof(IKNmMnoatWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/KNmMnoatWCF");
            host.Open();
            return host;
        }
    }
}
