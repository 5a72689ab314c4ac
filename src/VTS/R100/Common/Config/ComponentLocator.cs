using System;
using System.IO;

namespace Galsabex.Payments.VTS.R100.Common.Config
{
	/// <summary>
	/// Utility class for locating config, log and report directories.
	/// Note: the ensureDirectoryExists parameter on the GetXXXXLocation methods
	/// defines whether or not the folder is created if it does not exist.
	/// </summary>
	public abstract class ComponentLocator
	{
		/// <summary>
		/// The base name of the folder tree.
		/// </summary>
		public const string BaseName = "Smartlink";   //Note: the 'name' must not be changed as it is used to find the common application data location

		//CIP characters that are invalid in a GUID, the server name and version numbers but are commonly used in names.
		private static readonly char[] InvalidPathChars = new char[] { '*', '?', '|', '\"', ':' };

		//CIP characters that are invalid in a GUID, the server name and version numbers and are not commonly used in names.
		private static readonly char[] SpecialFolderChars = new char[] { '\\', '/', ':', '.', '*', '?', '|', '\"' };


		/// <summary>
		/// Private constructor to prevent instantiation.
		/// </summary>
		private ComponentLocator()
		{
		}

		/// <summary>
		/// This method will return (and create if not existing) the configuration directory for the specified component.
		/// </summary>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <param name="ensureDirectoryExists">Boolean to force the directory creation if it does not exist</param>
		/// <returns>The configuration directory location.</returns>
		public static string GetConfigurationLocation(string componentName, bool ensureDirectoryExists)
		{
			return GetLocation(ensureDirectoryExists, componentName);
		}

		/// <summary>
		/// This method will return (and create if not existing) the configuration directory for the specified component.
		/// </summary>
		/// <remarks>
		/// This method defaults to creating the directory if it does not exist
		/// </remarks>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <returns>The configuration directory location.</returns>
		public static string GetConfigurationLocation(string componentName)
		{
			return GetConfigurationLocation(componentName, true);
		}

		/// <summary>
		/// This method will return (and create if not existing) the log directory for the specified component.
		/// </summary>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <param name="ensureDirectoryExists">Boolean to force the directory creation if it does not exist</param>
		/// <returns>The log directory location.</returns>
		public static string GetLogLocation(string componentName, bool ensureDirectoryExists)
		{
			return GetLocation(ensureDirectoryExists, componentName, "Logs");
		}

		/// <summary>
		/// This method will return (and create if not existing) the log directory for the specified component.
		/// </summary>
		/// <remarks>
		/// This method defaults to creating the directory if it does not exist
		/// </remarks>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <returns>The log directory location.</returns>
		public static string GetLogLocation(string componentName)
		{
			return GetLogLocation(componentName, true);
		}

		/// <summary>
		/// This method will return (and create if not existing) the client log directory for the specified component and specified server.
		/// </summary>
		/// <param name="adminURL">URL of the server which publishes the component.</param>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <param name="ensureDirectoryExists">Boolean to force the directory creation if it does not exist</param>
		/// <returns>The log directory location.</returns>
		public static string GetAdminLogLocation(string adminURL, string componentName, bool ensureDirectoryExists)
		{
			return GetLocation(ensureDirectoryExists, componentName, adminURL.Replace(':', '_').Replace('/', '_').Replace('.', '_'), "Logs");
		}

		/// <summary>
		/// This method will return (and create if not existing) the admin log directory for the specified component and specified server.
		/// </summary>
		/// <remarks>
		/// This method defaults to creating the directory if it does not exist
		/// </remarks>
		/// <param name="adminURL">URL of the server which publishes the component.</param>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <returns>The log directory location.</returns>
		public static string GetAdminLogLocation(string adminURL, string componentName)
		{
			return GetAdminLogLocation(adminURL, componentName, true);
		}

