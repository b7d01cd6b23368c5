using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Forms;
using System.Management;

using Keysight.BenchVue.Common.Locator.Resources.Strings;


namespace Keysight.BenchVue.Common.Locator
{
	/// <summary>
	/// BenchVue Locator.setup handling of BenchVue assembly resolution.
	/// </summary>
	public class BenchVueLocator
	{
		#region Singleton

		/// <summary>
		/// Set once under the lock in Instance; volatile keeps other threads from seeing a
		/// half-built object through the unlocked first check.
		/// </summary>
		private static volatile BenchVueLocator instance;
		private static object syncRoot = new Object();
		/// <summary>
		/// Set by StartupForUnitTest; nothing in this class reads it.
		/// </summary>
		public bool UnitTest = false;

		/// <summary>
		/// Singleton access to BenchVueLocator.
		/// </summary>
		public static BenchVueLocator Instance
		{
			get
			{
				if (instance == null)
				{
					lock (syncRoot)
					{
						// Second check inside the lock so two threads that both passed the first
						// check still create only one instance.
						if (instance == null)
							instance = new BenchVueLocator();
					}
				}

				return instance;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Constructor.
		/// </summary>
		protected BenchVueLocator()
		{
			// Sets the Match* flags that ResolveAssembly reads, so they exist before any property
			// below or the config file can change the rest.
			ConstructAssemblyResolverManager();

			RequiresBenchVueRunning = true;
			IncludeCommon = true;
			ConfigFilename = "Keysight.BenchVue.Common.Locator.config.json";
			DevelopmentConfigFilename = "Keysight.BenchVue.Common.Locator.Dev.config.json";

			LocalAssemblyDirectories = new List<string>();
			// The default list already holds "Dependencies"; the config loop that clears the list
			// first keeps a config value from adding to it.
			AddLocalAssemblyDirectory("Dependencies");

			BenchVueDirectoryEnvVar = "BenchVueInstallDir";

			BenchVueVersion = "3.5";

			AssemblyResolveType = AssemblyResolveType.Auto;
			// Relative values are combined with the entry executable's folder in the Directory
			// resolve type, so this default points two levels above it.
			BenchVueDirectory = "..\\..\\";

			AllowFallbackResolveType = true;
			// Order consumed by FallbackOnAssemblyResolve: after a type fails, the next entry
			// after it in this array is tried. UserPrompt is last, so it is the final attempt.
			AssemblyResolveFallbackOrder = new AssemblyResolveType[] { AssemblyResolveType.Auto,
                                                                        AssemblyResolveType.Directory,
                                                                        AssemblyResolveType.EnvironmentVariable,
                                                                        AssemblyResolveType.UserPrompt };

			Assembly entAssembly = Assembly.GetEntryAssembly();
			// GetEntryAssembly is null when managed code is hosted from unmanaged code;
			// LogFilename then stays null and log writes land in LightLog's default file.
			if (entAssembly != null)
			{
				// Example: an entry assembly "Scope.exe" logs to "Scope.Locator.log".
				string FilenameForLog = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".Locator.log";
				LogFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Keysight\\BenchVue\\Logs", FilenameForLog);
			}
		}

		#endregion


		#region Properties

		/// <summary>
		/// Name of Locator config file.
		/// Value from file will overwrite existing properties.
		/// </summary>
		public string ConfigFilename { get; set; }

		/// <summary>
		/// BenchVue version are used if the running application has different version
		/// then the installed BenchVue.  A different version might mean older or newer version
		/// then the currently installed environment. 
		/// 
		/// This allows different versions of BenchVue to be installed at the same time.
		/// 
		/// If the running application has different version then the currently installed version,
		/// the specified version is used instead
		/// 
		/// </summary>
		public string BenchVueVersion { get; set; }

		/// <summary>
		/// Require BenchVue running to initialize assembly resolver..
		/// </summary>
		public bool RequiresBenchVueRunning { get; set; }

		/// <summary>
		/// BenchVue installation directory to resolve assemblies.
		/// </summary>
		public string BenchVueDirectory { get; set; }

		/// <summary>
		/// Get/Set the AssemblyResolveType.
		/// </summary>
		public AssemblyResolveType AssemblyResolveType { get; set; }

		/// <summary>
		/// If a failure occurs AND AllowFallbackResolveType == true, 
		/// the Resolve location fallsback to the specified location.
		/// If nothing is specified then a default will be used.
		/// </summary>
		public AssemblyResolveType[] AssemblyResolveFallbackOrder { get; set; }

		/// <summary>
		/// Additional directories of the executing assembly to add to the assembly resolver.
		/// </summary>
		public List<string> LocalAssemblyDirectories { get; set; }

		/// <summary>
		/// Include BenchVueDirectory/Common folder in resolving Assemblies.
		/// </summary>
		public bool IncludeCommon { get; set; }

		/// <summary>
		/// Include BenchVueDirectory/Internal folder in resolving Assemblies.
		/// </summary>
		public bool IncludeInternal { get; set; }

		/// <summary>
		/// Include BenchVueDirectory/Platform folder in resolving Assemblies.
		/// </summary>
		public bool IncludePlatform { get; set; }

		/// <summary>
		/// Indicates whether or not the BenchVueLocator has been successfully initialized.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// If true, allows fallback to other AssemblyResolveType if the specified type fails.
		/// </summary>
		public bool AllowFallbackResolveType { get; set; }

		/// <summary>
		/// If true, enables writing and exception handling to log file.
		/// </summary>
		public bool IsLogEnabled { get; set; }

		/// <summary>
		/// If true, enables verbose log writing to log file.
		/// </summary>
		public bool IsLogVerbose { get; set; }

		/// <summary>
		/// Filename to log.
		/// Default is LocalApplicationData\Keysight\BenchVue\Logs\ + EntryAssembly name + ".Locator.log".
		/// </summary>
		public string LogFilename { get; set; }

		/// <summary>
		/// The system environment variable name to look up for BenchVue installation directory.
		/// </summary>
		public string BenchVueDirectoryEnvVar { get; set; }

		/// <summary>
		/// When enabled (set to true) BenchVueLocator will read the Development Configuration
		/// Filename from the property DevelopmentConfigFilename.
		/// </summary>
		public bool BenchVueDevelopmentEnabled { get; set; }

		/// <summary>
		/// When BenchVueDevelopmentEnabled is true, BenchVueLocator will read the configuration
		/// from this file instead of the property ConfigFilename.
		/// </summary>
		public string DevelopmentConfigFilename { get; set; }

		#endregion

		#region Properties protected

		/// <summary>
		/// Represents the absolute path to the version-less BenchVue installation directory.
		/// </summary>
		protected string BenchVueDirectoryFullPath { get; set; }

		/// <summary>
		/// If something fail in initalizing the resolve type and fallback has failed.
		/// This flag reduce exception and extra unhandled logic. 
		/// 
		/// Also this will not allow the Assembly Resolved to run assembly resolve. 
		/// </summary>
		protected bool IsResolveTypeValid = true;

		/// <summary>
		/// Information on all assemblies found in the search paths.
		/// </summary>
		protected List<AssemblyInfo> AssemblyInfos;

		/// <summary>
		/// Folders searched for assemblies.
		/// </summary>
		protected string[] AssemblySearchPaths;

		/// <summary>
		/// Folders skipped while searching for assemblies.
		/// </summary>
		protected string[] IgnoredFolders;

		#endregion

		/// <summary>
		/// Okay to call OnStartup from manager.
		/// </summary>
		public void OnStartup()
		{
			try
			{
				// The designer loads the application class too; returning here keeps it from
				// showing dialogs or starting the suite.
				if (IsInDesignMode)
					return;

                // Set before the first Log call so every startup line goes to the per-application
                // file.
                LightLog.Filename = LogFilename;

                Log("-------------- OnStartup -----------------");
                // Must run before ReadConfigFile, because the development flag picks which config
                // file is read.
                CheckDevelopmentEnabledEnvVar();

                // The config may change AssemblyResolveType, the fallback order and
                // BenchVueDirectory, so it is read before the install folder is resolved.
                ReadConfigFile();
                DetermineBenchVueInstallDir();

                Log("AssemblyResolveType: " + AssemblyResolveType);
				Log("BenchVueDirectory: " + BenchVueDirectory);
				Log("BenchVueDirectoryFullPath: " + BenchVueDirectoryFullPath);

				// Checks the configured Directory value, not the resolved full path; an empty
				// value stops startup even when Auto or the environment variable found the folder.
				if (string.IsNullOrEmpty(BenchVueDirectory))
					throw new Exception("[BenchVueLocator] Unable to determine BenchVueDirectory");

				if (RequiresBenchVueRunning)
				{
					// May start the suite and wait up to 30 seconds; it uses the full path found
					// above.
					CheckBenchVueIsInstalledAndRunning();
				}

				InitializeAssemblyResolver();

				// AssemblyInfos is filled by WalkAssemblyFolders during
				// InitializeAssemblyResolver, so it is not null here.
				Log("Initialized.  Assemblies found and cached info " + AssemblyInfos.Count);


				// Attached last, so the handler only sees a finished search list.
				AttachAssemblyResolver();

				Log("Successfully attached.");
			}
			catch (Exception ex)
			{
				// Any failure in startup ends the application after a message box.
				Log(Strings.NotInstalled + "\n\n" + ex.Message);
				System.Windows.MessageBox.Show(Strings.NotInstalled + "\n\n" + ex.Message);
				System.Windows.Application.Current.Shutdown();
			}
		}

		/// <summary>
		/// Does not require BenchVue to be installed or running.
		/// This is used for unit tests.
		/// </summary>
		public void StartupForUnitTest()
		{
			UnitTest = true;

			// Reads the config before the forced value below, so a config setting cannot turn the
			// running-suite check back on.
			ReadConfigFile();

			RequiresBenchVueRunning = false;

			string executable = Assembly.GetExecutingAssembly().Location;
			string exeDirectory = Path.GetDirectoryName(executable);

			// Keeps search paths set earlier by the caller; only fills in the executing assembly's
			// folder when none are set.
			if (AssemblySearchPaths == null)
			{
				AssemblySearchPaths = new string[] { exeDirectory };
			}

			WalkAssemblyFolders();

			// Set before attaching so the resolve handler will search; unlike OnStartup,
			// InitAssemblyResolverManager is not run here, so no entry-assembly name is captured.
			IsInitialized = true;

			AttachAssemblyResolver();
		}

		/// <summary>
		/// Checks the system environment variable that enables the development config file.
		/// </summary>
		public void CheckDevelopmentEnabledEnvVar()
		{
			// Only the machine-level variable is read; a user or process variable is ignored.
			string env = Environment.GetEnvironmentVariable("BenchVueDevEnabled", EnvironmentVariableTarget.Machine);
			if (!string.IsNullOrEmpty(env))
			{
				// "True", "TRUE" or "1" enable it; "0", "false" or any other value leave the flag
				// as it was, so a value set in code is never turned off here.
				if (env.ToLowerInvariant().Contains("true") || env.Equals("1"))
				{
					BenchVueDevelopmentEnabled = true;
					Log("BenchVueDevEnabled system environment variable is set to true.");
				}
			}

			if (BenchVueDevelopmentEnabled)
			{
				Log("BenchVueDevelopmentEnabled is true.");
			}
		}

		/// <summary>
		/// Reads a configuration file for settings.
		/// First it will look to see if BenchVueDevelopmentEnabled is set to true and if
		/// so it will read the development config file (DevelopmentConfigFilename).
		/// If that file doesn't exist or BenchVueDevelopmentEnabled is false, it just reads the
		/// normal config file (ConfigFilename).
		/// </summary>
		protected void ReadConfigFile()
		{
			string executable = Assembly.GetExecutingAssembly().Location;
			string exeDirectory = Path.GetDirectoryName(executable);

			string fullConfigFilepath;
			if (BenchVueDevelopmentEnabled)
			{
				fullConfigFilepath = Path.Combine(exeDirectory, DevelopmentConfigFilename);
				// A missing development file falls back to the normal config file, never to no
				// file.
				if (!File.Exists(fullConfigFilepath))
				{
					fullConfigFilepath = Path.Combine(exeDirectory, ConfigFilename);
				}
			}
			else
			{
				fullConfigFilepath = Path.Combine(exeDirectory, ConfigFilename);
			}
			

			if (File.Exists(fullConfigFilepath))
			{
				Log("Reading config file: " + fullConfigFilepath);
				try
				{
					string json = File.ReadAllText(fullConfigFilepath);

					JavaScriptSerializer ser = new JavaScriptSerializer();
					// The serializer gives JSON objects as Dictionary<string, object> and arrays
					// as object[]; these casts rely on that shape.
					var values = (Dictionary<string, object>)ser.DeserializeObject(json);

					// With no Header, or no Type inside it, values are applied anyway; only a Type
					// that differs ignores the file.
					bool okayToParseValues = true;
					if (values.ContainsKey("Header"))
					{
						var header = (Dictionary<string, object>)values["Header"];
						if (header.ContainsKey("Type"))
						{
							string type = (string)header["Type"];
							// Compared without regard to case.
							okayToParseValues = (type.ToLowerInvariant() == "Keysight.BenchVue.Common.Locator.config".ToLowerInvariant());
						}
						if (header.ContainsKey("Version"))
						{
							string version = (string)header["Version"];
							// Only checks that the version parses; a malformed string throws and
							// skips the whole file.
							new Version(version);
						}
					}

					if (okayToParseValues)
					{
						if (values.ContainsKey("BenchVueVersion"))
							BenchVueVersion = (string)values["BenchVueVersion"];

						if (values.ContainsKey("IncludeCommon"))
							IncludeCommon = ToBoolean((string)values["IncludeCommon"]);
						if (values.ContainsKey("IncludeInternal"))
							IncludeInternal = ToBoolean((string)values["IncludeInternal"]);
						if (values.ContainsKey("IncludePlatform"))
							IncludePlatform = ToBoolean((string)values["IncludePlatform"]);
						if (values.ContainsKey("RequiresBenchVueRunning"))
							RequiresBenchVueRunning = ToBoolean((string)values["RequiresBenchVueRunning"]);
						if (values.ContainsKey("AllowFallbackResolveType"))
							AllowFallbackResolveType = ToBoolean((string)values["AllowFallbackResolveType"]);
						if (values.ContainsKey("BenchVueDirectory"))
							BenchVueDirectory = (string)values["BenchVueDirectory"];
						// Stored for a later read; this call has already chosen its file.
						if (values.ContainsKey("ConfigFilename"))
							ConfigFilename = (string)values["ConfigFilename"];

						if (values.ContainsKey("IsLogEnabled"))
							IsLogEnabled = ToBoolean((string)values["IsLogEnabled"]);
						if (values.ContainsKey("IsLogVerbose"))
							IsLogVerbose = ToBoolean((string)values["IsLogVerbose"]);

						if (values.ContainsKey("BenchVueDirectoryEnvVar"))
							BenchVueDirectoryEnvVar = (string)values["BenchVueDirectoryEnvVar"];


						// This assignment is replaced by the second LocalAssemblyDirectories block
						// below, which clears and refills the same list.
						if (values.ContainsKey("LocalAssemblyDirectories"))
						{
							var dirObjs = (object[])values["LocalAssemblyDirectories"];
							var dirs = new List<string>();
							foreach (var obj in dirObjs)
							{
								dirs.Add((string)obj);
							}
							LocalAssemblyDirectories = dirs;
						}



						if (values.ContainsKey("AssemblyResolveType"))
						{
							string at = (string)values["AssemblyResolveType"];
							// Enum.Parse here is case-sensitive; an unknown name throws and the
							// settings after it are not applied.
							AssemblyResolveType = (AssemblyResolveType)System.Enum.Parse(typeof(AssemblyResolveType), at);
						}

						if (values.ContainsKey("AssemblyResolveFallbackOrder"))
						{
							var orderObjs = (object[])values["AssemblyResolveFallbackOrder"];
							var orders = new List<AssemblyResolveType>();
							foreach (var obj in orderObjs)
							{
								AssemblyResolveType t = (AssemblyResolveType)System.Enum.Parse(typeof(AssemblyResolveType), (string)obj);
								orders.Add(t);
							}
							AssemblyResolveFallbackOrder = orders.ToArray();
						}

						if (values.ContainsKey("LocalAssemblyDirectories"))
						{
							var dirObjs = (object[])values["LocalAssemblyDirectories"];
							// Clearing first means the config list replaces the "Dependencies"
							// default instead of adding to it.
							ClearLocalAssemblyDirectories();
							foreach (var obj in dirObjs)
							{
								string dir = (string) obj;
								AddLocalAssemblyDirectory(dir);								

							}
						}


					}
				}
				catch (Exception ex)
				{
					// A bad file is only logged; settings read before the failure stay applied.
					Log("Exception reading Locator config file: " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Converts string value into a boolean.
		/// If the conversion fails, then "false" is returned.
		/// </summary>
		protected bool ToBoolean(string value)
		{
			// Throws on null, for example when a config value is JSON null, which the caller's
			// catch handles.
			switch (value.ToLower())
			{
				case "true":
					return true;
				case "t":
					return true;
				case "1":
					return true;
				case "0":
					return false;
				case "false":
					return false;
				case "f":
					return false;
				// Any unrecognized text counts as false, never an error.
				default:
					return false;
			}
		}

		/// <summary>
		/// Initialize Assembly Resolver .
		/// </summary>
		protected void InitializeAssemblyResolver()
		{
			// Cleared first so the resolve handler does nothing while the lists are rebuilt.
			IsInitialized = false;
			List<string> folders = new List<string>();

			List<string> localFolders = new List<string>();
			string appPath;
			foreach (var localFolder in LocalAssemblyDirectories)
			{
				// Local folders are relative to the entry executable's folder; ones that do not
				// exist are dropped.
				appPath = Path.Combine(EntryExeDirectory, localFolder);
				if (Directory.Exists(appPath))
					localFolders.Add(appPath);

			}

			// Local folders come first, and ResolveAssembly returns the first match, so a copy
			// beside the application wins over the installed one.
			folders.AddRange(localFolders);

			if (IncludeCommon)
			{
				string dir = Path.Combine(BenchVueDirectoryFullPath, "Common");
				folders.Add(dir);
			}

			if (IncludeInternal)
			{
				folders.Add(Path.Combine(BenchVueDirectoryFullPath, "Internal"));
			}

			if (IncludePlatform)
			{
				folders.Add(Path.Combine(BenchVueDirectoryFullPath, "Platform"));
				// Only set when Platform is searched; these subfolders hold the suite's own
				// executables, and DoWalkAssemblyFolderRecursive skips them by end of path.
				IgnoredFolders = new string[] {  Path.Combine("Platform", "BenchVue"),
												 Path.Combine("Platform", "Service"),
												 Path.Combine("Platform", "Video")};
			}

			AssemblySearchPaths = folders.ToArray();

			InitAssemblyResolverManager();
			IsInitialized = true;
		}

		public string EntryExeDirectory
		{
			get
			{
				// Throws when there is no entry assembly.
				return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			}
		}


		/// <summary>
		/// Check if BenchVue Shell is running.
		/// 
		/// If not, then start BenchVue shell to resolve assemblies.
		/// </summary>
		protected void CheckBenchVueIsInstalledAndRunning()
		{
			// The process is checked by name only.
			bool isRunning = BenchVueLocatorHelper.IsBenchVueShellProcessRunning();
			bool isInstalled = false;
			bool isStartingBenchVue = false;

			if (!isRunning)
			{
				string BenchVueShellExePath = Path.Combine(BenchVueDirectoryFullPath, "Platform\\BenchVue\\Keysight BenchVue.exe");
				
				if (File.Exists(BenchVueShellExePath))
				{
					isInstalled = true;
					isStartingBenchVue = true;
				}

				// Shutdown is queued, so the code goes on and, with isStartingBenchVue false,
				// returns.
				if (!isInstalled)
				{
					System.Windows.MessageBox.Show(Strings.NotInstalled);
					System.Windows.Application.Current.Shutdown();
				}

				if (isStartingBenchVue)
				{
					ProcessStartInfo startInfo = new ProcessStartInfo(BenchVueShellExePath);
					startInfo.WorkingDirectory = Path.GetDirectoryName(BenchVueShellExePath);

					Process.Start(startInfo);

					// Polls once a second for at most about 30 seconds until both the service and
					// the shell processes are up.
					TimeSpan timeLimit = TimeSpan.FromSeconds(30);
					TimeSpan sleepTime = TimeSpan.FromSeconds(1);

					TimeSpan runTime = TimeSpan.FromSeconds(0);
					DateTime startTime = DateTime.Now;

					bool wasServiceRunning = false;
					bool wasShellRunning = false;
					bool timedout = false;

					do
					{
						bool isServiceRunning = BenchVueLocatorHelper.IsBenchVueServiceProcessRunning();
						// A process seen running and then gone counts as a failed start.
						if (wasServiceRunning && !isServiceRunning)
						{
							// was running before, but not running anymore. 
							timedout = true;
							break;
						}
						wasServiceRunning = isServiceRunning;

						bool isShellRunning = BenchVueLocatorHelper.IsBenchVueShellProcessRunning();
						if (wasShellRunning && !isShellRunning)
						{
							// was running before, but not running anymore. 
							timedout = true;
							break;
						}
						wasShellRunning = isShellRunning;

						if ((wasServiceRunning && wasShellRunning) == true)
						{
							break;
						}

						// Measured before sleeping, so one more poll can run a little past the
						// limit.
						runTime = (DateTime.Now - startTime);
						Thread.Sleep(sleepTime);

					} while (runTime < timeLimit);

					// Reaching the limit without both processes running leaves timedout false, so
					// no message is shown and startup continues.
					if (timedout)
					{
						System.Windows.MessageBox.Show(Strings.UnableToStartBenchVue);
						System.Windows.Application.Current.Shutdown();
					}
				}
			}
		}

		/// <summary>
		/// Determine BenchVue install directory via assembly resolve type.
		/// </summary>
		protected void DetermineBenchVueInstallDir()
		{
			// Each failed branch moves AssemblyResolveType forward through the fallback order and
			// the loop runs again. The loop ends without success when IsResolveTypeValid is
			// cleared: by UserPrompt, or by a failed type with no next type in the order.
			while (IsResolveTypeValid)
			{
				if (AssemblyResolveType == AssemblyResolveType.Auto)
				{
					try
					{
						// The name is given without ".exe", as GetProcessesByName expects.
						Process[] processArray = Process.GetProcessesByName("Keysight BenchVue Service");
						if (processArray == null || processArray.Length == 0)
						{
							Log("[BenchVueLocator] Auto: Unable to find running instance of BenchVue.");
							FallbackOnAssemblyResolve();
						}
						else
						{
							Process process = processArray.First();
							string processPath = GetProcessExecutablePath(process);


							string processDir = Path.GetDirectoryName(processPath);

							// The service executable is taken to sit two folder levels below the
							// install root.
							string bvDir = Path.Combine(processDir, "..\\..\\");
							if (Directory.Exists(bvDir))
							{
								BenchVueDirectoryFullPath = bvDir;
								break;
							}
							else
							{
								Log("[BenchVueLocator] Auto: Unable to find directory. " + bvDir);
								FallbackOnAssemblyResolve();
							}
						}
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
						FallbackOnAssemblyResolve();
					}
				}

				if (AssemblyResolveType == AssemblyResolveType.EnvironmentVariable)
				{
					try
					{
						// Read from the machine scope only.
						string bvDirectory = Environment.GetEnvironmentVariable(BenchVueDirectoryEnvVar, EnvironmentVariableTarget.Machine);
						if (string.IsNullOrEmpty(bvDirectory) || !Directory.Exists(bvDirectory))
						{
							Log("[BenchVueLocator] EnvironmentVariable: Unable to find directory");
							FallbackOnAssemblyResolve();
						}
						else
						{
							BenchVueDirectoryFullPath = bvDirectory;
							break;
						}
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
						FallbackOnAssemblyResolve();
					}

				}

				if (AssemblyResolveType == AssemblyResolveType.Directory)
				{
					try
					{
						if (string.IsNullOrEmpty(BenchVueDirectory))
						{
							throw new Exception("[BenchVueLocator] BenchVueDirectory: BenchVueDirectory is not set.");
						}

						string commonDir;

						// A relative setting, like the default two-levels-up, is taken from the
						// entry executable's folder.
						if (!Path.IsPathRooted(BenchVueDirectory))
						{
							string entry = EntryExeDirectory;
							commonDir = Path.Combine(entry, BenchVueDirectory);
						}
						else
						{
							commonDir = BenchVueDirectory;
						}

						if (string.IsNullOrEmpty(commonDir) || !Directory.Exists(commonDir))
						{
							Log("[BenchVueLocator] Directory: Unable to find common directory. " + commonDir);
							FallbackOnAssemblyResolve();
						}
						else
						{
							BenchVueDirectoryFullPath = commonDir;
							break;
						}
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
						FallbackOnAssemblyResolve();
					}

				}

				if (AssemblyResolveType == AssemblyResolveType.UserPrompt)
				{
					try
					{
						MessageBoxResult result = System.Windows.MessageBox.Show(Strings.UnableToFindBenchVueLocatePrompt, Strings.UnableToFindBenchVueLocatePromptCaption, MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.OK);
						if (result == MessageBoxResult.OK)
						{
							FolderBrowserDialog dialog = new FolderBrowserDialog();
							DialogResult dialogResult = dialog.ShowDialog();
							if (dialogResult == System.Windows.Forms.DialogResult.OK)
							{
								string browserDir = dialog.SelectedPath;
								// FolderBrowserDialog returns the picked folder itself.
								if (!string.IsNullOrEmpty(browserDir) && Directory.Exists(browserDir))
								{
									BenchVueDirectoryFullPath = browserDir;
									break;
								}
							}
						}
						else
						{
							// Cancel stops the search; later the resolve handler returns null for
							// every request.
							IsResolveTypeValid = false;
							break;
						}
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
						IsResolveTypeValid = false;
					}

				}

				// Without fallback each type gets exactly one try.
				if (!AllowFallbackResolveType)
					break;
			}
		}

		/// <summary>
		/// Gets the executable path of a process.
		/// If the main module can't be read, the path is looked up through WMI.
		/// </summary>
		protected string GetProcessExecutablePath(Process process)
		{
			try
			{
				// MainModule can throw for a process owned by another user or of another bitness;
				// the WMI query below still returns the path.
				return process.MainModule.FileName;
			}
			catch
			{
				string query = "SELECT ExecutablePath, ProcessID FROM Win32_Process";
				using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
				using (ManagementObjectCollection results = searcher.Get())
				{
					foreach (ManagementObject mgmt in results)
					{
						using (mgmt)
						{
							object processId = mgmt["ProcessID"];
							object executablePath = mgmt["ExecutablePath"];
							if (executablePath != null)
							{
								// Compared as text because WMI returns the id boxed as a number of another
								// type.
								if (processId.ToString() == process.Id.ToString())
									return executablePath.ToString();
							}
						}
					}
				}
			}

			// An empty result makes Path.GetDirectoryName throw in the caller, which leads to
			// fallback.
			return "";
		}



		/// <summary>
		/// Use this to check if the current application is executing in DesignMode.
		/// 
		/// If we didn't do this, the locator would run when
		/// opening the designer (at least for Visual Studio).
		/// 
		/// This causes a lot of unnecessary exception handling.
		/// where as we can handle it gracefully if they happen at runtime.
		/// </summary>
		protected bool IsInDesignMode
		{
			get
			{
				// The default value of this property is true inside the designer and false at
				// runtime.
				return (bool)DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(DependencyObject)).Metadata.DefaultValue;
			}
		}

		protected void Log(string message, params object[] args)
		{
			// Only formatted when arguments are given, so paths and exception text holding "{" or
			// "}" are logged as they are.
			string completeMessage = string.Format("{0} {1} {2}", DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString(), args.Length > 0 ? string.Format(message, args) : message);
			// The text is built even when logging is off.
			if (IsLogEnabled)
            {
				LightLog.Log(completeMessage);
            }
		}


		#region AssemblyResolver Manager

		/// <summary>
		/// Attach AssemblyResolver to the AppDomain.
		/// </summary>
		public void AttachAssemblyResolver()
		{
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
		}

		/// <summary>
		/// Dettach AssemblyResolver from the AppDomain.
		/// </summary>
		public void DettachAssemblyResolver()
		{
			// Removal works with a new delegate because delegates to the same method on the same
			// object compare equal.
			AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
		}

		/// <summary>
		/// Handle resolving assemblies based off the supplied folder paths.
		/// </summary>
		protected Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			// Returning null lets the runtime report the load failure normally.
			if (IsInDesignMode)
				return null;

			if (!IsResolveTypeValid)
			{
				Log("No assembly resolver setup");
				return null;
			}

			string file = null;
			string displayName = args.Name;

			try
			{
				if (IsInitialized)
				{
					file = ResolveAssembly(displayName);
					if (!string.IsNullOrEmpty(file))
					{
						Log("Resolved " + displayName + "   File: " + file);
						// LoadFile loads this exact file into the load-from-less context; a second
						// LoadFile of the same path returns the same assembly.
						return Assembly.LoadFile(file);
					}

					// Missing satellite resource assemblies are common, so they are logged only
					// when verbose.
					bool isResource = displayName.ToLowerInvariant().Contains(".resources");
					if (IsLogVerbose || !isResource)
					{
						Log((!isResource ? "***** " : "") + "Unable to resolve " + displayName);
					}
				}
			}
			catch (Exception ex)
			{
				Log(ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Fallback to another AssemblyResolveType.
		/// </summary>
		protected void FallbackOnAssemblyResolve()
		{
			if (AllowFallbackResolveType)
			{
				if (AssemblyResolveFallbackOrder != null)
				{
					int index = -1;
					for (int i = 0; i < AssemblyResolveFallbackOrder.Length; ++i)
					{
						// A type not in the order leaves index at -1, so no type is left to try.
						if (AssemblyResolveFallbackOrder[i] == AssemblyResolveType)
						{
							index = i + 1;
							break;
						}
					}

					// At the last entry index equals Length; with no type left to try, the search
					// has failed and DetermineBenchVueInstallDir stops.
					if (index >= 0 && index < AssemblyResolveFallbackOrder.Length)
					{
						AssemblyResolveType = AssemblyResolveFallbackOrder[index];
					}
					else
					{
						IsResolveTypeValid = false;
					}
				}
			}
		}

		/// <summary>
		/// Add a directory (relative to the executing assembly) to search for other plugin assemblies.
		/// <param name="directory">The relative path to another directory to search.</param>
		/// </summary>
		public void AddLocalAssemblyDirectory(string directory)
		{
			LocalAssemblyDirectories.Add(directory);
		}

		/// <summary>
		/// Remove a directory (previously added) to search for other plugin assemblies.
		/// <param name="directory">The relative path to a previously added directory to search.</param>
		/// </summary>
		public void RemoveLocalAssemblyDirectory(string directory)
		{
			LocalAssemblyDirectories.Remove(directory);
		}

		/// <summary>
		/// Removes all locally added directories relative to the executing assembly.
		/// </summary>
		public void ClearLocalAssemblyDirectories()
		{
			LocalAssemblyDirectories.Clear();
		}

		/// <summary>
		/// Structure containing information on the executing assembly.
		/// </summary>
		protected string CurrentAssemblyFullName { get; set; }
		protected PortableExecutableKinds CurrentAssemblyPortableExecutableKind { get; set; }
		protected ImageFileMachine CurrentAssemblyImageFileMachine { get; set; }

		// This is needed to match the full name of the executing assembly for comparison to assembly versions.
		protected bool MatchVersion { get; set; }

		protected bool MatchBenchVueVersion { get; set; }

		// This is needed to exclude satellite assembiles from an initial match (which would prevent proper loading of satellite assemblies)
		protected bool MatchCulture { get; set; }

		// This is needed to match the public key of the calling (trusted) assembly.
		protected bool MatchPublicKey { get; set; }

		private void ConstructAssemblyResolverManager()
		{
			MatchBenchVueVersion = true;
			// Assembly version is ignored by default; the suite version from the folder name is
			// checked instead.
			MatchVersion = false;
			MatchCulture = true;
			MatchPublicKey = true;
		}


		/// <summary>
		/// Intializes the AssemblyResolver.
		/// </summary>
		protected void InitAssemblyResolverManager()
		{
			// Default to the Common folder relative to the entry assembly if none set.
			if (AssemblySearchPaths == null)
			{
				string entryDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);


				// Default search path: the Common folder two levels above the entry executable.
				string benchVueDir = Path.Combine(entryDir, "..\\..\\");
				AssemblySearchPaths = new string[] { Path.Combine(benchVueDir, "Common") };
			}

			// get assembly name of the entry assembly.
			Assembly currentAssembly = Assembly.GetEntryAssembly();

			CurrentAssemblyFullName = currentAssembly.FullName;

			Module manifestModule = currentAssembly.ManifestModule;
			PortableExecutableKinds peKind;
			ImageFileMachine imageFileMachine;
			// Stored but never read by ResolveAssembly; its own test uses
			// Environment.Is64BitProcess.
			manifestModule.GetPEKind(out peKind, out imageFileMachine);
			CurrentAssemblyPortableExecutableKind = peKind;
			CurrentAssemblyImageFileMachine = imageFileMachine;

			WalkAssemblyFolders();
		}

		/// <summary>
		/// Loop through all relative folder paths and build AssemblyInfo-list.
		/// </summary>
		protected void WalkAssemblyFolders()
		{
			// Rebuilt from scratch, so a second call does not duplicate entries.
			AssemblyInfos = new List<AssemblyInfo>();
			foreach (var path in AssemblySearchPaths)
			{
				try
				{
					// One unreadable root is logged and the other roots are still walked.
					DoWalkAssemblyFolderRecursive(path);
				}
				catch (Exception ex)
				{
					Log(ex.ToString());
				}
			}
		}

		/// <summary>
		/// Recursive in all folders to build AssemblyInfo for .dll and .exe files.
		/// </summary>
		protected void DoWalkAssemblyFolderRecursive(string path)
		{
			bool isIgnored = false;
			if (IgnoredFolders != null)
			{
				foreach (string ignoreFolder in IgnoredFolders)
				{
					// Matches on end of path only, so "Platform\\Service" also skips any folder
					// ending in that text.
					if (path.ToLowerInvariant().EndsWith(ignoreFolder.ToLowerInvariant()))
					{
						isIgnored = true;
						break;
					}
				}
			}

			if (Directory.Exists(path) && !isIgnored)
			{
				//
				// File
				//
				string[] files = Directory.GetFiles(path);
				foreach (string file in files)
				{
					string extension = Path.GetExtension(file).ToLowerInvariant();
					if (extension == ".exe" || extension == ".dll")
					{
						AssemblyInfo info = new AssemblyInfo();

						info.NameWithExtension = Path.GetFileName(file);
						info.NameWithoutExtension = Path.GetFileNameWithoutExtension(file);
						info.Path = path;
						info.PathName = file;
						// The assembly name is read lazily in ResolveAssembly, so the walk does
						// not open every file.
						info.AssemblyName = null;
						try
						{
							// The version comes from the folder path, so it is the same for every
							// file in this folder.
							info.BenchVueVersion = GetBenchVueVersion(path);
						}
						catch (Exception)
						{
						}
						AssemblyInfos.Add(info);
					}
				}

				//
				// Directory
				//
				string[] directories = Directory.GetDirectories(path);
				foreach (string innerDirectory in directories)
				{
					try
					{
						// Subfolders are searched after the files in this folder, so a file higher
						// up in the tree is listed earlier and wins.
						DoWalkAssemblyFolderRecursive(innerDirectory);
					}
					catch (Exception ex)
					{
						Log(ex.ToString());
					}
				}
			}
		}

		/// <summary>
		/// This will resolve the BenchVue versioned directory Folder 'common/3.5.1232' 
		/// based off the current version-less directory path.		
		/// </summary>		
		protected string GetBenchVueVersion(string path)
		{
			string version = null;

			// Common is checked before Internal; the first that gives a version is used.
			string[] priorityFoldersToCheck = { "common", "internal" };
			foreach (var folderToLookAt in priorityFoldersToCheck)
			{
				if (path.ToLowerInvariant().Contains(folderToLookAt))
				{
					bool foundStart = false;
					string currentPath = "";
					for (int i = 0; i < path.Length; ++i)
					{
						// Walks each separator in turn, so currentPath grows one folder at a time.
						// Example: "C:\\X\\Common\\3.5\\Lib" gives "3.5", the folder right after
						// "Common".
						i = path.IndexOf(Path.DirectorySeparatorChar, i);
						// No more separators: the whole path is checked as the last piece.
						if (i <= 0)
						{
							i = path.Length;
						}

						currentPath = path.Substring(0, i);
						string[] folders = currentPath.Split(Path.DirectorySeparatorChar);
						if (folders != null)
						{
							if (foundStart)
							{
								// Throws when the path does not exist; the caller swallows it and
								// leaves the version null.
								FileAttributes attr = File.GetAttributes(currentPath);

								if (attr.HasFlag(FileAttributes.Directory))
								{
									version = folders.Last();
									break;
								}

								foundStart = false;
							}
						}
						// Folder names are compared without regard to case.
						if (folders != null && folders.Last().ToLowerInvariant() == folderToLookAt)
						{
							foundStart = true;
						}
					}
				}

				if (version != null)
					break;
			}

			return version;
		}




		/// <summary>
		/// DisplayName of Assembly to resolve.
		/// </summary>
		protected string ResolveAssembly(string assemblyFullName)
		{
			return ResolveAssembly(CurrentAssemblyFullName, CurrentAssemblyPortableExecutableKind, CurrentAssemblyImageFileMachine, assemblyFullName);
		}

		/// <summary>
		/// DisplayName of Assembly to resolve.
		/// </summary>
		protected string ResolveAssembly(string currentAssemblyFullName, PortableExecutableKinds currentAssemblyProcessorType, ImageFileMachine currentAssemblyImageFileMachine, string assemblyFullName)
		{
			bool doMatchVersion = MatchVersion;
			bool doMatchCulture = MatchCulture;
			bool doMatchPublicKey = MatchPublicKey;

			// Throws on a malformed name; the handler's catch logs it.
			AssemblyName resolveAssemblyName = new AssemblyName(assemblyFullName);

			if (resolveAssemblyName.Version == null)
			{
				doMatchVersion = false;
			}

			// Culture is only compared when the request names one, so a request without culture
			// matches any.
			if (resolveAssemblyName.CultureInfo == null)
			{
				doMatchCulture = false;
			}

			if (resolveAssemblyName.GetPublicKey() == null)
			{
				doMatchPublicKey = false;
			}

			bool isMatched = false;


			foreach (var info in AssemblyInfos)
			{
				// Name comparison ignores case; the first candidate that passes every check is
				// returned.
				if (string.Compare(resolveAssemblyName.Name, info.NameWithoutExtension, true) == 0)
				{
					// Try to populate assembly info if not already done so.
					if (info.AssemblyName == null)
					{
						// Throws for files that are not managed assemblies; such a file is skipped
						// and read again on the next request.
						try
						{
							info.AssemblyName = AssemblyName.GetAssemblyName(info.PathName);
						}
						catch (BadImageFormatException)
						{
							continue;
						}
					}

					AssemblyName assemblyName = info.AssemblyName;

					//
					// version matching.
					//
					bool isVersionMatched = true;
					if (MatchBenchVueVersion)
					{
						// Files whose folder has no version are never rejected by this test.
						if (!string.IsNullOrEmpty(info.BenchVueVersion))
						{
							if (BenchVueVersion != info.BenchVueVersion)
								isVersionMatched = false;
						}
					}

					if (isVersionMatched)
					{
						// With the default flags MatchVersion is false, so this branch is taken
						// and the version test is skipped.
						if (!doMatchVersion || !doMatchCulture || !doMatchPublicKey)
						{
							// Version is only dereferenced when doMatchVersion is true, which
							// requires it to be non-null.
							isMatched = (doMatchVersion == false) || (resolveAssemblyName.Version.Equals(assemblyName.Version));

							if (doMatchCulture)
								isMatched = isMatched && (resolveAssemblyName.CultureInfo.Equals(assemblyName.CultureInfo));

							if (doMatchPublicKey)
							{
								byte[] bytes = resolveAssemblyName.GetPublicKey();
								isMatched = isMatched && bytes.SequenceEqual(assemblyName.GetPublicKey());
							}

							// 64 bit process section BEGIN

							// Candidate must be either system-agnostic (MSIL)
							// or precisely what we are looking for.
							isMatched = isMatched &&
								((Environment.Is64BitProcess &&
								  (assemblyName.ProcessorArchitecture == ProcessorArchitecture.Amd64 ||
								   assemblyName.ProcessorArchitecture == ProcessorArchitecture.MSIL ||
								   assemblyName.ProcessorArchitecture == ProcessorArchitecture.IA64)
								)
								||
								(!Environment.Is64BitProcess &&
								   (assemblyName.ProcessorArchitecture == ProcessorArchitecture.X86 ||
									assemblyName.ProcessorArchitecture == ProcessorArchitecture.MSIL)
								));

							// 64 bit process section END

						}
						else
						{
							// All three parts are requested, so the whole name must be equal.
							isMatched = assemblyName.Equals(resolveAssemblyName);
						}

						if (isMatched)
						{
							return info.PathName;
						}
					}
				}
			}

			return null;
		}

		#endregion
	}
}
