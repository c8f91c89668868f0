using System.ServiceProcess;

namespace melsanix {
	/// <summary>
	/// Runs the app only as a Windows service; started directly, ServiceBase.Run does not host it.
	/// </summary>
	static class Program {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main(string[] args) 
        {
            DeviceManagerService service = new DeviceManagerService();
			ServiceBase[] ServicesToRun;
			ServicesToRun = new ServiceBase[] { service};
			
			ServiceBase.Run(ServicesToRun);
		}
	}
}
