// STAND-IN for Extensibility.dll (the Office add-in host interface), which can't be had here.
// Only what the add-in and its host example use.
using System;

namespace Extensibility
{
	/// <summary>How the host loads an add-in.</summary>
	public enum ext_ConnectMode
	{
		ext_cm_Startup = 1
	}

	/// <summary>Why the host unloads an add-in.</summary>
	public enum ext_DisconnectMode
	{
		ext_dm_HostShutdown = 0
	}

	/// <summary>The calls a host makes on an add-in through its life.</summary>
	public interface IDTExtensibility2
	{
		void OnConnection(object Application, ext_ConnectMode ConnectMode, object AddInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode RemoveMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}
