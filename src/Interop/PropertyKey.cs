using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop {
	/// <summary>
	/// PROPERTYKEY: a property's format identifier and property identifier
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct PropertyKey {
		public Guid fmtid;
		public uint pid;
	}
}
