using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics;
namespace DRAVEVIO.Robotics.Dcl.Cfg
{
    internal sealed class CfgInstance : DclBase, IDisposable 
    {
        CfgInstanceInfo _instanceInfo; //the information object
        static Cfg _cfgHelper;         //the access class of the CFG system domain
        static ObjectBrowser _objBrowser; //the access class to the object browser
        //Controller class is created locally in this class because it can then be disposed of,
        //without affecting the main reference counting
        Controller _ctrlHelper;
        static int _refCount; //instance reference counter
        static object _refCountObj; //lock object
        Hashtable _cashData; //internal list of parameters and their values for an instance
        internal Hashtable _cashParameterValues;
        /// <summary>
        /// Gets the instance's information object.
        /// </summary>
        public CfgInstanceInfo Info {
          get {
            return _instanceInfo;
          }
        }
        /// <summary>
        /// Gets an array of parameters for the instance.
        /// </summary>
        public CfgParameterInfo[] Parameters {
          get {
            CfgParameterInfo[] par = null;
            try {
                ArrayList list = new ArrayList();
                CfgParameterInfo[] allParameters = GetTypeParam();
                int i = 0;
                foreach(CfgParameterInfo pi in allParameters) {
                    try {
                        if(pi._displayFilter == null || pi._displayFilter.CheckFilter(_instanceInfo.Name))
                            list.Add(i);
                    }
                    catch(Exception e){
                        //Don't display the parameter if we got an exception,
                        //instead write a message.
                        ExceptionHelp.HandleException(this, "Get Parameters ignore", e);
                    }
                    // The index advances even when the filter throws, so later indexes still line
                    // up with allParameters.
                    i++;
                }
                // The first pass stored indexes rather than objects so the filtered array keeps
                // the type's parameter order; for example, visible indexes 0, 2 and 5 become
                // positions 0, 1 and 2.
                par = new CfgParameterInfo[list.Count];
                for(i = 0; i < list.Count; i++)
                    par[i] = allParameters[(int)list[i]];

                // Parameters whose predefined values turn out not to exist for this instance name
                // are downgraded to no value support, which makes GetPredefinedValues return an
                // empty array for them.
                for(i = 0; i < par.Length;i++) {
                    CfgParameterInfo pi = par[i];
                    if(pi._preValues != null)
                        if(pi._preValues.PreDefinedValuesExist(_instanceInfo.Name,_cfgHelper._cServer) == false)
                            par[i]._valueSupport = CfgParameterInfo.ValuesSupportType.None;
                }

            }
            catch(Exception e) {
                ExceptionHelp.GenerateException(this,"Get Parameters",e);
            }
            return par;
          }
        }

        //create the MASTER instance when Dcl creates the Cfg object
        /// <summary>
        /// Creates an instance of the Cfg class.
        /// </summary>
        /// <param name="instanceInfo"></param>
        public CfgInstance(CfgInstanceInfo instanceInfo) : base() {
            try {
                // The count is raised before any other field is set, so a constructor that fails
                // later still leaves one reference that Dispose will release.
                lock(_refCountObj) {
                    _refCount++;
                    if(_cfgHelper == null)
                        _cfgHelper = new Cfg();
                    if(_objBrowser == null)
                        _objBrowser = new ObjectBrowser();
                }
                _instanceInfo = instanceInfo;
                base.Url = _instanceInfo.Url;
                _cashData = new Hashtable(); //create hashlist for data to be cached
                _cashParameterValues = new Hashtable();
                _ctrlHelper = new Controller();
                _ctrlHelper.Connection += new Controller.ConnectionHandler(Controller_Connection);
                _ctrlHelper.MasterShipOtherClient += new Controller.MastershipPrivilegesHandler(Controller_MasterShipOtherClient);
            }
            catch(Exception e) {
                ExceptionHelp.GenerateException(this,"CfgInstance",e);
            }
        }

