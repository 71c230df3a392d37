using System;

namespace VelriRen.PSA.Domain.Shared.Login
{
	public static class LoginVersion
	{
		public const int YearPrefix = 20;
		public const int YearSuffix = 25;
		public const int VersionNumberMajor = 1;
		public const int VersionNumberMinor = 0;
		public const int ShowYearSuffix = 25;
		public const int ShowVersionNumberMajor = 1;
		public const int ShowVersionNumberMinor = 0;
		public const int ClientAutoInstallYearPrefix = 20;
		public const int ClientAutoInstallYearSuffix = 25;
		public const int ClientAutoInstallVersionNumberMajor = 1;
		public const int ClientAutoInstallVersionNumberMinor = 0;

		public static readonly string VersionNumber = GetVersion(YearSuffix, VersionNumberMajor);
		public static readonly string ReleaseVersionNumber = GetReleaseVersion(YearPrefix, YearSuffix, VersionNumberMajor);
		public static readonly string AssemblyVersionNumber = GetAssemblyVersion(YearSuffix, VersionNumberMajor, VersionNumberMinor);
		public static readonly string ReleaseVersionNumberExtended = GetReleaseVersionExtended(YearPrefix, YearSuffix, VersionNumberMajor, VersionNumberMinor);
		public static readonly string CopyrightYear = $"{YearPrefix}{YearSuffix}";
		public static readonly string AssemblyVersionNumberLoginFile = GetAssemblyVersionLoginFile(YearSuffix, VersionNumberMajor, VersionNumberMinor);		
		/// <summary>
		/// Uses the Show constants with the assembly shape, so the shown version can differ from
		/// AssemblyVersionNumber, which is built from the real constants.
		/// </summary>
		public static readonly string ShowVersionNumber = GetAssemblyVersion(ShowYearSuffix, ShowVersionNumberMajor, ShowVersionNumberMinor);

		/// <summary>
		/// Every part is parsed with int.Parse before the length check, so a non-numeric part such
		/// as "25.a" throws FormatException. A single-part string such as "25" falls back to
		/// ReleaseVersionNumber. Otherwise, part one is used as the year suffix and part two as the
		/// major number.
		/// </summary>
		public static string GetReleaseVersionFromAssembly(string assemblyVersion)
		{
			var versions = assemblyVersion.Split('.');
			int[] nVersions = Array.ConvertAll(versions, s => int.Parse(s));

			if (versions.Length == 0 || versions.Length < 2)
			{
				return ReleaseVersionNumber;
			}
			return GetReleaseVersion(YearPrefix, nVersions[0], nVersions[1]);
		}

		private static string GetVersion(int yearSuffix, int versionNumberMajor)
		{
			return $"{yearSuffix}.{versionNumberMajor}";
		}

		private static string GetAssemblyVersion(int yearSuffix, int versionNumberMajor, int versionNumberMinor)
		{
			return $"{yearSuffix}.{versionNumberMajor}.{versionNumberMinor}.0";
		}

		private static string GetAssemblyVersionLoginFile(int yearSuffix, int versionNumberMajor, int versionNumberMinor)
		{
			return $"{yearSuffix}.{versionNumberMajor.ToString("D2")}.{versionNumberMinor.ToString("D2")}.00";
		}

		private static string GetReleaseVersion(int yearPrefix, int yearSuffix, int versionNumberMajor)
		{
			// Prefix and suffix are joined with no separator or padding, so prefix 20, suffix 7
			// and major 3 give "207.3".
			return $"{yearPrefix}{yearSuffix}.{versionNumberMajor}";
		}

		private static string GetReleaseVersionExtended(int yearPrefix, int yearSuffix, int versionNumberMajor, int versionNumberMinor)
		{
			return $"{yearPrefix}{yearSuffix}.{versionNumberMajor}.{versionNumberMinor}";
		}
	}
}
