using System;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using Xunit;

// The simulated controller's database is one a process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DRAVEVIO.Robotics.Dcl.Cfg.Tests
{
	/// <summary>
	/// Finds the configuration objects of the simulated controller through the library.
	/// </summary>
	static class Ctrl
	{
		public static readonly string Config = DclBase.ControllerUrl + "/CONFIG/";

		public static CfgDomainInfo Domain(Cfg cfg, CfgDomainType type)
		{
			return Array.Find(cfg.Domains, d => d.Type == type);
		}

		public static CfgTypeInfo Type(Cfg cfg, CfgDomainType domain, string name)
		{
			using (CfgDomain cfgDomain = new CfgDomain(Domain(cfg, domain)))
			{
				return Array.Find(cfgDomain.Types, t => t.Name == name);
			}
		}

		public static CfgInstance Instance(string url)
		{
			return new CfgInstance(CfgInstanceInfo.CreateFromUrl(Config + url));
		}

		public static CfgParameterInfo Parameter(CfgInstance instance, string name)
		{
			using (CfgType type = new CfgType(instance.Info.TypeInfo))
			{
				return Array.Find(type.Parameters, p => p.Name == name);
			}
		}

		public static string Read(Cfg cfg, string url)
		{
			string value;
			cfg.ReadData(Config + url, out value);
			return value;
		}
	}
}