        static CfgInstance() {
          _cfgHelper = null;
          _objBrowser = null;
          _refCount = 0;
          // The lock object is the boxed copy of _refCount made here, so later changes to
          // _refCount never replace it; every instance locks this one box for the shared reference
          // count and helpers.
          _refCountObj = _refCount;
        }

        CfgParameterInfo[] GetTypeParam() {
            try {
                //check if this type's parameters are already in the data cache
                string key = _instanceInfo.TypeInfo.Url;
                // Parameter lists are cached per type URL in the shared Cfg data store, so every
                // instance of one type reuses the same array after the first read.
                object o = Cfg.GetData(key);
                if (o != null) {
                    return (CfgParameterInfo[])o;
                } else {
                    //if not, retrieve them from the system
                    using (CfgType ctype = new CfgType(Info.TypeInfo)) {
                        CfgParameterInfo[] cpi = ctype.Parameters;
                        Cfg.RegisterData(key, cpi);
                        return cpi;
                    }
                }
            } catch (Exception e) {
                ExceptionHelp.GenerateException(this, "GetTypeParam", e);
            }

            // Reached only if GenerateException returns without throwing; it satisfies the
            // compiler's need for every path to return or throw.
            throw new DRAVEVIO.Robotics.InternalException("Shouldn't be here", "GetTypeParam", "Dcl.cfg/CfgInstance.cs");
        }
        /// <summary>
        /// The cached predefined values are dropped when another client's RAPID mastership request
        /// arrives, since that client may change the system under us.
        /// </summary>
        void Controller_MasterShipOtherClient(object sender, Controller.MastershipPrivilegesArgs mp) {
            try {
                //Assume that what we read from the controller is cleared if somebody else changes the system.
                if (((mp.Privileges & MastershipType.Rapid) > 0)
                    && (mp.RequestType == true))
                     lock (_cashParameterValues) {
                        _cashParameterValues.Clear();
                    }
            } catch (GeneralException e) {
                ExceptionHelp.ReThrowException("Cfg.cs", "Controller_MasterShipOtherClient", e);
            } catch (Exception e) {
                ExceptionHelp.GenerateException("Cfg.cs", "Controller_MasterShipOtherClient", e);
            }
        }
        /// <summary>
        /// A new connection may reach a changed system, so values cached before it are dropped.
        /// </summary>
        void Controller_Connection(object sender, Controller.ConnectionArgs args) {
            try {
                //Assume that what we read from the controller is cleared if somebody else changes the system.
                if (args.Status == ConnectionStatus.Connected) {
                    lock (_cashParameterValues) {
                        _cashParameterValues.Clear();
                    }
                }
            } catch (GeneralException e) {
                ExceptionHelp.ReThrowException("Cfg.cs", "Controller_Connection", e);
            } catch (Exception e) {
                ExceptionHelp.GenerateException("Cfg.cs", "Controller_Connection", e);
            }
        }
        protected override void Dispose(bool disposing) {
            try {
                if (!IsDisposed) {
                    try {
                        Cfg cfgHelper = null;
                        ObjectBrowser objBrowser = null;
                        // The handlers and the local Controller are only touched when disposing
                        // from code, because during finalization those objects may already have
                        // been collected.
                        if (disposing) {
                            try {
                                _ctrlHelper.Connection -= new Controller.ConnectionHandler(Controller_Connection);
                                _ctrlHelper.MasterShipOtherClient -= new Controller.MastershipPrivilegesHandler(Controller_MasterShipOtherClient);
                                _ctrlHelper.Dispose();
                            } catch (Exception e) {
                                //ignore errors at this stage
                                ExceptionHelp.HandleException(this, "Dispose", e);
                            }
                        }
                        // The count is shared by all instances; the last one to dispose takes the
                        // shared Cfg and ObjectBrowser out under the lock and disposes them after
                        // leaving it, so no other thread can pick up a helper that is being
                        // disposed.
                        lock (_refCountObj) {
                            _refCount--;
                            if (_refCount <= 0) {
                                cfgHelper = _cfgHelper;
                                _cfgHelper = null;

                                objBrowser = _objBrowser;
                                _objBrowser = null;

                                // Resetting to zero keeps the count from going negative if more
                                // disposals arrive than constructions succeeded, for example when
                                // a constructor threw after incrementing.
                                _refCount = 0;
                            }
                        }
                        if (cfgHelper != null)
                            cfgHelper.Dispose();
                        if (objBrowser != null)
                            objBrowser.Dispose();
                    } finally {
                        // base.Dispose runs in finally so the object is marked disposed even when
                        // releasing the shared helpers throws.
                        base.Dispose(disposing);
                    }
                }
            } catch (Exception e) {
                //ignore errors at this stage
                ExceptionHelp.HandleException(this, "Dispose", e);
            }
        }
        //this function retrieves an instance's predefined values for a parameter
        /// <summary>
        /// Gets the instance's predefined values for a parameter.
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <returns></returns>
        public CfgValueInfo[] GetPredefinedValues(ref CfgParameterInfo paramInfo) {
            try {
                if (paramInfo._valueSupport == CfgParameterInfo.ValuesSupportType.None)
                    return new CfgValueInfo[0];
                // The lock matches the one taken in the connection and mastership handlers, so a
                // clear cannot run between the ContainsKey check and the Add.
                lock(_cashParameterValues) {
                    CfgValueInfo[] data = null;
                    // With more than one update mechanism the values can depend on more than the
                    // type and parameter name, so they are read fresh every time and not cached.
                    if(paramInfo._preValues.GetListCount > 1) { //More than one Cfg update mechanism so some caching can't be done
                        data = paramInfo._preValues.GetValues(_instanceInfo.Name,_cfgHelper._cServer,_objBrowser);
                    } else {
                        //take it from the cache if present, else retrieve it from the system
                        string key = _instanceInfo.TypeInfo.Url + "/" + paramInfo.Name;
                        if(_cashParameterValues.ContainsKey(key))
                            return (CfgValueInfo[])_cashParameterValues[key];
                        data = paramInfo._preValues.GetValues(_instanceInfo.Name,_cfgHelper._cServer,_objBrowser);
                        _cashParameterValues.Add(key,data); //cache data for this parameter
                    }
                    return data;
                }
            } catch (Exception e) {
                ExceptionHelp.GenerateException(this, "GetPredefinedValues", e);
            }

            throw new DRAVEVIO.Robotics.InternalException("Shouldn't be here", "GetPredefinedValues", "Dcl.cfg/CfgInstance.cs");
        }
        //this function retrieves an instance's predefined value for a parameter
        /// <summary>
        /// Gets on of the instance's predefined values for a parameter
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public CfgValueInfo[] GetPredefinedValue(ref CfgParameterInfo paramInfo, string name) {
            try {
                if (paramInfo._valueSupport == CfgParameterInfo.ValuesSupportType.None)
                    return new CfgValueInfo[0];
                return paramInfo._preValues.GetValue(_instanceInfo.Name,_cfgHelper._cServer,_objBrowser,name);
            } catch (Exception e) {
                ExceptionHelp.GenerateException(this, "GetPredefinedValue", e);
            }

            throw new DRAVEVIO.Robotics.InternalException("Shouldn't be here", "GetPredefinedValue", "Dcl.cfg/CfgInstance.cs");
        }

