/*
 * Tests the rules the jobs rely on: value checks per value type, condition filters, AND/OR filter
 * groups, filter lookups, value trimming and the resource ids of list values. Most asserts open a
 * short-lived CfgInstance by relative url, and filters are checked against the boot data through
 * cfg._cServer. The one test that writes data resets EIO in a finally block.
 */
using System.Linq;
using Xunit;

namespace DRAVEVIO.Robotics.Dcl.Cfg.Tests
{
	/// <summary>
	/// The rules that the jobs rest on: value checks, filters and the urls and ids they read.
	/// </summary>
	public class RuleTests
	{
		/// <summary>
		/// Opens the instance, fetches the parameter's info and checks the value, disposing of the
		/// instance before it returns the result.
		/// </summary>
		static bool IsValid(string instanceUrl, string parameter, string value)
		{
			using (CfgInstance instance = Ctrl.Instance(instanceUrl))
			{
				CfgParameterInfo info = Ctrl.Parameter(instance, parameter);
				return instance.IsValidValue(ref info, value);
			}
		}

		[Fact]
		public void IsValidValueChecksEachValueTypeAndTheSpecialNames()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance module = Ctrl.Instance("SYS/MODULE/user"))
			{
				// An empty Name is invalid, but CfgPath, built here straight from the type info,
				// accepts an empty value.
				Assert.False(IsValid("EIO/SIGNAL/diStart", "Name", ""));
				CfgParameterInfo cfgPath = new CfgParameterInfo(module.Info.TypeInfo, "CfgPath");
				Assert.True(module.IsValidValue(ref cfgPath, ""));

				// Boolean, Int and Float parameters accept "false", "-12" and "2.25" and reject
				// text that does not parse as their type.
				Assert.True(IsValid("EIO/BUS/DNBus", "Enabled", "false"));
				Assert.False(IsValid("EIO/BUS/DNBus", "Enabled", "2"));
				Assert.True(IsValid("EIO/DN_DEVICE/d651", "Address", "-12"));
				Assert.False(IsValid("EIO/DN_DEVICE/d651", "Address", "12a"));
				Assert.True(IsValid("EIO/SIGNAL/aiSpeed", "DefaultValue", "2.25"));
				Assert.False(IsValid("EIO/SIGNAL/aiSpeed", "DefaultValue", "fast"));
				Assert.True(IsValid("SYS/GENERAL/Rapid", "Value", "a b/c"));
				Assert.False(IsValid("SYS/GENERAL/Rapid", "Value", "a{b}"));
				Assert.True(IsValid("SYS/MODULE/user", "File", "HOME:/other.sys"));
				Assert.False(IsValid("SYS/MODULE/user", "File", "HOME:/dir/"));
				Assert.True(IsValid("SYS/TASK/T_ROB1", "Entry", "main_2"));
				Assert.False(IsValid("SYS/TASK/T_ROB1", "Entry", "2main"));
				// SignalType has Fixed value support, so "AX" fails because it is not in the list.
				// Access is Open, so "Custom" passes.
				Assert.True(IsValid("EIO/SIGNAL/diStart", "SignalType", "AI"));
				Assert.False(IsValid("EIO/SIGNAL/diStart", "SignalType", "AX"));
				Assert.True(IsValid("EIO/SIGNAL/diStart", "Access", "Custom"));
			}
		}

		[Fact]
		public void ConditionFiltersCompareEqualAndNotEqualWithBooleans()
		{
			using (Cfg cfg = new Cfg())
			{
				string enabled = Ctrl.Config + "EIO/BUS/{0}/Enabled";
				// Each filter reads the url with {0} replaced by the item name, then compares that
				// value with the given one: true means equal, false means not equal.
				ConditionFilter isOne = new ConditionFilter("1", enabled, true);
				ConditionFilter isZero = new ConditionFilter("0", enabled, true);
				ConditionFilter notZero = new ConditionFilter("0", enabled, false);
				// DNBus is enabled, and a TRUE value compares equal to "1", so booleans match as 1
				// and 0.
				Assert.True(isOne.CheckFilter("DNBus", cfg._cServer));
				Assert.False(isOne.CheckFilter("VirtualBus", cfg._cServer));
				Assert.True(isZero.CheckFilter("VirtualBus"));
				Assert.True(notZero.CheckFilter("DNBus", cfg._cServer));
				Assert.False(notZero.CheckFilter("VirtualBus", cfg._cServer));
				// NoBus does not exist, so even the not-equal filter fails.
				Assert.False(notZero.CheckFilter("NoBus", cfg._cServer));
			}
		}

		[Fact]
		public void FilterGroupsCombineWithAndOrOr()
		{
			using (Cfg cfg = new Cfg())
			{
				string type = Ctrl.Config + "EIO/BUS/{0}/BusType";
				// true makes the group an AND of its conditions and false an OR.
				FilterGroup and = new FilterGroup(type, true);
				FilterGroup or = new FilterGroup(type, false);
				foreach (FilterGroup group in new[] { and, or })
				{
					group.Conditions.Add(new ConditionFilter("DN", type, true));
					group.Conditions.Add(new ConditionFilter("1", Ctrl.Config + "EIO/BUS/{0}/Enabled", true));
				}
				Assert.True(and.CheckFilter("DNBus", cfg._cServer));
				// PBBus fails the DN condition, so the AND group rejects it. It is still enabled,
				// so the OR group accepts it. VirtualBus matches neither condition.
				Assert.False(and.CheckFilter("PBBus", cfg._cServer));
				Assert.True(or.CheckFilter("PBBus", cfg._cServer));
				Assert.False(or.CheckFilter("VirtualBus", cfg._cServer));
			}
		}

		[Fact]
		public void FilterLookupChecksTheMatchingItemAndPassesWithoutOne()
		{
			using (Cfg cfg = new Cfg())
			{
				// Reads the signal's Bus value, finds the BUS item whose Name matches it and
				// applies the conditions to that item.
				FilterLookup onDn = new FilterLookup(true, Ctrl.Config + "EIO/SIGNAL/{0}/Bus", Ctrl.Config + "EIO/BUS", "Name");
				onDn.Conditions.Add(new ConditionFilter("DN", Ctrl.Config + "EIO/BUS/{0}/BusType", true));
				Assert.True(onDn.CheckFilter("diStart", cfg._cServer));
				Assert.False(onDn.CheckFilter("doLamp", cfg._cServer));
				try
				{
					cfg.WriteData(Ctrl.Config + "EIO/SIGNAL/doLamp/Bus", "NoBus");
					// With the Bus set to NoBus, no BUS item matches, and the lookup passes rather
					// than fails.
					Assert.True(onDn.CheckFilter("doLamp", cfg._cServer));
				}
				finally
				{
					cfg.Reset(CfgDomainType.EIO);
				}
			}
		}

		[Fact]
		public void ValuesAreAdjustedAndReadInTheirTypeForm()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance signal = Ctrl.Instance("EIO/SIGNAL/aiSpeed"))
			{
				// A Float value is trimmed, but a string such as a Name keeps its spaces.
				Assert.Equal("12", CfgInstance.AdjustValueString(Ctrl.Parameter(signal, "DefaultValue"), " 12 "));
				Assert.Equal(" a ", CfgInstance.AdjustValueString(Ctrl.Parameter(signal, "Name"), " a "));
				string value;
				signal.GetParameter(Ctrl.Parameter(signal, "DefaultValue"), out value);
				Assert.Equal("1.5", value);
			}
		}

		[Fact]
		public void ListValuesCarryTheirTextIdWithTheValueAsParent()
		{
			using (Cfg cfg = new Cfg())
			using (CfgInstance bus = Ctrl.Instance("EIO/BUS/DNBus"))
			{
				CfgParameterInfo busType = Ctrl.Parameter(bus, "BusType");
				CfgValueInfo[] values = bus.GetPredefinedValues(ref busType);
				// Each list value has its own text id, and the value itself is the parent id.
				Assert.Equal(new[] { "EIO_Bus_DN:DN", "EIO_Bus_PB:PB", "EIO_Bus_Virtual:Virtual" }, values.Select(v => v.ResourceID.ID + ":" + v.ResourceID.ParentID));
				// The Virtual value is listed but cannot be selected.
				Assert.False(values[2].Selectable);
			}
		}

		[Fact]
		public void DomainUrlIsTheControllerConfigUrl()
		{
			using (Cfg cfg = new Cfg())
			using (CfgDomain eio = new CfgDomain(Ctrl.Domain(cfg, CfgDomainType.EIO)))
			{
				Assert.Equal(Ctrl.Config + "EIO", eio.Url);
			}
		}
	}
}
