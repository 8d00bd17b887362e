using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop {
	/// <summary>
	/// PROPVARIANT, passed by reference to the property system
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class PropVariant {
		public ushort vt;
		public ushort wReserved1;
		public ushort wReserved2;
		public ushort wReserved3;
		public IntPtr p;
		public int p2;
	}
}
