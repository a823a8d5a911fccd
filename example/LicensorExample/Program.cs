using System;
using TelveVo.Licensor;

namespace LicensorExample
{
	/// <summary>
	/// What a host does with the licensing library: initialise, request a licence for a feature,
	/// print the outcome, terminate. Over the runtime stand-in the licence is always refused.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			string feature = args.Length > 0 ? args[0] : "eCat";
			string version = args.Length > 1 ? args[1] : "1.0";
			Licensor licensor = new Licensor();

			licensor.InitializeAsClient();
			try
			{
				ILicense license = licensor.RequestLicense(feature, version);
				Console.WriteLine("License granted for {0} {1}.", license.FeatureName, license.FeatureVersion);
				license.Release();
				return 0;
			}
			catch (LicenseException e)
			{
				Console.WriteLine("License refused for {0} {1}: {2} ({3})", feature, version, e.Message, e.GetType().Name);
				return 1;
			}
			finally
			{
				licensor.Terminate();
			}
		}
	}
}
