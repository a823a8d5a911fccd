namespace TelveVo.Licensor
{
	/// <summary>
	/// One licence record as the native licensing runtime fills it in. It is read only through
	/// pointers at fixed byte offsets (see LicenseInfo): +4 feature name, +69 version, +134 trial
	/// flag, +142 start, +146 end, +150 count, +337 note, +946 standalone flag, +1241 commuter flag,
	/// +1245 maximum check-out days, +1697 trial days left, +1713 licence hash.
	/// </summary>
	internal unsafe struct license_info_struct
	{
		public fixed byte Data[1780];
	}

	/// <summary>
	/// One feature record as the native runtime fills it in: +4 feature name, +69 version,
	/// +148 licence count, +152 issued, +156 commuted and +160 commuter licences available.
	/// </summary>
	internal unsafe struct feature_info_struct
	{
		public fixed byte Data[164];
	}

	/// <summary>
	/// One client of a licence as the native runtime fills it in: +148 host name.
	/// </summary>
	internal unsafe struct client_info_struct
	{
		public fixed byte Data[216];
	}
}
