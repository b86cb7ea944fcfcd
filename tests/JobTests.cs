/*
 * Tests each configuration job against the simulated controller through the Cfg session and the
 * CfgDomain, CfgType and CfgInstance wrappers that Ctrl builds from it. Most tests read or change
 * values by url and check the result through a second path, such as a wrapper's Instances or
 * Ctrl.Read. Tests that change the EIO domain reset it in a finally block, so later tests start
 * from the boot configuration. The file tests are the exception: they also leave their temp files
 * behind.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Cfg.Tests
{
	/// <summary>
	/// One test a job, on the simulated controller; each puts back what it changed.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// Projects instances to their names, keeping the controller's order, so a test can compare
		/// whole lists in one assert.
		/// </summary>
		static string[] Names(CfgInstanceInfo[] instances)
		{
			return instances.Select(i => i.Name).ToArray();
		}

		[Fact]
		public void DomainsListTheSystemFolderDomainsOnceAndCacheThem()
		{
			using (Cfg cfg = new Cfg())
			{
				CfgDomainInfo[] domains = cfg.Domains;
				// Domains are sorted here because the test checks their set, not their order; each
				// is written as "type:resource id".
				Assert.Equal(new[] { "EIO:EIO_Domain", "SYS:SYS_Domain" }, domains.Select(d => d.Type + ":" + d.ResourceID.ID).OrderBy(s => s));
				Assert.EndsWith("/eio_cfgtext.xml", Ctrl.Domain(cfg, CfgDomainType.EIO).ResourceID.FileName);
				// Same reference, not equal contents: the second read must return the cached
				// array.
				Assert.Same(domains, cfg.Domains);
			}
		}

		[Fact]
		public void TypesListTheRulesFileTypes()
		{
			using (Cfg cfg = new Cfg())
			using (CfgDomain eio = new CfgDomain(Ctrl.Domain(cfg, CfgDomainType.EIO)))
			{
				CfgTypeInfo[] types = eio.Types;
				Assert.Equal(new[] { "BUS", "SIGNAL", "DN_DEVICE", "LOCAL_DEVICE" }, types.Select(t => t.Name));
				// Index 1 is SIGNAL, by the order asserted just above; its url is the domain url
				// plus the type name.
				Assert.Equal(Ctrl.Config + "EIO/SIGNAL", types[1].Url);
				Assert.Equal("EIO_Signal", types[1].ResourceID.ID);
				Assert.True(types[1].AddRemoveInstance);
				Assert.Equal(CfgTypeInfo.InstancesVisibilityType.WriteEnabled, types[1].InstancesVisibility);
				// LOCAL_DEVICE is the one type here that does not allow adding or removing
				// instances.
				Assert.False(types[3].AddRemoveInstance);
			}
		}

		[Fact]
		public void ParametersFollowTheirRules()
		{
			using (Cfg cfg = new Cfg())
			using (CfgType signal = new CfgType(Ctrl.Type(cfg, CfgDomainType.EIO, "SIGNAL")))
			{
				Assert.Equal(new[]
				{
					"Name StringRAPID WriteEnabled None",
					"SignalType String WriteEnabled Fixed",
					"Bus StringRAPID WriteEnabled Fixed",
					"Device String WriteEnabled Open",
					"Access String WriteEnabled Open",
					"DefaultValue Float WriteEnabled None",
					"FilterTime Int ReadOnly None"
				}, signal.Parameters.Select(p => string.Join(" ", p.Name, p.ValueType, p.ModifyOptions, p.ValueSupport)));
				using (CfgType module = new CfgType(Ctrl.Type(cfg, CfgDomainType.SYS, "MODULE")))
				{
					// Value support is per parameter, so one type mixes None, Open and Fixed.
					Assert.Equal(new[] { "Name None", "File Open", "Task Fixed" }, module.Parameters.Select(p => p.Name + " " + p.ValueSupport));
				}
			}
		}

		[Fact]
		public void InstancesAreTheBootConfiguration()
		{
			using (Cfg cfg = new Cfg())
			using (CfgType bus = new CfgType(Ctrl.Type(cfg, CfgDomainType.EIO, "BUS")))
			{
				CfgInstanceInfo[] instances = bus.Instances;
				Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus" }, Names(instances));
				Assert.Equal(Ctrl.Config + "EIO/BUS/PBBus", instances[1].Url);
				Assert.Equal("BUS", instances[1].TypeInfo.Name);
				Assert.True(instances[1].WriteEnabled);
			}
		}

		[Fact]
		public void ValuesAreWrittenAndReadByUrl()
		{
			using (Cfg cfg = new Cfg())
			{
				try
				{
					cfg.WriteData(Ctrl.Config + "EIO/DN_DEVICE/d651/Address", "42");
					Assert.Equal("42", Ctrl.Read(cfg, "EIO/DN_DEVICE/d651/Address"));
					string value;
					// A url under any root other than Ctrl.Config is rejected, even when the rest
					// of the path names a real parameter.
					Assert.Throws<InvalidUrlException>(() => cfg.ReadData("/ctrl/OTHER/EIO/DN_DEVICE/d651/Address", out value));
					// The bare config url names no parameter, so a write to it fails.
					Assert.Throws<InvalidUrlException>(() => cfg.WriteData(Ctrl.Config, "1"));
				}
				finally
				{
					// Reset puts back the boot EIO values, so the address written above does not
					// leak into other tests.
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void InstancesAreCreatedValidatedAndDeleted()
		{
			using (Cfg cfg = new Cfg())
			{
				string bus = Ctrl.Config + "EIO/BUS";
				try
				{
					string first, second;
					// CreateInstance picks a free temporary name and returns its full url: tmp0
					// first, then tmp1.
					cfg.CreateInstance(bus, out first);
					cfg.CreateInstance(bus, out second);
					Assert.Equal(bus + "/tmp0", first);
					Assert.Equal(bus + "/tmp1", second);
					// tmp0 now exists, so adding that name must fail.
					Assert.Throws<GeneralException>(() => cfg.ValidateInstanceAdd(bus, "tmp0"));
					cfg.DeleteInstance(first);
					// After the delete, tmp0 is free again and validation passes without a throw.
					cfg.ValidateInstanceAdd(bus, "tmp0");
					// Deleting tmp0 a second time fails because it is already gone, while tmp1
					// still exists and may be deleted.
					Assert.Throws<GeneralException>(() => cfg.ValidateInstanceDelete(bus, "tmp0"));
					cfg.ValidateInstanceDelete(bus, "tmp1");
					cfg.CreateDefaultInstance(bus, "CanBus");
					Assert.Throws<GeneralException>(() => cfg.CreateDefaultInstance(bus, "CanBus"));
					using (CfgType type = new CfgType(Ctrl.Type(cfg, CfgDomainType.EIO, "BUS")))
					{
						Assert.Throws<GeneralException>(() => type.CreateDefaultInstance("tmp1"));
						// New instances follow the boot ones in creation order, and deleted tmp0
						// is absent.
						Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus", "tmp1", "CanBus" }, Names(type.Instances));
					}
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void AnInstanceIsEditedThroughItsParameters()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance device = Ctrl.Instance("EIO/DN_DEVICE/d651"))
			using (CfgInstance diStart = Ctrl.Instance("EIO/SIGNAL/diStart"))
			using (CfgInstance aiSpeed = Ctrl.Instance("EIO/SIGNAL/aiSpeed"))
			{
				try
				{
					CfgParameterInfo address = Ctrl.Parameter(device, "Address");
					device.SetParameter(ref address, "12");
					// The rejected value leaves the stored value at 12, as the read below shows.
					Assert.Throws<CfgValueException>(() => device.SetParameter(ref address, "12a"));
					Assert.Equal("12", Ctrl.Read(cfg, "EIO/DN_DEVICE/d651/Address"));

					CfgParameterInfo name = Ctrl.Parameter(device, "Name");
					// Renaming through the Name parameter moves the instance: its Url follows the
					// new name, and its other values move with it.
					device.SetParameter(ref name, "d700");
					Assert.Equal(Ctrl.Config + "EIO/DN_DEVICE/d700", device.Url);
					Assert.Equal("12", Ctrl.Read(cfg, "EIO/DN_DEVICE/d700/Address"));

					// The parameter list is per instance, not per type: diStart lacks DefaultValue
					// while aiSpeed, of the same type, has it.
					Assert.DoesNotContain("DefaultValue", diStart.Parameters.Select(p => p.Name));
					Assert.Contains("DefaultValue", aiSpeed.Parameters.Select(p => p.Name));
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void PredefinedValuesComeFromListsAndFilteredLookups()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance signal = Ctrl.Instance("EIO/SIGNAL/doLamp"))
			{
				try
				{
					CfgParameterInfo signalType = Ctrl.Parameter(signal, "SignalType");
					Assert.Equal(new[] { "DI", "DO", "AI" }, signal.GetPredefinedValues(ref signalType).Select(v => v.Value));

					CfgParameterInfo bus = Ctrl.Parameter(signal, "Bus");
					// VirtualBus is filtered out of the Bus choices, so it also fails
					// IsValidValue.
					Assert.Equal(new[] { "DNBus", "PBBus" }, signal.GetPredefinedValues(ref bus).Select(v => v.Value));
					Assert.False(signal.IsValidValue(ref bus, "VirtualBus"));

					cfg.WriteData(Ctrl.Config + "EIO/BUS/VirtualBus/Enabled", "TRUE");
					// Enabling VirtualBus does not change the lookup yet: the test expects the old
					// two values until a mastership request is simulated.
					Assert.Equal(2, signal.GetPredefinedValues(ref bus).Length);
					Controller.SimulateMastershipRequest();
					Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus" }, signal.GetPredefinedValues(ref bus).Select(v => v.Value));
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void CashedDataIsWrittenBack()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance signal = Ctrl.Instance("EIO/SIGNAL/diStart"))
			{
				// CashData keeps a copy of the instance's current values. The two writes below
				// change the stored data, and WriteCashedData puts the copy back. No reset is
				// needed because the test undoes its own change.
				signal.CashData();
				cfg.WriteData(Ctrl.Config + "EIO/SIGNAL/diStart/SignalType", "DO");
				cfg.WriteData(Ctrl.Config + "EIO/SIGNAL/diStart/Bus", "PBBus");
				signal.WriteCashedData();
				Assert.Equal("DI", Ctrl.Read(cfg, "EIO/SIGNAL/diStart/SignalType"));
				Assert.Equal("DNBus", Ctrl.Read(cfg, "EIO/SIGNAL/diStart/Bus"));
			}
		}

		[Fact]
		public void FilesAreValidatedAndLoaded()
		{
			string file = Path.Combine(Path.GetTempPath(), "dcl_cfg_load.cfg");
			// A minimal EIO config file holding one BUS instance, CanBus.
			File.WriteAllText(file, "EIO:CFG_1.0::\n#\nBUS:\n-Name \"CanBus\" -BusType \"DN\" -Enabled \"TRUE\"\n");
			using (Cfg cfg = new Cfg())
			using (CfgType bus = new CfgType(Ctrl.Type(cfg, CfgDomainType.EIO, "BUS")))
			{
				try
				{
					CfgDomainType domain;
					cfg.ValidateFile(file, CfgLoadMode.Add, out domain);
					Assert.Equal(CfgDomainType.EIO, domain);
					GeneralException missing = Assert.Throws<GeneralException>(() => cfg.ValidateFile(file + ".none", CfgLoadMode.Add, out domain));
					// A missing file throws GeneralException, and its HResult carries the
					// InterfaceFile return code.
					Assert.Equal((int)ReturnCodeRobAPI.InterfaceFile, missing.HResult);

					cfg.LoadFile(file, CfgLoadMode.Add);
					Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus", "CanBus" }, Names(bus.Instances));
					// Add appended CanBus after the boot buses. Replace drops those buses, leaving
					// CanBus alone.
					cfg.LoadFile(file, CfgLoadMode.Replace);
					Assert.Equal(new[] { "CanBus" }, Names(bus.Instances));
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void DomainsAreSavedResetAndLoadedBack()
		{
			string file = Path.Combine(Path.GetTempPath(), "dcl_cfg_saved.cfg");
			using (Cfg cfg = new Cfg())
			using (CfgDomain eio = new CfgDomain(Ctrl.Domain(cfg, CfgDomainType.EIO)))
			using (CfgType bus = new CfgType(Ctrl.Type(cfg, CfgDomainType.EIO, "BUS")))
			{
				try
				{
					string created;
					cfg.CreateInstance(bus.Info.Url, out created);
					// The saved file holds tmp0. Reset then removes it, and a Replace load of the
					// file brings it back.
					eio.SaveAs(file);
					eio.Reset();
					Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus" }, Names(bus.Instances));
					cfg.LoadFile(file, CfgLoadMode.Replace);
					Assert.Equal(new[] { "DNBus", "PBBus", "VirtualBus", "tmp0" }, Names(bus.Instances));

					// A controller path under /USB0/ is written below
					// SimulatedController.SystemFolder, so both saves must hold the same text.
					eio.SaveAs("/USB0/dcl_cfg_saved.cfg");
					Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine(SimulatedController.SystemFolder, "USB0", "dcl_cfg_saved.cfg")));
				}
				finally
				{
					eio.Reset();
				}
			}
		}

		[Fact]
		public void ControllerStateIsReportedAndChangesAreSignalled()
		{
			using (Cfg cfg = new Cfg())
			{
				try
				{
					int domains, total, free, after;
					cfg.GetInfo(out domains, out total, out free);
					Assert.Equal(new[] { 2, SimulatedController.TotalMemory }, new[] { domains, total });
					cfg.WriteData(Ctrl.Config + "EIO/DN_DEVICE/d651/Address", "1000");
					// Writing 1000 over the old address leaves free memory 2 lower: free minus
					// after is 2.
					cfg.GetInfo(out domains, out total, out after);
					Assert.Equal(2, free - after);

					int changes = 0;
					EventHandler handler = (sender, e) => changes++;
					cfg.Changed += handler;
					cfg.WriteData(Ctrl.Config + "EIO/DN_DEVICE/d651/Address", "1");
					cfg.WriteData(Ctrl.Config + "EIO/DN_DEVICE/d651/Address", "2");
					cfg.Changed -= handler;
					cfg.WriteData(Ctrl.Config + "EIO/DN_DEVICE/d651/Address", "3");
					// Only the two writes made while the handler was attached are counted; the
					// third comes after it is removed.
					Assert.Equal(2, changes);
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}
	}
}
