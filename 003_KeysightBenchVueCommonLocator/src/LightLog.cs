/*
 * Appends each message as one line to the file named by Filename and creates its folder first; any
 * failure is swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;

using Keysight.BenchVue.Common.Locator.Resources.Strings;


namespace Keysight.BenchVue.Common.Locator
{
	/// <summary>
	/// Minimal file logger used by the BenchVue Locator.
	/// </summary>
	public static class LightLog
	{
        public static string Filename = "Log.txt";

		public static void Log(string msg)
		{
			try
			{
				var folder = Path.GetDirectoryName(Filename);
				// A bare name such as the default "Log.txt" has no folder, so nothing is created.
				if (!string.IsNullOrEmpty(folder))
				{
					if (!Directory.Exists(folder))
					{
						Directory.CreateDirectory(folder);
					}
				}

				// Opened in append mode and closed after every message.
				using (StreamWriter outputFile = new StreamWriter(Filename, true))
				{
					outputFile.WriteLine(msg);
				}

			}
			catch (Exception)
			{
				// snuff it
			}
		}
	}
}
