using System;
using System.ServiceProcess;

namespace TelveVo.ModelDb
{
	/// <summary>
	/// Asks the system's service manager about a service.
	/// </summary>
	static class ServiceManager
	{
		/// <summary>
		/// False also when the service is not installed or the service manager can't be asked.
		/// </summary>
		internal static bool IsServiceRunning(string serviceName)
		{
			try
			{
				using (ServiceController service = new ServiceController(serviceName))
				{
					return service.Status == ServiceControllerStatus.Running;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
