// Stand-in for the robot controller's object browser: lists the domains, types and instances of
// the simulated controller's configuration. It simulates; it is not the controller.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
	internal enum RobObjectInfoType
	{
		Domain,
		Item,
		Instance
	}

	/// <summary>
	/// One object below a url.
	/// </summary>
	internal class RobObjectInfo
	{
		public RobObjectInfo(string name, string url, RobObjectInfoType type)
		{
			Name = name;
			Url = url;
			Type = type;
		}

		public string Name { get; private set; }
		public string Url { get; private set; }
		public RobObjectInfoType Type { get; private set; }
	}

	internal class ObjectBrowser : IDisposable
	{
		/// <summary>
		/// The domains of the configuration, the types of a domain or the instances of a type.
		/// </summary>
		public void GetChildren(string url, out RobObjectInfo[] children)
		{
			lock (SimulatedController.Lock)
			{
				string[] parts = SimulatedController.Parts(url);
				IEnumerable<string> names;
				RobObjectInfoType type;
				switch (parts.Length)
				{
					case 0:
						names = SimulatedController.Domains.Keys;
						type = RobObjectInfoType.Domain;
						break;
					case 1:
						names = SimulatedController.Domain(parts[0]).Keys;
						type = RobObjectInfoType.Item;
						break;
					case 2:
						names = SimulatedController.Type(parts).Select(i => i["Name"]);
						type = RobObjectInfoType.Instance;
						break;
					default:
						throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "GetChildren", "No children below " + url);
				}
				children = names.Select(n => new RobObjectInfo(n, url.TrimEnd('/') + "/" + n, type)).ToArray();
			}
		}

		public void Dispose()
		{
		}
	}
}
