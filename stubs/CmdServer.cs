// Stand-in for the robot controller's command channel: answers the configuration commands from
// the simulated controller's database. It simulates; it is not the controller.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Gets and sets attributes of the configuration objects named by url.
	/// </summary>
	internal class CmdServer : IDisposable
	{
		public static CmdServer CreateCmdServer()
		{
			return new CmdServer();
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// The value of a "-name" argument, quoted or not.
		/// </summary>
		static string Argument(string arguments, string name)
		{
			Match m = Regex.Match(arguments, "-" + name + @"\s+(?:""([^""]*)""|(\S+))");
			if (!m.Success)
			{
				throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Argument", "Missing -" + name);
			}
			return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
		}

		public void Get(string url, string attribute, string parameter, out string value)
		{
			lock (SimulatedController.Lock)
			{
				string[] parts = SimulatedController.Parts(url);
				List<Dictionary<string, string>> type = parts.Length == 2 || parts.Length == 4 ? SimulatedController.Type(parts) : null;
				value = string.Empty;
				switch (attribute + parts.Length)
				{
					case "Value4":
						Dictionary<string, string> instance = SimulatedController.Instance(type, parts[2]);
						if (instance == null)
						{
							throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Get", "No instance " + parts[2]);
						}
						if (!instance.TryGetValue(parts[3], out value))
						{
							throw SimulatedController.Error(ReturnCodeRobAPI.ParameterNotPresent, "Get", "No parameter " + parts[3]);
						}
						break;
					case "ChangeCount0":
						value = SimulatedController.ChangeCount.ToString();
						break;
					case "Info0":
						value = string.Format("<{0} {1} {2}>", SimulatedController.Domains.Count, SimulatedController.TotalMemory, SimulatedController.TotalMemory - SimulatedController.UsedMemory());
						break;
					case "FileInspect0":
						try
						{
							Dictionary<string, List<Dictionary<string, string>>> types;
							value = SimulatedController.ReadCfg(SimulatedController.LocalPath(Argument(parameter, "File")), out types);
						}
						catch (GeneralException e)
						{
							System.IO.File.WriteAllText(SimulatedController.LocalPath(Argument(parameter, "ErrorFile")), e.Message);
							throw;
						}
						break;
					case "SaveAs1":
						SimulatedController.WriteCfg(parts[0], SimulatedController.LocalPath(Argument(parameter, "File")));
						break;
					case "ValidateInstanceAdd2":
					case "ValidateInstances2":
						string name = Argument(parameter, attribute == "ValidateInstances" ? "Instances" : "Instance");
						if (SimulatedController.Instance(type, name) != null)
						{
							throw SimulatedController.Error(ReturnCodeRobAPI.ParameterError, attribute, "The type holds " + name);
						}
						break;
					case "ValidateInstanceDelete2":
						if (SimulatedController.Instance(type, Argument(parameter, "Instance")) == null)
						{
							throw SimulatedController.Error(ReturnCodeRobAPI.ParameterError, attribute, "The type does not hold " + Argument(parameter, "Instance"));
						}
						break;
					default:
						throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_OP_NOT_PERMITTED, "Get", attribute + " is not a command for " + url);
				}
			}
		}

		public void Set(string url, string attribute, string value)
		{
			string result;
			Set(url, attribute, value, out result);
		}

		/// <summary>
		/// Changes the configuration, raises the change count and tells its subscribers.
		/// </summary>
		public void Set(string url, string attribute, string value, out string result)
		{
			lock (SimulatedController.Lock)
			{
				string[] parts = SimulatedController.Parts(url);
				List<Dictionary<string, string>> type = parts.Length >= 2 ? SimulatedController.Type(parts) : null;
				Dictionary<string, string> instance = parts.Length >= 3 ? SimulatedController.Instance(type, parts[2]) : null;
				if (parts.Length >= 3 && instance == null)
				{
					throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Set", "No instance " + parts[2]);
				}
				result = string.Empty;
				switch (attribute + parts.Length)
				{
					case "Value4":
						instance[parts[3]] = value;
						break;
					case "Value2" when value == "1":
						result = type.Count.ToString();
						type.Add(new Dictionary<string, string> { { "Name", result } });
						break;
					case "Value3" when value == string.Empty:
						type.Remove(instance);
						break;
					case "CreateDefaultInstance2":
						Get(url, "ValidateInstanceAdd", value, out result);
						type.Add(new Dictionary<string, string> { { "Name", Argument(value, "Instance") } });
						break;
					case "Reset1":
						SimulatedController.Reset(parts[0]);
						break;
					case "Load0":
						Dictionary<string, List<Dictionary<string, string>>> types;
						string domain = SimulatedController.ReadCfg(SimulatedController.LocalPath(Argument(value, "File")), out types);
						SimulatedController.Apply(domain, types, Argument(value, "FileOp") == "Replace");
						break;
					default:
						throw SimulatedController.Error(ReturnCodeRobAPI.RAPI_ERR_OP_NOT_PERMITTED, "Set", attribute + " is not a command for " + url);
				}
				SimulatedController.ChangeCount++;
			}
			EventServer.Notify("ChangeCount");
		}
	}
}
