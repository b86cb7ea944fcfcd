// Stand-in for the robot controller's connection: its environment, its storage devices, and the
// connection and mastership events, which it raises on demand. It simulates; it is not the
// controller.
using System;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Dcl
{
	internal enum ConnectionStatus
	{
		Connected
	}

	[Flags]
	internal enum MastershipType
	{
		Rapid = 1
	}

	internal enum StorageDeviceType
	{
		Parameters
	}

	internal class StorageDeviceInfo
	{
		public StorageDeviceInfo(string name, StorageDeviceType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; private set; }
		public StorageDeviceType Type { get; private set; }
	}

	internal class Controller : IDisposable
	{
		public class ConnectionArgs : EventArgs
		{
			public ConnectionStatus Status { get; set; }
		}

		public class MastershipPrivilegesArgs : EventArgs
		{
			public MastershipType Privileges { get; set; }
			public bool RequestType { get; set; }
		}

		public delegate void ConnectionHandler(object sender, ConnectionArgs args);
		public delegate void MastershipPrivilegesHandler(object sender, MastershipPrivilegesArgs mp);

		public event ConnectionHandler Connection;
		public event MastershipPrivilegesHandler MasterShipOtherClient;

		static List<Controller> _connected = new List<Controller>();

		public Controller()
		{
			lock (_connected)
			{
				_connected.Add(this);
			}
		}

		/// <summary>
		/// INTERNAL is the folder of the registries, RELEASE the system folder.
		/// </summary>
		public void GetEnvVariable(string name, ref string value)
		{
			switch (name)
			{
				case "INTERNAL":
					value = SimulatedController.InternalFolder;
					break;
				case "RELEASE":
					value = SimulatedController.SystemFolder;
					break;
				default:
					throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "GetEnvVariable", "No variable " + name);
			}
		}

		public List<StorageDeviceInfo> GetStorageDevices()
		{
			return new List<StorageDeviceInfo> { new StorageDeviceInfo("/hd0a", StorageDeviceType.Parameters) };
		}

		/// <summary>
		/// Simulates a reconnect: every connection raises Connection with the status Connected.
		/// </summary>
		public static void SimulateReconnect()
		{
			foreach (Controller c in Connected())
			{
				c.Connection?.Invoke(c, new ConnectionArgs { Status = ConnectionStatus.Connected });
			}
		}

		/// <summary>
		/// Simulates another client's request for RAPID mastership on every connection.
		/// </summary>
		public static void SimulateMastershipRequest()
		{
			foreach (Controller c in Connected())
			{
				c.MasterShipOtherClient?.Invoke(c, new MastershipPrivilegesArgs { Privileges = MastershipType.Rapid, RequestType = true });
			}
		}

		static Controller[] Connected()
		{
			lock (_connected)
			{
				return _connected.ToArray();
			}
		}

		public void Dispose()
		{
			lock (_connected)
			{
				_connected.Remove(this);
			}
		}
	}
}
