using System.Globalization;
using System.Resources;

namespace Keysight.BenchVue.Common.Locator.Resources.Strings
{
	/// <summary>
	/// Strongly-typed access to the Strings.resx resources.
	/// </summary>
	public class Strings
	{
		private static ResourceManager resourceMan;

		/// <summary>
		/// The cached ResourceManager of this class.
		/// </summary>
		public static ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new ResourceManager("Keysight.BenchVue.Common.Locator.Resources.Strings.Strings", typeof(Strings).Assembly);
				return resourceMan;
			}
		}

		/// <summary>
		/// Culture used for lookups; null uses the current UI culture.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		public static string NotInstalled { get { return ResourceManager.GetString("NotInstalled", Culture); } }

		public static string UnableToStartBenchVue { get { return ResourceManager.GetString("UnableToStartBenchVue", Culture); } }

		public static string UnableToFindBenchVueLocatePrompt { get { return ResourceManager.GetString("UnableToFindBenchVueLocatePrompt", Culture); } }

		public static string UnableToFindBenchVueLocatePromptCaption { get { return ResourceManager.GetString("UnableToFindBenchVueLocatePromptCaption", Culture); } }
	}
}
