/*
 * Walks the controller's configuration from the top down. It lists every domain and finds the EIO
 * domain among them. It then lists that domain's types and opens the SIGNAL type to list its
 * parameters and instances. Last, it reads one parameter of the first instance through the outer
 * Cfg object by url. Each wrapper is disposed by its using block, the inner ones before the Cfg
 * they were found through.
 */
using System;
using DRAVEVIO.Robotics.Dcl.Cfg;

/// <summary>
/// Lists the configuration of the controller: its domains, the types of the I/O domain, the
/// parameters and instances of one type, and one value.
/// </summary>
class Program
{
	static void Main()
	{
		using (Cfg cfg = new Cfg())
		{
			CfgDomainInfo[] domains = cfg.Domains;
			Console.WriteLine("Domains:");
			foreach (CfgDomainInfo domain in domains)
			{
				Console.WriteLine("  {0} ({1})", domain.Type, domain.ResourceID.ID);
			}

			CfgDomainInfo eio = Array.Find(domains, d => d.Type == CfgDomainType.EIO);
			using (CfgDomain domain = new CfgDomain(eio))
			{
				CfgTypeInfo[] types = domain.Types;
				Console.WriteLine("Types of {0}:", eio.Type);
				foreach (CfgTypeInfo type in types)
				{
					Console.WriteLine("  {0}", type.Name);
				}

				using (CfgType signal = new CfgType(Array.Find(types, t => t.Name == "SIGNAL")))
				{
					Console.WriteLine("Parameters of {0}:", signal.Info.Name);
					foreach (CfgParameterInfo parameter in signal.Parameters)
					{
						Console.WriteLine("  {0}: {1}", parameter.Name, parameter.ValueType);
					}

					CfgInstanceInfo[] instances = signal.Instances;
					Console.WriteLine("Instances of {0}:", signal.Info.Name);
					foreach (CfgInstanceInfo instance in instances)
					{
						Console.WriteLine("  {0}", instance.Name);
					}

					string value;
					// A parameter is addressed by appending "/" and its name to the instance's
					// url; ReadData fills value as a string.
					cfg.ReadData(instances[0].Url + "/SignalType", out value);
					Console.WriteLine("{0}/SignalType = {1}", instances[0].Url, value);
				}
			}
		}
	}
}
