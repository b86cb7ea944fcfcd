using System;
using System.Collections;
using System.Xml;


namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	/// Summary description for CfgParameterInfo.
	/// </summary>
	struct CfgParameterInfo
	{
#region Enumerations

		/// <summary>
		/// Numeric values are fixed so they can be stored or compared as int; None is also what an
		/// unrecognised parameterType attribute maps to.
		/// </summary>
		public enum ValuesType  : int
		{
			/// <summary>
			/// Use when VAL file has invalid or no type.
			/// </summary>
			None = 0,
			Bool = 1,
			Int = 2,
			Float = 3,
			String = 4,
			StringFile = 5,
			StringRAPID = 6
		}

		/// <summary>
		/// Set from the last ListValue or LookupParameterValue element parsed, so a later list
		/// overrides the support kind of an earlier one.
		/// </summary>
		public enum ValuesSupportType: int
		{
			/// <summary>
			/// No value options only from R/W.
			/// </summary>
			None,
			/// <summary>
			/// User can write what ever he/she likes, but there
			/// are predefined values.
			/// </summary>
			Open,
			/// <summary>
			/// Only predefined values are allowed.
			/// </summary>
			Fixed
		}

		public enum ModifyOptionsType :int
		{
			/// <summary>
			/// Numeric values are fixed; a missing or unrecognised modifyOptions attribute leaves
			/// WriteEnabled.
			/// </summary>
			ReadOnly = 0,
			RestartProgram = 1,
			RestartWarm = 2,
			WriteEnabled = 3
		}
#endregion

		private string _name;
		// Holds the parameter type Boolean, Integer etc.
		private CfgParameterInfo.ValuesType _valueType;
		// Holds the modify type.
		private CfgParameterInfo.ModifyOptionsType _modifyOptions;
		// True becomes the value selected in LV as default value otherwise means none of the values selected is 
		// OK when pressing OK button.
		internal bool _defaultOK;
		// The resource ID is dupliceted in CfgParameter and CfgValue since all parameters with the same name
		// take the same Resource ID from the rule file. But there will be a specific resource ID in the type 
		// file for each value. (if present in rule file)
		private ResourceID _resourceID;
		// Which one supporting list of Values.
		internal CfgParameterInfo.ValuesSupportType _valueSupport;
		// Supporting list of Values.
		internal CfgList.CfgLists _preValues;
		// A filter to keep track of if the parameter is displayable.
		internal IFilterRules _displayFilter;
		// A filter to keep track of if the parameter is writable.
		internal IFilterRules _inputFilter;

		private CfgTypeInfo _typeInfo;

		public string Name
		{
			get
			{
				return _name;
			}
		}

		public CfgParameterInfo.ValuesType ValueType
		{
			get
			{
				return _valueType;
			}
		}

		public CfgParameterInfo.ModifyOptionsType ModifyOptions
		{
			get
			{
				return _modifyOptions;
			}
		}

		public ResourceID ResourceID
		{
			get
			{
				return _resourceID;
			}
		}

		public CfgParameterInfo.ValuesSupportType ValueSupport
		{
			get
			{
				return _valueSupport;
			}
		}

		internal CfgTypeInfo TypeInfo
		{
			get
			{
				return _typeInfo;
			}
		}

		/// <summary>
		/// Defaults used when the rule file omits an attribute: no value type, writable, default
		/// OK, and a resource ID that carries only the parameter name.
		/// </summary>
		internal CfgParameterInfo(CfgTypeInfo info, string name) : this()
		{
			_typeInfo = info;
			_name = name;
			_valueType = CfgParameterInfo.ValuesType.None;
			_modifyOptions = CfgParameterInfo.ModifyOptionsType.WriteEnabled;
			_defaultOK = true; 
			_resourceID = new ResourceID(string.Empty, string.Empty, name);
			_valueSupport = CfgParameterInfo.ValuesSupportType.None;
            
			_preValues = new CfgList.CfgLists();
			_displayFilter = null;
			_inputFilter = null;
		}

		/// <summary>
		/// Reads one Parameter element and its children. On return the reader sits on the end of
		/// this element, or still on it when it was written as an empty element.
		/// </summary>
		internal static CfgParameterInfo CreateFromXMLNode(CfgTypeInfo info, XmlTextReader reader, string fileName)
		{
			try
			{
				CfgParameterInfo returnInfo = new CfgParameterInfo(info, reader.GetAttribute("cfgName"));
				// Type of parameter?
				switch (reader.GetAttribute("parameterType"))
				{
					case "typeBoolean":
						returnInfo._valueType = CfgParameterInfo.ValuesType.Bool;
						break;

					case "typeInteger":
						returnInfo._valueType = CfgParameterInfo.ValuesType.Int;
						break;

					case "typeFloat":
						returnInfo._valueType = CfgParameterInfo.ValuesType.Float;
						break;

					case "typeStringNormal":
						returnInfo._valueType = CfgParameterInfo.ValuesType.String;
						break;

					case "typeStringFile":
						returnInfo._valueType = CfgParameterInfo.ValuesType.StringFile;
						break;

					case "typeStringRAPID":
						returnInfo._valueType = CfgParameterInfo.ValuesType.StringRAPID;
						break;

					default:
						returnInfo._valueType = CfgParameterInfo.ValuesType.None;
						break;
				}

				// The default value is writeEnabled.
				CfgParameterInfo.ModifyOptionsType modifyOptions = CfgParameterInfo.ModifyOptionsType.WriteEnabled;
				switch (reader.GetAttribute("modifyOptions"))
				{
					case "modReadOnly":
						modifyOptions = CfgParameterInfo.ModifyOptionsType.ReadOnly;
						break;

					case "modRestartProgram":
						modifyOptions = CfgParameterInfo.ModifyOptionsType.RestartProgram;
						break;

					case "modRestartWarm":
						modifyOptions = CfgParameterInfo.ModifyOptionsType.RestartWarm;
						break;

					case "modWriteEnabled":
						modifyOptions = CfgParameterInfo.ModifyOptionsType.WriteEnabled;
						break;
				}
				returnInfo._modifyOptions = modifyOptions;

				// Any userInput value other than cfgDefaultOk, including a missing attribute,
				// gives false.
				returnInfo._defaultOK = (reader.GetAttribute("userInput") == "cfgDefaultOk");
				// The resource file name comes from the owning type, so all parameters of a type
				// share one text file.
				returnInfo._resourceID = new ResourceID(info.ResourceID.FileName, reader.GetAttribute("resourceID"), returnInfo.Name);
				string typeUrl = info.Url;
				// If the StartElement was written with a "/>" only there will be not data in this element.
				if (reader.IsStartElement() && !reader.IsEmptyElement)
				{
					#region Parserloop.
					// For each information element in this element.
					while(reader.Read())
					{
						// Comments are treated like elements so that Skip moves past them as well.
						if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
						{
							// Check what type of element.
							switch (reader.Name)
							{
								// Is it an input filter?
								case "InputFilter":
								case  "InputFilterGroup":
								case  "InputFilterLookup":
									// A later input filter element replaces an earlier one; only
									// the last one is kept.
									returnInfo._inputFilter = returnInfo.ParseFilter(typeUrl, reader);
									break;

									// Is it a diplay filter?
								case "DisplayFilter":
								case "DisplayFilterGroup":
								case "DisplayFilterLookup":
									returnInfo._displayFilter = returnInfo.ParseFilter(typeUrl, reader);
									break;

								case "ListValue":
									ArrayList listValues;
									IFilterRules classFilter;
									// The out argument writes straight into the struct field, so
									// _valueSupport reflects the last list parsed.
									returnInfo.ParseListValues(typeUrl, reader, out returnInfo._valueSupport, out listValues, out classFilter);
									// true marks a list of literal values; the lookup branch
									// passes false and its list holds a URL and a parameter name
									// instead.
									returnInfo._preValues.AddList(new CfgList(true, listValues,  classFilter));
									break;

									// Is it a LookUp value?
								case "LookupParameterValue":
									ArrayList lookupValues;
									IFilterRules lookupFilter;
									returnInfo.ParseLookUp(typeUrl, reader, out returnInfo._valueSupport, out lookupValues, out lookupFilter);
									returnInfo._preValues.AddList(new CfgList(false, lookupValues,  lookupFilter));
									break;
							}
							
							// To avoid all character data. Inside element.
							reader.Skip();
						}
						else
						{
							// When read an end element it's done it must also be the only type of data left.
							if (reader.NodeType == XmlNodeType.EndElement)
							{
								// The first end element belongs to this Parameter, since child
								// elements are consumed by Skip or the helpers.
								break;
							}
						}
					}
					#endregion
				}

				return returnInfo;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgParameterInfo.cs", "CreateFromXMLNode", e);
			}
			// Reached only if GenerateException returns instead of throwing; it keeps the compiler
			// satisfied that every path returns or throws.
			throw new InternalException("Shouldn't be here", "CreateFromXMLNode", "Dcl.cfg/CfgParameterInfo.cs");
		}

		/// <summary>
		/// A missing userEdit, or exactly "false", gives Fixed; any other text, such as "False" or
		/// "true", gives Open.
		/// </summary>
		private void ParseListValues(string typeUrl, XmlTextReader reader, out CfgParameterInfo.ValuesSupportType support, out ArrayList values, out IFilterRules filter)
		{
			filter = null;
			support = CfgParameterInfo.ValuesSupportType.Fixed;
			values = null;

			try
			{
				string userEdit = reader.GetAttribute("userEdit");
				if ((userEdit == null) || (userEdit == "false"))
				{
					support = CfgParameterInfo.ValuesSupportType.Fixed;
				}
				else
				{
					support = CfgParameterInfo.ValuesSupportType.Open;
				}

				values = new ArrayList();
				// If the StartElement was written with a "/>" only there will be not data in this element.
				if (reader.IsEmptyElement)
				{
					return;
				}
				// For each information element in this element.
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
					{
						// Check what type of element.
						switch (reader.Name)
						{
							case "EmptyValue":
								values.Add(CfgValueInfo.Empty);
								break;

							case "CfgValue":
								// Values are read with the parameter's resource file name, so they
								// resolve texts in the same file as the parameter.
								values.Add(CfgValueInfo.CreateFromXMLNode(_resourceID.FileName, reader));
								break;

							case "ListValueFilter":
							case  "ListValueFilterGroup":
							case  "ListValueFilterLookup":
								// Only the last list filter element is kept.
								filter = ParseFilter(typeUrl, reader);
								break;
						}
						// To avoid all character data. Inside element.
						reader.Skip();
					}
					else
					{
						// When read an end element it's done it must also be the only type of data left.
						if (reader.NodeType == XmlNodeType.EndElement)
						{
							break;
						}
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseListValues", e);
			}
		}

		/// <summary>
		/// The value list always holds two entries, first the URL of the looked-up type and then
		/// the parameter name; readers of this list depend on that order.
		/// </summary>
		private void ParseLookUp(string typeUrl, XmlTextReader reader, out CfgParameterInfo.ValuesSupportType support, out ArrayList values, out IFilterRules filter)
		{
			filter = null;
			support = CfgParameterInfo.ValuesSupportType.Open;
			values = null;

			try
			{
				string userEdit = reader.GetAttribute("userEdit");
				if ((userEdit == null) || (userEdit == "false"))
				{
					support = CfgParameterInfo.ValuesSupportType.Fixed;
				}
				else
				{
					support = CfgParameterInfo.ValuesSupportType.Open;
				}

				string domainCfgName = reader.GetAttribute("domainCfgName");
				// The lookup URL is built from the controller URL, not from typeUrl, so filters
				// below resolve against the looked-up type. Example: domain "EIO" and type
				// "SIGNAL" give "<ctrl>/CONFIG/EIO/SIGNAL".
				typeUrl = string.Format("{0}/CONFIG/{1}/{2}", DclBase.ControllerUrl, domainCfgName, reader.GetAttribute("typeCfgName"));

				// Both the URL and the Name of the Parameter has to be added in this order.
				values = new ArrayList();
				values.Add(typeUrl);
				values.Add(reader.GetAttribute("parameterCfgName"));

				// If the StartElement was written with a "/>" only there will be not data in this element.
				if (!reader.IsEmptyElement)
				{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
						{
							// Check what type of element.
							switch (reader.Name)
							{
								case "ParamValueFilter":
								case "ParamValueFilterGroup":
								case "ParamValueFilterLookup":
									filter = ParseFilter(typeUrl, reader);
									break;

								default:
									break;
							}
							// To avoid all character data. Inside element.
							reader.Skip();
						}
						else
						{
							// When read an end element it's done it must also be the only type of data left.
							if(reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseLookUp", e);
			}
		}

		/// <summary>
		/// Element names ending in "Filter" are a single condition, "Group" an And/Or group of
		/// conditions, and any other name is a lookup that switches typeUrl for its children.
		/// </summary>
		private IFilterRules ParseFilter(string typeUrl, XmlTextReader reader)
		{
			try
			{
				string element = reader.Name;

				// Is it a condition of all type?
				if (element.EndsWith("Filter"))
				{
					return ParseConditionFilter(typeUrl, reader);
				}

				// Otherwise it's of type All, Any or Lookup.
				FilterGroup returvalue = null;
				if (element.EndsWith("Group"))
				{
					string attribute = reader.GetAttribute("condition");
					// Only the exact text "valAnd" makes an And group; anything else, or a missing
					// attribute, gives Or.
					returvalue = new FilterGroup(_typeInfo.Url, attribute == "valAnd");
				}
				else
				{
					// Find out the new url to use in following API calls.
					string urlToUse = string.Format("{0}/CONFIG/{1}/{2}",
										  ConditionFilter.GetCtrlUrl(typeUrl),
										  reader.GetAttribute("domainCfgName"),
										  reader.GetAttribute("typeCfgName"));

					// Any operand other than "valNotEqual", including none, gives an equality
					// test. The "{0}" stays literal in the format result as a placeholder for a
					// later instance name.
					returvalue = new FilterLookup(reader.GetAttribute("operand") != "valNotEqual", 
													  string.Format("{0}/{1}/{2}", typeUrl, "{0}", reader.GetAttribute("operandParameterCfgName")), 
													  urlToUse,
													  reader.GetAttribute("parameterCfgName"));

					// New typeUrl.
					typeUrl = urlToUse;
				}

				// If the StartElement was written with a "/>" only there will be not data in this element.
				if (!reader.IsEmptyElement)
				{
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
						{
							// Check what type of element.
							switch (reader.Name)
							{
								case "ConditionFilter":
									returvalue.Conditions.Add(ParseConditionFilter(typeUrl, reader));
									break;

								case "ConditionFilterGroup":
								case "ConditionFilterLookup":
									// Groups and lookups recurse, so filters can nest to any
									// depth.
									returvalue.Conditions.Add(ParseFilter(typeUrl, reader));
									break;

								default:
									break;
							}
							// To avoid all character data. Inside element.
							reader.Skip();
						}
						else
						{
							// When read an end element it's done it must also be the only type of data left.
							if (reader.NodeType == XmlNodeType.EndElement)
							{
								break;
							}
						}
					}
				}

				return returvalue;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseFilter", e);
			}
			throw new InternalException("Shouldn't be here", "ParseFilter", "Dcl.cfg/CfgParameterInfo.cs");

		}

		private ConditionFilter ParseConditionFilter(string typeUrl, XmlTextReader reader)
		{
			try
			{
				// Here only the exact "valEqual" means equal, so a missing operand gives a
				// not-equal test, the reverse of the lookup default.
				return new ConditionFilter(reader.GetAttribute("operandCfgValue"),
											   string.Format("{0}/{1}/{2}", typeUrl, "{0}", reader.GetAttribute("parameterCfgName")),
											   reader.GetAttribute("operand") == "valEqual");
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseConditionFilter", e);
			}
			throw new InternalException("Shouldn't be here", "ParseConditionFilter", "Dcl.cfg/CfgParameterInfo.cs");
		}

	}
}
