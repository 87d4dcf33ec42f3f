/*
 * Entry point that hands the single Service1 instance to the service control manager, which then
 * drives its OnStart and OnStop.
 */
using System.ServiceProcess;

namespace OneKeyStartServer
{
    static class Program
    {
        /// <summary>

        /// 应用程序的主入口点。

        /// </summary>

        static void Main()
        {
            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] 
			{ 
				new Service1() 
			};

            ServiceBase.Run(ServicesToRun);
        }
    }
}