        /// <summary>
        /// Gets a parameters current value.
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="value"></param>
        public void GetParameter(CfgParameterInfo paramInfo,out string value) {
            value = string.Empty;
            try {
              _cfgHelper.ReadData(this.Url + "/" + paramInfo.Name,out value);
              // Float values are parsed and reformatted with the invariant en-US culture so the
              // string always uses a dot separator; for example "1.50" reads back as "1.5".
              if(value!=string.Empty && paramInfo.ValueType == CfgParameterInfo.ValuesType.Float) {
                CultureInfo info = new CultureInfo("en-US",false);
                float fVal = Convert.ToSingle(value,info);
                value = Convert.ToString(fVal,info); 
              }
            } catch(GeneralException e) {
                ExceptionHelp.ReThrowException(this,"GetParameter",e);
            } catch(Exception e) {
                ExceptionHelp.GenerateException(this, "GetParameter", e);
            }
        }
        /// <summary>
        /// Sets a parameters value.
        /// </summary>
        /// <param name="paramInfo">Information object for the parameter.</param>
        /// <param name="newValue">The new value in string format.</param>
        public void SetParameter(ref CfgParameterInfo paramInfo, string newValue) {
            bool parsed = false; //success flag
            try {
                    parsed = IsValidValue(ref paramInfo, newValue);
                    if(parsed) {
                        //now write the new value to the system
                        try {
                            // The value is written as given; it is only converted to TRUE or FALSE
                            // if the first write fails for a Bool parameter.
                            _cfgHelper.WriteData(this.Url + "/" + paramInfo.Name,newValue);
                        }catch(GeneralException e) {
                            //sometimes if we only have allowed -1,0,1 on a boolean Cfg works better with TRUE/FALSE
                            if(paramInfo.ValueType == CfgParameterInfo.ValuesType.Bool) {
                                switch(newValue) {
                                    // Both 1 and -1 count as true; any other string is written
                                    // again unchanged, and that second write may throw.
                                    case "1":
                                    case "-1":
                                        newValue = "TRUE";
                                        break;
                                    case "0":
                                        newValue = "FALSE";
                                        break;
                                }
                                _cfgHelper.WriteData(this.Url + "/" + paramInfo.Name,newValue);
                           }else ExceptionHelp.ReThrowException(this,"SetParameter",e);
                        }
                        //reset the instance url after a rename
                        if(paramInfo.Name == "Name" || paramInfo.Name == "name") {
                            _instanceInfo._name = newValue;
                            _instanceInfo._url = string.Format("{0}/{1}" ,Info.TypeInfo.Url,newValue);
                            this.Url = _instanceInfo._url;
                        }
                    }
                }catch(GeneralException e) {
                    ExceptionHelp.ReThrowException(this,"SetParameter",e);
                }catch(Exception e) {
                    ExceptionHelp.GenerateException(this, "SetParameter", e);
                }
            
           // The invalid-value exception is thrown outside the try so it reaches the caller
           // instead of being wrapped by the generic handler.
           if(!parsed)
                throw new DRAVEVIO.Robotics.CfgValueException("Value not valid for this cfg parameter.","SetParameter","Dcl.Cfg/CfgInstance.cs");
        }
        /// <summary>
        /// Sets a parameters value.
        /// </summary>
        /// <param name="paramInfo">Information object for the parameter.</param>
        /// <param name="newValue">The new value in string format.</param>
        public void SetParameter(ref CfgParameterInfo paramInfo, string newValue, string deviceOffsetype, string deviceOffsetValue) {
            bool parsed = false; //success flag
            try {
                parsed = IsValidValue(ref paramInfo, newValue);
                if (parsed) {
                    //now write the new value to the system
                    try {
                        // The inner SetParameter validates and writes again; the outer check just
                        // stops the device offset from being written when the value is invalid.
                        SetParameter(ref paramInfo, newValue);
                        //Do not allow to set TransferToDevice/TransferFromDevice, if no device exists
                        if (paramInfo.Name == "TransferToDevice" || paramInfo.Name == "TransferFromDevice")
                        {
                            // An empty transfer device means there is no device, so the offset
                            // parameter named by deviceOffsetype is set to -1.
                            if (string.IsNullOrEmpty(newValue))
                        {
                                _cfgHelper.WriteData(Url + "/" + deviceOffsetype, "-1");
                            }
                            else if (!string.IsNullOrEmpty(deviceOffsetype))
                                _cfgHelper.WriteData(Url + "/" + deviceOffsetype, deviceOffsetValue);
                        }
                    } catch (GeneralException e) {
                        ExceptionHelp.ReThrowException(this, "SetParameter", e);
                    }
                }
            } catch (GeneralException e) {
                ExceptionHelp.ReThrowException(this, "SetParameter", e);
            } catch (Exception e) {
                ExceptionHelp.GenerateException(this, "SetParameter", e);
            }

            if (!parsed)
                throw new DRAVEVIO.Robotics.CfgValueException("Value not valid for this cfg parameter.", "SetParameter", "Dcl.Cfg/CfgInstance.cs");
        }

