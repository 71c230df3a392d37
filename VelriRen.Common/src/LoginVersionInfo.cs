using System;

namespace VelriRen.Common
{
  /// <summary>
  /// Central location of login, release, and showing version number
  /// Login version is used for LOGIN screen.  While we are making this potential change,
  /// keep logic here same as how it's done with showing.
  /// Version number used to indicate a specific release version number of PSA
  /// Show version number is what shows on the splash screen
  /// </summary>
  public static class LoginVersionInfo
  {
    const int YearPrefix = 20;
    const int YearSuffix = 15;
    const int VersionNumberMajor = 4;
    const int VersionNumberMinor = 0;
    /// <summary>
    /// This is used in the about box and in bookmarks
    /// </summary>
    public static string VersionNumber = getVersion(YearSuffix,
                                                    VersionNumberMajor);
    public static string AssemblyVersionNumber = getAssemblyVersion(YearSuffix,
                                                                    VersionNumberMajor,
                                                                    VersionNumberMinor);
    /// <summary>
    /// This is what is shown to the OUTSIDE WORLD.  Must match release version 
    /// scheme employeed in support site and release notes 
    /// </summary>
    public static string ReleaseVersionNumber = getReleaseVersion(YearPrefix,
                                                                  YearSuffix,
                                                                  VersionNumberMajor);
    public static string CopyrightYear = YearPrefix.ToString() +
                                         YearSuffix.ToString();

    public static string AssemblyVersionNumberLoginFile = getAssemblyVersionLoginFile(YearSuffix,
                                                                                      VersionNumberMajor,
                                                                                      VersionNumberMinor);

    /// <summary>
    /// Kept separate from the constants above, so the splash-screen version can differ from the
    /// login and release versions. The values are currently equal.
    /// </summary>
    const int ShowYearSuffix = 15;
    const int ShowVersionNumberMajor = 4;
    const int ShowVersionNumberMinor = 0;
    public static string ShowVersionNumber = getAssemblyVersion(ShowYearSuffix,
                                                                ShowVersionNumberMajor,
                                                                ShowVersionNumberMinor);

    /// <summary>
    /// Gets the release version (i.e. external release version) based on the assembly version.
    /// If the assembly version is "15.4.0.102", then release version will be "2015.4"
    /// </summary>
    /// <param name="assemblyVersion"></param>
    /// <returns></returns>
    public static string GetReleaseVersionFromAssembly(string assemblyVersion)
    {
      var tokens = assemblyVersion.Split('.');
      // Every token is parsed before the length check, so non-numeric input, including an empty
      // string, throws FormatException and does not fall back.
      var tokensInt = Array.ConvertAll(tokens, int.Parse);

      // Split always returns at least one token, so only a single token such as "15" reaches the
      // fallback.
      if ((tokens.Length == 0) ||
          (tokens.Length < 2))
      {
        return ReleaseVersionNumber;
      }

      return getReleaseVersion(YearPrefix,
                               tokensInt[0],
                               tokensInt[1]);
    }

    private static string getVersion(int yearSuffix,
                                     int versionNumberMajor)
    {
      return yearSuffix + "." +
             versionNumberMajor;
    }
    private static string getAssemblyVersion(int yearSuffix,
                                             int versionNumberMajor,
                                             int versionNumberMinor)
    {
      return yearSuffix + "." +
             versionNumberMajor + "." +
             versionNumberMinor + ".0";
    }
    /// <summary>
    /// Recall the login file version is used for upgrade rule management 
    /// (netsql2->netsql3->netsql4) and security
    /// </summary>
    /// <param name="yearSuffix"></param>
    /// <param name="versionNumberMajor"></param>
    /// <param name="versionNumberMinor"></param>
    /// <returns></returns>
    private static string getAssemblyVersionLoginFile(int yearSuffix,
                                                       int versionNumberMajor,
                                                       int versionNumberMinor)
    {
      // "D2" pads to two digits: 4 becomes "04".
      var psVersionNumberMajor = versionNumberMajor.ToString("D2");
      var psVersionNumberMinor = versionNumberMinor.ToString("D2");

      return yearSuffix + "." +
             psVersionNumberMajor + "." +
             psVersionNumberMinor + ".00";
    }

    private static string getReleaseVersion(int yearPrefix,
                                            int yearSuffix,
                                            int versionNumberMajor)
    {
      // The number and string are joined as text: 20 and "15" give "2015". The suffix is not
      // zero-padded here, so 5 would give "205.4".
      return yearPrefix +
                yearSuffix.ToString() + "." +
                versionNumberMajor;
    }
  }
}
