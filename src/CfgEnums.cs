namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	public enum CfgDomainType
	{
		EIO,
		MOC,
		SIO,
		SYS,
		MMC,
		PROC,
		//The object domain type 
		//can't be found.
		Unknown
	}	

	public enum CfgLoadMode
	{
		Add,
		Replace
	}
}
