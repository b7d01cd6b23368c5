using System;
using System.Windows;
using Keysight.BenchVue.Common.Locator;

namespace LocatorWpf
{
	/// <summary>
	/// WPF application that finds the BenchVue install folder at startup and resolves assemblies from it.
	/// </summary>
	public class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			BenchVueLocator.Instance.IsLogEnabled = true;
			BenchVueLocator.Instance.OnStartup();
			base.OnStartup(e);
			new Window { Title = "Locator", Width = 400, Height = 120, Content = "Locator initialized: " + BenchVueLocator.Instance.IsInitialized + "\nLog: " + BenchVueLocator.Instance.LogFilename }.Show();
		}

		[STAThread]
		public static void Main()
		{
			new App().Run();
		}
	}
}
