/*
 * Reports fixed safety options to a COM host through IObjectSafety. Every query answers that the
 * object is safe for untrusted callers and for untrusted data, whatever interface id is asked
 * about. Requests to change the options return success but change nothing. SPTokenFunc inherits
 * this class to get that behaviour.
 */
using System;
using System.Runtime.InteropServices;

namespace SPComComponent
{
	[ComVisible(true), Serializable]
	public enum ObjectSafetyOptions
	{
		INTERFACESAFE_FOR_UNTRUSTED_CALLER = 1,
		INTERFACESAFE_FOR_UNTRUSTED_DATA = 2,
		INTERFACE_USES_DISPEX = 4,
		INTERFACE_USES_SECURITY_MANAGER = 8,
	}

	[Guid("CB5BDC81-93C1-11CF-8F20-00805F2CD064"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IObjectSafety
	{
		[PreserveSig]
		long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions);
		[PreserveSig]
		long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions);
	}

	public class IObjectSafetyImpl: IObjectSafety
	{
		/// <summary>
		/// Flags 1 | 2 give the mask 3, which is returned as both the supported and the enabled
		/// options.
		/// </summary>
		ObjectSafetyOptions m_options = 
			ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_CALLER |
			ObjectSafetyOptions.INTERFACESAFE_FOR_UNTRUSTED_DATA;
		
		public long GetInterfaceSafetyOptions(ref Guid iid, out int pdwSupportedOptions, out int pdwEnabledOptions)
		{
			pdwSupportedOptions = (int)m_options;
			pdwEnabledOptions = (int)m_options;

			return 0;
		}

		public long SetInterfaceSafetyOptions(ref Guid iid, int dwOptionSetMask, int dwEnabledOptions)
		{
			return 0 ;
		}
	}
}
