// Stand-in for the robot controller's file system: "ctrl:" and "/USB..." paths lie under the
// simulated controller's system folder, other paths on this machine. It simulates; it is not the
// controller.
using System;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl
{
	internal class FileSystem : IDisposable
	{
		public bool FileExists(string path)
		{
			return File.Exists(SimulatedController.LocalPath(path));
		}

		public void RemoveFile(string path)
		{
			File.Delete(SimulatedController.LocalPath(path));
		}

		/// <summary>
		/// Copies a file; a file that can't be copied is an InterfaceFile error.
		/// </summary>
		public void GetFileUsingPath(string from, string to)
		{
			try
			{
				string target = SimulatedController.LocalPath(to);
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(target)));
				File.Copy(SimulatedController.LocalPath(from), target, true);
			}
			catch (IOException e)
			{
				throw SimulatedController.Error(ReturnCodeRobAPI.InterfaceFile, "GetFileUsingPath", e.Message);
			}
		}

		public void Dispose()
		{
		}
	}
}
