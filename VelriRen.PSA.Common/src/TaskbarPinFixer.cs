using VelriRen.PSA.Login.Common;
using ShellLinkPlus;
using System;
using System.IO;
using System.Linq;

namespace VelriRen.PSA.Common
{
	// This class contains code for correcting shortcuts in the taskbar that
	// point to the psa legacy program. These shortcuts occur when a user installs
	// the legacy, pins it to the taskbar, then uninstalls the legacy. In this scenario,
	// the shortcut points to a location which no longer exists. This class aims to
	// correct such issues by finding the shortcut and fixing it to point to the
	// start-up program.
	public class TaskbarPinFixer
	{
		private readonly string applicationPath;

		private const string shortcutExtension = ".lnk";
		private const string taskbarDirectoryPath = "Microsoft\\Internet Explorer\\Quick Launch\\User Pinned\\TaskBar";


		public TaskbarPinFixer(string applicationPath)
		{
			this.applicationPath = applicationPath;
		}

		public void FixTaskbarPins()
		{
			var appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			var taskbarDirectory = Path.Combine(appdata, taskbarDirectoryPath);
			if (!Directory.Exists(taskbarDirectory))
			{
				return;
			}

			var velriRenStartupExePath = getVelriRenStartupExePath();
			var cefExePath = Path.Combine("cef\\", "VelriRen.exe");

			// Without an existing start-up executable there is nothing to repoint to, so no
			// shortcut is touched.
			if (string.IsNullOrEmpty(velriRenStartupExePath) || !File.Exists(velriRenStartupExePath))
			{
				return;
			}

			// if this directory contains a shortcut that
			// is malformed, i.e. points to the legacy program,
			// then fix it
			var allShortcutPaths = Directory.GetFiles(taskbarDirectory);
			foreach (var shortcut in allShortcutPaths)
			{
				var shortcutFixed = checkAndFixShortcut(shortcut, cefExePath, velriRenStartupExePath);
				if (shortcutFixed)
				{
					// A matching shortcut that is already correct also returns true, so the first
					// recognised pin ends the scan.
					break;
				}
			}
		}


		protected bool checkAndFixShortcut(string file, string cefPath, string startupPath)
		{
			if (!isFileAShortcut(file))
			{
				return false;
			}

			// if the shortcut points to the legacy program,
			// change it to point to our start-up program
			using (var shortcut = new ShellLink(file))
			{
				var isPsaAdvertisedShortcut = this.isPsaAdvertisedShortcut(shortcut);
				var isPointingToCefExePath = isShortcutPointingToPath(shortcut, cefPath);
				var isPointingToStartupExePath = isShortcutPointingToPath(shortcut, startupPath);

				var shortcutNeedsFixing = isPsaAdvertisedShortcut || isPointingToStartupExePath || isPointingToCefExePath;
				// A cef shortcut is always rewritten. An advertised or start-up shortcut is
				// rewritten only when its AppUserModelID is not velriren.psa.
				var shouldFix = shortcutNeedsFixing && (isPointingToCefExePath || !isShortcutAppUserModelIdSet(shortcut));

				if (!shortcutNeedsFixing || !shouldFix)
				{
					// True here means the shortcut is ours but already correct. False means it is
					// unrelated.
					return shortcutNeedsFixing;
				}

				ClientConfig.Log("Correcting shortcut: Path is " + shortcut.TargetPath);

				// A shortcut already aimed at the start-up executable keeps its target and only
				// gains the ID.
				var fixedExePath = (isPsaAdvertisedShortcut || isPointingToCefExePath) ? startupPath : shortcut.TargetPath;
				ClientConfig.Log("New path " + fixedExePath);

				// Only the target, arguments and ID are written. Nothing else from the old link is
				// carried over.
				using (var newShortcut = new ShellLink())
				{
					newShortcut.TargetPath = fixedExePath;
					newShortcut.Arguments = shortcut.Arguments;
					// Must match isShortcutAppUserModelIdSet so a rewritten start-up shortcut is
					// not rewritten again.
					newShortcut.AppUserModelID = "velriren.psa";
					newShortcut.Save(file);
				}

				return true;
			}
		}

		protected bool isFileAShortcut(string file)
		{
			return Path.GetExtension(file).Equals(shortcutExtension, StringComparison.CurrentCultureIgnoreCase);
		}

		protected bool isShortcutPointingToPath(ShellLink shortcut, string expectedPath)
		{
			var programFilesx64 = Environment.ExpandEnvironmentVariables("%ProgramW6432%");
			var programFilesx86 = Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%");

			// Can't just concat the program files paths with the path, because the shortcut
			// might point to C:\Program Files, but the path might point to a different drive
			var pathRelativeToProgramFilesDirectory = expectedPath;
			// For example, C:\Program Files\App\a.exe becomes \App\a.exe, which also matches a
			// target of D:\Program Files\App\a.exe.
			if (expectedPath.StartsWith(programFilesx64, StringComparison.CurrentCultureIgnoreCase))
			{
				pathRelativeToProgramFilesDirectory = pathRelativeToProgramFilesDirectory.Replace(programFilesx64, "");
			}
			else if (expectedPath.StartsWith(programFilesx86, StringComparison.CurrentCultureIgnoreCase))
			{
				pathRelativeToProgramFilesDirectory = pathRelativeToProgramFilesDirectory.Replace(programFilesx86, "");
			}

			return shortcut.TargetPath.EndsWith(pathRelativeToProgramFilesDirectory, StringComparison.CurrentCultureIgnoreCase);
		}

		protected bool isPsaAdvertisedShortcut(ShellLink shortcut)
		{
			var targetPath = shortcut.TargetPath;
			// Any known product code inside the target marks an advertised shortcut.
			var hasProductCode = BackwardsCompatibilityRepository.ProductCodes.Any(targetPath.Contains);
			return hasProductCode;
		}

		protected bool isShortcutAppUserModelIdSet(ShellLink shortcut)
		{
			return shortcut.AppUserModelID.Equals("velriren.psa", StringComparison.InvariantCultureIgnoreCase);
		}

		protected string getVelriRenStartupExePath()
		{
			// Try and use the application path passed to us first
			// but we have to check so we don't break debug scenario
			if (!string.IsNullOrWhiteSpace(applicationPath) && !applicationPath.Contains("local\\assembly") && File.Exists(applicationPath))
			{
				return applicationPath;
			}

			// Otherwise we try find the start-up application
			return ClientConfig.GetVelriRenStartupApplicationPath();
		}
	}
}
