/*
 * Builds a snapshot of one license from the native license and feature records, and offers the
 * actions that go through RequestHandler: check in, check out, issue a remote commuter code, clean
 * an expired commuter code, and remove from the server. Fixed fields are read at record offsets in
 * the constructor, and extra product data is parsed from a comma-separated name=value note. The
 * client list and commuted count are fetched lazily by GetClientsRequest and cached, with
 * commuterCount -1 meaning not yet fetched; check-in and check-out reset that cache.
 */
using System;
using System.Security;
using System.Security.Permissions;
using TelveVo.Licensor.Utility;
using Microsoft.Win32;

namespace TelveVo.Licensor
{
	internal unsafe class LicenseInfo : ILicenseInfo
	{
		private string featureName;
		private string featureVersion;
		private string productKey;
		private string productName;
		private string licenseHash;
		private IClientInfo[] clients;
		private DateTime productKeyExpirationDate;
		private DateTime startDate;
		private DateTime expirationDate;
		private TimeSpan expirationTimeLeft;
		private ExpirationType productKeyExpirationType;
		private ExpirationType expirationType;
		private LicenseType licenseType;
		private int trialDaysCount;
		private int leaseTimeDays;
		private int licenseCount;
		private int maxCheckOutDays;
		private int commuterCount;
		private bool isValid;
		private bool isLeased;
		private bool isRenewable;

