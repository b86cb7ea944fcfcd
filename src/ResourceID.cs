namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	/// <summary>
	/// Structure describing a resource ID. The textresource module is using this identifier to
	/// represent a text or a prompt.
	/// </summary>
	public struct ResourceID
	{
		// Private variables
		private string _fileName;
		private string _id;
		private string _parentID;
		// Constructor
		internal ResourceID(string fileName, string id, string parentID)
		{
			_fileName = fileName;
			_id = id;
			_parentID = parentID;
		}
		// Properties
		/// <summary>
		/// Get file name for resource without path.
		/// </summary>
		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		/// <summary>
		/// Get the ID.
		/// </summary>
		public string ID
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Get the parent name.
		/// </summary>
		public string ParentID
		{
			get
			{
				return _parentID;
			}
		}
	}
}
