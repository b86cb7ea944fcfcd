using System;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// The kind of controller the library talks to. RTOSK and VC read their files through a local
	/// copy under /temp.
	/// </summary>
	internal enum ControllerType
	{
		Standard,
		RTOSK,
		VC
	}

	/// <summary>
	/// Base of the Dcl wrappers: holds the url of the wrapped object and the dispose pattern.
	/// </summary>
	internal class DclBase : IDisposable
	{
		static string _controllerUrl = "/ctrl";
		static ControllerType _controllerType = ControllerType.Standard;
		string _url;
		bool _isDisposed;

		/// <summary>
		/// The url starts as the controller url; subclasses move it to the object they wrap.
		/// </summary>
		public DclBase()
		{
			_url = ControllerUrl;
			_isDisposed = false;
		}

		/// <summary>
		/// "/" followed by the controller's name; urls are cut at the second '/' to find it.
		/// </summary>
		public static string ControllerUrl
		{
			get { return _controllerUrl; }
		}

		/// <summary>
		/// The kind of controller connected to.
		/// </summary>
		public static ControllerType ControllerType
		{
			get { return _controllerType; }
		}

		/// <summary>
		/// The url of the wrapped object.
		/// </summary>
		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		/// <summary>
		/// True once Dispose has run.
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		/// <summary>
		/// Releases the wrapper; the finalizer is not needed after this.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~DclBase()
		{
			Dispose(false);
		}

		/// <summary>
		/// Marks the object disposed; overrides release their own resources first.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_isDisposed = true;
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl.Internal
{
	/// <summary>
	/// Counts the users of one shared object, such as the command server of a controller.
	/// </summary>
	internal class DclBaseCounter
	{
		object _class;
		int _count;

		public DclBaseCounter(object obj)
		{
			_class = obj;
			_count = 1;
		}

		/// <summary>
		/// The shared object.
		/// </summary>
		public object Class
		{
			get { return _class; }
		}

		public void AddRef()
		{
			_count++;
		}

		/// <summary>
		/// Drops one user and returns how many are left.
		/// </summary>
		public int Release()
		{
			return --_count;
		}
	}

	/// <summary>
	/// Base class of the value lists and filters.
	/// </summary>
	internal class FPBase
	{
	}
}
