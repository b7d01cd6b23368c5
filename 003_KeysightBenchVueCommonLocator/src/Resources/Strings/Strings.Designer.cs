using System.Resources;

namespace Keysight.BenchVue.Common.Locator.Resources.Strings
{
	/// <summary>
	/// Strongly-typed access to the Strings.resx resources.
	/// </summary>
	internal class Strings
	{
		private static ResourceManager resourceMan;

		/// <summary>
		/// The cached ResourceManager of this class.
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("Keysight.BenchVue.Common.Locator.Resources.Strings.Strings", typeof(Strings).Assembly);
				return resourceMan;
			}
		}

		internal static string NotInstalled { get { return ResourceManager.GetString("NotInstalled"); } }

		internal static string UnableToStartBenchVue { get { return ResourceManager.GetString("UnableToStartBenchVue"); } }

		internal static string UnableToFindBenchVueLocatePrompt { get { return ResourceManager.GetString("UnableToFindBenchVueLocatePrompt"); } }

		internal static string UnableToFindBenchVueLocatePromptCaption { get { return ResourceManager.GetString("UnableToFindBenchVueLocatePromptCaption"); } }
	}
}
