/*
 * Keeps per-user login settings (username, company, site and SSO sign-in URL) in application.xml
 * under the roaming VelriRen cache folder. It also computes the folders used for cached files per
 * site, company and member. The constructor creates the folders and a blank file when missing and
 * then loads the attributes; UpdateConfig validates new values and writes them back. The async
 * path methods ask the server, through ServerDetailsCaller, which folder layout it supports, and
 * memoize the results in two static dictionaries for the life of the process. Log appends
 * timestamped lines beside the running application.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using static System.Environment;

namespace VelriRen.PSA.Login.Common
{
	public class ClientConfig
	{
		/// <summary>
		/// Ends with a separator so it can be appended straight onto a controls path, as
		/// GetCefDirectoryAsync does.
		/// </summary>
		public static readonly string CefDirectoryName = "cef" + Path.DirectorySeparatorChar;
		public const string CefName = "VelriRen.exe";
		public const string AppUserModelId = @"velriren.psa";

		// each for the site and directory, or the member, site, directory and company, it was made for
		static readonly ConcurrentDictionary<string, string> cacheDirs = new ConcurrentDictionary<string, string>();
		/// <summary>
		/// Keys join the four arguments with "|", so member m, site s, dir d and company c give
		/// "m|s|d|c". Entries are never removed.
		/// </summary>
		static readonly ConcurrentDictionary<string, string> versionRootDirs = new ConcurrentDictionary<string, string>();

		/// <summary>
		/// These fields are filled only by loadProperties and UpdateConfig, and the properties
		/// expose them read-only.
		/// </summary>
		private string _userName;
		public string Username
		{
			get { return _userName; }
		}

		private string _companyName;
		public string CompanyName
		{
			get { return _companyName; }
		}

		private string _site;
		public string Site
		{
			get { return _site; }
		}

		/// <summary>
		/// Holds the scheme parsed from the stored site. It is "" when the site is not an absolute
		/// URI and null after ClearSavedProtocol.
		/// </summary>
		private string _protocol;
		public string Protocol
		{
			get { return _protocol; }
		}

		private string _ssoSignInUrl;
		public string SsoSignInUrl
		{
			get { return _ssoSignInUrl; }
		}

		/// <summary>
		/// Always resolves to the roaming VelriRen cache folder, whatever layout the server
		/// reports.
		/// </summary>
		private string configFileLocation
		{
			get { return Path.Combine(GetCachePath(), "application.xml"); }
		}

		/// <summary>
		/// Construction does file I/O and, if loading fails, shows a message box.
		/// </summary>
		public ClientConfig()
		{
			getClientConfig();
		}

		/// <summary>
		/// Username, company and site are required, while the SSO URL may be empty. The fields
		/// change before the file is written, so a failing save leaves memory and disk out of step.
		/// The protocol is not reparsed here.
		/// </summary>
		public void UpdateConfig(string username, string companyname, string site, string ssoSignInUrl)
		{
			if (string.IsNullOrEmpty(username))
			{
				throw new System.ApplicationException("username is Required");
			}

			if (string.IsNullOrEmpty(companyname))
			{
				throw new System.ApplicationException("companyname is Required");
			}

			if (string.IsNullOrEmpty(site))
			{
				throw new System.ApplicationException("site is Required");
			}

			_userName = username;
			_companyName = companyname;
			_site = site;
			_ssoSignInUrl = ssoSignInUrl;

			// Recreates the file if it was deleted since construction, so the attribute lookups
			// below find nodes.
			if (!System.IO.File.Exists(configFileLocation))
			{
				createConfigFile();
			}

			var appConfig = new XmlDocument();
			appConfig.Load(configFileLocation);
			// These three attributes must already exist, or the lookup returns null and setting
			// Value throws. Only ssoSignInUrl is added when absent, so a file lacking it is
			// upgraded in place.
			appConfig.SelectSingleNode("/config/@username").Value = username;
			appConfig.SelectSingleNode("/config/@companyname").Value = companyname;
			appConfig.SelectSingleNode("/config/@site").Value = site;
			if (appConfig.SelectSingleNode("/config/@ssoSignInUrl") == null)
			{
				var ssoSignInUrlAttribute = appConfig.CreateAttribute("ssoSignInUrl");
				appConfig.SelectSingleNode("/config").Attributes.Append(ssoSignInUrlAttribute);
			}
			appConfig.SelectSingleNode("/config/@ssoSignInUrl").Value = ssoSignInUrl;

			appConfig.Save(configFileLocation);
		}

		public void ClearSavedProtocol()
		{
			_protocol = null;
		}

		private void createConfigFile()
		{
			// FileMode.Create truncates any existing file.
			using (FileStream fileStream = new FileStream(configFileLocation, System.IO.FileMode.Create))
			{
				XmlWriter xmlWriter = System.Xml.XmlWriter.Create(fileStream);

				xmlWriter.WriteStartElement("config");
				xmlWriter.WriteAttributeString("login", "");
				xmlWriter.WriteAttributeString("username", "");
				xmlWriter.WriteAttributeString("companyname", "");
				xmlWriter.WriteAttributeString("site", "");
				xmlWriter.WriteAttributeString("ssoSignInUrl", "");
				// Close flushes the writer into the stream before the using block disposes the
				// stream. Without it, the file could be left empty.
				xmlWriter.Close();
			}
		}

		/// <summary>
		/// Creates the same roaming VelriRen and cache folders that configFileLocation points into.
		/// </summary>
		private void configureClientLocation()
		{
			var rootHomePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "VelriRen");
			var cacheHomePath = Path.Combine(rootHomePath, "cache");

			if (!Directory.Exists(rootHomePath))
			{
				Directory.CreateDirectory(rootHomePath);
			}
			if (!Directory.Exists(cacheHomePath)) {
				Directory.CreateDirectory(cacheHomePath);
			}
		}

		private void getClientConfig()
		{
			// Folders must exist first, because createConfigFile opens a file inside them.
			configureClientLocation();

			if (!File.Exists(configFileLocation))
			{
				createConfigFile();
			}
			loadProperties();
		}

		private void loadProperties()
		{
			var appConfig = new XmlDocument();
			try
			{
				appConfig.Load(configFileLocation);
				_userName = appConfig.SelectSingleNode("/config/@username").Value;
				_companyName = appConfig.SelectSingleNode("/config/@companyname").Value;
				var site = appConfig.SelectSingleNode("/config/@site").Value;
				var ssoSignInUrl = appConfig.SelectSingleNode("/config/@ssoSignInUrl");
				_ssoSignInUrl = ssoSignInUrl != null ? ssoSignInUrl.Value : "";
				Uri uri;

				if (Uri.TryCreate(site, UriKind.Absolute, out uri))
				{
					if (!string.IsNullOrEmpty(uri.Scheme))
					{
						_protocol = uri.Scheme;
						_site = site.Replace($"{uri.Scheme}://", "");
					}
				}
				else
				{
					_protocol = "";
					_site = site;
				}
			}
			catch (Exception)
			{
				MessageBox.Show($"Cannot load application.xml, please delete cache directory");
			}
}

		private static string getAppBaseUrl(string site, string psaDir)
		{
			return $"{WebServiceCommunication.GetProtocolName()}{site}/{psaDir}";
		}

		/// <summary>
		/// Memoized by full URL, scheme included. The lookup and the store are separate steps, so
		/// concurrent first calls may both fetch; ServerDetailsCaller queues them, and each stores
		/// the same path.
		/// </summary>
		public static async Task<string> GetCacheDirectoryAsync(string site, string psaDir)
		{
			var appBaseUrl = getAppBaseUrl(site, psaDir);
			string cacheDir;
			if (cacheDirs.TryGetValue(appBaseUrl, out cacheDir))
			{
				return cacheDir;
			}

			var details = await ServerDetailsCaller.GetServerDetailsAsync(appBaseUrl);
			return cacheDirs[appBaseUrl] = GetCachePath(details.AppFilesLocation, details.CacheFilesLocation);
		}

		/// <summary>
		/// This overload returns a cache folder inside the member's controls folder, not the
		/// server-level cache of the overload above.
		/// </summary>
		public static async Task<string> GetCacheDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			var controlsDir = await GetControlsDirectoryAsync(memberId, psaSite, psaDir, companyName);
			return $"{controlsDir}{Path.DirectorySeparatorChar}cache{Path.DirectorySeparatorChar}";
		}

		public static string GetCachePath()
		{
			var root = GetRootPath();
			return GetCachePath(root);
		}

		public static string GetCachePath(PsaAppFilesLocation filesLocation, PsaCacheFilesLocation cacheLocation)
		{
			var root = GetRootPath(filesLocation, cacheLocation);
			return GetCachePath(root);
		}

		/// <summary>
		/// Appends "cache" plus a trailing separator to whatever root is given.
		/// </summary>
		public static string GetCachePath(string rootPath)
		{
			return Path.Combine(rootPath, "cache" + Path.DirectorySeparatorChar);
		}

		public static string GetLoginAssemblyPath()
		{
			return GetLoginAssemblyPath(PsaAppFilesLocation.ApplicationData, PsaCacheFilesLocation.VelriRen);
		}

		/// <summary>
		/// The default root is roaming application data with the VelriRen layout, so no psa
		/// subfolder is added.
		/// </summary>
		public static string GetRootPath()
		{
			return GetRootPath(PsaAppFilesLocation.ApplicationData, PsaCacheFilesLocation.VelriRen);
		}

		/// <summary>
		/// Gets the legacy cache path. To be used only for migrations.
		/// </summary>
		/// <param name="filesLocation">The files location</param>
		/// <returns>The root path.</returns>
		public static string GetLegacyRootPath(PsaAppFilesLocation filesLocation)
		{
			// The Psa layout adds the psa subfolder under the chosen special folder.
			return GetRootPath(filesLocation, PsaCacheFilesLocation.Psa);
		}

		/// <summary>
		/// psaDir is not checked and may be empty.
		/// </summary>
		private static void checkParameters(string memberId, string psaSite, string companyName)
		{
			if (string.IsNullOrEmpty(memberId))
			{
				throw new System.ApplicationException("MemberID is Required");
			}

			if (string.IsNullOrEmpty(companyName))
			{
				throw new System.ApplicationException("CompanyName is Required");
			}

			if (string.IsNullOrEmpty(psaSite))
			{
				throw new System.ApplicationException("PsaSite is Required");
			}
		}

		#region Paths

		public static async Task<string> GetVersionRootDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			var key = string.Join("|", memberId, psaSite, psaDir, companyName);
			string versionRootDir;
			// The cache is consulted before validation. Only keys that passed checkParameters are
			// ever stored, so a hit needs no re-check.
			if (versionRootDirs.TryGetValue(key, out versionRootDir))
			{
				return versionRootDir;
			}

			checkParameters(memberId, psaSite, companyName);

			var cache = await GetCacheDirectoryAsync(psaSite, psaDir);
			// Colons are not allowed in Windows path segments, so "host:8080" becomes the folder
			// "host_8080". The result then nests as cache\host_8080\company\member\.
			cache = System.IO.Path.Combine(cache, psaSite.Replace(":", "_"));
			cache = System.IO.Path.Combine(cache, companyName);
			cache = System.IO.Path.Combine(cache, memberId);
			cache += Path.DirectorySeparatorChar;
			return versionRootDirs[key] = cache;
		}

		public static async Task<string> GetCefDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			var controlsDir = await GetControlsDirectoryAsync(memberId, psaSite, psaDir, companyName);
			return controlsDir + CefDirectoryName;
		}

		/// <summary>
		/// Each of these methods validates, then appends its own subfolder ("controls", "data" or
		/// "images") to the version root, ending with a separator.
		/// </summary>
		public static async Task<string> GetControlsDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			checkParameters(memberId, psaSite, companyName);
			var rootDirectory = await GetVersionRootDirectoryAsync(memberId, psaSite, psaDir, companyName);
			return System.IO.Path.Combine(rootDirectory, "controls") + Path.DirectorySeparatorChar;
		}

		public static async Task<string> GetDataDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			checkParameters(memberId, psaSite, companyName);
			var rootDirectory = await GetVersionRootDirectoryAsync(memberId, psaSite, psaDir, companyName);
			return System.IO.Path.Combine(rootDirectory, "data") + Path.DirectorySeparatorChar;
		}

		public static async Task<string> GetImageCacheDirectoryAsync(string memberId, string psaSite, string psaDir, string companyName)
		{
			checkParameters(memberId, psaSite, companyName);
			var rootDirectory = await GetVersionRootDirectoryAsync(memberId, psaSite, psaDir, companyName);
			return System.IO.Path.Combine(rootDirectory, "images") + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Gets the default velriren application path.
		/// </summary>
		/// <returns>The path to the VelriRen startup application. NULL if the application was not found.</returns>
		public static string GetVelriRenStartupApplicationPath()
		{
			// If the variable is undefined, ExpandEnvironmentVariables leaves the text as is, the
			// path does not exist and the x86 folder is tried next.
			var programFilesFolder = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
			var startupAppPath = Path.Combine(programFilesFolder, "velriren", "psa.net", "VelriRenManage.exe");
			if (File.Exists(startupAppPath))
			{
				return startupAppPath;
			}
			else
			{
				var programFiles86Folder = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");
				startupAppPath = Path.Combine(programFiles86Folder, "velriren", "psa.net", "VelriRenManage.exe");
				return File.Exists(startupAppPath) ? startupAppPath : null;
			}
		}

		/// <summary>
		/// Each call opens and appends to signature_verification.log in the base directory, using a
		/// local-time stamp. Any exception is swallowed, so logging never interrupts verification.
		/// </summary>
		public static void Log(string message)
		{
			try
			{
				// Log to a separate file in the main VelriRen application path
				var mainAppPath = AppDomain.CurrentDomain.BaseDirectory;
				var logFile = Path.Combine(mainAppPath, "signature_verification.log");
				var logEntry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}";
				File.AppendAllText(logFile, logEntry);
			}
			catch
			{
				// Ignore logging errors to prevent crashes
			}
		}
		#endregion

		#region Path Access

		/// <summary>
		/// Only the Psa value adds a subfolder. For example, (LocalSettings, Psa) gives
		/// LocalApplicationData\VelriRen\psa\, and the VelriRen value stops at VelriRen\.
		/// </summary>
		public static string GetRootPath(PsaAppFilesLocation filesLocation, PsaCacheFilesLocation cacheLocation)
		{
			var cache = Environment.GetFolderPath(getCacheFilesLocation(filesLocation));
			cache = Path.Combine(cache, "VelriRen" + Path.DirectorySeparatorChar);

			switch (cacheLocation)
			{
				case PsaCacheFilesLocation.Psa:
				{
					cache = Path.Combine(cache, "psa" + Path.DirectorySeparatorChar);
				}
				break;
			}

			return cache;
		}

		public static string GetLoginAssemblyPath(PsaAppFilesLocation filesLocation, PsaCacheFilesLocation cacheLocation)
		{
			var cache = GetRootPath(filesLocation, cacheLocation);

			// Unlike the other path builders, this result has no trailing separator.
			cache = Path.Combine(cache, "login");

			return cache;
		}

		/// <summary>
		/// Any value other than ApplicationData maps to the local, non-roaming folder.
		/// </summary>
		private static SpecialFolder getCacheFilesLocation(PsaAppFilesLocation filesLocation)
		{
			switch (filesLocation)
			{
				case PsaAppFilesLocation.ApplicationData:
					return SpecialFolder.ApplicationData;
				default:
					return SpecialFolder.LocalApplicationData;
			}
		}
		#endregion Path Access
	}

	/// <summary>
	/// Holds a single cached response with the URL it came from, so asking for a different URL
	/// fetches again and replaces the cache.
	/// </summary>
	public static class ServerDetailsCaller
	{
		private static ServerDetails serverDetails = null;
		private static string serverDetailsUrl; // the appBaseUrl that serverDetails came from
		/// <summary>
		/// The count of 1 lets only one fetch run at a time. ConfigureAwait(false) means
		/// continuations do not need the caller's UI thread.
		/// </summary>
		private static readonly System.Threading.SemaphoreSlim semaphoreSlim = new System.Threading.SemaphoreSlim(1, 1);

		public static async System.Threading.Tasks.ValueTask<ServerDetails> GetServerDetailsAsync(string appBaseUrl)
		{
			//You may only have one thread requesting the server details at a time, but don't have to request it multiple times
			await semaphoreSlim.WaitAsync().ConfigureAwait(false);

			try
			{
				// A hit requires the same URL as the cached response.
				if (serverDetails != null && serverDetailsUrl == appBaseUrl)
				{
					return serverDetails;
				}

				try
				{
					using (var wc = new System.Net.WebClient())
					{
						var url = $"{appBaseUrl}/services/system_io/login.aspx?command=GetServerDetails";

						var result = await wc.DownloadStringTaskAsync(url).ConfigureAwait(false);

						var serializer = new System.Xml.Serialization.XmlSerializer(typeof(ServerDetails));
						serverDetails = (ServerDetails)serializer.Deserialize(new StringReader(result));
					}
				}
				catch (System.Net.WebException)
				{
					throw;
				}
				catch (InvalidOperationException)
				{
					//The site is unreachable using SSL. The server will always return XML or an exception, so we know that the site is legacy.
					serverDetails = new ServerDetails();
				}

				serverDetailsUrl = appBaseUrl;
				return serverDetails;
			}
			finally
			{
				// Released in finally, so a failed fetch does not block later callers.
				semaphoreSlim.Release();
			}
		}
	}

	/// <summary>
	/// Contains information about the server's capabilities.
	/// </summary>
	public class ServerDetails
	{
		/// <summary>
		/// By default, servers do not support roaming profiles. To change this detail, set SupportsRoamingProfiles to True.
		/// </summary>
		public bool SupportsRoamingProfiles = false;

		/// <summary>
		/// By default, servers do not have a root cache directory for specific companies.
		/// </summary>
		public bool SupportsRootCacheDirectory = false;

		/// <summary>
		/// Roaming support selects roaming application data; otherwise the local folder is used.
		/// </summary>
		public PsaAppFilesLocation AppFilesLocation
		{
			get
			{
				if (SupportsRoamingProfiles)
				{
					return PsaAppFilesLocation.ApplicationData;
				}

				return PsaAppFilesLocation.LocalSettings;
			}
		}

		public PsaCacheFilesLocation CacheFilesLocation
		{
			get
			{
				// If the server has a root cache for companies, use the new PSA directory structure, otherwise use the legacy path.
				if (SupportsRootCacheDirectory)
				{
					return PsaCacheFilesLocation.VelriRen;
				}

				return PsaCacheFilesLocation.Psa;
			}
		}
	}

	/// <summary>
	/// Determines which root location to look for cache files.
	/// </summary>
	public enum PsaAppFilesLocation
	{
		/// <summary>
		/// Use the local settings folder.
		/// </summary>
		LocalSettings,
		/// <summary>
		/// Use the application data folder.
		/// </summary>
		ApplicationData
	}

	/// <summary>
	/// Determines the sub directories to check for cache files.
	/// </summary>
	public enum PsaCacheFilesLocation
	{
		/// <summary>
		/// Check the Psa cache folder on the ApplicationData/LocalSettings root.
		/// </summary>
		Psa,
		/// <summary>
		/// Check the VelriRen cache folder on the ApplicationData/LocalSettings root.
		/// </summary>
		VelriRen
	}
}
