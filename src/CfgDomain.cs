using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	/// CfgDomain defines a configuration domain.
	/// </summary>
	internal class CfgDomain : DclBase, IDisposable
	{

		/// <summary>
		/// This wrapper creates a configuration domain associated to the 
		/// domain specified by the <code>domainInfo</code>.
		/// </summary>
		/// <param name="domainInfo">Type of configuration domain to instantiate.</param>
		public CfgDomain(CfgDomainInfo domainInfo)
		{
			_info = domainInfo;
			_cfgHelper = new Cfg();
			_types = null;
			Url = string.Format("{0}{1}",ControllerUrl,domainInfo.ConfigUrl);
		}

		#region Public members
		/// <summary>
		/// Returns information about the configuration domain.
		/// </summary>
		public CfgDomainInfo Info
		{
			get
			{
				return _info;
			}
		}
		/// <summary>
		/// Returns all configuration types.
		/// </summary>
		public CfgTypeInfo[] Types
		{
			get
			{
				try
				{
					// Types are loaded once per wrapper and then shared through the Cfg data cache
					// under the domain url, so later wrappers for the same domain skip the rule
					// file parsing.
					if(_types == null)
					{
						string url = Info.Url;
						object data = Cfg.GetData(url);
						if(data != null)
						{
							_types = (CfgTypeInfo[])data;
						}
						else
						{
							// The template map is static and shared, so it is cleared only when
							// the SYS domain is parsed again; other domains never touch it.
							if(_info.Type == CfgDomainType.SYS)
							{
								_dictTemplateType.Clear();
							}
							ArrayList list = new ArrayList();
							using(FileSystem fs = new FileSystem())
							{
								foreach(CfgDomainInfo.RuleInfo file in _info.RuleFiles)
								{
									XmlTextReader reader = CfgRulesXmlTextReader.GetReader(fs,_cfgHelper,file.RuleFile,_info.Type);
									try
									{
										while(reader.Read())
										{
											// Skip after each top-level element keeps the reader
											// on sibling elements, so nested Type elements are not
											// read as separate types.
											if(reader.IsStartElement() && reader.NodeType == XmlNodeType.Element)
											{
												if(reader.Name == "Type")
												{
													// A template entry needs cfgName, templateType and
													// templateLabelParameter; the first rule file naming
													// a cfgName wins and later duplicates are ignored.
													// The value is stored as
													// "templateType,templateLabelParameter".
													if (   reader.HasAttributes 
															&& _info.Type == CfgDomainType.SYS 
															&& reader.GetAttribute("cfgName")!= null 
															&& !_dictTemplateType.ContainsKey(reader.GetAttribute("cfgName")) 
															&& reader.GetAttribute("templateType") != null
															&& reader.GetAttribute("templateLabelParameter") != null
														)
													{
														_dictTemplateType.Add(reader.GetAttribute("cfgName"), reader.GetAttribute("templateType")+","+ reader.GetAttribute("templateLabelParameter"));
													}
													// Every Type element becomes a type info, whether or
													// not it carried template attributes.
													list.Add(CfgTypeInfo.CreateFromXMLNode(_info,reader,file.FileName));
												}
												reader.Skip();
											}
										}
									}
									finally
									{
										// The reader is closed even when parsing throws, so a bad
										// rule file does not keep its stream open.
										reader.Close();
									}
								}
							}
							_types = new CfgTypeInfo[list.Count];
							for(int i = 0; i < list.Count; i++)
							{
								_types[i] = (CfgTypeInfo)list[i];
							}				
							// The result is registered only after all rule files parsed; on
							// failure _types stays null and the next call tries again.
							Cfg.RegisterData(url,_types);
						}
					}
				}
        catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get Types", e);
				}
				return _types;
			}
		}
        #endregion

        public static Dictionary<string, string> _dictTemplateType = new Dictionary<string, string>();
	
        #region Private fields
		CfgDomainInfo _info;
		Cfg _cfgHelper;
        CfgTypeInfo[] _types;
        #endregion

        #region Overrided members

        /// <summary>
        /// Disposes the resources which was previously created by the wrapper.
        /// </summary>
        /// <param name="disposing">If true the method was called from the 
        /// <code>Dispose</code> method, otherwise it's called from the destructor.
        /// </param>
        protected override void Dispose(bool disposing)
		{
			try
			{
				if(!IsDisposed)
				{
					try
					{
						// The helper Cfg is disposed only on an explicit Dispose, not from the
						// finalizer path.
						if(disposing)
						{
							_cfgHelper.Dispose();
							_cfgHelper = null;
						}
					}
					finally
					{
						base.Dispose(disposing);
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException(this, "Dispose", e);
			}
		}

        #endregion

		/// <summary>
		/// Reset a configuration domain to it's initial state.
		/// </summary>
		/// <exception cref="DRAVEVIO.Robotics.GeneralException">
		/// 0xC004039C
		/// <br>An unexpected error occured.</br>
		/// <br>Please look at error code and message for more information.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.ApplicationException">
		/// 0xC0040380
		/// <br> The operation is not supported in the current system state.</br>
		/// <br> This operation is supported in Autoreboot mode.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.InvalidUrlException">
		/// 0xC0040384
		/// <br> Invalid Url.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.IllegalStateException">
  	///0xC0040388
		/// <br>Illegal state.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.NotAuthorizedException">
		/// 0xC0040390
		/// <br> Operation not authorized with the current permissions.</br>
		/// <br> Please login as a higher privileged user.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.UndefinedStateException">
		/// 0xC00483A8
		/// <br> The RAPI module is in an undefined state.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.ServiceNotAvailableException">
		/// 0xC00483B0
		/// <br> This Service is either not installed or not available.</br>
		/// </exception>
		public void Reset()
		{
			try
			{				
				_cfgHelper.Reset(Info.Type);
			}
		  catch(GeneralException except)
		  {
			ReturnCodeRobAPI hr = (ReturnCodeRobAPI)except.HResult;
			// Only the not-permitted code keeps its original exception; every other code is
			// converted by GenerateException.
			if(hr == ReturnCodeRobAPI.RAPI_ERR_OP_NOT_PERMITTED)
			{
			  ExceptionHelp.ReThrowException(this, "Reset", except);
			}
			else
			{
			  ExceptionHelp.GenerateException(this, "Reset", except);
			}					
		  }
		  catch(Exception e)
		  {
			ExceptionHelp.GenerateException(this, "Reset", e);
		  }
		}
		
		/// <summary>
		/// Saves all instances of the configuration domain into a file.
		/// </summary>
		/// <param name="fileName">File name.</param>
		/// <exception cref="DRAVEVIO.Robotics.GeneralException">
		/// Invalid path to save file.
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.ApplicationException">
		/// 0xC0040380
		/// <br> The operation is not supported in the current system state.</br>
		/// <br> This operation is not supported in Autoreboot mode.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.InvalidArgumentException">
		/// 0xC0040378
		/// <br> Invalid path to save file.</br>
		/// </exception>  
		/// <exception cref="DRAVEVIO.Robotics.InvalidUrlException">
		/// 0xC0040384
		/// <br> Invalid Url.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.IllegalStateException">
		/// 0xC0040388
		/// <br> Invalid file for saving.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.NotAuthorizedException">
		/// 0xC0040390
		/// <br> Operation not authorized with the current permissions.</br>
		/// <br> Please login as a higher privileged user.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.UndefinedStateException">
		/// 0xC00483A8
		/// <br> The RAPI module is in an undefined state.</br>
		/// </exception>
		/// <exception cref="DRAVEVIO.Robotics.ServiceNotAvailableException">
		/// 0xC00483B0
		/// <br> This Service is either not installed or not available.</br>
		/// </exception>
		public void SaveAs(string fileName)
		{
			try
			{								
				_cfgHelper.SaveAs(Info.Type,fileName);
				
			}
		  catch(GeneralException except)
		  {
			ReturnCodeRobAPI hr = (ReturnCodeRobAPI)except.HResult;
			// Invalid argument and not-permitted codes are rethrown unchanged so callers see the
			// path or permission error; the rest are converted.
			if(hr == ReturnCodeRobAPI.RAPI_ERR_INVALID_ARGUMENT || 
			   hr == ReturnCodeRobAPI.RAPI_ERR_OP_NOT_PERMITTED)
			{
			  ExceptionHelp.ReThrowException(this, "SaveAs", except);
			}
			else
			{
			  ExceptionHelp.GenerateException(this, "SaveAs", except);
			}					
		  }
		  catch(Exception e)
		  {
			ExceptionHelp.GenerateException(this, "SaveAs", e);
		  }
		}

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
