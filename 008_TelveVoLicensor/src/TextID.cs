namespace TelveVo.Licensor
{
	/// <summary>
	/// Messages for the native status codes (see Request.ProcessError); the texts are in I18n.
	/// </summary>
	internal enum TextID : uint
	{
		Err110LicenseInUse = 1000,
		Err124NotSupported,
		Err125CommuterTicketInUse,
		Err13TrialPeriodExpired,
		Err18InvalidLicense,
		Err197LSBadPassThroughData,
		Err1InvalidLicense,
		Err3355447302LSWrongFlagFile,
		Err3355447304LSQuotaExceeded,
		Err36InvalidBufferSize,
		Err37InvalidExpirationDate,
		Err3PermInvalid,
		Err4096InvalidLicense,
		Err5PermFilled,
		ErrorsCodeError,
		ErrorsInvalidLicense,
		ErrorsLicenseExpired,
		ErrorsLicenseServer,
		ErrorsUnknown
	}

	/// <summary>
	/// Named messages of the licensor itself; the texts are in I18n.
	/// </summary>
	internal enum I18nId : uint
	{
		LicenseRequestComponentInvalidOperation = 900,
		LicensorDecodeLicenseError
	}
}
