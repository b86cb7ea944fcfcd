// Stand-in for the robot controller, a device these machines lack: its system folder, the
// configuration database it holds in memory and the file system it sees. It simulates; it is
// not the controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The simulated controller: one configuration database a process, shared by every
	/// connection and booted from the system folder on first use.
	/// </summary>
	internal static class SimulatedController
	{
		/// <summary>
		/// The system folder (RELEASE), copied beside the assembly as controller/.
		/// </summary>
		internal static readonly string SystemFolder = Path.Combine(AppContext.BaseDirectory, "controller");

		/// <summary>
		/// The folder of the registries (INTERNAL).
		/// </summary>
		internal static readonly string InternalFolder = Path.Combine(SystemFolder, "internal");

		internal const int TotalMemory = 1048576;
		internal static readonly object Lock = new object();
		internal static int ChangeCount;

		// Domain, type, then the instances, each its parameters in order with Name first.
		internal static Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>> Domains;
		// The .cfg file that the boot loaded each domain from.
		static Dictionary<string, string> _bootFiles;
		static Regex _instanceLine = new Regex(@"^(\s*-(\w+)\s+""([^""]*)"")+\s*$");

		/// <summary>
		/// Boot: writes the registries of the rules and text files, then loads every .cfg of the
		/// system folder.
		/// </summary>
		static SimulatedController()
		{
			Directory.CreateDirectory(InternalFolder);
			WriteRegistry("cfgrules_registry.xml", SystemFolder, "_cfgrules.xml", string.Empty);
			WriteRegistry("cfgtext_registry.xml", Path.Combine(SystemFolder, "en"), "_cfgtext.xml", "/");
			Domains = new Dictionary<string, Dictionary<string, List<Dictionary<string, string>>>>();
			_bootFiles = new Dictionary<string, string>();
			foreach (string file in Directory.GetFiles(SystemFolder, "*.cfg").OrderBy(f => f))
			{
				Dictionary<string, List<Dictionary<string, string>>> types;
				string domain = ReadCfg(file, out types);
				Apply(domain, types, true);
				_bootFiles[domain] = file;
			}
		}

		static void WriteRegistry(string registry, string folder, string suffix, string postpathStart)
		{
			XElement root = new XElement("Registry");
			foreach (string file in Directory.GetFiles(folder, "*" + suffix))
			{
				root.Add(new XElement("entry", new XAttribute("prepath", SystemFolder + "/"), new XAttribute("postpath", postpathStart + Path.GetFileName(file))));
			}
			root.Save(Path.Combine(InternalFolder, registry));
		}

		internal static GeneralException Error(ReturnCodeRobAPI code, string method, string message)
		{
			return new GeneralException((int)code, method, "SimulatedController", message);
		}

		/// <summary>
		/// Where a controller path lies on this machine: "ctrl:" and "/USB..." paths under the
		/// system folder, any other path as it is.
		/// </summary>
		internal static string LocalPath(string path)
		{
			if (path.StartsWith("ctrl:"))
			{
				return Path.Combine(SystemFolder, path.Substring(5).TrimStart('/'));
			}
			return path.StartsWith("/USB") ? Path.Combine(SystemFolder, path.Substring(1)) : path;
		}

		/// <summary>
		/// The segments of a url after "&lt;ctrl&gt;/CONFIG": domain, type, instance, parameter.
		/// </summary>
		internal static string[] Parts(string url)
		{
			string root = DclBase.ControllerUrl + "/CONFIG";
			if (url != root && !url.StartsWith(root + "/"))
			{
				throw Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Parts", "No configuration object at " + url);
			}
			return url.Substring(root.Length).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
		}

		internal static Dictionary<string, List<Dictionary<string, string>>> Domain(string name)
		{
			if (!Domains.ContainsKey(name))
			{
				throw Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Domain", "No domain " + name);
			}
			return Domains[name];
		}

		internal static List<Dictionary<string, string>> Type(string[] parts)
		{
			Dictionary<string, List<Dictionary<string, string>>> domain = Domain(parts[0]);
			if (!domain.ContainsKey(parts[1]))
			{
				throw Error(ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT, "Type", "No type " + parts[1]);
			}
			return domain[parts[1]];
		}

		/// <summary>
		/// The instance of that name, or null.
		/// </summary>
		internal static Dictionary<string, string> Instance(List<Dictionary<string, string>> type, string name)
		{
			return type.Find(i => i["Name"] == name);
		}

		/// <summary>
		/// Reads a .cfg file into its types and answers its domain; a missing or malformed file
		/// is an InterfaceFile error.
		/// </summary>
		internal static string ReadCfg(string file, out Dictionary<string, List<Dictionary<string, string>>> types)
		{
			types = new Dictionary<string, List<Dictionary<string, string>>>();
			string domain = null;
			List<Dictionary<string, string>> instances = null;
			string[] lines;
			try
			{
				lines = File.ReadAllLines(file);
			}
			catch (Exception e)
			{
				throw Error(ReturnCodeRobAPI.InterfaceFile, "ReadCfg", e.Message);
			}
			for (int n = 0; n < lines.Length; n++)
			{
				string line = lines[n].Trim();
				Match m = _instanceLine.Match(line);
				if (n == 0 && line.EndsWith(":CFG_1.0::"))
				{
					domain = line.Substring(0, line.IndexOf(':'));
				}
				else if (domain != null && (line.Length == 0 || line == "#"))
				{
					continue;
				}
				else if (domain != null && !line.StartsWith("-") && line.EndsWith(":"))
				{
					types[line.TrimEnd(':')] = instances = new List<Dictionary<string, string>>();
				}
				else if (instances != null && m.Success && m.Groups[2].Captures[0].Value == "Name")
				{
					Dictionary<string, string> instance = new Dictionary<string, string>();
					for (int i = 0; i < m.Groups[2].Captures.Count; i++)
					{
						instance[m.Groups[2].Captures[i].Value] = m.Groups[3].Captures[i].Value;
					}
					instances.Add(instance);
				}
				else
				{
					throw Error(ReturnCodeRobAPI.InterfaceFile, "ReadCfg", string.Format("Line {0} of '{1}' is not a configuration line", n + 1, file));
				}
			}
			if (domain == null)
			{
				throw Error(ReturnCodeRobAPI.InterfaceFile, "ReadCfg", string.Format("'{0}' is empty", file));
			}
			return domain;
		}

		/// <summary>
		/// Puts the types read from a file into a domain: replace empties the domain first,
		/// otherwise instances are added and same-named ones overwritten.
		/// </summary>
		internal static void Apply(string domain, Dictionary<string, List<Dictionary<string, string>>> types, bool replace)
		{
			if (replace || !Domains.ContainsKey(domain))
			{
				Domains[domain] = new Dictionary<string, List<Dictionary<string, string>>>();
			}
			foreach (KeyValuePair<string, List<Dictionary<string, string>>> type in types)
			{
				if (!Domains[domain].ContainsKey(type.Key))
				{
					Domains[domain][type.Key] = new List<Dictionary<string, string>>();
				}
				List<Dictionary<string, string>> instances = Domains[domain][type.Key];
				foreach (Dictionary<string, string> instance in type.Value)
				{
					instances.Remove(Instance(instances, instance["Name"]));
					instances.Add(instance);
				}
			}
		}

		/// <summary>
		/// Puts a domain back to what the boot gave it.
		/// </summary>
		internal static void Reset(string domain)
		{
			Dictionary<string, List<Dictionary<string, string>>> types;
			Domain(domain);
			ReadCfg(_bootFiles[domain], out types);
			Apply(domain, types, true);
		}

		/// <summary>
		/// Writes a domain's instances to a file in the .cfg format.
		/// </summary>
		internal static void WriteCfg(string domain, string file)
		{
			StringBuilder text = new StringBuilder(domain + ":CFG_1.0::\n");
			foreach (KeyValuePair<string, List<Dictionary<string, string>>> type in Domain(domain))
			{
				text.Append("#\n" + type.Key + ":\n");
				foreach (Dictionary<string, string> instance in type.Value)
				{
					text.Append(string.Join(" ", instance.Select(p => string.Format("-{0} \"{1}\"", p.Key, p.Value))) + "\n");
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
			File.WriteAllText(file, text.ToString());
		}

		/// <summary>
		/// The memory that the stored values take.
		/// </summary>
		internal static int UsedMemory()
		{
			return Domains.Values.SelectMany(d => d.Values).SelectMany(t => t).SelectMany(i => i).Sum(p => p.Key.Length + p.Value.Length);
		}
	}
}
