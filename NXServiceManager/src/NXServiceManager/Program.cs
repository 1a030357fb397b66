/*
 * Entry point that handles the install, uninstall and restart verbs sent by NXServiceInstaller's
 * elevated relaunches. Any other first argument, such as the service name appended to ImagePath,
 * or no argument at all, runs NXService under the service control manager.
 */
using System.ServiceProcess;


namespace NXServiceManager
{
	static class Program
	{
		static void Main( params string[] args )
		{
            if (args != null && args.Length > 0)
            {
                switch (args[0])
                {
                    case "install":
                        // The arguments arrive as service name, then executable command, in the
                        // order Install formats them.
                        NXServiceInstaller.Internal_Install(args[1], args[2]);
                        return;

                    case "uninstall":
                        NXServiceInstaller.Internal_Uninstall(args[1]);
                        return;
                    case "restart":
                        NXServiceInstaller.Internal_Restart(args[1]);
                        // Like the other verbs this returns, so after restarting the process
                        // does not go on to ServiceBase.Run.
                        return;
                }
            }
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { new NXService() };
            ServiceBase.Run(ServicesToRun);
		}
	}
}
