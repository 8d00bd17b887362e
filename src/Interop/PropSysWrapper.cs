using System;
using System.Runtime.InteropServices;

namespace Intel.DSA.CommonCore.Interop {
	/// <summary>
	/// propsys.dll and shell32.dll functions of the property system
	/// </summary>
	public static class PropSysWrapper {
		[DllImport("propsys.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern int PSGetPropertyKeyFromName(string pszCanonicalName, out PropertyKey propkey);

		[DllImport("propsys.dll", ExactSpelling = true)]
		public static extern int InitPropVariantFromCLSID(ref Guid clsid, [Out] PropVariant ppropvar);

		[DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
		public static extern int SHGetPropertyStoreFromParsingName(
			string pszPath,
			IntPtr pbc,
			GPS flags,
			ref Guid riid,
			[MarshalAs(UnmanagedType.Interface)] out IPropertyStore ppv);
	}
}
