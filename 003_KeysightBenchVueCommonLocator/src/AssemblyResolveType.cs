namespace Keysight.BenchVue.Common.Locator
{
	/// <summary>
	/// How the BenchVue installation directory is found.
	/// </summary>
	public enum AssemblyResolveType
	{
		/// <summary>
		/// From the folder of the running BenchVue service.
		/// </summary>
		Auto,

		/// <summary>
		/// From the BenchVueDirectory property.
		/// </summary>
		Directory,

		/// <summary>
		/// From the system environment variable named by BenchVueDirectoryEnvVar.
		/// </summary>
		EnvironmentVariable,

		/// <summary>
		/// From a folder the user picks.
		/// </summary>
		UserPrompt
	}
}
