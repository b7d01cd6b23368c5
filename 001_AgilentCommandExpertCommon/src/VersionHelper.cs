/*
 * Reports an assembly's version, build number and build date or time, using its file version
 * resource and its file's last write time. When the resource's build part is 0, the major, minor
 * and build values come instead from an XML targets file in the bin folder. That file is parsed
 * once and its values are cached in static fields that both the string helpers and the integer
 * GetVersion overload read. Each parameterless overload works on the executing assembly.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace Agilent.CommandExpert.Common {
	public class VersionHelper {
		/// <summary>
		/// These hold the values from the targets file. Before a load they are "1", "0" and "0"; a
		/// load replaces all three, using "0" for any element the file lacks.
		/// </summary>
		private static string _fileVersionMajor = "1";
		private static string _fileVersionMinor = "0";
		private static string _fileBuildNumber  = "0";
        /// <summary>
        /// Set only after the file has been read without an exception, so a failed read (such as a
        /// missing file) is tried again on the next fallback.
        /// </summary>
        private static bool _fileLoaded = false;

		public static string GetBuildDate() {
			return GetBuildDate(Assembly.GetExecutingAssembly());
		}

		public static string GetBuildDate(Assembly asm) {
			// Like the time, the date comes from the file's last write time, which a copy keeps.
			return new FileInfo(asm.Location).LastWriteTime.ToString( "MMM d, yyyy" );
		}

		public static string GetBuildNumber() {
			return GetBuildNumber(Assembly.GetExecutingAssembly());
		}

		public static string GetBuildNumber(Assembly asm) {
			string versionMajor = String.Empty;
			string versionMinor = String.Empty;
			string buildNumber  = String.Empty;
			GetAssemblyVersionInfo(asm, out versionMajor, out versionMinor, out buildNumber);
			return buildNumber;
		}

		public static string GetBuildTime() {
			return GetBuildTime(Assembly.GetExecutingAssembly());
		}

		public static string GetBuildTime(Assembly asm) {
			// ToShortTimeString formats with the current culture, so the text depends on the
			// machine's regional settings.
			return new FileInfo(asm.Location).LastWriteTime.ToShortTimeString();
		}

		public static string GetBuildVersion() {
			return GetBuildVersion(Assembly.GetExecutingAssembly());
		}

		public static string GetBuildVersion(Assembly asm) {
			string versionMajor = String.Empty;
			string versionMinor = String.Empty;
			string buildNumber  = String.Empty;
			GetAssemblyVersionInfo(asm, out versionMajor, out versionMinor, out buildNumber);
			string version = versionMajor +
							 "." + versionMinor +
							 "." + buildNumber;
			return version;
		}

		public static string GetVersion() {
			return GetVersion(Assembly.GetExecutingAssembly());
		}

		public static string GetVersion(Assembly asm) {
			string versionMajor = String.Empty;
			string versionMinor = String.Empty;
			string buildNumber  = String.Empty;
			GetAssemblyVersionInfo(asm, out versionMajor, out versionMinor, out buildNumber);
			string version = versionMajor +
							 "." + versionMinor;
			return version;
		}

		/// <summary>
		/// Accesses the major/minor generated version information.
		/// </summary>
		public static void GetVersion( out int versionMajor, out int versionMinor, out int buildNumber ) {
			versionMajor = 0;
			versionMinor = 0;
			buildNumber  = 0;
			Assembly assembly = Assembly.GetExecutingAssembly();
			if( assembly == null ) {
				throw new Exception( "Failed to locate the executing assembly" );
			}
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo( assembly.Location );
			versionMajor = versionInfo.FileMajorPart;
			versionMinor = versionInfo.FileMinorPart;
			// BEWARE: The assembly may get initialized before the "Version" property is fully evaulated.
			// Therefore the buildNumber may not be initialized properly if we don't load it from the file.
			buildNumber = versionInfo.FileBuildPart;
			// Here the cached strings go through Int32.Parse, so a non-numeric value in the
			// targets file throws a FormatException at this point.
			if( buildNumber == 0 ) {
				LoadVersionInfoFromFile();
				versionMajor = Int32.Parse( _fileVersionMajor );
				versionMinor = Int32.Parse( _fileVersionMinor );
				buildNumber  = Int32.Parse( _fileBuildNumber  );
			}
		}

		private static void GetAssemblyVersionInfo(Assembly asm, out string versionMajor, out string versionMinor, out string buildNumber) {
			GetAssemblyVersionInfo(asm.Location, out versionMajor, out versionMinor, out buildNumber);
		}

		private static void GetAssemblyVersionInfo(string location, out string versionMajor, out string versionMinor, out string buildNumber) {
			FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(location);
			versionMajor = versionInfo.FileMajorPart.ToString();
			versionMinor = versionInfo.FileMinorPart.ToString();
			buildNumber = versionInfo.FileBuildPart.ToString();
			// A build part of "0" triggers the fallback, and the resource's major and minor are
			// then discarded too. For example, a resource of 2.3.0 with a file holding MajorVer 2,
			// MinorVer 4 and BuildNum 17 yields 2, 4 and 17.
			if ("0" == buildNumber)
			{
				LoadVersionInfoFromFile();
				versionMajor = _fileVersionMajor;
				versionMinor = _fileVersionMinor;
				buildNumber = _fileBuildNumber;
			}
		}

		private static void LoadVersionInfoFromFile() {
            if (_fileLoaded) return;
			
			string versionMajor = "0";
			string versionMinor = "0";
			string buildNumber  = "0";

			string fileName = EnvironmentHelper.BinPath + "\\VersionVariables.targets";
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			// For each named element, one more Read moves to the node after the start tag, and
			// that node's Value is taken. For <BuildNum>17</BuildNum> this is "17"; if an element
			// appears more than once, the last one wins.
			using (XmlReader reader = XmlReader.Create(fileName, settings)) {
				while (reader.Read()) {
					if (reader.NodeType == XmlNodeType.Element) {
						if (reader.Name == "MajorVer") {
							reader.Read();
							versionMajor = reader.Value;
						} else if (reader.Name == "MinorVer") {
							reader.Read();
							versionMinor = reader.Value;
						} else if (reader.Name == "BuildNum") {
							reader.Read();
							buildNumber = reader.Value;
						}
					}
				}
				// The cache is updated only after the whole document has been read, so a parse
				// error partway through leaves the earlier values in place.
				_fileBuildNumber = buildNumber;
				_fileVersionMinor = versionMinor;
				_fileVersionMajor = versionMajor;
			}
            _fileLoaded = true;
		}
	}
}
