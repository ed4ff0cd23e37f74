using System.ServiceProcess;

namespace RENLEREN.VoucherPublisher.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // ServiceBase.Run blocks until this single service stops.
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new VoucherPublisherSVC()
            };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
