using System;
using System.ServiceModel;
using System.Threading;

namespace Landmark.ImageService
{
    public class Program
    {
        /// <summary>
        /// Hosts the FileAccess service as the configuration
        /// settings describe it until the process is ended.
        /// </summary>
        public static void Main()
        {
            ServiceHost host = new ServiceHost(typeof(FileAccess));
            host.Open();
            foreach (var endpoint in host.Description.Endpoints)
                Console.WriteLine("Listening on " + endpoint.Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
