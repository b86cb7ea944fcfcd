/*
 * Describes configuration types on a robot controller and the work done on their instances.
 * CfgTypeInfo holds what one Type element of a rules XML file says about a type: its name, its URL
 * under the domain's config URL, a resource ID pointing into a text file, whether instances may be
 * added or removed, and which instances to show. CfgType wraps a CfgTypeInfo and uses its URL for
 * all controller calls. It loads parameter definitions on first use by scanning the domain's rule
 * files with CfgRulesXmlTextReader and CfgParameterInfo.CreateFromXMLNode. It lists instances
 * through an ObjectBrowser and creates, deletes, validates, reads and writes them through a Cfg
 * helper, addressing data as typeUrl/instance/parameter; both helpers belong to the CfgType and
 * are released in Dispose.
 */
using System;
using System.Collections;
using System.Xml;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    /// <summary>
    /// Because this is a struct, a value handed out by a property such as CfgType.Info is a copy,
    /// and setting Name or Url on that copy leaves the original unchanged.
    /// </summary>
    public struct CfgTypeInfo
    {
        /// <summary>
        /// All is the default; WriteEnabled is chosen only when SetInstancesVisible receives
        /// exactly "showWriteEnabled".
        /// </summary>
        public enum InstancesVisibilityType : int
        {
            All = 0,
            WriteEnabled = 1
        }

        private CfgDomainInfo _domainInfo;
        private string _name;
        private string _url;
        private ResourceID _resourceID;
        private bool _addRemoveInstance;
        private InstancesVisibilityType _instancesVisibility;

        /// <summary>
        /// Needed during cfg data read from disk for the device.
        /// </summary>
        private object _parentTypeOfDevice;

        /// <summary>
        /// The URL joins three parts with no separator added between the first two: a controller
        /// URL "A", a config URL "/B" and the name "C" give "A/B/C". The resource ID starts with an
        /// empty file and ID and the name as parent, and CreateFromXMLNode replaces it once the
        /// rules file is read.
        /// </summary>
        internal CfgTypeInfo(CfgDomainInfo domainInfo, string name)
            : this()
        {
            _domainInfo = domainInfo;
            _name = name;
            _url = DclBase.ControllerUrl + domainInfo.ConfigUrl + "/" + name;
            _resourceID = new ResourceID(string.Empty, string.Empty, name);
            _addRemoveInstance = false;
            _instancesVisibility = InstancesVisibilityType.All;
            _parentTypeOfDevice = null;
        }

        public object ParentTypeOfDevice
        {
            get
            {
                return this._parentTypeOfDevice;
            }
            set
            {
                this._parentTypeOfDevice = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public CfgDomainInfo DomainInfo
        {
            get
            {
                return _domainInfo;
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                this._url = value;
            }
        }

        public ResourceID ResourceID
        {
            get
            {
                return _resourceID;
            }
        }

        public bool AddRemoveInstance
        {
            get
            {
                return _addRemoveInstance;
            }
        }

        public InstancesVisibilityType InstancesVisibility
        {
            get
            {
                return _instancesVisibility;
            }
        }

        /// <summary>
        /// Any other text, including null from a missing attribute (a switch on a null string goes
        /// to default), gives All.
        /// </summary>
        private void SetInstancesVisible(string text)
        {
            try
            {
                // What type of visibility is to be used?
                switch (text)
                {
                    case "showWriteEnabled":
                        _instancesVisibility = InstancesVisibilityType.WriteEnabled;
                        break;

                    default:
                        _instancesVisibility = InstancesVisibilityType.All;
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SetInstancesVisible", e);
            }
        }

        /// <summary>
        /// Reads only attributes of the element the reader is on and never advances the reader, so
        /// the caller keeps its position.
        /// </summary>
        internal static CfgTypeInfo CreateFromXMLNode(CfgDomainInfo info, XmlTextReader reader, string fileName)
        {
            try
            {
                string name = reader.GetAttribute("cfgName");
                CfgTypeInfo returnInfo = new CfgTypeInfo(info, name);
                string textFile;
                // The lookup key is the controller URL, a slash and the rule file name, so the
                // same file name on different controllers gives different keys.
                string ruleFileWithPathAndCtrlName = DclBase.ControllerUrl + "/" + fileName;

                if (CfgDomainInfo.XmlRuleFiles.ContainsKey(ruleFileWithPathAndCtrlName))
                {
                    textFile = ((CfgDomainInfo.RuleInfo)CfgDomainInfo.XmlRuleFiles[ruleFileWithPathAndCtrlName]).TextFile;
                }
                else
                {

                    // The XML file references a global text file.
                    // This workaround sets the file name as <filename>CfgRules into <filename>CfgText 
                    // so it  can find the text file. 
                    textFile = fileName.ToUpper().Replace("CFGRULES.XML", "CFGTEXT.XML");
                }
                // Without a registered entry, the text file name comes from the rules file name:
                // "SysCfgRules.xml" becomes "SYSCFGTEXT.XML". A name without that suffix is only
                // upper-cased.
                returnInfo._resourceID = new ResourceID(textFile, reader.GetAttribute("resourceID"), returnInfo.Name);
                // The case-insensitive compare with "True" accepts "true" or "TRUE". A missing
                // attribute (null) compares unequal, so such a type does not allow adding or
                // removing instances.
                returnInfo._addRemoveInstance = (string.Compare(reader.GetAttribute("addRemoveInstances"), bool.TrueString, true) == 0);
                // Check for visibility (addected to main instances
                returnInfo.SetInstancesVisible(reader.GetAttribute("instanceVisibility"));
                return returnInfo;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException("CfgType.cs", "CreateFromXMLNode", e);
            }
            throw new InternalException("Shouldn't be here", "CreateFromXMLNode", "Dcl.cfg/CfgType.cs");
        }
    }

    // CfgType 	

    class CfgType : DclBase, IDisposable
    {
        private CfgTypeInfo _info;
        /// <summary>
        /// Stays null until the first read of Parameters fills it.
        /// </summary>
        private CfgParameterInfo[] _parameters;
        private Cfg _cfgHelper;
        private ObjectBrowser _objBrowser;

        public CfgType(CfgTypeInfo typeInfo)
        {
            _info = typeInfo;
            _parameters = null;	// will access to parameter list get later.
            _cfgHelper = new Cfg();
            _objBrowser = new ObjectBrowser();
        }

        public CfgTypeInfo Info
        {
            get
            {
                return _info;
            }
        }

        // Get all parameters info
        public CfgParameterInfo[] Parameters
        {
            // Loaded lazily and kept. If loading leaves the array null, the next access tries
            // again.
            get
            {
                try
                {
                    if (_parameters == null)
                    {
                        _parameters = GetParameters();
                    }
                }
                catch(Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Parameters", e);
                }
                return _parameters;
            }
        }

        /// <summary>
        /// Not cached, unlike Parameters: each access asks the controller again for the children of
        /// the type URL and converts every child into a CfgInstanceInfo.
        /// </summary>
        public CfgInstanceInfo[] Instances
        {
            get
            {
                CfgInstanceInfo[] retCfgInstances = null;

                try
                {
                    RobObjectInfo[] objectInfoList;
                    _objBrowser.GetChildren(_info.Url, out objectInfoList);

                    retCfgInstances = new CfgInstanceInfo[objectInfoList.Length];
                    for (int i = 0; i < retCfgInstances.Length; i++)
                    {
                        retCfgInstances[i] = CfgInstanceInfo.CreateFromRobObjectInfo(objectInfoList[i]);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "Get Instances", e);
                }
                return retCfgInstances;
            }
        }

        /// <summary>
        /// The IsDisposed check turns repeated calls into no-ops. The helpers are released only on
        /// an explicit Dispose (disposing true), while the base Dispose runs in the finally block
        /// either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    try
                    {
                        if (disposing)
                        {
                            // Dispose server references if needed.
                            if (_cfgHelper != null)
                            {
                                _cfgHelper.Dispose();
                            }                            
                            if (_objBrowser != null)
                            {
                                _objBrowser.Dispose();
                            }
                        }
                        // Always call inherited base last with boolean flag.
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }

        /// <summary>
        /// Takes cached data for the type URL when there is any. Otherwise it walks the domain's
        /// rule files in order until one holds a Type element whose cfgName matches, collects every
        /// Parameter inside it, and registers the result under that URL. The lock stops two threads
        /// from running this load on the same CfgType at once.
        /// </summary>
        private CfgParameterInfo[] GetParameters()
        {
            CfgParameterInfo[] retCfgParameters = null;
            XmlTextReader reader = null;

            {
                try
                {
                    lock (this)
                    {
                        #region Used cfg data for this parameter.
                        string url = this.Info.Url;
                        object obj = Cfg.GetData(url);
                        if (obj != null)
                        {
                            return (CfgParameterInfo[])obj;
                        }
                        #endregion

                        ArrayList infoList = new ArrayList();

                        using (FileSystem lFileSystem = new FileSystem())
                        {
                            // Find  the type being refered.
                            foreach (CfgDomainInfo.RuleInfo rules in this.Info.DomainInfo.RuleFiles)
                            {
                                // The domain type is passed so GetReader rejects a file whose root
                                // Domain element is for another domain.
                                reader = CfgRulesXmlTextReader.GetReader(lFileSystem, _cfgHelper, rules.RuleFile, Info.DomainInfo.Type);

                                bool found = false;
                                // Find an element in XML file and content Type where there is a type named like we want.
                                while (reader.Read() && !found)
                                {
                                    // Read is evaluated before found is tested, so after a match
                                    // the loop ends only after one more Read.
                                    if (reader.IsStartElement())
                                    {
                                        if (reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.Comment)
                                        {
                                            if (reader.Name == "Type" && reader.GetAttribute("cfgName") == this._info.Name)
                                            {
                                                found = true;

                                                // Found the type, move forward to first element inside the Type element.
                                                while (reader.Read())
                                                {
                                                    // String in GetAttribute is casesensitive.
                                                    if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Type")
                                                    {
                                                        break;
                                                    }

                                                    // Check element information.
                                                    if (reader.NodeType == XmlNodeType.Element)
                                                    {
                                                        // CfgParameterInfo.CreateFromXMLNode reads the
                                                        // Parameter's child elements itself and stops at the
                                                        // Parameter's end element.
                                                        if (reader.Name == "Parameter")
                                                        {
                                                            // The following parses all information should be sent in the URLs for fetching the data.
                                                            infoList.Add(CfgParameterInfo.CreateFromXMLNode(_info, reader, rules.FileName));
                                                        }
                                                        // DclXmlTextReader only marks a Skip and makes the
                                                        // next Read return true without moving. Repeated
                                                        // Skip calls, like the ones below, therefore count
                                                        // as one skip until the next Read.
                                                        reader.Skip();
                                                    }
                                                }
                                                reader.Skip();
                                            }
                                            reader.Skip();
                                        }
                                    }
                                }
                                // Later rule files are searched only when this one lacked the
                                // type, and then this reader is closed here; the last reader is
                                // closed in finally.
                                if (found)
                                {
                                    break;
                                }
                                reader.Close();
                            }
                        }
                        // Create and fill in parameter information
                        retCfgParameters = new CfgParameterInfo[infoList.Count];
                        // If no rule file holds the type, infoList is empty and an empty array is
                        // cached, not null.
                        int index = 0;
                        foreach (object o in infoList)
                        {
                            retCfgParameters[index++] = (CfgParameterInfo)o;
                        }
                        // Registered under the same URL that is checked at the start, so the
                        // result is stored even when it is empty.
                        Cfg.RegisterData(url, retCfgParameters);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "GetParameters", e);
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
            return retCfgParameters;
        }

        /// <summary>
        /// The controller picks the new instance's URL, and iInfo is built from it. Controller
        /// errors (GeneralException) go through ReThrowException, and any other error is wrapped by
        /// GenerateException.
        /// </summary>
        public void CreateInstance(out CfgInstanceInfo iInfo)
        {
            string urlInstance;
            try
            {
                _cfgHelper.CreateInstance(_info.Url, out urlInstance);
                iInfo = CfgInstanceInfo.CreateFromUrl(urlInstance);
                return;
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "CreateInstance", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreateInstance", e);
            }
            // Reached only if the catch handler that ran returns normally.
            throw new InternalException("Shouldn't be here", "CreateInstance", "Dcl.cfg/CfgType.cs");
        }

        public void DeleteInstance(string instanceName)
        {
            try
            {
                // The instance is addressed as typeUrl/instanceName. The validate calls below pass
                // the type URL and the name separately instead.
                _cfgHelper.DeleteInstance(this._info.Url + "/" + instanceName);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "DeleteInstance", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "DeleteInstance", e);
            }
        }

        public void ValidateInstanceDelete(string instanceName)
        {
            try
            {
                _cfgHelper.ValidateInstanceDelete(_info.Url, instanceName);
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

        public void ValidateInstanceAdd(string instanceName)
        {
            try
            {
                _cfgHelper.ValidateInstanceAdd(_info.Url, instanceName);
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

        public void CreateDefaultInstance(string Name)
        {
            try
            {
                _cfgHelper.CreateDefaultInstance(_info.Url, Name);
            }
            catch (GeneralException e)
            {
                // Controller errors are rethrown as they are, as in CreateInstance.
                ExceptionHelp.ReThrowException(this, "CreateDefaultInstance", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "CreateDefaultInstance", e);
            }

        }

        /// <summary>
        /// Writes the value as given first. If the controller rejects it, numeric booleans are
        /// retried as text: "1" and "-1" become "TRUE" and "0" becomes "FALSE"; any other value is
        /// retried unchanged. If the retry also fails, the first exception is the one handled, not
        /// the retry's. Exceptions other than GeneralException from the first write pass straight
        /// through.
        /// </summary>
        public void SetParameter(string InstanceName, string PropName, string PropValue)
        {
            try
            {
                _cfgHelper.WriteData(_info.Url + "/" + InstanceName + "/" + PropName, PropValue);
            }
            catch (GeneralException e)
            {
                // Conver the other way if fail.
                string valueToTry = PropValue;
                switch (PropValue)
                {

                    case "1":
                        valueToTry = "TRUE";
                        break;

                    case "-1":
                        valueToTry = "TRUE";
                        break;

                    case "0":
                        valueToTry = "FALSE";
                        break;

                }
                try
                {
                    _cfgHelper.WriteData(_info.Url + "/" + InstanceName + "/" + PropName, valueToTry);
                }
                catch
                {
                    ExceptionHelp.HandleException(this, "SetParameter", e);
                }
            }
        }

        /// <summary>
        /// The value is set to "" before the read, so it stays "" if the read fails before
        /// assigning it. Only GeneralException is caught, and other exceptions reach the caller.
        /// </summary>
        public void GetParameter(string InstanceName, string PropName, out string PropValue)
        {
            PropValue = "";
            try
            {
                // The path has the same typeUrl/instance/parameter form that SetParameter writes
                // to.
                _cfgHelper.ReadData(_info.Url + "/" + InstanceName + "/" + PropName, out PropValue);
            }
            catch (GeneralException e)
            {
                ExceptionHelp.HandleException(this, "SetParameter", e);
            }
        }
    }
}
