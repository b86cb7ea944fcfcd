/*
 * Builds configuration instance descriptors from either a RobObjectInfo or a bare url, recording
 * the url, name, instance kind, write flag and resolved type. Both factories resolve the type
 * through GetTypeInfo. It derives the domain from the url with CfgDomainInfo.CreateFromUrl and
 * then looks the type name up in the domain's type list. That list comes from the shared Cfg data
 * cache, or else from a temporary CfgDomain whose Types getter parses the rule files and registers
 * the result in that cache.
 */
using System;

namespace DRAVEVIO.Robotics.Dcl.Cfg
{	
	internal struct CfgInstanceInfo
	{
		private static CfgTypeInfo GetTypeInfo(string url)
		{
			try
			{
				CfgDomainInfo infoDomain = CfgDomainInfo.CreateFromUrl(url);
				// The type name is the url segment right after the domain url, so the url must
				// start with that url plus one separator; a remainder of "EIO_SIGNAL/sig1" is cut
				// to "EIO_SIGNAL" below.
				string typeName = url.Substring(infoDomain.Url.Length+1);
				int pos = typeName.IndexOf('/');
				if(pos != -1)
				{
					typeName = typeName.Substring(0,pos);
				}

				object domainObj = Cfg.GetData(infoDomain.Url);
				if(domainObj == null)
				{
					using(CfgDomain cfgDomain = new CfgDomain(infoDomain))
					{
						domainObj = cfgDomain.Types;
					}
				}
				CfgTypeInfo[] cfgTypeInfo = (CfgTypeInfo[])domainObj;
				foreach(CfgTypeInfo typeInfo in cfgTypeInfo)
				{
					if(typeInfo.Name == typeName)
					{
						return typeInfo;
					}
				}
				// A name missing from the domain's list still yields a type info rather than
				// failing.
				return new CfgTypeInfo(infoDomain, typeName);
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgInstance.cs","GetTypeInfo",e);
			}
			// Reached only if GenerateException returns instead of throwing.
			throw new InternalException("Shouldn't be here","GetTypeInfo","Dcl.cfg/CfgInstance.cs",null,InternalException.ProblemReason.UNKNOWN_ERROR);
		}

		public static CfgInstanceInfo CreateFromRobObjectInfo(RobObjectInfo objInfo)
		{
			try
			{
				CfgInstanceInfo infoInstance = new CfgInstanceInfo();
				infoInstance._url = objInfo.Url;
				infoInstance._name = objInfo.Name;				
				infoInstance._typeInfo = GetTypeInfo(objInfo.Url);
				infoInstance._instanceType = objInfo.Type;
				// Domain and Item entries are read-only; every other kind is writable.
				infoInstance._writeEnabled = !(objInfo.Type == RobObjectInfoType.Domain) && !(objInfo.Type == RobObjectInfoType.Item);

				return infoInstance;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgInstance.cs","CreateFromRobObjectInfo",e);
			}
			throw new InternalException("Shouldn't be here","CreateFromRobObjectInfo","Dcl.cfg/CfgInstance.cs",null,InternalException.ProblemReason.UNKNOWN_ERROR);
		}

		public static CfgInstanceInfo CreateFromUrl(string url)
		{
			try
			{
				CfgInstanceInfo infoInstance = new CfgInstanceInfo();
				infoInstance._url = url;
				
				string[] urlParts = url.Split(new char[]{'/'});
				// For "/C/CONFIG/EIO/EIO_SIGNAL/sig1" the parts are "", C, CONFIG, EIO, EIO_SIGNAL
				// and sig1, so the name is sig1; fewer than six parts leave it empty.
				if(urlParts.Length > 5)
				{
					infoInstance._name = urlParts[5];
				}
				else
				{
					infoInstance._name = string.Empty;
				}

				infoInstance._typeInfo = GetTypeInfo(url);
				// A descriptor built from a url is always a writable instance, whatever the url
				// points at.
				infoInstance._writeEnabled = true;
				infoInstance._instanceType = RobObjectInfoType.Instance;

				return infoInstance;
			}
			catch(Exception e)
			{
				ExceptionHelp.GenerateException("CfgInstance.cs","CreateFromUrl",e);
			}
			throw new InternalException("Shouldn't be here","CreateFromUrl","Dcl.cfg/CfgInstance.cs",null,InternalException.ProblemReason.UNKNOWN_ERROR);
		}
	
		public RobObjectInfoType InstanceType
		{
			get{ return _instanceType;}
		}
		
		public string Name
		{
			get{ return _name;}
		}

		public string Url
		{
			get{ return _url;}
		}

		public bool WriteEnabled
		{
			get{ return _writeEnabled;}
		}

		public CfgTypeInfo TypeInfo
		{
			get{ return _typeInfo;}
		}

		internal string _name;
		internal string _url;
		CfgTypeInfo _typeInfo;
		bool _writeEnabled;
		RobObjectInfoType _instanceType;
	}
}
