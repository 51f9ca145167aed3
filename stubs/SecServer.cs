// Stand-in for the Security server COM object (SecServer, strgxi.dll on Windows), which these
// machines lack: the configured license servers come from the environment variable LSHOST
// (comma-separated server names), the servers to force from LSFORCEHOST.
using System;

namespace Interop.SECSERVEROBJECTLib
{
	public class SecServer : ICSSCommute
	{
		public string GetConfiguredServerList(out string forceServers)
		{
			forceServers = Environment.GetEnvironmentVariable("LSFORCEHOST");
			return Environment.GetEnvironmentVariable("LSHOST");
		}
	}
}