        //Verifies the new value against the type of the parameter
        //Also handles a whole lot of special cases like 
        //  parameters that can have paths and RAPID-modules, but normally not

        /// <summary>
        /// Checks wether a parameter has a correct value, according to the system specification.
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="value"></param>
        public bool IsValidValue(ref CfgParameterInfo paramInfo, string value) {
            bool res=false;
            try {
                // An instance name must never be empty, under either spelling of the parameter.
                if(paramInfo.Name == "Name" && value == string.Empty)
                    return false;
                if(paramInfo.Name == "name" && value == string.Empty)
                    return false;
                // An empty CfgPath is accepted so the system can apply its default path.
                if(paramInfo.Name == "CfgPath" && value == string.Empty)//allow default CfgPath mechanism
                    return true;
                if (paramInfo.ValueSupport == CfgParameterInfo.ValuesSupportType.Fixed
                  || paramInfo.ValueSupport == CfgParameterInfo.ValuesSupportType.Open) {
                    //Check if the value is among possible values
                    CfgValueInfo[] pv = GetPredefinedValues(ref paramInfo);
                    // A value in the predefined list passes straight away; for Fixed support any
                    // other value passes only if the parameter is Bool and the text is 0, 1, TRUE
                    // or FALSE.
                    foreach (CfgValueInfo v in pv)
                        if (v.Value == value)
                            return true;
                }
                 
                //else try to match against the type of parameter
                if (paramInfo.ValueSupport == CfgParameterInfo.ValuesSupportType.Fixed) {
                    if (paramInfo.ValueType == CfgParameterInfo.ValuesType.Bool) {
                        value = value.ToUpper();
                        res = (value == "0" || value == "1" || value == "FALSE" || value == "TRUE");
                    } else {
                        res = false;
                    }
                } else {
                    try {
                        switch (paramInfo.ValueType) {
                            case CfgParameterInfo.ValuesType.Bool:
                                value = value.ToUpper();
                                res = (value == "0" || value == "1" || value == "FALSE" || value == "TRUE");
                                break;
                            case CfgParameterInfo.ValuesType.Int:
                                // The match must cover the whole string; for example "-12" passes,
                                // while "12a" fails because the match is only "12".
                                Match r = Regex.Match(value, @"-{0,1}[0-9]+");
                                res = (r.Success && r.Value == value);
                                break;
                            case CfgParameterInfo.ValuesType.Float:
                                NumberFormatInfo ni = (new CultureInfo("en-US", false)).NumberFormat;
                                // Single.Parse throws on bad input, and the catch below turns that
                                // into false; the parsed number itself is not used.
                                Single.Parse(value, ni);
                                res = true;
                                break;
                            case CfgParameterInfo.ValuesType.StringFile:
                                // File strings must hold something other than blanks and be at
                                // most 256 characters; anything else leaves res false.
                                if (value.Trim().Length > 0 && value.Length <= 256) {
                                    res = (value.IndexOfAny(Path.GetInvalidPathChars()) == -1)
                                        && (value.IndexOfAny(new char[] { '?', '\'', '´', '*' }) == -1);
                                    value = value.Trim();
                                    //Cfg doesn't allow path to end with \ or / - strange
                                    if (value.EndsWith(@"/") || value.EndsWith("\\")) {
                                        res = false;
                                    }
                                }
                                break;
                            case CfgParameterInfo.ValuesType.StringRAPID:
                                // RAPID names are limited to 32 characters and must start with a
                                // letter followed by word characters.
                                if (value.Length <= 32) {

                                    bool bCOMApp_LocalPath = ((Info.TypeInfo.Name == "COM_APP") && (paramInfo.Name == "LocalPath"));
                                    //Adjust for COM_APP:LocalPath modulename:stop
                                    if (bCOMApp_LocalPath) {
                                        if (value.Trim().EndsWith(":")) {
                                            // For COM_APP LocalPath a trailing ":" is removed
                                            // before the name check, so "module:" is checked as
                                            // "module".
                                            value = value.Remove(value.Length - 1, 1); // remove ":" char
                                        }
                                    }

                                    Match m = Regex.Match(value, @"[a-zA-Z]+\w*");
                                    res = (m.Success && m.Value == value);
                                }
                                break;
                            case CfgParameterInfo.ValuesType.String:
                                // Plain strings pass if they are empty, if every character is in
                                // the allowed set, or if they have the form of four dotted groups
                                // of one to three digits.
                                if (Regex.IsMatch(value, "^[a-zA-Z0-9%\\s/\\\\\\\\,\\-_:@*%$<>]+$")
                                   || Regex.IsMatch(value, "^[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}$")
                                   || (value == string.Empty)) {
                                    res = true;
                                }
                                break;
                        }
                    } catch (Exception) {
                        res = false;
                    }
                }   
                // The message shows the value after any uppercasing, trimming or colon removal
                // done above.
                if (res == false)
                    DclConsole.WriteLine("[Dcl.Cfg] Error: the value '{0}' is not of type {1}.", value, paramInfo.ValueType);
            } catch(Exception e) {
                ExceptionHelp.GenerateException(this, "IsValidValue", e);
            }
            return res;
        }
        /// <summary>
        ///Checks whether a new value must be entered by the user
        /// </summary>
        /// <param name="paramInfo"></param>
        public bool IsInputRequired(ref CfgParameterInfo paramInfo) {
            bool bNewValue = false;
            try{
                // For Int parameters the result is always false, since the loop only ever assigns
                // false.
                if (paramInfo.ValueType == CfgParameterInfo.ValuesType.Int)
                {
                    CfgValueInfo[] pv = GetPredefinedValues(ref paramInfo);
                    foreach (CfgValueInfo v in pv)
                    if (v.Value != null)
                        bNewValue = false;
                } else {
                    // Input is required when the default is not acceptable and either no input
                    // filter exists or the filter matches this instance name.
                    bNewValue = (!paramInfo._defaultOK)
                            && ((paramInfo._inputFilter == null) || (paramInfo._inputFilter.CheckFilter(_instanceInfo.Name)));
                }
            } catch(Exception e){
                ExceptionHelp.GenerateException(this, "IsInputRequired", e);
            }
            return bNewValue;
        }

