using System;
using System.Collections;
using Microsoft.Win32;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	///  CfgDomainInfo defines the info for a configuration domain.
	/// </summary>
	public  class CfgDomainInfo
	{
		/// <summary>
		/// Shared across all instances and keyed by controller url plus rule file path, so entries
		/// from several controllers can sit side by side; the constructor filters them by both
		/// domain type and controller url.
		/// </summary>
		internal static Hashtable XmlRuleFiles
		{
			get{ return _xmlRuleFiles; }
		}

		internal class RuleInfo
		{
			public string RuleFile;
			public string TextFile;
			public string FileName;
			public CfgDomainType Type;
			public RuleInfo(string fileName, string ruleFile, string textFile, CfgDomainType type)
			{
				RuleFile = ruleFile;
				TextFile = textFile;
				FileName = fileName;
				Type = type;
			}
		}
		/// <summary>
		/// Only rule files registered before construction are picked up, because the matching set
		/// is copied into an array here and not refreshed later.
		/// </summary>
		internal CfgDomainInfo(CfgDomainType domainType, ResourceID resourceID)
		{
			_type = domainType;
			_resourceID = resourceID;
			_ctrlUrl = string.Empty;
			_ruleFiles = null;

			try
			{
				//
				// Get the url to this RAPI Module
				//
				_ctrlUrl = DclBase.ControllerUrl;
				ArrayList ar = new ArrayList();
				//
				// Check all items in the hashtable of xml rule files
				//
				foreach(string key in _xmlRuleFiles.Keys)
				{
					//
					// Is this file from the same type and same RAPI module?
					//
					if(((RuleInfo)_xmlRuleFiles[key]).Type == domainType  && key.StartsWith(DclBase.ControllerUrl))
					{
						//
						// Then add this file to the array list
						//
						ar.Add(_xmlRuleFiles[key]);
					}
				}

				//
				// Create the RuleInfo array
				//
				_ruleFiles = new RuleInfo[ar.Count];
				for(int i = 0; i < ar.Count;i++)
				{
					_ruleFiles[i] = (RuleInfo)ar[i];
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "CfgDomainInfo", e);
			}
		}
		//
		// Hashtable with xml rule files
		// key : url to rapi module + filename including path
		// value: CfgDomainInfo.RuleInfo
		//
		static Hashtable _xmlRuleFiles = new Hashtable();

		CfgDomainType _type;
		ResourceID _resourceID;
		RuleInfo[] _ruleFiles;
		string _ctrlUrl;

		/// <summary>
		///	Gets the type of the domain.
		/// </summary>
		public CfgDomainType Type
		{
			get { return _type; }
		}

		/// <summary>
		///	Gets the ResourceID of the domain.
		/// </summary>
		public ResourceID ResourceID
		{
			get { return _resourceID; }
		}

		internal RuleInfo[] RuleFiles
		{
			get{return _ruleFiles;}
		}

		/// <summary>
		///	Gets the url of the domain.
		/// </summary>
		public string Url
		{
			get
			{
				string url = string.Empty;
				try
				{
					url = _ctrlUrl + ConfigUrl;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get Url", e); 
				}
				return url;
			}
		}

		internal string ConfigUrl
		{
			get 
			{
				string url = string.Empty;
				try
				{
					// The enum name is used as the path segment, for example SYS gives
					// "/CONFIG/SYS", which CreateFromUrl parses back case-insensitively through
					// ToUpper.
					url = string.Format("/CONFIG/{0}",_type);
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get ConfigUrl", e); 
				}
				return url;
			}
		}



		internal static CfgDomainType ParseDomainType(string type)
		{
			try
			{
				// Matching is exact and upper case; any other text, including null, falls through
				// to Unknown.
				switch(type)
				{
					case "EIO":  return CfgDomainType.EIO;
					case "MOC":  return CfgDomainType.MOC;
					case "SIO":  return CfgDomainType.SIO;
					case "SYS":  return CfgDomainType.SYS;
					case "MMC":  return CfgDomainType.MMC;
					case "PROC":  return CfgDomainType.PROC;
				}			
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgDomain.cs", "ParseDomainType", e);	
			}
			return CfgDomainType.Unknown;
		}

		/// <summary>
		/// The segment after "/CONFIG/" must name a known domain; for "/ctrl/CONFIG/EIO/Type" the
		/// type text is "EIO" and the controller part is "/ctrl". Every path that does not return
		/// ends in InvalidUrlException.
		/// </summary>
		internal static CfgDomainInfo CreateFromUrl(string url)
		{
			try
			{
				string searchString = url.ToUpper();
				string searchFor = "/CONFIG/";
				int pos = searchString.IndexOf(searchFor);
				//
				// Search for "/CONFIG/"
				//
				if(pos != -1)
				{
					//
					// /CONFIG/ was found, remove it from the search string
					//
					searchString = searchString.Substring(pos + searchFor.Length);
					//
					// Try to find domain type
					//
					pos = searchString.IndexOf('/');
					//
					// Remove the last part if it is included
					//
					if(pos != -1)
					{
						searchString = searchString.Substring(0,pos);
					}
					//
					// Parse the string, if it is a valid domain type then it is an
					// instance and should be handled.
					//
					CfgDomainType type = ParseDomainType(searchString);
					if(type != CfgDomainType.Unknown)
					{
						//
						// It is an instance. 
						//				

						//
						// Get resource and controller from the url
						//
						pos = url.IndexOf('/',1);
						if(pos != -1)
						{
							string controller = url.Substring(0,pos);
							object domainObj = Cfg.GetData(controller);
							// Falls back to a fresh Cfg when no domain list is cached for this
							// controller; the list is read before the Cfg is disposed.
							if(domainObj == null)
							{
								using(Cfg c = new Cfg())
								{
									domainObj = c.Domains;
								}
							}
							CfgDomainInfo[] cfgDomainInfo = (CfgDomainInfo[])domainObj;
							foreach(CfgDomainInfo info in cfgDomainInfo)
							{
								if(info.Type == type)
								{
									// A new info is built from the cached one's resource id, so
									// its rule file list reflects the rule files registered now.
									return new CfgDomainInfo(type,info.ResourceID);
								}
							}						
						}						
					}				
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgDomain.cs", "CreateFromUrl", e);				
			}
			throw new InvalidUrlException("Invalid Url","CreateFromUrl","Dcl.cfg/CfgDomain.cs",url);
		}
	}	
}
