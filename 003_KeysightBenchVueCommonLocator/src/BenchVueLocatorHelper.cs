using System.Diagnostics;

namespace Keysight.BenchVue.Common.Locator
{
	/// <summary>
	/// Checks for the running BenchVue processes.
	/// </summary>
	internal static class BenchVueLocatorHelper
	{
		/// <summary>
		/// Whether the BenchVue shell ("Keysight BenchVue.exe") is running.
		/// </summary>
		public static bool IsBenchVueShellProcessRunning()
		{
			return IsProcessRunning("Keysight BenchVue");
		}

		/// <summary>
		/// Whether the BenchVue service ("Keysight BenchVue Service.exe") is running.
		/// </summary>
		public static bool IsBenchVueServiceProcessRunning()
		{
			return IsProcessRunning("Keysight BenchVue Service");
		}

		private static bool IsProcessRunning(string name)
		{
			return Process.GetProcessesByName(name).Length > 0;
		}
	}
}
