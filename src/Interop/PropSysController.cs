/*
 * Sets a Windows shell property on a file to a GUID value through the property-system calls in
 * PropSysWrapper. One shared instance is built in the static constructor and returned by
 * GetInstance. SetFilePropertyValue resolves the property key from its canonical name, opens the
 * file's property store read-write, wraps the Guid in a PropVariant, then sets and commits it. Any
 * negative HRESULT is logged in decimal and hex and gives false.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Intel.DSA.CommonCore.Controllers;
using static Intel.DSA.CommonCore.Global;
using Interlocked = System.Threading.Interlocked;

namespace Intel.DSA.CommonCore.Interop {
	public class PropSysController : LoggingBaseClass {
		static readonly  PropSysController _instance;

		static PropSysController() {
			_instance = new PropSysController();
		}

		public static PropSysController GetInstance() {
			return _instance;
		}

		public bool SetFilePropertyValue(string filename, string propertyName, Guid value) {
			IPropertyStore propertyStore = null;
			try {
				var hr = PropSysWrapper.PSGetPropertyKeyFromName(propertyName, out var propertyKey);

				if (hr < 0) {
					Logging.TraceError(String.Format("PSGetPropertyKeyFromName({0}) failed: {1} (0x{2:X8})", propertyName, hr, (uint)hr), GetType());
					return false;
				}

				var IID_IPropertyStore = typeof (IPropertyStore).GUID;

				hr = PropSysWrapper.SHGetPropertyStoreFromParsingName(filename, IntPtr.Zero, GPS.READWRITE, ref IID_IPropertyStore, out propertyStore);

				if (hr < 0) {
					Logging.TraceError(String.Format("SHGetPropertyStoreFromParsingName({0}) failed: {1} (0x{2:X8})", filename, hr, (uint)hr), GetType());
					return false;
				}

				var propVariant = new PropVariant();
				PropSysWrapper.InitPropVariantFromCLSID(ref value, propVariant);

				hr = propertyStore.SetValue(ref propertyKey, propVariant);

				if (hr < 0) {
					Logging.TraceError(String.Format("propertyStore.SetValue({0}, {1}) failed: {2} (0x{3:X8})", propertyName, value, hr, (uint)hr), GetType());
					return false;
				}

				// SetValue changes only the open store; Commit writes the change to the file.
				hr = propertyStore.Commit();

				if (hr < 0) {
					Logging.TraceError(String.Format("propertyStore.Commit failed: {0} (0x{1:X8})", hr, (uint)hr), GetType());
					return false;
				}

				return true;
			}
			catch (Exception ex) {
				Logging.TraceError(String.Format("SetFilePropertyValue({0}, {1}, {2}) failed", filename, propertyName, value), ex, GetType());
				return false;
			}
			finally {
				// Runs on every exit and releases the COM store obtained above, including after a
				// failed SetValue or Commit.
				if (propertyStore != null) {
					Marshal.ReleaseComObject(propertyStore);
				}
			}
		}
	}
}
