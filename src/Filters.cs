/*
 * Decides whether a configuration instance qualifies by reading values from a controller through
 * CmdServer. ConditionFilter substitutes the instance name for {0} in a URL, reads that attribute,
 * and compares it against an expected value in equal or not-equal mode; TRUE and FALSE also match
 * numeric forms. FilterGroup combines IFilterRules with AND or OR. FilterLookup first maps the
 * instance's value to an entry in a browsed list and then applies its group to that value. Each
 * one-argument CheckFilter finds or creates a CmdServer from the URL's leading segment and
 * delegates to the two-argument form.
 */
using System;
using DRAVEVIO.Robotics.Dcl.Internal;
using System.Collections;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{	
	/// <summary>
	/// Both overloads return true when the instance passes; the one-argument form obtains its own
	/// CmdServer.
	/// </summary>
	internal interface IFilterRules
	{
		bool CheckFilter(string instanceName, CmdServer cmdHelper);
		bool CheckFilter(string instanceName);		
	}

	internal class ConditionFilter : FPBase, IFilterRules
	{

		/// <summary>
		/// Leading segment of _configUrl, used to look up a CmdServer when none is passed in.
		/// </summary>
		private string _ctrlUrl;
		private string _value;
		/// <summary>
		/// May contain {0}, which is replaced by the instance name on every check.
		/// </summary>
		private string _configUrl;
		/// <summary>
		/// True for an equality test, false for an inequality test.
		/// </summary>
		private bool _valEqual;

		public string Value
		{
			get{return _value;}
		}
		public bool ValEqual
		{
			get{return _valEqual;}
		}

		public ConditionFilter(string value, string configUrl, bool valEqual)
        {
            try
            {
                _ctrlUrl = GetCtrlUrl(configUrl);
                _value = value;
                _configUrl = configUrl;
                _valEqual = valEqual;
            }
            catch (Exception ex)
            {
	            ExceptionHelp.GenerateException(this, "ConditionFilter", ex); 
            }
		}

		/// <summary>
		/// Returns the text before the first '/' found from index 1, so a leading slash is skipped:
		/// "/ctrl/a/b" gives "/ctrl". If there is no further slash, or after an exception that
		/// GenerateException does not rethrow, it returns an empty string.
		/// </summary>
		internal static string GetCtrlUrl(string url)
		{
			try
			{
				int pos = url.IndexOf('/', 1);
				if (pos != -1)
					return url.Substring(0, pos);
			}
			catch(Exception ex)
			{
                ExceptionHelp.GenerateException("Filter.cs", "GetCtrlUrl", ex); 
			}
			return string.Empty;
		}

		public bool CheckFilter(string instanceName)
		{
			try
			{
				// A registered CmdServer is reused; otherwise a new one is created and disposed
				// when the check ends.
				CmdServer ctrl = Cfg.GetCmdServer(_ctrlUrl);
				if (ctrl != null)
					return CheckFilter(instanceName, ctrl);

				using (CmdServer newCtrl = CmdServer.CreateCmdServer())
				{
					return CheckFilter(instanceName, newCtrl);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckFilter", ex);
			}
			return false;
		}

		public bool CheckFilter(string instanceName, CmdServer cmdHelper)
		{
			try
			{
				string foundVal;
				string configUrl = _configUrl.Replace("{0}", instanceName);
				
				try
				{
					// A read that fails with GeneralException makes the filter fail in either
					// mode.
					cmdHelper.Get(configUrl, "Value", String.Empty, out foundVal);
				}
				catch(GeneralException)
				{
					return false;
				}

				// Equal mode passes on a case-insensitive match, or when upper-case TRUE meets "1"
				// or "-1", or FALSE meets "0"; e.g. found "TRUE" with expected "1" gives true. The
				// TRUE/FALSE checks are case-sensitive.
				if (_valEqual)
				{
					if(foundVal.ToUpper() == _value.ToUpper())
						return true;
					else if (foundVal == "TRUE")
					{
						if (_value == "1" || _value == "-1")
							return true;
					}
					else if (foundVal == "FALSE")
					{
						if (_value == "0")
							return true;
					}
					return false;
				}
			
                // Not-equal mode negates this: the same boolean pairs count as equal and return
                // false, and any other case-insensitive difference returns true. For example,
                // found "FALSE" with expected "0" gives false.
                if (foundVal == "TRUE")
                {
                    if (_value == "1" || _value == "-1")
                        return false;
                }
                else if (foundVal == "FALSE")
                {
                    if (_value == "0")
                        return false;
                }

				return (foundVal.ToUpper() != _value.ToUpper());
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckFilter", ex);
			}
			return false;
		}
	}
	
    /// <summary>
    /// Combines child rules held in _conditions; the list starts empty and is filled through
    /// Conditions.
    /// </summary>
    internal class FilterGroup : FPBase, IFilterRules
	{
		protected string _ctrlUrl;
		protected bool _valAnd;
		protected ArrayList _conditions;
        
		public bool ValAnd
		{
			get{return _valAnd;}
		}
		public ArrayList Conditions
		{
			get{return _conditions;}
		}

		public FilterGroup(string url, bool valAnd)
		{
			try
			{
				_ctrlUrl = ConditionFilter.GetCtrlUrl(url);
				_valAnd = valAnd;
				_conditions = new ArrayList();
			}
            catch (Exception ex)
            {
	            ExceptionHelp.GenerateException(this, "FilterGroup", ex); 
            }
		}

		/// <summary>
		/// AND mode returns false at the first failing rule and true when all pass, including for
		/// an empty list. OR mode returns true at the first passing rule, and false when none
		/// passes or the list is empty. Every element must implement IFilterRules. The method is
		/// virtual, so FilterLookup's override also runs when the one-argument overload below calls
		/// it.
		/// </summary>
		public virtual bool CheckFilter(string instanceName, CmdServer cmdHelper)
		{
			try
			{
				if (_conditions.Count >=0 )
				{
					if (ValAnd)
					{
						foreach (object filter in _conditions)
						{
							if (! ((IFilterRules)filter).CheckFilter(instanceName, cmdHelper))
								return false;
						}
						return true;
					}
					foreach (object filter in _conditions)
					{
						if (((IFilterRules)filter).CheckFilter(instanceName, cmdHelper))
							return true;
					}
					return false;
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckFilter", ex);
			}
			return false;
		}

		public bool CheckFilter(string instanceName)
		{
			try
			{
				CmdServer ctrl = Cfg.GetCmdServer(_ctrlUrl);
				if (ctrl != null)
					return CheckFilter(instanceName, ctrl);

				using (CmdServer newCtrl = CmdServer.CreateCmdServer())
				{
					return CheckFilter(instanceName, newCtrl);
				}
            }
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "CheckFilter", ex);
			}
			return false;
		}
	}
	

    /// <summary>
    /// The equal flag is passed to the base as valAnd, so it selects AND or OR for the group's
    /// conditions. The base control URL is taken from configUrl.
    /// </summary>
    internal class FilterLookup : FilterGroup, IFilterRules
	{
		private string _configUrl;
		private string _configUrlList;
		private string _paramList;

		public FilterLookup(bool equal, string configUrl, string configUrlList, string paramList) : base(configUrl, equal)
		{
			_configUrl = configUrl;
			_configUrlList=configUrlList;
			_paramList = paramList;
		}

        /// <summary>
        /// Reads the instance's value at _configUrl, then reads _paramList under each child of
        /// _configUrlList. The first child whose value matches exactly makes the group conditions
        /// run with that value as the instance name. A read failure, for the instance or for any
        /// list child, returns false.
        /// </summary>
        public override bool CheckFilter(string instanceName, CmdServer cmdHelper)
        {
            try
            {
                RobObjectInfo[] list;
                // The browser is disposed right after the children are listed; only the returned
                // array is used afterwards.
                using (ObjectBrowser oBrowser = new ObjectBrowser())
                {
                    oBrowser.GetChildren(_configUrlList, out list);
                }
                string foundVal;

                //Get the configured value.
                string configUrl = _configUrl.Replace("{0}", instanceName);
                try
                {
                    cmdHelper.Get(configUrl, "Value", String.Empty, out foundVal);
                }
                catch (GeneralException)
                {
                    return false;
                }

                //Check if the configured type matches any type in the list
                string name = string.Empty;
                foreach (RobObjectInfo item in list)
                {
                    string itemVal;
                    try
                    {
                        cmdHelper.Get(item.Url + "/" + _paramList, "Value", String.Empty, out itemVal);
                    }
                    catch (GeneralException)
                    {
                        return false;
                    }
                    if (itemVal == foundVal)
                    {
                        name = itemVal;
                        break;
                    }
                }

                //Check the base filter
                if (name != string.Empty)
                    return base.CheckFilter(name, cmdHelper);
            }
            catch (Exception ex)
            {
	            ExceptionHelp.GenerateException(this, "CheckFilter", ex); 
            }
            // Reached when no list entry matched, when the matched value was empty, or after an
            // exception that GenerateException did not rethrow; in all these cases the filter
            // passes.
            return true;
		}
	}
}
