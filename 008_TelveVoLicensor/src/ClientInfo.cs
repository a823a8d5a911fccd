/*
 * Holds the license that owns a client entry, plus that client's host name, which is read once
 * from the native record when the object is built.
 */
using System;

namespace TelveVo.Licensor
{
	class ClientInfo : IClientInfo
	{
		public unsafe ClientInfo(ILicenseInfo owner, client_info_struct* clientInfo)
		{
			this.owner = owner;
			// The host name is copied as a zero-terminated byte string starting 148 bytes into the
			// native record, so later changes to that memory do not affect it.
			this.hostName = new String((sbyte*)clientInfo + 148);
		}
        

		#region IClientInfo Members

		public virtual ILicenseInfo License
		{
			get { return owner; }
		}

		public virtual string HostName
		{
			get { return hostName; }
		}

		#endregion

		private ILicenseInfo owner;
		private string hostName;
	}
}
