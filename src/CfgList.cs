/*
 * Builds the lists of allowed values for a configuration instance. A CfgList is either fixed,
 * returning its stored values as they are, or dynamic: _values[0] is a parent URL, _values[1] is
 * the attribute to read below each child, and each child under the parent yields one value that
 * must pass the optional filter. CfgLists is nested in CfgList, so it can read CfgList's private
 * fields. It collects several lists and gives fixed lists that carry a FilterGroup priority: the
 * first one whose group matches the instance ends the search. Results come back as CfgValueInfo
 * arrays.
 */
using System;
using DRAVEVIO.Robotics.Dcl.Internal;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	internal class CfgList : FPBase
	{
		/// <summary>
		/// For a fixed list these are the returned elements, which CfgLists copies into a
		/// CfgValueInfo array. Otherwise the list holds two strings: the parent URL and the child
		/// sub-path or "NAME".
		/// </summary>
		private ArrayList _values;
		private bool _fixed;
		/// <summary>
		/// May be null, which accepts every non-empty value; CfgLists casts it to FilterGroup for
		/// fixed lists.
		/// </summary>
		private IFilterRules _filter;

		public CfgList(bool fix, ArrayList values, IFilterRules filter)
		{
			_fixed = fix;
			_values = values;
			_filter = filter;
		}

		public ArrayList GetValues(string instanceName, CmdServer cmdHelper, ObjectBrowser oBrowser)
		{
			try
			{
				// Fixed lists return the stored ArrayList itself rather than a copy, so a caller
				// that adds to the result also changes this list.
				if (_fixed)
					return _values;

				bool replaceDevice = false;
				string listUrl = (string)_values[0];
				if (listUrl.EndsWith("*_DEVICE"))
				{
					// Strip the wildcard to get all devices.
					const string delimitor = "/*_DEVICE";
					int startIndex = listUrl.IndexOf(delimitor);
					listUrl = listUrl.Remove(startIndex,delimitor.Length);
					replaceDevice = true;
				}
				string subUrl = (string)_values[1];			
				
				RobObjectInfo[] childList;
				oBrowser.GetChildren(listUrl, out childList);
				
				ArrayList retValues = new ArrayList();
				// NAME, in any letter case, takes each child's own name instead of reading an
				// attribute below it.
				bool isName = (subUrl.ToUpper() == "NAME");
                
				for (int n = 0;n < childList.Length;n++)
				{
					// Each child is tried on its own, so a GeneralException for one child is
					// handled and the loop continues with the next.
					try
					{
						string val;
						if (isName)
							val = childList[n].Name;
						else
							cmdHelper.Get(string.Format("{0}/{1}/{2}", listUrl, childList[n].Name, subUrl), "Value", String.Empty, out val);

						// Empty strings are dropped before the filter is consulted.
						if(val != String.Empty)
						{
							if (_filter == null || _filter.CheckFilter(val, cmdHelper))
							{
								// In device mode the value itself is never added. Values not
								// ending in _DEVICE, and LOCAL_DEVICE, are skipped, while e.g.
								// "X_DEVICE" adds the names of the children of listUrl/X_DEVICE.
								if (replaceDevice)
								{
									// LOCAL_DEVICE is excluded
									if (val.EndsWith("_DEVICE") && val != "LOCAL_DEVICE" )
									{
										string deviceUrl = string.Format("{0}{1}{2}", listUrl, "/", val);
										RobObjectInfo[] objList;
										oBrowser.GetChildren(deviceUrl, out objList);
										for(int i=0; i < objList.Length;i++)
										{
											retValues.Add(new CfgValueInfo(objList[i].Name));									
										}
									}
								}
								else
									retValues.Add(new CfgValueInfo(val));
							}
						}
					}
					catch(GeneralException e)
					{
						ExceptionHelp.HandleException(this, "GetValues", e);
					}
				}
				return retValues;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetValues", ex);
			}
			// Reached only if GenerateException returns instead of throwing; the caller then gets
			// an empty list.
			return new ArrayList();
		}

		/// <summary>
		/// Resolves one named child instead of browsing all children: reads listUrl/name/subUrl and
		/// returns it as a one-element list when it is non-empty and passes the filter. Unlike
		/// GetValues, a subUrl of NAME is not treated specially here.
		/// </summary>
		public ArrayList GetValue(string instanceName, CmdServer cmdHelper, ObjectBrowser oBrowser, string name)
		{
			try
			{
				if (_fixed)
					return _values;

				string listUrl = (string)_values[0];
				string subUrl = (string)_values[1];
                
				ArrayList retValues = new ArrayList();
				try
				{
					string val;
					// For a device wildcard the given name is returned as it is, without reading
					// or filtering.
					if (listUrl.EndsWith("*_DEVICE"))
					{
						retValues.Add(new CfgValueInfo(name));
						return retValues;
					}
					cmdHelper.Get(string.Format("{0}/{1}/{2}", listUrl, name, subUrl), "Value", String.Empty, out val);

					if (val != string.Empty)
					{
						if ((_filter == null || _filter.CheckFilter(val, cmdHelper)))
							retValues.Add(new CfgValueInfo(val));
					}
				}
				catch (GeneralException e)
				{
					ExceptionHelp.HandleException(this, "GetValue", e);
				}
				return retValues;
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "GetValue", ex);
			}
			return new ArrayList();
		}


		/// <summary>
		/// Holds CfgList objects in insertion order; that order matters because a matching fixed
		/// list stops the search.
		/// </summary>
		internal class CfgLists : FPBase
		{
			private ArrayList _lists;

			public CfgLists()
			{
				_lists = new ArrayList();
			}

			/// <summary>
			/// Returns -1, not 0, when no list has been added.
			/// </summary>
			public int GetListCount
			{
				get
				{
					int retVal = -1;
					if (_lists != null && _lists.Count > 0)
						retVal = _lists.Count;
					return retVal;
				}
			}

			public void AddList(CfgList list)
			{
				try
				{
					_lists.Add(list);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "AddList", ex);
				}
			}

			/// <summary>
			/// Returns true when no list is fixed with both a filter and values, or when any such
			/// list's FilterGroup matches instanceName; false only if such lists exist and none
			/// matches. A filter that is not a FilterGroup fails the cast and goes to the exception
			/// handler.
			/// </summary>
			public bool PreDefinedValuesExist(string instanceName, CmdServer cmdHelper)
			{
				bool retVal = true;

				try
				{
					if (_lists != null && _lists.Count > 0)
					{
						foreach (CfgList list in _lists)
						{
							if (list._fixed && list._filter != null && list._values != null)
							{
								FilterGroup conditions = (FilterGroup) list._filter;
								if (conditions.CheckFilter(instanceName, cmdHelper))
								{
									retVal = true;
									break;
								}
								// Stays false only until a later fixed list matches and breaks
								// out.
								retVal = false;
							}
						}
					}
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "ValuesExist", ex);
				}
				return retVal;
			}

			/// <summary>
			/// Concatenates values from the lists in order. A fixed list with a filter contributes
			/// only when its group matches, and then ends the loop so that later lists are skipped,
			/// while values from earlier lists are kept. Other lists, including fixed ones without
			/// a filter, go through CfgList.GetValues.
			/// </summary>
			public CfgValueInfo[] GetValues(string instanceName, CmdServer cmdHelper, ObjectBrowser oBrowser)
			{
				CfgValueInfo[] retValues = null;
				try
				{					
					ArrayList tmpvals = new ArrayList();
					foreach (CfgList list in _lists)
					{
						if(list._fixed && list._filter != null && list._values != null)
						{
							FilterGroup conditions = (FilterGroup) list._filter;
							if(conditions.CheckFilter(instanceName, cmdHelper))
							{
								tmpvals.AddRange(list._values);
								break;
							}
							continue;
						}
						tmpvals.AddRange(list.GetValues(instanceName, cmdHelper, oBrowser));
					}
					// CopyTo requires every element to be a CfgValueInfo; if it fails, retValues
					// stays null unless GenerateException throws.
					retValues = new CfgValueInfo[tmpvals.Count];
					tmpvals.CopyTo(retValues, 0);
				}
				catch(Exception ex)
				{
					ExceptionHelp.GenerateException(this, "GetValues", ex);
				}
				return retValues;
			}

			/// <summary>
			/// Uses the same list selection as GetValues, but dynamic lists resolve only the given
			/// child name through CfgList.GetValue.
			/// </summary>
			public CfgValueInfo[] GetValue(string instanceName, CmdServer cmdHelper, ObjectBrowser oBrowser, string name)
				{
					CfgValueInfo[] retValues = null;
					try
					{
						ArrayList tmpvals = new ArrayList();
						foreach (CfgList list in _lists)
						{
							if (list._fixed && list._filter != null && list._values != null)
							{
								FilterGroup conditions = (FilterGroup)list._filter;
								if (conditions.CheckFilter(instanceName, cmdHelper))
								{
									tmpvals.AddRange(list._values);
									break;
								}
								continue;
							}
							tmpvals.AddRange(list.GetValue(instanceName, cmdHelper, oBrowser, name));
						}
						retValues = new CfgValueInfo[tmpvals.Count];
						tmpvals.CopyTo(retValues, 0);
					}
					catch (Exception ex)
					{
						ExceptionHelp.GenerateException(this, "GetValues", ex);
					}
					return retValues;
				}
		}
	}
}
