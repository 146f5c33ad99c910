// Stand-in for Managed DirectX's DirectPlay and its lobby (Microsoft.DirectX.DirectPlay), which
// no registry serves. The lobby launches Flight Simulator 2004, a host program that is not
// rebuilt here: ConnectApplication reports on standard output what it was asked to launch, and
// then reports the application as connected. Only the members that FSDirectPlay calls are here;
// there is no network.
using System;

namespace Microsoft.DirectX.DirectPlay
{
	public class Address
	{
		public static readonly Guid ServiceProviderTcpIp = Guid.NewGuid();

		public string Hostname;
		public int Port;
		public Guid ServiceProvider;

		public Address(string hostname, int port)
		{
			Hostname = hostname;
			Port = port;
		}
	}
}

namespace Microsoft.DirectX.DirectPlay.Lobby
{
	public enum ConnectFlags { LaunchNew = 1 }

	public enum SessionStatusFlags { Connected = 1 }

	public class ConnectionSettings
	{
		public Address[] DeviceAddresses;
		public Address HostAddress;
		public string PlayerName;

		public void SetDeviceAddresses(Address[] addresses)
		{
			DeviceAddresses = addresses;
		}
	}

	public class ConnectInformation
	{
		public ConnectFlags Flags;
		public Guid GuidApplication;
		public ConnectionSettings ConnectionSettings;
		public bool UseConnectionSettings;
	}

	public class SessionStatusMessage
	{
		public SessionStatusFlags Status;
	}

	public class SessionStatusEventArgs : EventArgs
	{
		public SessionStatusMessage Message = new SessionStatusMessage();
	}

	public delegate void SessionStatusEventHandler(object sender, SessionStatusEventArgs e);

	public class Client
	{
		private int lastHandle = 0;

		public event SessionStatusEventHandler SessionStatus;

		/// <summary>
		/// Stands for the lobby launching the application and the application joining: prints what
		/// it was handed, raises SessionStatus with Connected and returns a new non-zero handle.
		/// </summary>
		public int ConnectApplication(ConnectInformation info, int timeout, object context)
		{
			ConnectionSettings settings = info.ConnectionSettings;
			Console.WriteLine("DirectPlay lobby: launching {0} ({1}) for player {2}, host {3}:{4}",
				info.GuidApplication, info.Flags, settings.PlayerName,
				settings.HostAddress.Hostname, settings.HostAddress.Port);
			int handle = ++lastHandle;
			SessionStatusEventArgs e = new SessionStatusEventArgs();
			e.Message.Status = SessionStatusFlags.Connected;
			if (SessionStatus != null)
				SessionStatus(context, e);
			return handle;
		}

		public void ReleaseApplication(int handle)
		{
			Console.WriteLine("DirectPlay lobby: released application {0}", handle);
		}
	}
}