		/// <summary>
		/// This method will return (and create if not existing) the client config directory for the specified component and specified machine.
		/// </summary>
		/// <param name="machineName">Name of the client machine.</param>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <param name="ensureDirectoryExists">Boolean to force the directory creation if it does not exist</param>
		/// <returns>The configuration directory location.</returns>
		public static string GetClientConfigurationLocation(string machineName, string componentName, bool ensureDirectoryExists)
		{
			// Client folders sit under a shared Clients folder, keyed by machine and then
			// component.
			return GetLocation(ensureDirectoryExists, "Clients", machineName, componentName);
		}

		/// <summary>
		/// This method will return (and create if not existing) the client config directory for the specified component and specified machine.
		/// </summary>
		/// <remarks>
		/// This method defaults to creating the directory if it does not exist
		/// </remarks>
		/// <param name="machineName">Name of the client machine.</param>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <returns>The configuration directory location.</returns>
		public static string GetClientConfigurationLocation(string machineName, string componentName)
		{
			return GetClientConfigurationLocation(machineName, componentName, true);
		}

		/// <summary>
		/// This method will return (and create if not existing) the report directory for the specified component.
		/// </summary>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <param name="ensureDirectoryExists">Boolean to force the directory creation if it does not exist</param>
		/// <returns>The report directory location.</returns>
		public static string GetReportLocation(string componentName, bool ensureDirectoryExists)
		{
			return GetLocation(ensureDirectoryExists, componentName, "Reports");
		}

		/// <summary>
		/// This method will return (and create if not existing) the report directory for the specified component.
		/// </summary>
		/// <remarks>
		/// This method defaults to creating the directory if it does not exist
		/// </remarks>
		/// <param name="componentName">The component name (must be unique).</param>
		/// <returns>The report directory location.</returns>
		public static string GetReportLocation(string componentName)
		{
			return GetReportLocation(componentName, true);
		}

		/// <summary>
		/// This method will return the common application data directory location.
		/// </summary>
		/// <returns>The common application data directory location.</returns>
		public static string GetCommonApplicationDataFolder()
		{
			// The root is the system's common application data folder plus BaseName, so renaming
			// BaseName moves every location this class returns.
			string configuredPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			// An empty path means the system has no such folder.
			if (configuredPath == null || configuredPath.Length == 0)
			{
				throw new ApplicationException("Cannot retrieve common application data location");
			}
			return Path.Combine(configuredPath, BaseName);
		}

		/// <summary>
		/// Check the folders supplied for valid path names and create them if they do not exist.
		/// </summary>
		/// <param name="ensureDirectoryExists">If this is true create the final folder if it does not exist.
		/// This will create all parent directories as well as the final folder.</param>
		/// <param name="folders">The folder name.</param>
		/// <returns>The Full path of the folder.</returns>
		private static string GetLocation(bool ensureDirectoryExists, params string[] folders)
		{
			if (folders == null)
			{
				throw new ArgumentNullException("folders");
			}

			// All names are checked before any path is built, so a bad name creates no folders.
			foreach (string folder in folders)
			{
				if (folder == null)
				{
					throw new ArgumentException("a folder is a null", "folders");
				}

				// Whitespace-only names are rejected as empty.
				if (folder.Trim().Length == 0)
				{
					throw new ArgumentException("a folder is empty", "folders");
				}

				if (folder.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				{
					throw new ArgumentException("a folder contains invalid path characters", "folders");
				}

				// Delimiters and dots are rejected so each name stays one level deep and cannot
				// step outside the root with "..".
				if (folder.IndexOfAny(SpecialFolderChars) >= 0)
				{
					throw new ArgumentException("a folder contains path delimiters", "folders");
				}
			}

			string configLocation = GetCommonApplicationDataFolder();

			foreach (string folder in folders)
			{
				configLocation = Path.Combine(configLocation, folder);
			}

			// CreateDirectory builds every missing parent as well as the final folder.
			if (ensureDirectoryExists && !Directory.Exists(configLocation))
			{
				Directory.CreateDirectory(configLocation);
			}

			return configLocation;
		}
	}
}