        /// <summary>
        /// The current value of every parameter of the type is stored, keyed by its parameter info,
        /// so WriteCashedData can restore the instance later.
        /// </summary>
        public void CashData() {
            try {
                lock(_cashData) {
                    foreach(CfgParameterInfo param in GetTypeParam()) {
                        try {
                            string data;
                            _cfgHelper.ReadData(_instanceInfo.Url + "/" + param.Name,out data);
                            _cashData[param] = data;
                        }
                        //ignore errors at this stage, the restore function will not do much in any case
                        catch(GeneralException ge) {
                            //if this is an error with a parameter that just isn't present for this type
                            //accept and go on!
                            if((int)ReturnCodeRobAPI.ParameterNotPresent != ge.HResult)
                                ExceptionHelp.ReThrowException(this,"CashData",ge);
                        }
                    }
                }  
            }catch(GeneralException e) {
                 ExceptionHelp.GenerateException(this,"CashData",e);
            }catch(Exception e) {
                ExceptionHelp.GenerateException(this,"CashData",e);
            }
        }
        public void WriteCashedData() {
            try {
                string instanceURL = _instanceInfo.Url;
                lock (_cashData) {
                    foreach (CfgParameterInfo param in _cashData.Keys) {
                        _cfgHelper.WriteData(instanceURL + "/" + param.Name, (string)_cashData[param]);
                        //follow the instance if its name was restored
                        if ((param.Name == "Name" || param.Name == "name") && _instanceInfo.Name != (string)_cashData[param]) {
                            instanceURL = instanceURL.Substring(0, instanceURL.LastIndexOf("/") + 1);
                            instanceURL = instanceURL + (string)_cashData[param];
                            _instanceInfo._name = (string)_cashData[param];
                            _instanceInfo._url = instanceURL;
                            this.Url = instanceURL;
                        }
                    }
                }
            } catch (GeneralException e) {
                ExceptionHelp.GenerateException(this, "WriteCashedData", e);
            } catch (Exception e) {
                ExceptionHelp.GenerateException(this, "WriteCashedData", e);
            }

        }
        /// <summary>
        /// Checks if it's possible to add or rename an instance
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="newInstance"></param>
        /// <returns></returns>
        public bool IsValidInstanceAdd(bool newInstance,string newName) {
            bool b = false;
            try {
              // ValidateInstanceAdd signals a rejected name by throwing, so reaching the next line
              // means the name was accepted.
              _cfgHelper.ValidateInstanceAdd(Info.TypeInfo.Url,newName);
              b = true;
            }catch(Exception e) {
                ExceptionHelp.GenerateException(this,"IsValidInstanceAdd",e);
            }
            return b;
        }
        /// <summary>
        /// Checks if it's possible to delete or rename an instance
        /// </summary>
        /// <param name="newName"></param>
        /// <param name="newInstance"></param>
        /// <returns></returns>
        public bool IsValidInstanceDelete(bool newInstance,string oldName) {
            bool b = false;
            try {
                // ValidateInstanceDelete signals refusal by throwing; reaching the next line means
                // the delete is allowed.
                _cfgHelper.ValidateInstanceDelete(Info.TypeInfo.Url,oldName);
              b = true;
            }catch(Exception e) {
                ExceptionHelp.GenerateException(this,"IsValidInstanceDelete",e);
            }
            return b;
        }
        /// <summary>
        /// This function removed leading and trailing spaces from decimal values
        /// Reason: the cfg system doesn't accept leading spaces, won't trim trailing spaces
        /// and Macrosoft adds spaces to decimal value strings on the way to the Dclcfg
        /// </summary>
        /// <param name="paramInfo"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string AdjustValueString(CfgParameterInfo paramInfo,string value) {
          string newValue = value;
            try {
                // Only Bool, Int and Float values are trimmed; string values keep their spaces,
                // and an empty string is returned as is.
                if(newValue != string.Empty) {
                    if(paramInfo.ValueType == CfgParameterInfo.ValuesType.Bool
                      || paramInfo.ValueType == CfgParameterInfo.ValuesType.Int
                      || paramInfo.ValueType == CfgParameterInfo.ValuesType.Float) {
                      newValue = newValue.Trim();
                    }
                }
            }
            catch(GeneralException e){
                ExceptionHelp.ReThrowException("CfgInstance.cs","AdjustValueString",e);
            }catch(Exception e) {
                ExceptionHelp.GenerateException("CfgInstance.cs","AdjustValueString",e);
            }
            return newValue;
        }
        /// <summary>
        /// The explicit interface call goes through the base Dispose, which is expected to reach
        /// the override above with disposing set to true.
        /// </summary>
        void IDisposable.Dispose() {
            base.Dispose();
        }
   }

}