		public LicenseInfo(license_info_struct* info, feature_info_struct* finfo)
		{
			DateTime tmpDateTime;
			char[] trimChars;
			char[] partSplitChars;
			int noteStringCount;
			int noteStringIndex;
			int l, m;
			int tmpI;
			long tmpL;
			string licenseNote = null;
			trimChars = null;
			partSplitChars = null;
			string[] noteStrings = null;
			SfntStringFilter decoder = null;
			string tmpS;
			string[] nameValuePair;
			string fName = null;
			string fValue = null;

			productName = "";
			productKey = "";

			featureName = new string((sbyte*) ((byte*) info + 4));
			featureVersion = new string((sbyte*) ((byte*) info + 69));
			isValid = true;
			startDate = UnixDateTime.Decode(*((int*) ((byte*) info + 142))).ToLocalTime();
			// A value of 1 here selects the trial branch, where the days left are read from
			// another field; zero or fewer days left makes the license not requestable.
			if (*((int*) ((byte*) info + 134)) == 1)
			{
				// Trial license
				expirationType = ExpirationType.TrialPeriod;
				expirationTimeLeft = TimeSpan.FromDays(*((int*) ((byte*) info + 1697)));
				isValid = (*((int*) ((byte*) info + 1697)) > 0);
			}
			else
			{
				// An end time of -1 means no end date; any other value is decoded as Unix time,
				// and a date already past makes the license invalid.
				if (*((int*) ((byte*) info + 146)) == -1)
				{
					expirationType = ExpirationType.Perpetual;
				}
				else
				{
					expirationType = ExpirationType.EndDate;
					expirationDate = UnixDateTime.Decode(*((int*) ((byte*) info + 146))).ToLocalTime();
					if (expirationDate < DateTime.Now)
					{
						isValid = false;
					}
				}
			}

			licenseHash = new string((sbyte*) ((byte*) info + 1713));

			// The type comes from two fields: whether the first is zero separates network from
			// standalone, and a nonzero second field marks the commuter variant; for example first
			// 0 and second 5 gives CommuterLicense, first 1 and second 0 gives StandaloneLicense.
			if (*((int*) ((byte*) info + 946)) == 0)
			{
				if (*((int*) ((byte*) info + 1241)) != 0)
				{
					licenseType = LicenseType.CommuterLicense;
				}
				else
				{
					licenseType = LicenseType.NetworkLicense;
				}
			}
			else
			{
				if (*((int*) ((byte*) info + 1241)) != 0)
				{
					licenseType = LicenseType.CommuterCode;
				}
				else
				{
					licenseType = LicenseType.StandaloneLicense;
				}
			}

			licenseCount = *((int*) ((byte*) info + 150));
			commuterCount = -1;
			clients = null;
			maxCheckOutDays = *((int*) ((byte*) info + 1245));
			// The license count is capped by the feature record's count, e.g. 10 in the license
			// and 4 in the feature gives 4; a count below 1 makes the license invalid.
			if (*((int*) ((byte*) finfo + 148)) < licenseCount)
			{
				licenseCount = *((int*) ((byte*) finfo + 148));
			}

			if (licenseCount < 1)
			{
				isValid = false;
			}

			licenseNote = new string((sbyte*) ((byte*) info + 337));

			trimChars = new char[1];
			trimChars[0] = ',';

			partSplitChars = new char[1];
			partSplitChars[0] = '=';


			// The note is split on commas into fields, and each field is split on its first '='
			// only, so a value may itself contain '='.
			noteStrings = licenseNote.Split(trimChars);

			noteStringCount = 0;
			noteStringIndex = 0;
			// LeaseTimeDays stays -1 when the note has no parsable leaseTimeDays field.
			leaseTimeDays = -1;
			decoder = new SfntStringFilter();

			productKeyExpirationType = ExpirationType.Perpetual;

			foreach (string s in noteStrings)
			{
				tmpS = s;
				nameValuePair = tmpS.Split(partSplitChars, 2);

				fName = nameValuePair[0].Trim();
				if (nameValuePair.Length == 2)
				{
					// Values are decoded with SfntStringFilter; a field without '=' leaves fValue
					// as set by the previous field.
					fValue = ((BinaryStringEncoding) decoder).DecodeString(nameValuePair[1].Trim());
				}

				// Empty and unrecognised names are ignored.
				if (fName.Length > 0)
					{
						if (fName == "productKey")
					{
						productKey = fValue;
					}
						else if (fName == "isLeased")
					{
						if (int.TryParse(fValue, out tmpI))
						{
							noteStringCount = tmpI;
						}
					}
						else if (fName == "leaseTimeDays")
					{
						if (int.TryParse(fValue, out tmpI))
						{
							leaseTimeDays = tmpI;
						}
					}
					else if (fName == "isRenewable")
					{
						if (int.TryParse(fValue, out tmpI))
						{
							noteStringIndex = tmpI;
						}
					}
					else if (fName == "expirationDate")
					{
						// This value is a DateTime.ToBinary number, not Unix time; only a parsable
						// value switches the product key expiry from Perpetual to EndDate.
						if (long.TryParse(fValue, out tmpL))
						{
							productKeyExpirationType = ExpirationType.EndDate;
							tmpDateTime = DateTime.FromBinary(tmpL);
							productKeyExpirationDate = tmpDateTime;
						}
					}
					else if (fName == "productName")
					{
						productName = fValue;
					}
				}
			}

			// Any nonzero parsed value counts as true, e.g. a note value decoding to 2 gives
			// IsLeased true.
			if (noteStringCount != 0)
			{
				m = 1;
			}
			else
			{
				m = 0;
			}
			isLeased = (m != 0);
			if (noteStringIndex != 0)
			{
				l = 1;
			}
			else
			{
				l = 0;
			}
			isRenewable = (l != 0);
		}

		#region ILicenseInfo Members

		public string FeatureName
		{
			get { return this.featureName; }
		}

		public string FeatureVersion
		{
			get { return this.featureVersion; }
		}

		public DateTime StartDate
		{
			get { return this.startDate; }
		}

		public ExpirationType Expiration
		{
			get { return this.expirationType; }
		}

		public DateTime ExpirationDate
		{
			get { return this.expirationDate; }
		}

		public TimeSpan ExpirationTimeLeft
		{
			get { return this.expirationTimeLeft; }
		}

		public bool CanRequest
		{
			// False when the trial has no days left, the end date has passed, or the license count
			// is below 1.
			get { return this.isValid; }
		}

		public bool IsCommuterCode
		{
			get
			{
				return ((licenseType == LicenseType.CommuterCode) || (licenseType == LicenseType.RemoteCommuterCode));
			}
		}

		public bool IsNetworkLicense
		{
			get
			{
				return ((licenseType == LicenseType.CommuterLicense) || (licenseType == LicenseType.NetworkLicense));
			}
		}

