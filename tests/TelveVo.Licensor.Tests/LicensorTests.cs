/*
 * Runs the licensing API as a client would and checks that requests are refused with the right
 * exception types. xUnit builds a new instance per test: the constructor initialises the licensor
 * as client with no network server, and Dispose terminates it. Further tests cover the store's
 * server settings and persisted configuration, MachineId round trips, the mapping of native status
 * codes to exceptions, parsing of decoded licence strings, and requests through the static
 * RequestHandler from several threads.
 */
using System;
using System.Text;
using System.Threading;
using TelveVo.Licensor;
using Xunit;

// The licensor keeps its state in statics (RequestHandler), so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveVo.Licensor.Tests
{
	/// <summary>
	/// The licensing jobs as a host runs them, over the runtime stand-in (stubs/LicensingRuntime),
	/// which holds no licence and refuses every request.
	/// </summary>
	public class LicensorTests : IDisposable
	{
		readonly Licensor licensor = new Licensor();
		readonly ILicenseStore store;

		public LicensorTests()
		{
			licensor.InitializeAsClient();
			store = licensor.LicenseStore;
			// Every test begins with the network server off on port 5093, the same settings
			// ConfigurationIsWrittenAndReadBack writes back.
			store.SetNetworkServer(false, null, 5093);
		}

		public void Dispose()
		{
			licensor.Terminate();
		}

		[Fact]
		public void InitializeAndTerminateFollowTheShareCount()
		{
			Assert.True(licensor.IsInitialized);
			Assert.Equal(InitializationMode.Client, licensor.Mode);
			// A second InitializeAsClient adds a share, so one Terminate leaves the licensor
			// initialised; the next Terminate drops the last share, after which requests and
			// LicenseStore throw InvalidOperationException.
			licensor.InitializeAsClient();
			licensor.Terminate();
			Assert.True(licensor.IsInitialized);

			licensor.Terminate();
			Assert.False(licensor.IsInitialized);
			Assert.Throws<InvalidOperationException>(() => licensor.RequestLicense("Feature", "1.0"));
			Assert.Throws<InvalidOperationException>(() => licensor.LicenseStore);
			// Initialising again gives Dispose's Terminate a share to drop.
			licensor.InitializeAsClient();
			Assert.True(licensor.IsInitialized);
		}

		[Fact]
		public void RequestLicenseIsRefusedWithTheMappedException()
		{
			Assert.Throws<InvalidLicenseException>(() => licensor.RequestLicense("Feature", "1.0"));
			// Turning a server on does not change the outcome, and a refused request leaves the
			// ref response null.
			store.SetNetworkServer(true, "licence-host.invalid", 5093);
			string response = null;
			Assert.Throws<InvalidLicenseException>(() => licensor.RequestLicense("Feature", "1.0", "challenge", ref response));
			Assert.Null(response);
		}

		[Fact]
		public void HeartbeatOfAHandleNotGrantedIsRefused()
		{
			// Handle 7 was never granted, so heartbeat and release are both refused.
			License license = new License(licensor, 7, "Feature", "1.0");
			string response = null;
			Assert.Throws<InvalidLicenseException>(() => license.Assert(null, ref response));
			Assert.Throws<InvalidLicenseException>(() => license.Release());
			// IsValid is not cleared by those refusals.
			Assert.True(license.IsValid);
		}

		[Fact]
		public void QueriesFindNoValidLicense()
		{
			Assert.Empty(store.GetAllLicenses(LicenseLocations.All));
			Assert.Empty(store.GetLicensesForFeature(LicenseLocations.LocalStore, "Feature", "1.0"));
			Assert.Empty(store.GetInfoForAllFeatures(LicenseLocations.All));
		}

		[Fact]
		public void AddLicenseNotValidlySignedIsRefused()
		{
			// The forged code has a bracketed prefix, a colon, then Base64 text in the
			// decoded-licence shape; it is refused with CodeErrorException like a code with no
			// closing bracket, and the local store stays empty.
			string forged = "[ab12]:" + Convert.ToBase64String(Encoding.ASCII.GetBytes("\"Feature\" version \"1.0\"#a,b,c!"));
			Assert.Throws<CodeErrorException>(() => store.AddLicense(forged));
			Assert.Throws<CodeErrorException>(() => store.AddLicense("[ab12 no end"));
			Assert.Empty(store.GetAllLicenses(LicenseLocations.LocalStore));
		}

		[Fact]
		public void NetworkServerIsSetAndNeverReached()
		{
			Assert.Equal(NetworkServerStatus.ServerNotDefined, store.ServerStatus);
			Assert.Null(store.GetServerInfo());

			// After a server is set, the status becomes ServerNotConnected; a server query returns
			// nothing without changing that status, and GetServerInfo throws instead of returning
			// null.
			store.SetNetworkServer(true, "licence-host.invalid", 7001);
			Assert.True(store.UseNetworkServer);
			Assert.Equal("licence-host.invalid", store.NetworkServerHost);
			Assert.Equal(7001, store.NetworkServerPort);
			Assert.Equal(NetworkServerStatus.ServerNotConnected, store.ServerStatus);
			Assert.Empty(store.GetAllLicenses(LicenseLocations.LicenseServer));
			Assert.Equal(NetworkServerStatus.ServerNotConnected, store.ServerStatus);
			Assert.Throws<LicenseServerException>(() => store.GetServerInfo());
		}

		[Fact]
		public void ConfigurationIsWrittenAndReadBack()
		{
			// PersistLicenses belongs to the concrete LicenseStore, so the interface is cast to
			// reach it.
			store.SetNetworkServer(true, "licence-host.invalid", 7002);
			((LicenseStore)store).PersistLicenses();
			// Resetting the store before reading shows the values come back from what was written.
			store.SetNetworkServer(false, null, 0);

			licensor.ReadConfigurationSettings();
			Assert.True(store.UseNetworkServer);
			Assert.Equal("licence-host.invalid", store.NetworkServerHost);
			Assert.Equal(7002, store.NetworkServerPort);

			// Writing the default settings back keeps the test host out of the configuration later
			// tests read.
			store.SetNetworkServer(false, null, 5093);
			((LicenseStore)store).PersistLicenses();
		}

		[Fact]
		public void MachineIdGenerateParseAndValidate()
		{
			MachineId id = MachineId.Generate("host", new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, new byte[] { 42, 43, 44 });
			MachineId parsed = MachineId.Parse(id.ToString());
			Assert.Equal("host", parsed.HostName);
			Assert.Equal(id.ToString(), parsed.ToString());
			Assert.True(parsed.IsValid);

			char c = parsed.IdPart[0];
			// Replacing every occurrence of IdPart's first character no longer matches the
			// checksum, so IsValid is false; a string with only two colon-separated parts makes
			// Parse throw InvalidCastException.
			string changed = parsed.IdPart.Replace(c, c == 'A' ? 'B' : 'A');
			Assert.False(new MachineId(null, changed, parsed.Secret, parsed.Checksum).IsValid);
			Assert.Throws<InvalidCastException>(() => MachineId.Parse("only:two"));
		}

		[Fact]
		public void LockCodeIsRefused()
		{
			MachineId id = MachineId.Generate(null, new byte[] { 1, 2, 3, 4, 5 }, new byte[] { 1 });
			// ThrowsAny also passes when a subclass of LicenseException is thrown.
			Assert.ThrowsAny<LicenseException>(() => id.LockCode);
		}

		[Fact]
		public void ProcessErrorMapsNativeStatusesToLicenseExceptions()
		{
			// Status 0 returns without throwing; each other code maps to its own exception type,
			// and an unmapped code such as 9999 gives LicenseSystemException with the code in its
			// message.
			Request.ProcessError(0);
			Assert.Throws<LicenseExpiredException>(() => Request.ProcessError(0xC800000D));
			Assert.Throws<InvalidLicenseException>(() => Request.ProcessError(15));
			Assert.Throws<LicenseServerException>(() => Request.ProcessError(82));
			Assert.Throws<CodeErrorException>(() => Request.ProcessError(0x1142));
			Assert.Throws<LicenseInUseException>(() => Request.ProcessError(110));
			LicenseSystemException e = Assert.Throws<LicenseSystemException>(() => Request.ProcessError(9999));
			Assert.Contains("9999", e.Message);
		}

		[Fact]
		public void DecodedLicenseStringsGiveFeatureAndExpiry()
		{
			string name, version;
			DateTime? expires;
			bool exclusive;
			// After '#' come the quoted name, "version" and the quoted version, then a date field
			// and an exclusive or shared flag; "Mar 7,2024" gives an expiry at 23:59:59 that day.
			Assert.True(Licensor.ParseDecodedString("x#\"Feature\" version \"2.0\", Mar 7,2024,exclusive",
				out name, out version, out expires, out exclusive));
			Assert.Equal("Feature", name);
			Assert.Equal("2.0", version);
			Assert.Equal(new DateTime(2024, 3, 7, 23, 59, 59), expires);
			Assert.True(exclusive);
			Assert.True(Licensor.ParseDecodedString("x#\"Feature\" version \"2.0\",y,shared",
				out name, out version, out expires, out exclusive));
			// A field that is not a date, "y", gives no expiry.
			Assert.Null(expires);
			Assert.False(exclusive);
			// With only one field after the version, parsing fails and name is set to null.
			Assert.False(Licensor.ParseDecodedString("x#\"Feature\" version \"2.0\",y",
				out name, out version, out expires, out exclusive));
			Assert.Null(name);
		}

		[Fact]
		public void BackToBackRequestsOnSeveralThreadsAreAllRefused()
		{
			Exception failed = null;
			// Three background threads each request up to 60000 times. The first failed
			// Assert.Throws is caught into failed, which stops every loop. Background threads do
			// not keep the test process alive if one hangs.
			var threads = new Thread[3];
			for (int t = 0; t < threads.Length; ++t)
			{
				threads[t] = new Thread(() =>
				{
					try
					{
						for (int i = 0; i < 60000 && failed == null; ++i)
							Assert.Throws<InvalidLicenseException>(() => licensor.RequestLicense("Feature", "1.0"));
					}
					catch (Exception e) { failed = e; }
				}) { IsBackground = true };
				threads[t].Start();
			}
			foreach (Thread thread in threads)
				Assert.True(thread.Join(60000));
			Assert.Null(failed);
		}

		[Fact]
		public void WaitForRequestRethrowsWhenTheRequestHasAlreadyCompleted()
		{
			// The request goes straight to the static RequestHandler. After it completes,
			// WaitForRequest must still rethrow the stored InvalidLicenseException.
			RequestLicenseRequest request = new RequestLicenseRequest("Feature", "1.0");
			RequestHandler.QueueRequest(request);
			Assert.True(SpinWait.SpinUntil(() => request.GetState() == RequestState.Completed, 10000));
			Assert.Throws<InvalidLicenseException>(() => RequestHandler.WaitForRequest(request));
		}
	}
}
