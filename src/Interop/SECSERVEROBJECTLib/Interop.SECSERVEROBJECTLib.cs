/*
 * Declares a COM interface, matched by its GUID and reached through IUnknown, whose one method
 * returns a string and outputs another.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.SECSERVEROBJECTLib
{
	[ComImport]
	[Guid("1460FDB9-752B-11D4-B067-0090271CF383")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[TypeIdentifier]
	public interface ICSSCommute
	{
		/// <summary>
		/// Both strings cross as COM BSTRs, which the runtime converts to managed strings.
		/// </summary>
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetConfiguredServerList([MarshalAs(UnmanagedType.BStr)] out string forceServers);
	}
}
