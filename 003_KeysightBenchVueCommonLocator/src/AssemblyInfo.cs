using System.Reflection;

namespace Keysight.BenchVue.Common.Locator
{
	/// <summary>
	/// An assembly file found in the search paths.
	/// </summary>
	public class AssemblyInfo
	{
		public string NameWithExtension { get; set; }

		public string NameWithoutExtension { get; set; }

		/// <summary>
		/// Folder holding the file.
		/// </summary>
		public string Path { get; set; }

		/// <summary>
		/// Full path of the file.
		/// </summary>
		public string PathName { get; set; }

		/// <summary>
		/// Read from the file on first use; null until then.
		/// </summary>
		public AssemblyName AssemblyName { get; set; }

		/// <summary>
		/// BenchVue version from the folder after Common or Internal; null if none.
		/// </summary>
		public string BenchVueVersion { get; set; }
	}
}
