using System;
using System.Runtime.Serialization;

namespace TelveVo.Licensor
{
	/// <summary>
	/// Some general license exception occurred.
	/// </summary>
	[Serializable()]
	public class LicenseException : System.Exception
	{
		/// <summary>
		/// The runtime calls this through reflection when it rebuilds a serialized
		/// LicenseException, for example after it crosses an AppDomain boundary. Without it,
		/// deserialization fails with a SerializationException. System.Exception restores the
		/// message and inner exception from info. It stays protected so each derived licence
		/// exception can chain to it.
		/// </summary>
		protected LicenseException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// Some general license exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// Some general license exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseException(string message) : base(message)
		{}

		/// <summary>
		/// Some general license exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseException() : base (I18n.GetString(122))
		{}
	}

	/// <summary>
	/// Some general license system exception occurred.
	/// </summary>
	[Serializable()]
	public class LicenseSystemException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip. Any field added to this type must also be read here and
		/// written in a GetObjectData override.
		/// </summary>
		protected LicenseSystemException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// Some general license system exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseSystemException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// Some general license system exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseSystemException(string message) : base(message)
		{}

		/// <summary>
		/// Some general license system exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseSystemException() : base (I18n.GetString(123))
		{}
	}

	/// <summary>
	/// Some general license server exception occurred.
	/// </summary>
	[Serializable()]
	public class LicenseServerException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip. The type stays catchable as LicenseException.
		/// </summary>
		protected LicenseServerException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// Some general license server exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseServerException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// Some general license server exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseServerException(string message) : base(message)
		{}

		/// <summary>
		/// Some general license server exception occurred. Look at the inner exception for detailed information about the cause.
		/// </summary>
		public LicenseServerException() : base (I18n.GetString(124))
		{}
	}

	/// <summary>
	/// The license is invalid for some reason or another.
	/// </summary>
	[Serializable()]
	public class InvalidLicenseException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. LicenseExpiredException chains to it, so it must stay
		/// protected rather than private.
		/// </summary>
		protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// The license is invalid for some reason or another.
		///  </summary>
		public InvalidLicenseException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// The license is invalid for some reason or another.
		///  </summary>
		public InvalidLicenseException(string message) : base(message)
		{}

		/// <summary>
		/// The license is invalid for some reason or another.
		///  </summary>
		public InvalidLicenseException() : base (I18n.GetString(125))
		{}
	}

	/// <summary>
	/// The license has expired.
	/// </summary>
	public class LicenseExpiredException : InvalidLicenseException
	{
		/// <summary>
		/// Chains to InvalidLicenseException's serialization constructor so the stored message and
		/// inner exception come back as they were written. Catch blocks for InvalidLicenseException
		/// also receive this type.
		/// </summary>
		protected LicenseExpiredException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// The license has expired.
		/// </summary>
		public LicenseExpiredException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// The license has expired.
		/// </summary>
		public LicenseExpiredException(string message) : base(message)
		{}

		/// <summary>
		/// The license has expired.
		/// </summary>
		public LicenseExpiredException() : base (I18n.GetString(101))
		{}
	}

	/// <summary>
	/// The requested license is already in use.
	/// </summary>
	[Serializable()]
	public class LicenseInUseException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip.
		/// </summary>
		protected LicenseInUseException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// The requested license is already in use.
		/// </summary>
		public LicenseInUseException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// The requested license is already in use.
		/// </summary>
		public LicenseInUseException(string message) : base(message)
		{}

		/// <summary>
		/// The requested license is already in use.
		/// </summary>
		public LicenseInUseException() : base (I18n.GetString(113))
		{}
	}

	/// <summary>
	/// The requested function is not supported by the license suite.
	/// </summary>
	[Serializable()]
	public class NotSupportedByLicenseException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip.
		/// </summary>
		protected NotSupportedByLicenseException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// The requested function is not supported by the license suite.
		/// </summary>
		public NotSupportedByLicenseException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// The requested function is not supported by the license suite.
		/// </summary>
		public NotSupportedByLicenseException(string message) : base(message)
		{}

		/// <summary>
		/// The requested function is not supported by the license suite.
		/// </summary>
		public NotSupportedByLicenseException() : base (I18n.GetString(126))
		{}
	}

	/// <summary>
	/// Some error in the code (probably due to use of an illegal license handle)
	/// </summary>
	[Serializable()]
	public class CodeErrorException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip.
		/// </summary>
		protected CodeErrorException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// Some error in the code (probably due to use of an illegal license handle)
		/// </summary>
		public CodeErrorException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// Some error in the code (probably due to use of an illegal license handle)
		/// </summary>
		public CodeErrorException(string message) : base(message)
		{}

		/// <summary>
		/// Some error in the code (probably due to use of an illegal license handle)
		/// </summary>
		public CodeErrorException() : base (I18n.GetString(110))
		{}
	}

	/// <summary>
	/// There were not enough commuter licenses available to satisfy the request.
	/// </summary>
	[Serializable()]
	public class CommuterLicensesNotAvailableException : LicenseException
	{
		/// <summary>
		/// Deserialization entry point. It chains to LicenseException so the message and inner
		/// exception survive a round trip.
		/// </summary>
		protected CommuterLicensesNotAvailableException(SerializationInfo info, StreamingContext context) : base (info, context)
		{}

		/// <summary>
		/// There were not enough commuter licenses available to satisfy the request.
		/// </summary>
		public CommuterLicensesNotAvailableException(string message, Exception innerException) : base (message, innerException)
		{}

		/// <summary>
		/// There were not enough commuter licenses available to satisfy the request.
		/// </summary>
		public CommuterLicensesNotAvailableException(string message) : base(message)
		{}

		/// <summary>
		/// There were not enough commuter licenses available to satisfy the request.
		/// </summary>
		public CommuterLicensesNotAvailableException() : base (I18n.GetString(136))
		{}
	}
}