		public int LicenseCount
		{
			get { return this.licenseCount; }
		}

		public LicenseType Type
		{
			get { return this.licenseType; }
		}

		public int CommuterCount
		{
			// The first read runs a GetClientsRequest, as does the next read after
			// resetClientInfo.
			get
			{
				if (commuterCount < 0)
				{
					getClients();
				}

				return commuterCount;
			}
		}

		public int MaximumCheckOutTimeDays
		{
			get { return this.maxCheckOutDays; }
		}

		public bool IsLeased
		{
			get { return isLeased; }
		}

		public int LeaseTimeDays
		{
			get { return leaseTimeDays; }
		}

		public bool IsRenewable
		{
			get { return isRenewable; }
		}

		public string ProductKey
		{
			get { return productKey; }
		}

		public string ProductName
		{
			get { return productName; }
		}

		public ExpirationType ProductKeyExpiration
		{
			get { return productKeyExpirationType; }
		}

		public DateTime ProductKeyExpirationDate
		{
			get { return productKeyExpirationDate; }
		}

		public string LicenseHash
		{
			get { return licenseHash; }
		}

		public IClientInfo[] Clients
		{
			// Shares the cache with CommuterCount, so one request fills both.
			get
			{
				if (commuterCount < 0)
				{
					getClients();
				}

				return clients;
			}
		}

		public void CheckIn()
		{
			// Only CommuterCode licenses can be checked in; any other type throws before a request
			// is sent.
			if (licenseType != LicenseType.CommuterCode)
			{
				throw new InvalidOperationException(I18n.GetString(128));
			}

			RequestHandler.ExecuteRequest(new CheckInLicenseRequest(this));
		}

		public void CheckOut(int checkOutTimeDays)
		{
			// Checking out needs a CommuterLicense, one of the two network types.
			if (licenseType != LicenseType.CommuterLicense)
			{
				throw new InvalidOperationException(I18n.GetString(118));
			}

			RequestHandler.ExecuteRequest(new CheckOutLicenseRequest(this, checkOutTimeDays));
		}

		public string IssueRemoteCommuterCode(string targetMachineLockCode, int checkOutTimeDays)
		{
			IssueRemoteCommuterCodeRequest request = null;
			string code;

			// Issuing a remote code needs a CommuterLicense as well.
			if (licenseType != LicenseType.CommuterLicense)
			{
				throw new InvalidOperationException(I18n.GetString(118));
			}

			request = new IssueRemoteCommuterCodeRequest(this, targetMachineLockCode, checkOutTimeDays);

			RequestHandler.ExecuteRequest(request);

			code = request.RemoteCommuterCode;

			return code;
		}

		public void CleanExpiredCommuterCode()
		{
			CleanExpiredCommuterCodeRequest request = null;

			// IsCommuterCode also admits RemoteCommuterCode.
			if (!IsCommuterCode)
			{
				throw new InvalidOperationException(I18n.GetString(129));
			}

			request = new CleanExpiredCommuterCodeRequest(this);

			RequestHandler.ExecuteRequest(request);
		}

		public void RemoveFromServer()
		{
			RemoveLicenseRequest request = null;

			// The hash read from the license record is passed with feature name and version to
			// pick the license to remove.
			request = new RemoveLicenseRequest(this.featureName, this.featureVersion, this.licenseHash);

			RequestHandler.ExecuteRequest(request);
		}

		#endregion

		/// <summary>
		/// Marks the client cache stale; check-in and check-out requests call this after they run,
		/// so the next read of Clients or CommuterCount fetches again.
		/// </summary>
		public void resetClientInfo()
		{
			commuterCount = -1;
			clients = null;
		}

		/// <summary>
		/// Fills both cached values from one request; the count comes from the feature record, so
		/// it stays 0, not -1, when that record is missing, and that still counts as fetched.
		/// </summary>
		private void getClients()
		{
			GetClientsRequest request = null;
			request = new GetClientsRequest(this);
			RequestHandler.ExecuteRequest(request);
			clients = request.Clients;
			commuterCount = request.CommutedLicenses;
		}

	}
}
