using System;

namespace Intel.DSA.CommonCore.Interop {
	/// <summary>
	/// GETPROPERTYSTOREFLAGS
	/// </summary>
	[Flags]
	public enum GPS {
		DEFAULT = 0x0,
		READWRITE = 0x2
	}
}
