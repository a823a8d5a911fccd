// STAND-IN for the native licensing runtime (and the licence server behind it), which cannot be had
// here. It holds only the calls that TelveVo.Licensor makes and keeps only its own state (started or
// not, which store is contacted). It holds no licence and cannot verify a native licence code, so it
// refuses everything: licence requests, renewals and additions fail with an invalid-licence status,
// enumerations find no entry, and a configured licence server is never reached.

public static unsafe class Module1
{
	/// <summary>Returned by the enumerations once the index is past the last entry.</summary>
	public const uint NoMoreEntries = 0xFFFFFFFF;
	/// <summary>No valid licence (an invalid-licence status).</summary>
	public const uint NoLicense = 18;
	/// <summary>The configured licence server cannot be reached (a licence-server status).</summary>
	public const uint ServerUnreachable = 82;
	/// <summary>The runtime was not started (a licensing-system status).</summary>
	public const uint NotInitialized = 0x2001;

	static int started;
	static string contactServer;
	static readonly object sync = new object();

	// The status of a call that needs the contacted store.
	static uint Store()
	{
		lock (sync)
		{
			if (started == 0)
				return NotInitialized;
			return contactServer != null ? ServerUnreachable : 0;
		}
	}

	// The status of a call that needs a licence: refused once the store is reached.
	static uint Refuse()
	{
		uint status = Store();
		return status != 0 ? status : NoLicense;
	}

	public static uint VLSinitialize()
	{
		lock (sync) { started++; }
		return 0;
	}

	public static uint VLScleanup()
	{
		lock (sync)
		{
			if (started == 0)
				return NotInitialized;
			started--;
			return 0;
		}
	}

	/// <summary>Chooses the store: null is the local store, else "host:port" of a licence server.</summary>
	public static uint VLSuseServer(string server)
	{
		lock (sync)
		{
			if (started == 0)
				return NotInitialized;
			contactServer = server;
			return 0;
		}
	}

	/// <summary>No handle is ever granted: the licence is refused wherever it is asked for.</summary>
	public static uint LSRequest(string featureName, string featureVersion, uint* handle)
	{
		*handle = 0;
		lock (sync) { return started == 0 ? NotInitialized : NoLicense; }
	}

	public static uint LSRelease(uint handle)
	{
		lock (sync) { return started == 0 ? NotInitialized : NoLicense; }
	}

	public static uint LSUpdate(uint handle, int units, int reserved1, int reserved2, void* challenge)
	{
		lock (sync) { return started == 0 ? NotInitialized : NoLicense; }
	}

	public static uint VLSgetLicenseInfo(string featureName, string featureVersion, int index, void* info)
	{
		return Enumerate();
	}

	public static uint VLSgetFeatureInfo(string featureName, string featureVersion, int index, void* info)
	{
		return Enumerate();
	}

	public static uint VLSgetClientInfo(string featureName, string featureVersion, int index, void* info)
	{
		return Enumerate();
	}

	// The store holds no entry, so every enumeration ends at once.
	static uint Enumerate()
	{
		uint status = Store();
		return status != 0 ? status : NoMoreEntries;
	}

	public static uint VLSaddFeature(string featureLine)
	{
		return Refuse();
	}

	public static uint VLSremoveFeature(string featureName, string featureVersion, string licenseHash)
	{
		return Refuse();
	}

	public static uint VLSaddCommuterCode(string commuterCode)
	{
		return Refuse();
	}

	public static uint VLScheckOut(string featureName, string featureVersion, int days)
	{
		return Refuse();
	}

	public static uint VLScheckIn(string featureName, string featureVersion)
	{
		return Refuse();
	}

	public static uint VLScleanExpiredCommuterCode(string featureName, string featureVersion)
	{
		return Refuse();
	}

	public static uint VLSissueRemoteCommuterCode(string featureName, string featureVersion,
		string lockCode, int days, out string commuterCode)
	{
		commuterCode = null;
		return Refuse();
	}

	/// <summary>A lock code is only issued by a licensed runtime: never here.</summary>
	public static uint VLSgetLockCode(string machineId, out string lockCode)
	{
		lockCode = null;
		return Refuse();
	}

	public static uint VLSrevokeByFeature(string featureName, string featureVersion, int count,
		string password, out string revocationTicket)
	{
		revocationTicket = null;
		return Refuse();
	}

	public static uint VLSrevokeByPermission(string permissionTicket, string affectedFeatures,
		out string revocationTicket)
	{
		revocationTicket = null;
		return Refuse();
	}

	/// <summary>The server's details are only known once it is reached: never here.</summary>
	public static uint VLSgetServerInfo(out string hostName, out string ipAddress,
		out string serverProduct, out string serverVersion)
	{
		hostName = ipAddress = serverProduct = serverVersion = null;
		uint status = Store();
		return status != 0 ? status : ServerUnreachable;
	}
}
