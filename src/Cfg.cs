namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using System.Threading;
	using System.Xml;
	using DRAVEVIO.Robotics.Dcl.Internal;

	/// <summary>
	/// <para>Handles the system configuration of an IRC5 (Industrial Robot Controller) machine.</para>
	/// 	<para>The cfg class is used to manage all parameters in an IRC5 controller. It
	/// allows the user to manage both domains (the structured way the configurations
	/// are stored) and instances (single configurations within the domains).</para>
	/// 	<para>Hence, the Cfg class provides the user with a way of managing the complete
	/// configuration structure in the most effective way. It includes domains, types,
	/// instances, their attributes and mutual references.</para>
	/// 	<para><b>How to use</b></para>
	/// 	<para>The cfg class constructor is usually used without any parameter required.
	/// It initialises an object for accessing the parameters of the IRC5 Controller
	/// to which the application is connected. Local access can also be used via
	/// simulation mode in RobApi, see more information below.</para>
	/// 	<para>By using the Domains property, all configuration domains are presented.
	/// These represent the complete configuration structure. These domains are
	/// presented in a vector, CfgDomainInfo[], that contains Name, Type, Resource and
	/// ResourceFileName of each CfgDomainInfo.</para>
	/// 	<para>With this knowledge, the user can determine how to navigate through the
	/// whole IRC5 configuration structure by requesting configuration information
	/// with the Cfg class. The class\ Cfg constructor is to be used as the object
	/// factory.</para>
	/// 	<para>Functionality provided by the Cfg class allows the user not only to read
	/// configuration data, but also to modify this data, as well as to save a series
	/// of configurations on disk and load in at a later time.</para>
	/// 	<para>For all the Cfg-functions, it will be necessary to work with some
	/// mechanism to reference the total structure. This is done using Url.</para>
	/// 
	/// 	<para><b>Local access</b></para>
	/// 	<para>The Dcl Base class (which is the super class of Cfg) also contain the method
	/// SetLocalMode and some static fields. SetLocalMode is used to select where the
	/// classes should retrieve their data from. In simulation mode the application uses
	/// the PC simulator as a source and in online mode (ONLINE) the controller. It is
	/// necessary to work in simulation mode when using different versions of the IRC5
	/// and the Control Builder. Both Control Builder and IRC5 can have access to the
	/// same database, since Control Builder uses a temporary database on PC while the
	/// working database in simulation mode is stored on the IRC5 PC. That is why
	/// simulation mode cannot be established when Control Builder and IRC5 runs on
	/// the same computer (machine).</para>
	/// </summary>
	/// <example> <b>Getting domains:</b>
	/// 	<para>The following example presents all domains (configuration packages) in the
	/// IRC5&#8217;s configuration structure. A domain is represented as a Url. In this
	/// example the domains are printed in DclConsole:</para>
	/// <code>
	/// //
	/// // Visual C# .NET
	/// //
	/// // This example presents all domains (configuration packages) in the
	/// // IRC5's configuration structure.
	/// // A domain is represented as a Url. In this example the domains
	/// // are printed in DclConsole
	/// using System;
	/// using DRAVEVIO.Robotics.Dcl.Cfg;
	/// 
	/// class Example
	/// {
	/// 	static void Main(string[] args)
	/// 	{
	/// 		// Connect to controller
	/// 		Cfg myCfg = new Cfg();
	/// 		// Get an array of all configurations packages (domains) in the
	/// 		// configuration System.
	/// 		CfgDomainInfo[] domains = myCfg.Domains;
	/// 
	/// 		// Presents all the domains in the array domains
	/// 		foreach (CfgDomainInfo domain in domains)
	/// 		{
	/// 			Console.WriteLine(domain.Name);
	/// 		}
	/// 	}
	/// }
	/// 
	/// '
	/// ' Visual Basic .NET
	/// '
	/// ' This example presents all domains (configuration packages) in the
	/// ' IRC5's configuration structure.
	/// ' A domain is represented as a Url. In this example the domains
	/// ' are printed in DclConsole
	/// Imports DRAVEVIO.Robotics.Dcl.Cfg
	/// 
	/// Module Example
	/// 	Sub Main()
	/// 		' Establish connection to controller
	/// 		Dim myCfg As New Cfg()
	/// 		Dim domains As CfgDomainInfo()
	/// 
	/// 		' Get an array of all configurations packages (domains) in the
	/// 		' configuration System.
	/// 		domains = myCfg.Domains
	/// 
	/// 		' Present all the domains in the array domains
	/// 		For Each domain As CfgDomainInfo In domains
	/// 			Console.WriteLine(domain.Name)
	/// 		Next
	/// 	End Sub
	/// End Module
	/// </code>
	/// 
	/// <b>Finding instance names:</b>
	/// 	<para>This example illustrates how to find instance names in IRC5&#8217;s
	/// configuration structure. All configurations are stated as instances.</para>
	/// 	<para>The method constructs a Url, which is displayed in DclConsole during execution
	/// of the program. The method also returns a pointer to an array containing
	/// all instance names in an instance:</para>
	/// <code>
	/// //
	/// // Visual C# .NET
	/// //
	/// // This example illustrates how to find instance names in IRC5's
	/// // configuration structure.
	/// // All configurations are stated as instances.
	/// // The method constructs a Url, which is displayed in DclConsole during
	/// // execution of the program. The method also returns a pointer to an
	/// // array containing all instance names in an instance.
	/// 
	/// using System;
	/// using DRAVEVIO.Robotics.Dcl.Cfg;
	/// 
	/// class Example
	/// {
	/// 	static void Main(string[] args)
	/// 	{
	/// 		// Establish connection to IRC5
	/// 		Cfg myCfg = new Cfg();
	/// 		
	/// 		// Get an array of all configuration packages (domains) in
	/// 		// teh configuration System.
	/// 		CfgDomainInfo[] domains = myCfg.Domains;
	/// 		
	/// 		// Get CfgTypeInfo array that will contain all types in the
	/// 		// first domain.
	/// 		CfgTypeInfo[] types;
	/// 		myCfg.GetTypes(domains[0], out types);
	/// 
	/// 		// Declare the CfgInstanceInfo array types.
	/// 		// Do not set any value to the array
	/// 		CfgInstanceInfo[] instance;
	/// 
	/// 		// Populate the array with all instances in type position 10.
	/// 		// The method also constucts a Url, which is stored in the parameter.
	/// 		// The Url value is written out on the screen
	/// 		myCfg.GetInstances(types[10], out instance);
	/// 		
	/// 		// Read values of the array populated in the method
	/// 		// Use Length as a counter
	/// 		for (int i = 0; i &lt; instance.Length; i++)
	/// 		{
	/// 			// Write the result to screen
	/// 			Console.WriteLine(instance[i].Name);
	/// 		}
	/// 	}
	/// }
	/// 
	/// '
	/// ' Visual Basic .NET
	/// '
	/// ' This example illustrates how to find instance names in IRC5's
	/// ' configuration structure.
	/// ' All configurations are stated as instances.
	/// ' The method constructs a Url, which is displayed in DclConsole during
	/// ' execution of the program. The method also returns a pointer to an
	/// ' array containing all instance names in an instance.
	/// 
	/// Imports System
	/// Imports DRAVEVIO.Robotics.Dcl.Cfg
	/// 
	/// Module Example
	/// 	Sub Main()
	/// 		' Establish connection to IRC5
	/// 		Dim myCfg As New Cfg()
	/// 		
	/// 		' Get an array of all configuration packages (domains) in the
	/// 		' configuration System.
	/// 		Dim domains As CfgDomainInfo() = myCfg.Domains
	/// 		
	/// 		' Get CfgTypeInfo array that will contain all types in the 
	/// 		' first domain.
	/// 		Dim types As CfgTypeInfo()
	/// 		myCfg.GetTypes(domains(0), out types
	/// 
	/// 		' Declare the CfgInstanceInfo array types.
	/// 		' Do not set any value to the array
	/// 		Dim instance() As CfgInstanceInfo
	/// 
	/// 		' Populate the array with all instances in type position 10.
	/// 		' The method also constucts a Url, which is stored in the parameter.
	/// 		' The Url value is written out on the screen 
	/// 		myCfg.GetInstances(types(10), out instances)
	/// 		
	/// 		' Read values of the array populated in the method
	/// 		' Use Length as a counter
	/// 		For i As Integer := 0 To instance.Length - 1
	/// 			' Write the result to the screen
	/// 			Console.WriteLine(instance(i).Name)
	/// 		Next
	/// 	End Sub
	/// End Module
	/// </code>
	/// 
	/// <para><b>Reading reference from instances</b></para>
	/// 	<para>The example addresses a shared weld process reference value. It uses attribute
	/// resource register to control the process:</para>
	/// <code>
	/// //
	/// // Visual C# .NET
	/// //
	/// // This example addresses a shared weld process reference value. 
	/// // It uses attribute resource register to 
	/// // control the process:
	/// using System;
	/// using DRAVEVIO.Robotics.Dcl.Cfg;
	/// 
	/// class Example
	/// {
	/// 	static void Main(string[] args)
	/// 	{
	/// 		// Create configuration object.
	/// 		Cfg myCfg = new Cfg();
	/// 		
	/// 		// Get an array to contain all configuration domain names.
	/// 		CfgDomainInfo[] domains = myCfg.Domains;
	/// 		
	/// 		Console.WriteLine("Domains:");
	/// 		for (int i = 0; i &lt; domains.Length; i++)
	/// 		{
	/// 			Console.WriteLine(" {0}  {1}", 
	/// 				domains[i].Name,
	/// 				domains[i].Type);
	/// 		}
	/// 
	/// 		// Get an array to contain all types in domain 0
	/// 		CfgTypeInfo[] types;
	/// 		myCfg.GetTypes(domains[0], out types);
	/// 		
	/// 		Console.WriteLine("Types:");
	/// 		for (int i = 0; i &lt; types.Length; i++)
	/// 		{
	/// 			Console.WriteLine(" " + types[i].Name);
	/// 		}
	/// 
	/// 		// Get an array to contain all instances in type SIO_CLASSES
	/// 		CfgInstanceInfo[] instances;
	/// 		myCfg.GetInstances(types[40], out instances);
	/// 		
	/// 		Console.WriteLine("Instances:");
	/// 		for (int i = 0; i &lt; instances.Length; i++)
	/// 		{
	/// 			Console.WriteLine(" " + instances[i].Name);
	/// 		}
	/// 
	/// 		// Get an array to contain all attributes in type 
	/// 		// SIO_CLASSES/GenWCClass.
	/// 		CfgAttributeInfo[] attributes;
	/// 		myCfg.GetAttributes(instances[0], out attributes);
	/// 		
	/// 		Console.WriteLine("Attributes:");
	/// 		for (int i = 0; i &lt; attributes.Length; i++)
	/// 		{
	/// 			Console.WriteLine(" " + attributes[i].Name);
	/// 		}
	/// 
	/// 		// Generate a string with the complete Url, including the 
	/// 		// attribute name.
	/// 		string instanceUrl;
	/// 		myCfg.GetModelUrl(instances[0], out instanceUrl);
	/// 		instanceUrl += '/' + attributes[2].Name;
	/// 		
	/// 		// Read the value of the attribute.
	/// 		string stringValue;
	/// 		myCfg.ReadData(instanceUrl, out stringValue);
	/// 		
	/// 		Console.WriteLine("RefUpperValues:");
	/// 		Console.WriteLine(" " + attributes[2].Name + ": " + 
	/// 			stringValue);
	/// 	}
	/// }
	/// 
	/// '
	/// ' Visual Basic .NET
	/// '
	/// ' This example addresses a shared weld process reference value. 
	/// ' It uses attribute resource register to 
	/// ' control the process:
	/// 
	/// Imports DRAVEVIO.Robotics.Dcl.Cfg
	/// Imports System
	/// 
	/// Module Example
	/// 	Sub Main()
	/// 		' Create configuration object.
	/// 		Dim myCfg As New Cfg()
	/// 		
	/// 		' Get an array to contain all configuration domain names.
	/// 		Dim domains As CfgDomainInfo() = myCfg.Domains
	/// 		
	/// 		Console.WriteLine("Domains:")
	/// 		Dim i As Integer
	/// 		For i  = 0 To domains.Length - 1
	/// 			Console.WriteLine(" {0}  {1}", 
	///                           domains(i).Name, 
	///                           domains(i).Type)
	/// 		Next
	/// 		
	/// 		' Get an array to contain all types in domain 0
	/// 		Dim types As CfgTypeInfo()
	/// 		myCfg.GetTypes(domains(0), out types
	/// 		
	/// 		Console.WriteLine("Types:")
	/// 		For i = 0 To types.Length - 1
	/// 			Console.WriteLine(" " + types(i).Name)
	/// 		Next
	/// 		
	/// 		' Get an array to contain all instances in type SIO_CLASSES
	/// 		Dim instances As CfgInstanceInfo()
	/// 		myCfg.GetInstances(types(40), out instances)
	/// 		
	/// 		Console.WriteLine("Instances:")
	/// 		For i = 0 To instances.Length - 1
	/// 			Console.WriteLine(" " + instances(i).Name)
	/// 		Next
	/// 		
	/// 		' Get an array to contain all attributes in type 
	/// 		' SIO_CLASSES/GenWCClass.
	/// 		Dim attributes As CfgAttributeInfo()
	/// 		myCfg.GetAttributes(instances(0), out attributes)
	/// 		
	/// 		Console.WriteLine("Attributes:")
	/// 		For i = 0 To attributes.Length - 1
	/// 			Console.WriteLine(" " + attributes(i).Name)
	/// 		Next
	/// 		
	/// 		' Generate a string with the complete Url, including the
	/// 		' attribute name.
	/// 		Dim instanceUrl As String
	/// 		myCfg.GetModelUrl(instances(0), out instanceUrl)
	/// 		instanceUrl += "/" + attributes(2).Name
	/// 		
	/// 		' Read the value of the attribute.
	/// 		Dim stringValue As String
	/// 		myCfg.ReadData(instanceUrl, stringValue)
	/// 		
	/// 		Console.WriteLine("RefUpperValues:")
	/// 		Console.WriteLine(" " + attributes(2).Name + ": " + stringValue)
	/// 	End Sub
	/// End Module
	/// </code>
	/// </example>
	
	internal class Cfg : DclBase, System.IDisposable
	{
		#region Private Fields
		string _paramName = string.Empty; // Name of the storage device
		static Hashtable _cServers;
		internal CmdServer _cServer; // The command server
		static object _refCountObj; // Lock object for _refCount
		static int _refCount = 0; // Reference counter
		static Hashtable _cashData;

		// Used to handle the CFG changed event
		internal string _url;
		private List<StorageDeviceInfo> _storageDevices;
		public event EventHandler _changed;
		private DataSubscription _cfgSubscription;
		private object _lockCFGChangeEvent;
		private EventServer _eventServer;
		private string _changeCount;
		private static Hashtable _files;

		// Language for cfg files
		static string _lang = "en";
		#endregion


		/// <summary>
		/// Establishes a connection to the controller, making the system
		/// configuration available to the client application.
		/// </summary>
		/// <example>
		/// <b>Default constructor</b><para/>
		/// This example illustrates how the Cfg default constructor is used in
		/// a simple program that establishes a connection to the system configuration.
		/// </example>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are 
		/// derived from this class. Refer to Programmer&#8217;s Guide and Reference, 
		/// Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		public Cfg()
		{
			// Every Cfg instance for the same controller Url shares one CmdServer. A
			// DclBaseCounter counts how many instances use it, and Dispose releases it when that
			// count reaches zero.
			try
			{
				// The static _refCount and the _cServers table are changed only under
				// _refCountObj, so concurrent construction and disposal cannot lose a count or add
				// the same Url twice.
				lock(_refCountObj)
				{
					_refCount++;
					// _url is captured before "/CONFIG" is appended to Url below. The server
					// table, the domain cache and the cleanup in Dispose are all keyed by this
					// shorter controller Url.
					_url = this.Url;

					if (_cServers.Contains(_url))
					{
						// The table is indexed with Url here, which at this point still equals
						// _url, so it finds the counter that Contains just matched.
						DclBaseCounter dbCounter = (DclBaseCounter)_cServers[Url];
						dbCounter.AddRef();
						_cServer = (CmdServer)dbCounter.Class;
					}
					else
					{
						_cServer = CmdServer.CreateCmdServer();
						DclBaseCounter dbCounter = new DclBaseCounter(_cServer);
						_cServers.Add(_url, dbCounter);
					}
				}

				// From here on, Url points at the configuration root, "<controller>/CONFIG". Every
				// command sent through _cServer is relative to it.
				StringBuilder sb = new StringBuilder(Url);
				sb.Append("/CONFIG");
				Url = sb.ToString();

				// This lock object must exist before any subscriber is added to Changed, because
				// the add and remove accessors lock on it.
				this._lockCFGChangeEvent = new object();

				using (Controller Controllerobj = new Controller())
				{
					_storageDevices = Controllerobj.GetStorageDevices();

					// Only the first storage device of type Parameters is used. If there is none,
					// _paramName stays empty and the USB staging paths become "ctrl:/temp/...".
					foreach (StorageDeviceInfo s in _storageDevices)
					{
						if (s.Type == StorageDeviceType.Parameters)
						{
							this._paramName = s.Name.ToString();
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure during construction is reported through GenerateException. _refCount
				// has already been incremented by that point.
				ExceptionHelp.GenerateException(this, "Cfg", e);
			}
		}

		/// <summary>Initialize static data.</summary>
		static Cfg()
		{
			try
			{
				// The lock object and both tables are created in the static constructor, so they
				// exist before any instance constructor or static helper uses them.
				_refCountObj = new object();
				_cashData = new Hashtable();
				_cServers = new Hashtable();
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Cfg.cs", "Cfg", e);
			}
		}

		/// <summary>
		/// Opens a configuration XML file for reading. Any "&lt;lang&gt;" in the path is replaced
		/// with the current language code, for example "x/&lt;lang&gt;_cfgtext.xml" with "en" gives
		/// "x/en_cfgtext.xml".
		/// </summary>
		private XmlTextReader GetFile(string xmlFilePath)
		{
			XmlTextReader reader = null;
			try
			{
				// Replace any <lang>-tags with the language code
				string fileWithLang = xmlFilePath.Replace("<lang>", _lang);

				// Separate the file name from the path
				string fileName;
				// Only '/' is treated as a separator here, so the name after the last slash is
				// taken as the file name.
				int fileSepPos = fileWithLang.LastIndexOf('/');
				if (fileSepPos != -1)
				{
					// There was a path in url
					fileName = fileWithLang.Substring(fileSepPos + 1);
				}
				else
				{
					// No path, just file name
					fileName = fileWithLang;
				}

				// On Windows CE, or on an RTOSK controller, the file is read from a local copy
				// under /temp. That copy is fetched from the controller only when no file exists
				// at the original path.
				if (System.Environment.OSVersion.Platform == PlatformID.WinCE || DclBase.ControllerType == ControllerType.RTOSK)
				{
					// Change filename of target, since RobApi does not handle ':'
					string cfgPath = string.Format("/temp/{0}", fileName);

					//Host copy file from controller.
					if(!File.Exists(fileWithLang))
					{
						using(FileSystem fsServer = new FileSystem())
						{
							fsServer.GetFileUsingPath(fileWithLang, cfgPath);
						}
					}

					// Load from the copy in above cfgPath instead
					fileWithLang = cfgPath;
				}
				reader = new DclXmlTextReader(fileWithLang);
				// Whitespace nodes are dropped so Read moves directly between elements. With no
				// XmlResolver set, external entities and DTDs are not fetched.
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.XmlResolver = null;
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetFile", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetFile", e);
			}

			return reader;
		}

		/// <summary>
		/// Builds a map from each "Text" element's resourceID to its text. When an ID appears more
		/// than once, the first occurrence wins.
		/// </summary>
		private Hashtable ParseFile(string xmlFilePath)
		{
			Hashtable textList = new Hashtable();
			XmlTextReader reader = null;
			try
			{
				reader = GetFile(xmlFilePath);
				// Parsing happens only when the root is a non-empty element; otherwise an empty
				// table is returned.
				if ((null != reader) && (XmlNodeType.Element == reader.MoveToContent()) && (!reader.IsEmptyElement))
				{
					while(reader.Read())
					{
						if ((reader.NodeType == XmlNodeType.Element) || (reader.NodeType == XmlNodeType.Comment))
						{
							if (reader.Name == "Text")
							{
								// Attributes
								string id = reader.GetAttribute("resourceID");
								if (!textList.ContainsKey(id))
								{
									textList.Add(reader.GetAttribute("resourceID"), reader.ReadString());
								}
							}
							// Skip steps past the element that was just handled, including its
							// children, so only direct children of the root are examined.
							reader.Skip();
						}
						else if (reader.NodeType == XmlNodeType.EndElement) break;
					}
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ParseFile", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ParseFile", e);
			}
			finally
			{
				// The reader is closed even when parsing throws, so the file handle is always
				// released.
				if (reader != null) reader.Close();
			}

			return textList;
		}

		/// <summary>
		/// Checks if there is a domain name for a given file and ID.
		/// </summary>
		/// <param name="FileName">The text file to look in.</param>
		/// <param name="ID">The ID.</param>
		/// <returns>The text for the ID, or an empty string if there is none.</returns>
		public string CheckTheDomainName(string FileName, string ID)
		{
			string returnName = string.Empty;

			_files = new Hashtable();
			try
			{
				Hashtable textList;
				if (_files.ContainsKey(FileName))
				{
					textList = (Hashtable)_files[FileName];
				}
				else
				{
					textList = this.ParseFile(FileName);
					_files.Add(FileName, textList);
				}

				// A missing ID gives an empty string rather than an exception. Domains relies on
				// this to skip domains that have no text.
				if (!textList.Contains(ID))
				{
					return string.Empty;
				}

				returnName = (string)textList[ID];

			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetString", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetString", e);
			}

			return returnName;
		}

		/// <summary>
		/// Gets all configuration domains within the Configuration Structure.
		/// </summary>
		/// <example>
		/// <b>Getting domains</b><para/>
		/// This example presents all domains (configuration packages) in the IRC5&#8217;s configuration structure.
		/// A domain is represented as a Url. In this example the domains are printed in DclConsole.
		/// <code>
		/// //
		/// // Visual C# .NET
		/// //
		/// using System;
		/// using DRAVEVIO.Robotics.Dcl.Cfg;
		/// 
		/// class Example
		/// {
		/// 	static void Main(string[] args)
		/// 	{
		/// 		// Establish connection to IRC5
		/// 		Cfg myCfg = new Cfg();
		/// 		// Get an array of all configurations packages (domains) in teh configuration System
		/// 		CfgDomainInfo[] domains = myCfg.Domains;
		/// 
		/// 		// Present all the domains in the array domains
		/// 		foreach (CfgDomainInfo domain in domains)
		/// 		{
		/// 			Console.WriteLine(domain.Name);
		/// 		}
		/// 	}
		/// }
		/// 
		/// '
		/// ' Visual Basic .NET
		/// '
		/// Imports DRAVEVIO.Robotics.Dcl.Cfg
		/// 
		/// Module Example
		/// 	Sub Main()
		/// 		' Establish connection to IRC5
		/// 		Dim myCfg As New Cfg()
		/// 		Dim domains As CfgDomainInfo()
		/// 
		/// 		' Get an array of all configurations packages (domains) in teh configuration System
		/// 		domains = myCfg.Domains
		/// 
		/// 		' Presents all the domains in the array domains
		/// 		For Each domain As CfgDomainInfo In domains
		/// 			Console.WriteLine(domain.Name)
		/// 		Next
		/// 	End Sub
		/// End Module
		/// </code>
		/// </example>
		/// <returns>An array of all domains</returns>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		/// <seealso cref="CfgDomainInfo" />
		public CfgDomainInfo[] Domains
		{
			get
			{
				CfgDomainInfo[] domains = null;
				try
				{
					// Domain lists are cached per controller Url. Once built, later calls return
					// the same array instance without contacting the controller.
					object tmpData = GetData(_url);
					if (tmpData != null)
					{
						return (CfgDomainInfo[])tmpData;
					}

					Hashtable domainTable = new Hashtable();
					using (FileSystem fsServer = new FileSystem())
					{
						string relPath, intPath;

						using (Controller objController = new Controller())
						{
							relPath = intPath = string.Empty;
							// RELEASE and INTERNAL are the environment paths used to locate the
							// rule and text registries. If the controller does not fill them, they
							// stay empty.
							objController.GetEnvVariable("RELEASE", ref relPath);
							objController.GetEnvVariable("INTERNAL", ref intPath);
						}
						Hashtable ruleFiles;
						// Get a list of all available configuration rules files
						ruleFiles = GetRuleFiles(fsServer, relPath, intPath, false);

						// Get a list of all available configuration text files
						Hashtable textFiles = GetRuleFiles(fsServer, relPath, intPath, true);

						// Go through all configuration rule files and find the domain names
						foreach (string fileName in ruleFiles.Keys)
						{
							// Only registry entries whose key ends in "_cfgrules.xml" describe
							// domains.
							if (fileName.EndsWith("_cfgrules.xml"))
							{
								// Using first the path to the rules file
								XmlTextReader reader = CfgRulesXmlTextReader.GetReader(fsServer, this, (string)ruleFiles[fileName], CfgDomainType.Unknown);
								if (reader != null)
								{
									try
									{
										// Get the cfgName and ResourceId
										CfgDomainType domainType = CfgDomainInfo.ParseDomainType(reader.GetAttribute("cfgName"));
										// Only use domains that we really know
										if (domainType != CfgDomainType.Unknown)
										{
											string resID = reader.GetAttribute("resourceID");

											// Update CfgDomainInfo static cache
											string fileTextPath = _url + "/" + fileName;
											string txtFile;
											// The rule-to-text mapping is cached statically under
											// "<controllerUrl>/<fileName>", so it is worked out
											// only once per controller and file.
											if (CfgDomainInfo.XmlRuleFiles.Contains(fileTextPath))
											{
												txtFile = ((CfgDomainInfo.RuleInfo)CfgDomainInfo.XmlRuleFiles[fileTextPath]).TextFile;
											}
											else
											{
												// Check here for corresponding text file
												if (textFiles.ContainsKey(fileName))
												{
													// The text file is already computed, use it 
													txtFile = (string)textFiles[fileName];
												}
												else
												{
													// Names must match (not case sensitive)
													txtFile = fileName.ToLower().Replace("cfgrules.xml", "cfgtext.xml");

													// Special case, "en_base_cfgrules.xml" is use the same text file as "en_cfgrules.xml"
													if (fileName == "en_base_cfgrules.xml")
													{
														// Use the native rule file, it is the only one not <lang> dependent
														txtFile = (string)textFiles["en_cfgrules.xml"];
													}
													else if (fileName == "en_opt_cfgrules.xml")
													{
														// For "en_opt_cfgrules.xml", the text path is the
														// rules file's own path.
														txtFile = (string)ruleFiles[fileName];
													}
												}
												
												// Get hold of text file by translating the rule to text file 
												// (by a mapping that has been hand written for some)
												CfgDomainInfo.RuleInfo r = new CfgDomainInfo.RuleInfo(fileName, (string)ruleFiles[fileName], txtFile, domainType);
												CfgDomainInfo.XmlRuleFiles.Add(fileTextPath, r);
											}

											try
											{
												// A domain is listed only when its resource ID has
												// non-empty text. Any exception while looking up the
												// text skips the domain instead of failing the whole
												// list.
												if (!String.IsNullOrEmpty(CheckTheDomainName(txtFile, resID)))
												{
													// Insert configuration in hash if not already there
													if (!domainTable.ContainsKey(domainType))
													{
														domainTable.Add(domainType, new ResourceID(txtFile, resID, domainType.ToString()));
													}
												}
											}
											catch (System.Exception)
											{
												// Skip domains that have not mapped to some cfgtext.xml file
												continue;
											}
										}
									}
									finally
									{
										reader.Close();
									}
								}
							}
						}
					}

					// Copy the hash content to the output array
					domains = new CfgDomainInfo[domainTable.Keys.Count];
					int i = 0;
					foreach (CfgDomainType type in domainTable.Keys)
					{
						domains[i++] = new CfgDomainInfo(type, (ResourceID)domainTable[type]);
					}

					// RegisterData ignores a key that is already present, so when two callers
					// build the list at the same time, the first one stored wins.
					RegisterData(_url, domains);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "Get Domains", e);
				}
				return domains;
			}
		}

		/// <summary>
		/// Gets the value of the configuration Change Count flag.
		/// </summary>
		/// <returns>The value of the configuration Change Count flag.</returns>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions
		/// according to message number.
		/// </exception>
		public string ChangeCount
		{
			get
			{
				String value;
				// The change count is read from the controller on every access; it is not cached.
				this._cServer.Get(Url, "ChangeCount", string.Empty, out value);
				return value;
			}
		}

		private EventServer EventServer
		{
			get
			{
				try
				{
					// A disposed object raises an error here instead of creating a new event
					// server.
					if (IsDisposed) ExceptionHelp.GenerateException(this, "get EventServer", "Object disposed");
					else if (this._eventServer == null)
					{
						this._eventServer = EventServer.CreateEventServer();
					}
				}
				catch (GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "get EventServer", e);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "get EventServer", e);
				}

				return _eventServer;
			}
		}

		/// <summary>Generated when CFG is changed.</summary>
		public event EventHandler Changed
		{
			add
			{
				try
				{
					lock (this._lockCFGChangeEvent)
					{
						// The controller subscription is created only for the first handler. The
						// current change count is stored first, so that OnCFGChange can tell a
						// real change from the first notification.
						if (this._changed == null)
						{
							this._changeCount = ChangeCount;
							this._cfgSubscription = new DataSubscription(this.Url, "ChangeCount", string.Empty, false, OnCFGChange, 0u);
							// The subscription is passed by reference, so the event server may
							// replace the stored subscription object.
							EventServer.Subscribe(ref this._cfgSubscription);
						}
						this._changed = (EventHandler)Delegate.Combine(this._changed, value);
					}
				}
				catch (GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "add_Changed", e);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "add_Changed", e);
				}
			}
			remove
			{
				try
				{
					lock (this._lockCFGChangeEvent)
					{
						this._changed = (EventHandler)Delegate.Remove(this._changed, value);
						// When the last handler is removed, the controller subscription is
						// cancelled and cleared. The next add then subscribes again.
						if (this._changed == null)
						{
							this.EventServer.Unsubscribe(this._cfgSubscription);
							this._cfgSubscription = null;
						}
					}
				}
				catch (GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "remove_Changed", e);
				}
				catch (Exception e)
				{
					ExceptionHelp.GenerateException(this, "remove_Changed", e);
				}
			}
		}

		void OnCFGChange(EventServerMsg msg)
		{
			try
			{
				Delegate[] eventHandlerList = null;

				// The handler list is copied under the lock and invoked outside it. Handlers can
				// then add or remove themselves without blocking, or deadlocking on, this lock.
				lock (this._lockCFGChangeEvent)
				{
					if (this._changed == null) return;
					eventHandlerList = this._changed.GetInvocationList();
				}

				if (eventHandlerList != null)
				{
					String newChangeCount = this.ChangeCount;
					// Handlers run only when the controller's change count differs from the last
					// value seen, so a notification with no real change raises nothing.
					if (newChangeCount != this._changeCount)
					{
						this._changeCount = newChangeCount;
						foreach (Delegate d in eventHandlerList)
						{
							EventHandler eventHandler = (EventHandler)d;
							try
							{
								// Each handler runs inside its own try block, so one failing
								// handler does not stop the others.
								eventHandler(this, EventArgs.Empty);
							}
							catch (Exception e)
							{
								ExceptionHelp.HandleException(this, "OnCFGChange", e);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "OnCFGChange", e);
			}
		}

		/// <summary>
		/// Releases all unmanaged resources and performs other cleanup operations before disposing the Cfg object.
		/// </summary>
		/// <param name="disposing">True if called from Dispose and false if called from the Finalizer</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// IsDisposed makes repeated Dispose calls do nothing after the first.
				if (!this.IsDisposed) // Only do Dispose once
				{
					try
					{
						lock (Cfg._refCountObj)
						{
							// The instance count is decremented even when called from the
							// finalizer. The shared server is released only on an explicit
							// Dispose.
							_refCount--;

							if (disposing)
							{
								DclBaseCounter dbCounter = (DclBaseCounter)_cServers[_url];
								// The last user of a controller Url disposes its CmdServer and
								// removes all cached entries whose keys start with that Url.
								if (dbCounter.Release() <= 0)
								{
									_cServer.Dispose();
									_cServers.Remove(_url);

									// clean up cashed data for this url
									lock (_cashData)
									{
										CleanTable(_cashData, _url);
										CleanTable(CfgDomainInfo.XmlRuleFiles, _url);
									}
								}
							}

							// The count is clamped at zero when Dispose is called more often than
							// instances were created.
							if (_refCount < 0)
							{
								NetTrace.Write("[Dcl.Cfg] Too many Dispose()\n");
								_refCount = 0;
							}
							// When no Cfg instances remain but servers are still registered, every
							// remaining server is disposed and its cache cleared.
							if (_refCount == 0 && _cServers.Count > 0)
							{
								NetTrace.Write("[Dcl.Cfg] Remaining data. Force cleanup of Url: ");

								// There is still CmdServers that are not disposed
								foreach (string url in _cServers.Keys)
								{
									// Force release of these objects, since this Dll is begin shutdown (detach)
									NetTrace.Write("{0} ", url);
									((CmdServer)(((DclBaseCounter)_cServers[url]).Class)).Dispose();

									// clean up cashed data for this url
									lock (_cashData)
									{
										CleanTable(_cashData, url);
										CleanTable(CfgDomainInfo.XmlRuleFiles, url);
									}
								}
								NetTrace.Write("\n");

								// Remove all data from hash table
								_cServers.Clear();
							}
						} // lock (_refCount)
					}
					finally
					{
						// base.Dispose runs in the finally block, so the object is marked disposed
						// even if releasing shared state throws.
						base.Dispose(disposing);
					}
				}
			}
			catch(Exception e)
			{
				ExceptionHelp.HandleException(this, "Dispose", e);
			}
		}
		/// <summary>
		/// Reads the rules registry, or the text registry when fetchTextFiles is true, into a table
		/// keyed by lower-case file name. An entry with a duplicate file name makes Add throw.
		/// </summary>
		private Hashtable GetRuleFiles(FileSystem fsServer, string relPath, string intPath, bool fetchTextFiles)
		{
			XmlTextReader reader = null;
			Hashtable ruleFiles = new Hashtable();
			try
			{
				// Navigate in the CFG registry using XmlReader
				string path;

				// Get registry info to known files
				string inputFileName;
				if (fetchTextFiles)
				{
					inputFileName = "cfgtext_registry.xml";
				}
				else
				{
					inputFileName = "cfgrules_registry.xml";
				}
				// On Windows CE, or on an RTOSK controller, the registry is read from a local copy
				// under /temp, fetched once from the INTERNAL path.
				if (System.Environment.OSVersion.Platform != PlatformID.WinCE && DclBase.ControllerType != ControllerType.RTOSK)
				{
					// Normal controller
					path = string.Format("{0}/{1}", intPath, inputFileName);
				}
				else
				{
					// Pen Controller File System Error in CE RobAPI
					path = string.Format("/temp/{0}", inputFileName);

					//Host copy file from controller.
					if(!File.Exists(path))
					{
						fsServer.GetFileUsingPath(string.Format("{0}/{1}", intPath, inputFileName), path);
					}
				}

				reader = new DclXmlTextReader(path);
				reader.WhitespaceHandling = WhitespaceHandling.None;
				reader.XmlResolver = null;

				if (null != reader)
				{
					reader.MoveToContent();

					string prepath, postpath;
					int posCut = -1;
					while(reader.Read())
					{
						if ((reader.NodeType == XmlNodeType.Element) || (reader.NodeType == XmlNodeType.Comment))
						{
							switch (reader.Name)
							{
								case "entry":
									// Attributes
									prepath = reader.GetAttribute("prepath");
									postpath = reader.GetAttribute("postpath");

									// Just use the filename (and not any path) for the key
									string domainFile;
									// Both '/' and '\' count as separators when taking the file
									// name used as the key.
									posCut = postpath.LastIndexOfAny(new char[]{'/', '\\' });
									if (posCut != -1)
									{
										domainFile = postpath.Substring(posCut + 1).ToLower();
									}
									else
									{
										domainFile = postpath.ToLower();
									}

									string fileName;
									if (fetchTextFiles)
									{
										// Text entries are keyed under the matching rules file
										// name, and their path keeps a "<lang>" placeholder
										// between prepath and postpath. With prepath "a/" and
										// postpath "_cfgtext.xml", the path is
										// "a/<lang>_cfgtext.xml".
										domainFile = domainFile.Replace("cfgtext.xml", "cfgrules.xml");
										fileName = string.Format("{0}<lang>{1}", prepath, postpath);
									}
									else
									{
										fileName = string.Format("{0}{1}", prepath, postpath);
									}

									ruleFiles.Add(domainFile, fileName);
									break;
							}
							prepath = postpath = string.Empty;
							posCut = -1;

							reader.Skip();
						}
						else if (reader.NodeType == XmlNodeType.EndElement) break;
					}
				}
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "GetRuleFiles", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetRuleFiles", e);
			}
			finally
			{
				if (reader != null) reader.Close();
			}
			return ruleFiles;
		}

		/// <summary>
		/// Removes every key that starts with prefixKey. Matching keys are collected first, because
		/// a Hashtable cannot be changed while it is being enumerated.
		/// </summary>
		private static void CleanTable(Hashtable table, string prefixKey)
		{
			try
			{
				ArrayList arr = new ArrayList();
				foreach (string key in table.Keys)
				{
					if (key.StartsWith(prefixKey)) arr.Add(key);
				}

				foreach (string key in arr)
				{
					table.Remove(key);
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Dcl.cfg/cfg.cs", "CleanTable", e);
			}
		}

		/// <summary>
		/// On Windows CE, or on an RTOSK controller, a leading "ctrl:" is stripped (five
		/// characters), so "ctrl:x/temp/a.cfg" becomes "x/temp/a.cfg". Paths starting with "/USB",
		/// and other platforms, are left unchanged.
		/// </summary>
		private string CheckFile(string path)
		{
			string cfgPath = path;
			try
			{
				if(System.Environment.OSVersion.Platform == PlatformID.WinCE || DclBase.ControllerType == ControllerType.RTOSK)
				{
					if (!path.StartsWith("/USB") && path.StartsWith("ctrl:"))
					{
						cfgPath = path.Substring(5);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "CheckFile", e);
			}
			return cfgPath;
		}

		private bool CheckUrl(string url)
		{
			try
			{
				// Check url so it starts with "ctrl://ControllerIP/CONFIG/"
				string expectedUrl = string.Format("{0}/CONFIG/", ControllerUrl);
				// The Url must start with "<ControllerUrl>/CONFIG/" and be longer than that
				// prefix. The prefix alone is rejected.
				if (url.Length <= expectedUrl.Length || !url.StartsWith(expectedUrl))
				{
					DclConsole.WriteLine("[Dcl.Cfg] Error: Invalid Url: '{0}'. It must have this appeareance: '{1}...'", url, expectedUrl);
					return false;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "CheckUrl", e);
			}
			return true;
		}

		private void HandleLoadValidate(GeneralException e, string methodName, string srcFile)
		{
			// The GeneralException's HResult carries the RobAPI return code that selects the
			// handling below.
			ReturnCodeRobAPI rc = (ReturnCodeRobAPI)e.HResult;
			switch (rc)
			{
				case ReturnCodeRobAPI.InMotion:
				case ReturnCodeRobAPI.SafetyControllerError:
				case ReturnCodeRobAPI.ParameterError:
				// InMotion, SafetyControllerError, ParameterError and any code not listed are
				// wrapped by GenerateException. The cases below take other paths.
				default:
					ExceptionHelp.GenerateException(this, methodName, e); // Pass it as is
					break;
				case ReturnCodeRobAPI.InterfaceFile:
				case ReturnCodeRobAPI.ParameterNotPresent:
				case ReturnCodeRobAPI.InternalError:
				case ReturnCodeRobAPI.InterfaceError:
					// These codes are rethrown with the source file name attached, so the caller
					// can see which file failed.
					ExceptionHelp.ReThrowException(this, methodName, e, srcFile);	// Rethrow
					break;
				case ReturnCodeRobAPI.Unexpected:
					// Convert exception
					ExceptionHelp.HandleException(this, methodName, e);
					// SYS_CTRL_E_UNEXPECTED from Validate and Load is logged, then rethrown as an
					// InterfaceFile error. Callers therefore see the same code as for an
					// inaccessible file.
					throw new GeneralException((int) ReturnCodeRobAPI.InterfaceFile, "HandleLoadValidate", GetType().ToString(), "SYS_CTRL_E_UNEXPECTED was originally returned from RobAPI. Converting exception meanwhile RobAPI::Cfg.Validate & Load returns right code");
			}
		}

		/// <summary>
		/// Stores a value only when the key is absent; later calls never overwrite an existing
		/// entry.
		/// </summary>
		internal static void RegisterData(Object key, Object parameters)
		{
			try
			{
				lock (_cashData)
				{
					if (!_cashData.ContainsKey(key))
					{
						_cashData.Add(key, parameters);
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Cfg.cs", "RegisterData", e);
			}
		}

		internal static Object GetData(Object key)
		{
			try
			{
				lock (_cashData)
				{
					if (_cashData.ContainsKey(key))
					{
						return _cashData[key];
					}
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Cfg.cs", "GetData", e);
			}
			return null;
		}

		/// <summary>
		/// Returns null when no Cfg instance currently holds a server for that controller Url.
		/// </summary>
		internal static CmdServer GetCmdServer(string ctrlUrl)
		{
			try
			{
				if (_cServers.ContainsKey(ctrlUrl))
				{
					return (CmdServer)((DclBaseCounter)_cServers[ctrlUrl]).Class;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException("Cfg.cs", "GetCmdServer", e);
			}
			return null;
		}

		/// <summary>
		/// <para>Resets a domain to the default values.</para>
		/// 	<para>The user must set the domain to the default values during some debugging
		/// situations.</para>
		/// </summary>
		/// <param name="type">Desired domain</param>
		internal void Reset(CfgDomainType type)
		{
			try
			{
				this._cServer.Set(Url + "/" + type.ToString(), "Reset", string.Empty);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Reset", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Reset", e);
			}
		}

		/// <summary>
		/// Saves to a file a binary representation of a domain.<para/>
		/// Saves to a file a binary representation of a configuration domain.
		/// </summary>
		/// <example>
		/// <b>Save domain</b><para/>
		/// This example illustrates how to save the complete configuration system.
		/// Shown below are examples on how to use functions from in Cfg class to read, write and delete different instances.
		/// <para/>
		/// In this example the user asks for domains, types and instances.
		/// Also how to delete an instance.
		/// <code>
		/// //
		/// // Visual C# .NET
		/// //
		/// using System;
		/// using DRAVEVIO.Robotics.Dcl.Cfg;
		/// 
		/// class Example
		/// {
		/// 	static void Main(string[] args)
		/// 	{
		/// 		Cfg myCfg = new Cfg();
		/// 		CfgDomainInfo[] domains = myCfg.Domains;
		/// 		myCfg.SaveAs(domains[0].Type, "CFG_Main.cfg");
		/// 		CfgTypeInfo[] types;
		/// 		myCfg.GetTypes(domains[0], out types);
		/// 		CfgInstanceInfo[] instances;
		/// 		myCfg.GetInstances(types[0], out instances);
		/// 		CfgAttributeInfo[] attributes;
		/// 		myCfg.GetAttributes(instances[0], out attributes);
		/// 		string value;
		/// 		myCfg.ReadData(instances[0].Url + '/' + attributes[0].Name, out value);
		/// 		myCfg.WriteData(instances[0].Url + '/' + attributes[0].Name, "new value");
		/// 		myCfg.CreateInstance(types[0].Url, out instances[0].Name);
		/// 		myCfg.DeleteInstance(instances[0].Url);
		/// 	}
		/// }
		/// <para/>
		/// '
		/// ' Visual Basic .NET
		/// '
		/// Imports DRAVEVIO.Robotics.Dcl.Cfg
		/// 
		/// Module Module1
		/// Sub Main()
		/// 		Dim myCfg As New Cfg()
		/// 		Dim domains As CfgDomainInfo() = myCfg.Domains()
		/// 		Dim types As CfgTypeInfo()
		/// 		Dim instances As CfgInstanceInfo()
		/// 		Dim attributes As CfgAttributeInfo()
		/// 		Dim value As String
		/// 		
		/// 		myCfg.SaveAs(domains(0).Type(), "CFG_Main.cfg")
		/// 		myCfg.GetTypes(domains(0).Type(), types)
		/// 		myCfg.GetInstances(types(0), instances)
		/// 		myCfg.GetAttributes(instances(0), attributes)
		/// 		myCfg.ReadData(instances(0).Url & "/" & attributes(0).Name, value)
		/// 		myCfg.WriteData(instances(0).Url & "/" & attributes(0).Name, "new value")
		/// 		myCfg.CreateInstance(types(0).Url, instances(0).Name)
		/// 		myCfg.DeleteInstance(instances(0).Url)
		/// End Sub
		/// End Module
		/// </code>
		/// </example>
		/// <param name="type">Domain to save</param>
		/// <param name="fileName">Name of the file where the domain is to be stored</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		internal void SaveAs(CfgDomainType type, string fileName)
		{
			FileSystem fsServer = null;
			try
			{
				string cfgPath = fileName;
				bool isUSBfile = false;
				// A USB target is first saved into a fixed temporary file on the parameters
				// device, then copied to the USB path. A stale copy is removed first.
				if(fileName.StartsWith("/USB"))
				{
					fsServer = new FileSystem();
					cfgPath = "ctrl:" + this._paramName + "/temp/sxtpu3.cfg";  //Write cfgfile
					isUSBfile = true;
					if(fsServer.FileExists(cfgPath)) fsServer.RemoveFile(cfgPath);
				}

				string value;
				StringBuilder input = new StringBuilder("-File \"");
				input.Append(this.CheckFile(cfgPath));
				input.Append("\" -Mode Normal");
				// The save runs on the domain node "<Url>/<type>" in Normal mode, with the file
				// path quoted.
				this._cServer.Get(Url + "/" + type.ToString(), "SaveAs", input.ToString(), out value);

				if(isUSBfile)
				{
					fsServer.GetFileUsingPath(cfgPath, fileName);
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "SaveAs", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SaveAs", e);
			}
			finally
			{
				if(fsServer != null) fsServer.Dispose();
			}
		}

		/// <summary>Returns total memory, free memory and number of loaded CFG domains.</summary>
		/// <param name="numberOfDomains">
		/// Output value for number of CFG domains. (Number denotes the number of domains inside memory at the controller, which means that
		/// the value could be altered if there are calls to function LoadFile() for load/replace a configuration package on the controller.)
		/// </param>
		/// <param name="totalMemory">Output value for total memory for all CFG domains</param>
		/// <param name="freeMemory">Output value for available free memory for all CFG domains</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class.
		/// Refer to Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of
		/// exceptions according to message number.
		/// </exception>
		public void GetInfo(out int numberOfDomains, out int totalMemory, out int freeMemory)
		{
			numberOfDomains = 0;
			totalMemory = 0;
			freeMemory = 0;

			try
			{
				string values;
				this._cServer.Get(Url, "Info", "", out values);

				// The reply is expected to hold three space-separated numbers, possibly wrapped in
				// angle brackets. For example, "<4 1000 250>" gives 4 domains, 1000 total and 250
				// free.
				String[] arr = values.Split(' ');
				// A reply with a different number of fields is only logged; the parsing below
				// still runs.
				if (arr.Length != 3)
				{
					DclConsole.WriteLine("[Dcl.Cfg] Error in result value when calling CalibrateTcp. Expected 'numberOfDomains, totalMemory, freeMemory' and received '{0}'", values);
				}

				if (arr[0].StartsWith("<")) arr[0] = arr[0].Substring(1);
				if (arr[arr.Length - 1].EndsWith(">")) arr[arr.Length - 1] = arr[arr.Length - 1].Substring(0, arr[arr.Length - 1].Length - 1);

				numberOfDomains = Int32.Parse(arr[0]);
				totalMemory = Int32.Parse(arr[1]);
				freeMemory = Int32.Parse(arr[2]);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.GenerateException(this, "GetInfo", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetInfo", e);
			}
		}

		/// <summary>
		/// <para>Checks whether a source file is a valid &#8220;cfg&#8221; file or not.</para>
		/// 	<para>Loading a configuration structure means adding or replacing a complete
		/// domain.</para>
		/// </summary>
		/// <param name="srcFile">Source to validate</param>
		/// <param name="loadMode">
		/// Determines whether to load the parameters in the file to a new domain or to replace a current
		/// domain.
		///   <para>CfgLoadMode.Add - Load to a new domain</para>
		///   <para>CfgLoadMode.Replace - Load to current domain</para>
		///   <para>If mode CfgLoadMode.Replace is selected, the application replaces all entries in the currently active domain.</para>
		/// </param>
		/// <param name="domainType">Outputvalue:&#160;Type of the file checked, telling which domain is to be loaded</param>
		/// <exception cref="GeneralException">
		/// If calling this method when the resource is in an invalid state. Refer to Programmer&#8217;s Guide and Reference,
		/// Troubleshooting section for the possible causes of exceptions according to message number:
		/// <para/>
		/// 	<see cref="ReturnCodeRobAPI.InMotion" /> The method was not executed due to an ongoing movement
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.SafetyControllerError" /> No service allowed according to safety rules
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.ParameterError" /> Parameter error - configuration
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.InterfaceError" /> Interface file error - file inexistent or inaccessible
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.ParameterNotPresent" /> Configuration scripts not loaded 
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.InternalError" /> Internal SYS_CTRL error detected
		/// </exception>
		public void ValidateFile(string srcFile, CfgLoadMode loadMode, out CfgDomainType domainType)
		{
			domainType = CfgDomainType.Unknown;
			FileSystem fsServer = null;
			try
			{
				string errorPath = string.Empty;
				string cfgPath = srcFile;

				// Off Windows CE, and when the controller is not RTOSK, the error file is placed
				// under the INTERNAL path. That path is cached per Url after the first lookup.
				if(System.Environment.OSVersion.Platform != PlatformID.WinCE && DclBase.ControllerType != ControllerType.RTOSK)
				{
					string intPath = string.Empty;
					string internalpath = this.Url + "/ENVVAR/INTERNAL";
					Object data = GetData(internalpath);
					if (data == null)
					{
						using (Controller Controllerobj = new Controller())
						{
							Controllerobj.GetEnvVariable("INTERNAL", ref intPath);
						}
						RegisterData(internalpath, intPath);
					}
					else
					{
						intPath = (string)data;
					}
					errorPath = string.Format("{0}/errorCfg.txt", intPath); //Usually "HOME:/temp/errorCfg.txt"
				}
				else
				{
					errorPath = "ctrl:" + this._paramName + "/temp/errorCfg.txt";
					// A USB source is first copied to a fixed temporary file on the parameters
					// device, and validation reads that copy.
					if (srcFile.StartsWith("/USB"))
					{
						fsServer = new FileSystem();
						cfgPath = "ctrl:" + this._paramName + "/temp/sxtpu3.cfg";
						if(fsServer.FileExists(cfgPath)) fsServer.RemoveFile(cfgPath);
						fsServer.GetFileUsingPath(srcFile, cfgPath);
					}
				}

				StringBuilder input = new StringBuilder();
				input.Append("-File \"");
				input.Append(CheckFile(cfgPath));
				input.Append("\" -FileOp ");
				// Add maps to the "Load" file operation; any other mode maps to "Replace".
				if (loadMode == CfgLoadMode.Add) input.Append("Load");
				else input.Append("Replace");
				input.Append(" -ErrorFile \"");
				input.Append(CheckFile(errorPath));
				input.Append("\"");
				string domain;
				this._cServer.Get(Url, "FileInspect", input.ToString(), out domain);
				// The inspected file's domain name is turned into a CfgDomainType, so an unknown
				// name yields Unknown.
				domainType = CfgDomainInfo.ParseDomainType(domain);
			}
			catch (GeneralException e)
			{
				this.HandleLoadValidate(e, "ValidateFile", srcFile);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ValidateFile", e, srcFile);
			}
			finally
			{
				if(fsServer != null) fsServer.Dispose();
			}
		}

		/// <summary>
		/// <para>Loads a domain from a &#8220;cfg&#8221; file into the cache, i.e. irrespective of it being a new domain or an
		/// existing domain.</para>
		///   <para>Loading a file means adding or replacing parameters from a at &#8220;cfg&#8221; file, to the current configuration in the Cfg class.</para>
		/// </summary>
		/// <param name="srcFile">Source to validate</param>
		/// <param name="loadMode">
		/// Determines whether to load the parameters in the file to a new domain or to replace a current
		/// domain.
		///   <para>CfgLoadMode.Add - Load to a new domain</para>
		///   <para>CfgLoadMode.Replace - Load to current domain</para>
		///   <para>If mode CfgLoadMode.Replace is selected, the application replaces all entries in the currently active domain.</para>
		/// </param>
		/// <exception cref="GeneralException">
		/// If calling this method when the resource is in an invalid state. Refer to Programmer&#8217;s Guide and Reference,
		/// Troubleshooting section for the possible causes of exceptions according to message number:
		/// <para/>
		/// 	<see cref="ReturnCodeRobAPI.InMotion" /> The method was not executed due to an ongoing movement
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.SafetyControllerError" /> No service allowed according to safety rules
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.ParameterError" /> Parameter error - configuration
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.InterfaceFile" /> Interface file error - file inexistent or inaccessible
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.ParameterNotPresent" /> Configuration scripts not loaded 
		/// 	<para/>
		/// 	<see cref="ReturnCodeRobAPI.InternalError" /> Internal SYS_CTRL error detected
		/// </exception>
		/// <remarks>Use CfgDomainInfo to get information about the domain types contained in the file.</remarks>
		/// <remarks>No physical loading from a remote storage to a file on the controller is made.</remarks>
		public void LoadFile(string srcFile, CfgLoadMode loadMode)
		{
			FileSystem fsServer = null;
			try
			{
				string cfgPath = srcFile;
				// A USB source is staged through the same temporary file as in ValidateFile before
				// it is loaded.
				if(srcFile.StartsWith("/USB"))
				{
					fsServer = new FileSystem();
					cfgPath = "ctrl:" + this._paramName + "/temp/sxtpu3.cfg"; //Write cfgfile
					if(fsServer.FileExists(cfgPath)) fsServer.RemoveFile(cfgPath);
					fsServer.GetFileUsingPath(srcFile, cfgPath);
				}

				StringBuilder input = new StringBuilder();
				input.Append("-File \"");
				input.Append(CheckFile(cfgPath));
				input.Append("\" -FileOp ");
				if (loadMode == CfgLoadMode.Add) input.Append("Load");
				else input.Append("Replace");
				this._cServer.Set(Url, "Load", input.ToString());
			}
			catch (GeneralException e)
			{
				this.HandleLoadValidate(e, "LoadFile", srcFile);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "LoadFile", e);
			}
			finally
			{
				if(fsServer != null) fsServer.Dispose();
			}
		}

		/// <summary>
		/// Reads a value from the system configuration.
		/// </summary>
		/// <param name="url">Configuration location to get value from</param>
		/// <param name="value">Value of the configuration location</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		public void ReadData(string url, out string value)
		{
			bool urlOK = false;
			value = "";
			try
			{
				urlOK = this.CheckUrl(url);
				// The value is fetched only after the Url has passed CheckUrl; otherwise an
				// InvalidUrlException follows.
				if (urlOK) this._cServer.Get(url, "Value", string.Empty, out value);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ReadData", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ReadData", e);
			}

			if (!urlOK) throw new InvalidUrlException("Invalid Url", "ReadData", this.GetType().ToString(), url);
		}

		/// <summary>
		/// <para>Writes a specific value to the system configuration.</para>
		/// 	<para>Allows the application to change configuration values.</para>
		/// </summary>
		/// <example>
		/// <b>Write data</b><para/>
		/// This example illustrates a simple program that writes a weld gun name to an IRC5 controller.
		/// <code>
		/// //
		/// // Visual C# .NET
		/// //
		/// using System;
		/// using DRAVEVIO.Robotics.Dcl.Cfg;
		/// using DRAVEVIO.Robotics.Dcl.CfgProcess;        // To find  the B421 system configuration
		/// 
		/// class Example
		/// {
		/// 	static void Main(string[] args)
		/// 	{
		/// 		CfgProcess cfgProcess = new CfgProcess();
		/// 		CfgGunInstanceArc[] gun = cfgProcess.GetGunArc();
		/// 		string name;
		/// 		cfgProcess.ReadData(gun[0].Name.Url + "/Value", out name);
		/// 		Console.WriteLine("Name: " + name);
		/// 		cfgProcess.WriteData(gun[0].Name.Url + "/Value", "New value");
		/// 		cfgProcess.ReadData(gun[0].Name.Url + "/Value", out name);
		/// 		Console.WriteLine("Name: " + name);
		/// 		cfgProcess.WriteData(gun[0].Name.Url + "/Value", "OLD_VALUE");
		/// 	}
		/// }
		/// 
		/// '
		/// ' Visual Basic .NET
		/// '
		/// Imports System
		/// Imports DRAVEVIO.Robotics.Dcl.Cfg
		/// Imports DRAVEVIO.Robotics.Dcl.CfgProcess
		/// 
		/// Module Module1
		/// Sub Main()
		/// 		Dim cfgProcess As New CfgProcess()
		/// 		Dim cfgGun As CfgGunInstanceArc() = cfgProcess.GetGunArc()
		/// 		Dim name As String
		/// 		cfgProcess.ReadData(cfgGun(0).Name.Url & "/Value", name)
		/// 		Console.WriteLine("Name: " & name)
		/// 		cfgProcess.WriteData(cfgGun(0).Name.Url & "/Value", "New value")
		/// 		cfgProcess.ReadData(cfgGun(0).Name.Url & "/Value", name)
		/// 		Console.WriteLine("Name: " & name)
		/// 		cfgProcess.WriteData(cfgGun(0).Name.Url & "/Value", "OLD_VALUE")
		/// End Sub
		/// End Module
		/// </code>
		/// </example>
		/// <param name="url">Configuration location to set value to</param>
		/// <param name="newValue">The new value</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		public void WriteData(string url, string newValue)
		{
			bool urlOK = false;
			try
			{
				urlOK = this.CheckUrl(url);
				if (urlOK) this._cServer.Set(url, "Value", newValue);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "WriteData", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "WriteData", e);
			}

			if (!urlOK) throw new InvalidUrlException("Invalid Url", "WriteData", this.GetType().ToString(), url);
		}

		/// <summary>
		/// <para>Creates a new instance of a type.</para>
		///   <para>Use the method CreateDefaultInstance to create a valid default instance(i.e. 
		/// 	it tries to interpret the other arguments as if they were the input for
		/// 	CreateDefultInstance method)</para>
		/// </summary>
		/// <param name="typeUrl">Type to add instance to</param>
		/// <param name="instanceUrl">The new Instance found</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		public void CreateInstance(string typeUrl, out string instanceUrl)
		{
			instanceUrl = string.Empty;
			bool urlOK = false;
			try
			{
				urlOK = this.CheckUrl(typeUrl);
				if (urlOK)
				{
					string index;
					string url = typeUrl + '/';
					// Setting "Value" to "1" on a type Url asks the controller to add an instance
					// to that type. The reply is the new instance's index, and appending it to the
					// type Url gives the instance Url, for example "<typeUrl>/5".
					this._cServer.Set(typeUrl, "Value", "1", out index);
					instanceUrl = url + index;

					ReturnCodeRobAPI rc = ReturnCodeRobAPI.Success;
					try
					{
						// The new instance's Name is read back only to learn the return code. A
						// CfgNameOutOfRange failure leaves the instance as it is; any other
						// outcome, success included, leads to the renaming below.
						this._cServer.Get(instanceUrl + "/Name", "Value", "", out index);
					}
					catch (GeneralException e)
					{
						rc = (ReturnCodeRobAPI) e.HResult;
					}

					// Some new instances, have default names set. This is not allowed!
					if (rc != ReturnCodeRobAPI.CfgNameOutOfRange)
					{
						// Create some unique names, since RobAPI refused to generate a new name
						RobObjectInfo[] children;
						// The children are fetched once, before the loop, so the uniqueness check
						// is made against a snapshot of the type's instances.
						using (ObjectBrowser objectBrowser = new ObjectBrowser())
						{
							objectBrowser.GetChildren(typeUrl, out children);
						}

						// If all 10000 candidate names are taken, the loop ends without renaming
						// and instanceUrl stays in the index form.
						for (int i = 0; i < 10000; i++)
						{
							// Create name
							string newName = string.Format("tmp{0}", i);

							// Check if name exists
							bool nameExists = false;
							foreach (RobObjectInfo child in children)
							{
								if (child.Name == newName)
								{
									nameExists = true;
									break;
								}
							}

							// If it does not exists, then try
							if (!nameExists)
							{
								// Setting a new instance name, if this name should not be accepted
								// the new instance would be deleted
								try
								{
									// After a successful rename, instanceUrl switches from the
									// index form to "<typeUrl>/<newName>", so the caller receives
									// the Url under the new name.
									this._cServer.Set(instanceUrl + "/Name", "Value", newName, out index);
									instanceUrl = string.Format("{0}/{1}", typeUrl, newName);
									break;
								}
								catch (GeneralException changeInstanceNameE)
								{
									// If the rename fails, the error is only logged and the loop
									// stops. instanceUrl keeps the index form and no exception
									// leaves this method for this case.
									DclConsole.WriteLine("[Dcl.Cfg] Error: changing the name of the new instance of url '{0}' failed. ({1:X})",
										instanceUrl, changeInstanceNameE.HResult.ToString());
									break;
								}
							}
						}
					}
				}
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "CreateInstance", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "CreateInstance", e);
			}

			// The invalid-Url exception is thrown after the try block, so it is never wrapped by
			// the catch handlers above. It is thrown only when CheckUrl returned false.
			if (!urlOK) throw new InvalidUrlException("Invalid Url", "CreateInstance", this.GetType().ToString(), typeUrl);
		}

		/// <summary>
		/// Deletes an instance from the Configuration structure.
		/// </summary>
		/// <param name="instanceUrl">Url for the instance to be removed</param>
		/// <exception cref="GeneralException">
		/// A general error condition occurred. Most of the Dcl exception classes are derived from this class. Refer to
		/// Programmer&#8217;s Guide and Reference, Troubleshooting section for the possible causes of exceptions according to message number.
		/// </exception>
		public void DeleteInstance(string instanceUrl)
		{
			bool urlOK = false;
			try
			{
				urlOK = this.CheckUrl(instanceUrl);
				// Setting an instance's Value to an empty string is the request that deletes it.
				if (urlOK) this._cServer.Set(instanceUrl, "Value", string.Empty);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "DeleteInstance", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "DeleteInstance", e);
			}

			if (!urlOK) throw new InvalidUrlException("Invalid Url", "DeleteInstance", this.GetType().ToString(), instanceUrl);
		}


		/// <summary>
		/// Allows checking whether the current type can generate instances.
		/// </summary>
		/// <param name="url">from which the validation is made</param>
		/// <param name="instanceName">name of the new instance</param>
		public void ValidateInstanceAdd(string url, string instanceName)
		{
			try
			{
				string value, methodName, parameter;
				// Urls containing "SIO" or "MMC" use the ValidateInstances command with its own
				// argument form. All other Urls use ValidateInstanceAdd with a quoted name.
				if (url.IndexOf("SIO") > -1 || url.IndexOf("MMC") > -1)
				{
					parameter = "-Op 0 -No 1 -Instances " + instanceName;
					methodName = "ValidateInstances";
				}
				else
				{
					parameter = "-Instance \"" + instanceName + "\"";
					methodName = "ValidateInstanceAdd";
				}

				this._cServer.Get(url, methodName, parameter, out value); //throws exceptionif Url is not OK
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ValidateInstanceAdd", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ValidateInstanceAdd", e);
			}
		}


		/// <summary>
		/// Checks whether the instance could be deleted.
		/// </summary>
		/// <param name="url">Url of the type that holds the instance</param>
		/// <param name="instanceName">Name of the instance to delete</param>
		public void ValidateInstanceDelete(string url, string instanceName)
		{
			try
			{
				string value;
				string param = "-Instance \"" + instanceName + "\"";
				this._cServer.Get(url, "ValidateInstanceDelete", param, out value);	//throws exceptionif Url is not OK
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ValidateInstanceDelete", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ValidateInstanceDelete", e);
			}
		}

		/// <summary>
		/// Creates a default instance with default Attributes.
		/// </summary>
		/// <param name="url">Url of the type to add the instance to</param>
		/// <param name="instanceName">Name of the new instance</param>
		public void CreateDefaultInstance(string url, string instanceName)
		{
			try
			{
				//create instance
				string param = "-Instance \"" + instanceName + "\"";
				this._cServer.Set(url, "CreateDefaultInstance", param);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "CreateDefaultInstance", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "CreateDefaultInstance", e);
			}
		}
		/// <summary>
		/// The explicit IDisposable implementation forwards to the base Dispose, which leads to the
		/// Dispose(bool) override above.
		/// </summary>
		void IDisposable.Dispose()
		{
			base.Dispose();
		}
	}
}
