using System;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	/// Summary description for CfgValueInfo.
	/// </summary>
	public struct CfgValueInfo
	{
		// The value of the parameter that could be used from user interface etc.
		internal string _value;
		private ResourceID _resourceID;
		// True if the value should be hidden (not show to user when selecting from pre values).
		private bool _hidden;
		// True if no value should be the value.
		private bool _empty;
		/// <summary>
		/// The value.
		/// </summary>
		public string Value
		{
			get
			{
				return _value;
			}
		}

		public ResourceID ResourceID
		{
			get
			{
				return _resourceID;
			}
		}
		/// <summary>
		/// Selectable is true if there is no filtering on hidden values.
		/// </summary>
		public bool Selectable
		{
			get
			{
				return !_hidden;
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="value">The value for this parameter.</param>
		public  CfgValueInfo(string value)
		{
			try
			{
				_value = value;
				_resourceID = new ResourceID(string.Empty, string.Empty, string.Empty);
				_hidden = false;
				_empty = false;
				// The empty flag stays false, so a value built here is never taken for Empty, even
				// with an empty string.
				return;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgValueInfo", "CfgValueInfo", e);
			}
			throw new InternalException("Shouldn't be here", "CfgValueInfo", "Dcl.cfg/CfgValueInfo.cs");
		}

		/// <summary>
		/// To test if parameter is empty.
		/// </summary>
		/// <param name="info"></param>
		/// <returns></returns>
		public static bool IsEmpty(CfgValueInfo info)
		{
			// An empty marker is told apart by its flag, not by its text, since an ordinary value
			// may also be an empty string.
			return info._empty;
		}

		/// <summary>
		/// To return a empty (no value) CfgValueInfo.
		/// </summary>
		internal static CfgValueInfo Empty
		{
			get
			{
				try
				{
					CfgValueInfo info = new CfgValueInfo();
					info._hidden = false;
					info._empty = true;
					info._value = String.Empty;

					return info;
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException("CfgValueInfo", "Empty", e);
				}
				throw new InternalException("Shouldn't be here", "Empty", "Dcl.cfg/CfgValueInfo.cs");
			}
		}

		// Helper function to create the structure
		internal static CfgValueInfo CreateFromXMLNode(string fileName, System.Xml.XmlTextReader reader)
		{
			try
			{
				CfgValueInfo returninfo = new CfgValueInfo();
				string resourceID = reader.GetAttribute("resourceID");

				// Check for visibility (should be hided or not).
				string userVisibility = reader.GetAttribute("userVisibility");
				returninfo._hidden = (userVisibility != null && userVisibility == "valHidden");

				// Read the real data in one chunk.
				returninfo._value = reader.ReadString();
				returninfo._resourceID = new ResourceID(fileName, resourceID, returninfo._value);
				return returninfo;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException(typeof (CfgValueInfo).Name, "CreateFromXMLNode", e);
			}
			throw new InternalException("Shouldn't be here", "CreateFromXMLNode", "Dcl.cfg/CfgValueInfo.cs");
		}
	}
}
