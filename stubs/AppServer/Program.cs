// Stand-in for the application server, which can't be had here: it hosts AppServerService at
// net.tcp://localhost:{port}/IKSoPamalWCF until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;
using KSoPamalBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static ServiceHost Host(int port)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IKSoPamalWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKSoPamalWCF");
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            Host(int.Parse(args[0]));
            Console.WriteLine("AppServer en el puerto " + args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
