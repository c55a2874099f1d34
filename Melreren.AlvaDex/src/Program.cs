/*
 * Entry point that hands one service instance to ServiceBase.Run, which blocks while it runs.
 */
using System.ServiceProcess;

namespace Melreren.AlvaDex
{
    static class Program
    {
        static void Main()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[] { new AlvaDexService() };

            ServiceBase.Run(ServicesToRun);
        }
    }
}
