using System;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics
{
	/// <summary>
	/// Return codes of the controller, carried as the HResult of a GeneralException.
	/// </summary>
	internal enum ReturnCodeRobAPI : int
	{
		Success = 0,
		RAPI_ERR_INVALID_ARGUMENT = unchecked((int)0xC0040378),
		RAPI_ERR_OP_NOT_PERMITTED = unchecked((int)0xC0040380),
		ParameterError = unchecked((int)0xC004A400),
		InterfaceFile = unchecked((int)0xC004A401),
		InterfaceError = unchecked((int)0xC004A402),
		InternalError = unchecked((int)0xC004A403),
		InMotion = unchecked((int)0xC004A404),
		ParameterNotPresent = unchecked((int)0xC004A405),
		SafetyControllerError = unchecked((int)0xC004A406),
		Unexpected = unchecked((int)0xC004A407),
		CfgNameOutOfRange = unchecked((int)0xC004A408)
	}

	/// <summary>
	/// An error of the controller or of the library; HResult holds the return code.
	/// </summary>
	internal class GeneralException : Exception
	{
		public GeneralException(int hresult, string method, string className, string message)
			: base(string.Format("{0}.{1}: {2}", className, method, message))
		{
			HResult = hresult;
		}
	}

	/// <summary>
	/// A url that does not lead to a configuration object.
	/// </summary>
	internal class InvalidUrlException : GeneralException
	{
		public InvalidUrlException(string message, string method, string className, string url)
			: base(unchecked((int)0xC0040384), method, className, string.Format("{0} '{1}'", message, url))
		{
		}
	}

	/// <summary>
	/// An unexpected error inside the library.
	/// </summary>
	internal class InternalException : GeneralException
	{
		public enum ProblemReason
		{
			UNKNOWN_ERROR
		}

		public InternalException(string message, string method, string file)
			: base(unchecked((int)0xC004039C), method, file, message)
		{
		}

		public InternalException(string message, string method, string file, object source, ProblemReason reason)
			: base(unchecked((int)0xC004039C), method, file, string.Format("{0} ({1})", message, reason))
		{
		}
	}

	/// <summary>
	/// A value that the configuration parameter does not accept.
	/// </summary>
	internal class CfgValueException : GeneralException
	{
		public CfgValueException(string message, string method, string file)
			: base(unchecked((int)0xC004038C), method, file, message)
		{
		}
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>
	/// Turns the exceptions caught in the library into GeneralExceptions, or only reports them.
	/// </summary>
	internal static class ExceptionHelp
	{
		static string ClassName(object source)
		{
			return (source as string) ?? source.GetType().Name;
		}

		/// <summary>
		/// Always throws: a GeneralException goes on with its HResult, any other exception is
		/// wrapped in an InternalException.
		/// </summary>
		public static void GenerateException(object source, string method, Exception e)
		{
			GenerateException(source, method, e, null);
		}

		public static void GenerateException(object source, string method, Exception e, string file)
		{
			GeneralException ge = e as GeneralException;
			if (ge != null)
			{
				ReThrowException(source, method, ge, file);
			}
			throw new InternalException(string.Format("{0}: {1}{2}", e.GetType().Name, e.Message, FileText(file)), method, ClassName(source));
		}

		/// <summary>
		/// Always throws an InternalException with the message.
		/// </summary>
		public static void GenerateException(object source, string method, string message)
		{
			throw new InternalException(message, method, ClassName(source));
		}

		/// <summary>
		/// Throws the exception on as it is.
		/// </summary>
		public static void ReThrowException(object source, string method, GeneralException e)
		{
			ExceptionDispatchInfo.Capture(e).Throw();
		}

		/// <summary>
		/// Throws the exception on with its HResult and the file named in the message.
		/// </summary>
		public static void ReThrowException(object source, string method, GeneralException e, string file)
		{
			if (file == null)
			{
				ReThrowException(source, method, e);
			}
			throw new GeneralException(e.HResult, method, ClassName(source), e.Message + FileText(file));
		}

		/// <summary>
		/// Only reports the exception, and returns.
		/// </summary>
		public static void HandleException(object source, string method, Exception e)
		{
			DclConsole.WriteLine("[Dcl] {0}.{1}: {2}", ClassName(source), method, e.Message);
			NetTrace.Write("[Dcl] {0}.{1}: {2}\n", ClassName(source), method, e);
		}

		static string FileText(string file)
		{
			return file == null ? string.Empty : string.Format(" (file '{0}')", file);
		}
	}

	/// <summary>
	/// The library's console output.
	/// </summary>
	internal static class DclConsole
	{
		public static void WriteLine(string format, params object[] args)
		{
			Console.WriteLine(format, args);
		}
	}

	/// <summary>
	/// The library's trace output.
	/// </summary>
	internal static class NetTrace
	{
		public static void Write(string format, params object[] args)
		{
			System.Diagnostics.Trace.Write(string.Format(format, args));
		}
	}
}
